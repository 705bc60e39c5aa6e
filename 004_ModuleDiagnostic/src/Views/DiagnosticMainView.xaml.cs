using System.Threading;
using System.Windows;
using System.Windows.Controls;
using InfrastructureShared.Constants;
using InfrastructureShared.Interfaces;
using Microsoft.Win32;

namespace ModuleDiagnostic.Views
{
    /// <summary>
    /// The diagnostics page. DiagnosticMonitor detects the devices on its own thread and fills the
    /// page through its dispatcher; the buttons here start and stop runs through the monitor.
    /// Leaving the page (KeepAlive false) destroys it, which stops a run in progress and ends the
    /// monitor's polling.
    /// </summary>
    public partial class DiagnosticMainView : Page, INavigationViewModel
    {
        private const string RunAllText = "Executar todos";
        private const string RunSelectedText = "Executar selecionados";
        private const int DeleteLogsTimeoutSeconds = 30;

        private readonly DiagnosticMonitor Monitor;

        public DiagnosticMainView()
        {
            // Before any module is built: their logs are created in LogContext's tmp folder.
            LogContext.Instance.InitLogContext(Project.GetPathDirectoryAppDataLocal(""));
            InitializeComponent();

            Monitor = new DiagnosticMonitor(this);
            Monitor.SetButtonsHandlerMethod(RunSingleTestButton_Click);
            new Thread(Monitor.Main) { IsBackground = true }.Start(this);
        }

        public void Destroy()
        {
            if (Monitor.GetIsJobStarted())
            {
                Monitor.StopDiagnostic();
            }
            Monitor.Cancel();
        }

        /// <summary>
        /// idle true gives the button back its run look; false turns it into the red stop button.
        /// </summary>
        public void ChangeRunTestsButton(bool idle, bool runAll)
        {
            Button button = runAll ? RunAllTestsButton : RunSelectedTestsButton;
            button.Style = (Style)FindResource(idle ? "ButtonDefault" : "RedButton");
            button.Content = idle ? (runAll ? RunAllText : RunSelectedText) : "Parar";
        }

        public void ChangeCheckboxesAvailability(bool enabled)
        {
            CheckBoxWrapPanel.IsEnabled = enabled;
        }

        /// <summary>
        /// While a run goes on only its own stop button stays enabled; the monitor enables the rest
        /// again when the run ends.
        /// </summary>
        private void DisableOtherControls(Button? running)
        {
            Monitor.DisableAllRunButtons();
            RunAllTestsButton.IsEnabled = running == RunAllTestsButton;
            RunSelectedTestsButton.IsEnabled = running == RunSelectedTestsButton;
            ChangeCheckboxesAvailability(false);
        }

        /// <summary>The run button of a box; its Tag is the box's DiagBoxManager.</summary>
        private void RunSingleTestButton_Click(object sender, RoutedEventArgs e)
        {
            if (Monitor.GetIsJobStarted())
            {
                Monitor.StopDiagnostic();
                return;
            }
            var box = (DiagBoxManager)((Button)sender).Tag;
            DisableOtherControls(null);
            box.EnableRunButton();
            box.ChangeRunButton(false);
            Monitor.RunSingleDiagnostic(box);
        }

        private void RunAllTestsButton_Click(object sender, RoutedEventArgs e)
        {
            if (Monitor.GetIsJobStarted())
            {
                Monitor.StopDiagnostic();
                return;
            }
            Monitor.ResetDiagnosticModules();
            DisableOtherControls(RunAllTestsButton);
            ChangeRunTestsButton(false, true);
            Monitor.RunAllDiagnostics();
        }

        private void RunSelectedTestsButton_Click(object sender, RoutedEventArgs e)
        {
            if (Monitor.GetIsJobStarted())
            {
                Monitor.StopDiagnostic();
                return;
            }
            Monitor.ResetDiagnosticModules();
            DisableOtherControls(RunSelectedTestsButton);
            ChangeRunTestsButton(false, false);
            Monitor.RunSelectedDiagnostics();
        }

        private void DeleteLogs_Click(object sender, RoutedEventArgs e)
        {
            // The popup enables the button again when the user declines.
            DeleteLogs.IsEnabled = false;
            new DeleteLogsPopUp(this, "Sim", "Não", DeleteLogsTimeoutSeconds);
        }

        private void ExportLogs_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFolderDialog { Title = "Exportar logs" };
            if (dialog.ShowDialog() == true)
            {
                LogContext.Instance.exportZippedLogs(dialog.FolderName);
            }
        }
    }
}
