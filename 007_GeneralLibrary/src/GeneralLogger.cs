/*
 * Appends timestamped lines to a daily log file in the Windows temp folder, but only in subclasses
 * that override IsWriteLog to return true; AppName also sets the file name.
 */
namespace GeneralLibrary;

public class GeneralLogger
{
    private const string FolderPath = "C:\\Windows\\Temp";
    protected virtual string AppName => "general_libary_logger";
    protected virtual bool IsWriteLog => false;

    private async Task Write(string info)
    {
        if (IsWriteLog)
        {
            var dateTime = DateTime.Now;
            await File.AppendAllTextAsync($"{FolderPath}\\_{AppName}_{dateTime.Year}-{dateTime.Month}-{dateTime.Day}.log", $"{dateTime} - {info} {Environment.NewLine}");
        }
    }

    public void WriteLog(string message, bool isError = false)
    {
        try
        {
            // Wait blocks until the append finishes, so a failed write surfaces here and is logged
            // as an error line.
            Write(isError ? "Error Message: " + message : message).Wait();
        }
        catch (Exception exception)
        {
            var error = AppName + " - exception error: " + exception.Message;
            Write(error);
        }
    }
}
