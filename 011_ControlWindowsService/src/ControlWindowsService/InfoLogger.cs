using System;
using System.IO;
using System.Threading.Tasks;

namespace ControlWindowsService;

public static class InfoLogger
{
    private const string AppName = "control_launch_service";
    private const string FolderPath = @"C:\Windows\Temp";

    /// <summary>
    /// Appends before returning: callers don't await, and two appends in flight at once lose a
    /// line.
    /// </summary>
    public static Task Write(string info)
    {
        var date = DateTime.Now;

        // Month and day are not zero-padded; one file per local calendar day.
        var fileName = $"{FolderPath}\\_{AppName}_{date.Year}-{date.Month}-{date.Day}.log";

        File.AppendAllText(
            fileName,
            $"{date} - {info} {Environment.NewLine}"
            );
        return Task.CompletedTask;
    }
}
