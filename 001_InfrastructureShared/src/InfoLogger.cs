/*
 * Appends timestamped lines to a daily file under C:\Windows\Temp. The base class writes nothing;
 * a subclass must override IsWriteLog to return true.
 */
namespace InfrastructureShared;

public class InfoLogger
{
    protected virtual string AppName => "infrastructure_shared";
    protected virtual bool IsWriteLog => false;
    private async Task Write(string info)
    {
        if (IsWriteLog)
        {
            DateTime dateTime = DateTime.Now;
            const string folderPath = @"C:\Windows\Temp";
            // Month and day are not zero-padded, so month 5 and day 3 give a name ending in
            // -5-3.log.
            await File.AppendAllTextAsync(
                $@"{folderPath}\_{AppName}_{dateTime.Year}-{dateTime.Month}-{dateTime.Day}.log",
                $"{dateTime} - {info} {Environment.NewLine}").ConfigureAwait(false);
        }
    }
    public void WriteLog(string message, bool isError = false)
    {
        try
        {
            Write(isError ? $"Error Message: {message}" : message).Wait();
        }
        catch (Exception e)
        {
            var msg = $"{AppName} - exception error: {e.Message}";
            // This second write is started without waiting for it to finish.
            Write(msg);
        }
    }
}
