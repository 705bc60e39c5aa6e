/*
 * Turns a diagnostic folder's name into a UTC timestamp string and gives the current UTC time,
 * both in one invariant format.
 */
using System;
using System.Globalization;

namespace DiagnosticUploader.Service;

internal static class DateTimeService 
{
    private static string PadLeft(string input) => input.PadLeft(2, '0');
    
    /// <summary>
    /// Expects hour-minute-second-millisecond, an underscore, then day-month-year. For example,
    /// "9-5-3-123_1-2-2024" becomes 2024-02-01 09:05:03.123 local time. The parsed value has no
    /// kind, so ToUniversalTime treats it as local. Names of another shape throw, and callers catch
    /// that.
    /// </summary>
    public static string ParseDateFolderDiagnostic(string folderName)
    {
        var parts = folderName.Split('_');
        
        var time = parts[0].Split('-');
        var hour = PadLeft(time[0]);
        var minute = PadLeft(time[1]);
        var second = PadLeft(time[2]);
        var milliseconds = PadLeft(time[3]);
        
        var date = parts[1].Split('-');
        var day = PadLeft(date[0]);
        var month = PadLeft(date[1]);
        var year = date[2];

        var dateTime = DateTime.ParseExact(
            $"{year}-{month}-{day} {hour}:{minute}:{second}.{milliseconds}",
            "yyyy-MM-dd HH:mm:ss.fff",
            CultureInfo.InvariantCulture
        );

        return dateTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
    }
    
    public static string GetDatetimeUtcString()
    {
        return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture); 
    }
}
