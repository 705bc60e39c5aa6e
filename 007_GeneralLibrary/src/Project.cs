/*
 * Holds the application's fixed name and executable names, and derives its version and per-user
 * local data paths from them.
 */
using System.Diagnostics;

namespace GeneralLibrary;

public static class Project
{
    public const string ApplicationName = "Control Center Sollelor";
    public static string ApplicationExe => "ControlCenterSollelor.exe";
    public static string ApplicationProcessesName => "ControlCenterSollelor";
    private static string ApplicationBaseDirectory => AppDomain.CurrentDomain.BaseDirectory;
    private static string ApplicationBaseDirectoryExe => ApplicationBaseDirectory + ApplicationExe;

    /// <summary>
    /// Reads the file version of the executable in the app base directory and falls back to "1.0.0"
    /// when the file has no version.
    /// </summary>
    public static string ApplicationVersion => FileVersionInfo.GetVersionInfo(ApplicationBaseDirectoryExe).FileVersion ?? "1.0.0";

    public static string GetPathDirectoryAppDataLocal(string folderName)
    {
        // For example, "Logs" gives LocalApplicationData\ControlCenterSollelor\Logs; the folder is
        // not created here.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationProcessesName, folderName);
    }
}
