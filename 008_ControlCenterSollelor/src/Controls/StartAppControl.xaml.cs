/*
 * Brings the application's main window forward whenever a fixed text file in C:\temp is created or
 * changed, then deletes that file. The constructor makes sure the folder and an empty file exist,
 * then starts a FileSystemWatcher filtered to that single file name. Each event waits 600 ms,
 * switches to the UI thread to show and maximize the window, and then deletes the file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ControlCenterSollelor.Controls;

public partial class StartAppControl : UserControl
{
    /// <summary>
    /// Holds only the file name until StartFileWatcher replaces it with the full path under
    /// ParamsFolderPath.
    /// </summary>
    private string _paramsFilePath = "63574baf-dd8f-4816-a81b-3b5c230c802b.txt";
    private const string ParamsFolderPath = "C:\\temp";

    #region Exibição da janela

    /// <summary>
    /// This field is static, so all instances share one watcher reference and a later instance
    /// overwrites it.
    /// </summary>
    private static FileSystemWatcher? _watcher;

    public StartAppControl()
    {
        InitializeComponent();

        StartFileWatcher();
    }

    private void StartFileWatcher()
    {
        ControlLogger.GetInstance().WriteLog($"ParamsFolderPath: {ParamsFolderPath}");

        if (!Directory.Exists(ParamsFolderPath))
        {
            Directory.CreateDirectory(ParamsFolderPath);
            ControlLogger.GetInstance().WriteLog("Directory.CreateDirectory");
        }

        _paramsFilePath = Path.Combine(ParamsFolderPath, _paramsFilePath);

        ControlLogger.GetInstance().WriteLog($"_paramsFilePath: {_paramsFilePath}");
        if (!File.Exists(_paramsFilePath))
        {
            // Appending empty text creates an empty file; no watcher exists yet, so this raises no
            // event.
            File.AppendAllText(_paramsFilePath, string.Empty);
            ControlLogger.GetInstance().WriteLog("File.AppendAllText");
        }

        _watcher = new FileSystemWatcher
        {
            Path = Path.GetDirectoryName(_paramsFilePath)!,
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite |
                           NotifyFilters.CreationTime,
            Filter = Path.GetFileName(_paramsFilePath)
        };

        // A single write can raise Changed more than once, so the handler may run repeatedly for
        // one write.
        _watcher.Changed += OnFileChanged;
        _watcher.Created += OnFileChanged;

        _watcher.EnableRaisingEvents = true;
    }

    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
        try
        {
            ControlLogger.GetInstance().WriteLog("OnFileChanged");

            // Blocks the watcher's callback thread, so the window update and deletion happen 600
            // ms after the event.
            Task.Delay(600).Wait();

            // Window members must be touched on the UI thread; Invoke waits until the lambda has
            // finished.
            Dispatcher.Invoke(() =>
            {
                var mainWindow = Application.Current.MainWindow;
                if (mainWindow != null)
                {
                    ControlLogger.GetInstance().WriteLog("mainWindow.Show()");
                    mainWindow.Show();
                    mainWindow.WindowState = WindowState.Maximized;
                }
                else
                {
                    ControlLogger.GetInstance().WriteLog("mainWindow is null");
                }
            });

            try
            {
                // Only Changed and Created are handled, so this deletion raises no handler call.
                File.Delete(_paramsFilePath);
            }
            catch (Exception ex)
            {
                ControlLogger.GetInstance().WriteLog($"Exception1: {ex.Message}");
            }
        }
        catch (Exception ex)
        {
            ControlLogger.GetInstance().WriteLog($"Exception2: {ex.Message}");
        }
        finally
        {
            // Runs on every exit path, leaving the watcher raising events even if an exception was
            // logged above.
            _watcher!.EnableRaisingEvents = true;
        }
    }

    #endregion
}
