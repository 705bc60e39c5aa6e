/*
 * Supplies the application's fixed names and the paths built from its install folder and from the
 * user's local app data. The version is read again from the executable's file metadata on every
 * access.
 */
using System.Diagnostics;
using System.IO;
using InfrastructureShared.Helpers;

namespace InfrastructureShared.Constants;

public static class Project
{
    public static readonly string ApplicationName = "Control Center Sollelor";
    public static string ApplicationExe => "ControlCenterSollelor.exe";
    public static string ApplicationProcessesName => "ControlCenterSollelor";

    public static string ApplicationBaseDirectory => AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// The two parts are joined by plain concatenation, not Path.Combine, so the result is a valid
    /// path only when the base directory ends with a separator.
    /// </summary>
    public static string ApplicationBaseDirectoryExe => ApplicationBaseDirectory + ApplicationExe;

    public static string GetPathDirectoryModules()
    {
        return Path.Combine(ApplicationBaseDirectory, "Modules");
    }

    public static string GetPathDirectoryAppDataLocal(string folderName)
    {
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // For folderName "Logs" this yields <LocalAppData>\ControlCenterSollelor\Logs.
        return Path.Combine(localAppData, ApplicationProcessesName, folderName);
    }

    public static string ApplicationVersion
    {
        get
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(ApplicationBaseDirectoryExe);
            if (versionInfo.FileVersion != null)
                return versionInfo.FileVersion;

            new InfoLogger().WriteLog("ApplicationVersion is null");
            return "1.0.0";
        }
    }
}
