using System;
using System.IO;
using System.Threading.Tasks;

namespace ControlWindowsService;

public static class InfoLogger
{
    private const string AppName = "control_launch_service";
    private const string FolderPath = @"C:\Windows\Temp";

    public static async Task Write(string info)
    {
        var date = DateTime.Now;

        // Month and day are not zero-padded; one file per local calendar day.
        var fileName = $"{FolderPath}\\_{AppName}_{date.Year}-{date.Month}-{date.Day}.log";

        await File.AppendAllTextAsync(
            fileName,
            $"{date} - {info} {Environment.NewLine}"
            );
    }
}
