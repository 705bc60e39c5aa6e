/*
 * Runs one update check: it reads the manifest from S3, compares it with the installed version
 * and, if the manifest is newer, asks the user by toast. The toast handler, running on another
 * thread, either downloads and installs or exits. Meanwhile the main thread waits a minute and
 * exits unless the user confirmed. Exit logs and then calls Environment.Exit.
 */
using ControlUpdate;
using ControlUpdate.Service;
using ControlUpdate.Models;
using GeneralLibrary;
using Microsoft.Toolkit.Uwp.Notifications;
using Amazon.S3;

try
{
    UpdateLogger.GetInstance().WriteLog("initializing update");

    var client = AutoUpdateService.Connect();
    var newVersionFile = await AutoUpdateService.ReadTextFileFromBucket(client);
    var installedVersion = Project.ApplicationVersion;

    if (string.IsNullOrEmpty(installedVersion) || newVersionFile == null)
    {
        UpdateLogger.GetInstance()
            .WriteLog("installedVersion is null || newVersionFile is null");
        Exit();
    }
    else
    {
        var isUpToDate = AutoUpdateService.CompareVersions(
                newVersionFile.latestVersion,
                installedVersion);

        if (isUpToDate)
        {
            Exit();
        }
    }

    // The toast handler sets this before the update starts, so the main thread's check after its
    // sleep sees it and does not exit mid-update.
    bool isContinueUpdate = false;
    // handle toast events
    ToastNotificationManagerCompat.OnActivated += toastArgs =>
    {
        try
        {
            if (bool.Parse(toastArgs.Argument))
            {
                isContinueUpdate = true;
                StartConfirmedUpdate(client);
            }
            else
            {
                Exit();
            }
        }
        catch (Exception ex)
        {
            UpdateLogger.GetInstance().WriteLog(ex.ToLogString(Environment.StackTrace));
            Exit();
        }
    };
    var notificationSent = await WindowsNotification.SendWindowsNotification();

    if (notificationSent)
    {
        Thread.Sleep(60 * 1000);
        // If the user confirmed, execution falls through to Console.ReadKey, which keeps the
        // process alive until StartConfirmedUpdate calls Exit.
        if (!isContinueUpdate)
            Exit();
    }
    else
    {
        return;
    }

    Console.ReadKey();
}
catch (Exception ex)
{
    UpdateLogger.GetInstance().WriteLog(ex.ToLogString(Environment.StackTrace));
    Exit();
}

internal partial class Program
{
    internal static void StartConfirmedUpdate(AmazonS3Client client)
    {
        // Downloading before killing the running application means a failed download leaves it
        // running, and the exception reaches the handler's catch, which logs and exits.
        AutoUpdateService.DownloadFiles(client);
        AutoUpdateService.CloseDormevanApp();
        AutoUpdateService.InstallNewVersion();
        Exit();
    }

    internal static void Exit()
    {
        UpdateLogger.GetInstance().WriteLog("exit");
        Environment.Exit(0);
    }
}
