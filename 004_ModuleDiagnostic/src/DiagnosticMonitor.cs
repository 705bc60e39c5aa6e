/*
 * Drives the diagnostic page. Main takes the view as its argument and uses a DiagnosticWorker to
 * detect devices. It then builds one DiagBoxManager and one checkbox per detected module, and
 * polls once per second until Cancel is called. Each Run method fills RunningDiagBoxManagerList
 * and starts Worker.Main on a background thread. The polling loop reads that list to compute
 * progress; once the worker reports finished, it joins the thread, restores the buttons and clears
 * the list. Every UI change goes through View.Dispatcher.Invoke so it runs on the view's thread
 * whichever thread calls it.
 */
using System.Diagnostics;
using System.Threading;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Windows.Documents;
using ModuleDiagnostic.Views;
using System.Windows.Threading;

namespace ModuleDiagnostic
{
    public class DiagnosticMonitor
    {
        /// <summary>
        /// Created in Main and reused for every run; StartWorkerThread dereferences it, so no run
        /// can start before Main has reached that point.
        /// </summary>
        private DiagnosticWorker Worker;
        /// <summary>
        /// Thread of the latest run only; each StartWorkerThread replaces it, and both
        /// IsJobFinished and the Main loop check and join this one.
        /// </summary>
        private Thread WorkerThread = null;
        /// <summary>
        /// Set by the constructor and then replaced in Main by the view passed there.
        /// </summary>
        Views.DiagnosticMainView View;
        /// <summary>
        /// Attached to every box's run button by AddButtonsHandler during Main;
        /// SetButtonsHandlerMethod must be called before Main reaches that step for the boxes to
        /// receive it.
        /// </summary>
        private RoutedEventHandler RunButtonsHandlerMethod;
        public Page view { get; set; }
        /// <summary>
        /// Static, so one token source is shared by all instances; StartWorkerThread replaces it
        /// for each run and StopDiagnostic cancels whichever one is current.
        /// </summary>
        public static CancellationTokenSource CancelationTokenSource { get; private set; } = new();

        /// <summary>
        /// Modules returned by Worker.DetectDevices, in detection order; empty until Main runs.
        /// </summary>
        private List<GenericDiagnostic> DiagnosticModules = new List<GenericDiagnostic>();
        /// <summary>
        /// One box per detected module, filled once by PrepareUIExpanders; checkbox lookups, button
        /// enabling and resets all go through this list.
        /// </summary>
        private readonly List<DiagBoxManager> DiagBoxManagerList = new List<DiagBoxManager>();
        /// <summary>
        /// Boxes of the run in progress. UpdateUIComponents sums their sub-steps for the progress
        /// bar and UpdatePressedRunButton reads its count, so Main clears it only after both.
        /// </summary>
        private List<DiagBoxManager> RunningDiagBoxManagerList = new List<DiagBoxManager>();
        private DiagnosticSettingsController SettingsController = new DiagnosticSettingsController();
        /// <summary>
        /// Boxes whose module is exactly Battery; the Main loop refreshes them every second even
        /// when no run is active.
        /// </summary>
        private List<DiagBoxManager> LiveUIDiagBoxList = new List<DiagBoxManager>();
        /// <summary>
        /// Kept in step with the checkboxes by the Checked and Unchecked handlers, and used as the
        /// input of RunSelectedDiagnostics.
        /// </summary>
        private readonly List<DiagBoxManager> SelectedDiagBoxManagerList = new List<DiagBoxManager>();

        /// <summary>
        /// Set by StartWorkerThread and cleared by the Main loop after a finished run; while true,
        /// the loop refreshes progress on each pass.
        /// </summary>
        private bool IsJobStarted = false;
        /// <summary>
        /// Set only by Cancel; it ends the Main loop at its next check but does not signal a
        /// running worker, which StopDiagnostic does through the token.
        /// </summary>
        private bool IsJobCanceled = false;

        public DiagnosticMonitor(Views.DiagnosticMainView View)
        {
            ArgumentNullException.ThrowIfNull(View);
            this.View = View;
        }

        ~DiagnosticMonitor()
        {
            // Bounded as in Main, so a worker that does not end cannot hold the finalizer thread.
            WorkerThread?.Join(5000);
        }

        /// <summary>
        /// Check if the diagnostic monitor is running or not.
        /// </summary>
        /// <returns>Value that represents if it's running or not."</returns>
        public bool GetIsJobStarted()
        {
            return IsJobStarted;
        }

        public List<DiagBoxManager> GetSelectedDiagBoxManagerList()
        {
            return SelectedDiagBoxManagerList;
        }

        public List<DiagBoxManager> GetDiagBoxManagerList()
        {
            return DiagBoxManagerList;
        }

        private void EnableRunAllDiagnosticsButton()
        {
            // Exceptions thrown inside the dispatched delegate come back through Invoke and are
            // only logged here, so the Main loop keeps running.
            try
            {
                View.Dispatcher.Invoke(() =>
                {
                    View.RunAllTestsButton.IsEnabled = true;
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception running EnableRunAllDiagnosticsButton(): " + ex.ToString());
            }
        }

        /// <summary>
        /// Unlike the helpers wrapped in try/catch, an exception here propagates to the caller; in
        /// Main that would end the method and its loop.
        /// </summary>
        private void EnableRunDiagnosticButtons()

        {
            View.Dispatcher.Invoke(() =>

            {

                foreach (var diagboxmanager in DiagBoxManagerList)

                {

                    diagboxmanager.EnableRunButton();

                }

            });

        }

        private void EnableRunSelectedDiagnosticsButton()
        {
            try
            {
                // With no checkbox selected the button is left unchanged, since there is nothing
                // to run.
                if (SelectedDiagBoxManagerList.Count == 0)
                    return;

                View.Dispatcher.Invoke(() =>
                {
                    View.RunSelectedTestsButton.IsEnabled = true;
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception running EnableRunSelectedDiagnosticsButton(): " + ex.ToString());
            }
        }
        private void PopulateAdditionalData()
        {
            foreach (var module in DiagnosticModules)
            {
                // Compares the exact runtime type, so a subclass of Motherboard would not be
                // matched.
                if (module.GetType() == typeof(Motherboard))
                {
                    var moboModule = module as Motherboard;
                    if (moboModule != null && Worker != null)
                    {
                        // Called during setup before any run, so the finished list is still empty
                        // at this point; the count is the number of detected modules.
                        moboModule.SetDiagnosticAdditionalData(Worker.DiagnosticFinishedList, DiagnosticModules.Count);
                    }
                }
            }
        }

        private void PrepareUIExpanders()
        {
            try
            {
                View.Dispatcher.Invoke(() =>
                {
                    foreach (var module in DiagnosticModules)
                    {
                        var newDiagBox = new DiagBoxManager(module, View, View.DiagnosticsContainer);
                        DiagBoxManagerList.Add(newDiagBox);
                        // Exact type match, as above; Battery boxes are also added to the live
                        // list refreshed every second.
                        if (module.GetType() == typeof(Battery))
                            LiveUIDiagBoxList.Add(newDiagBox);
                    }
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception running PrepareUIExpanders(): " + ex.ToString());
            }
        }

        /// <summary>
        /// Run all diagnostics without any definition of custom dyagnostic (it's a full smartdiag run).
        /// </summary>
        public void RunAllDiagnostics()
        {
            // Copies every box and passes a null run list, which makes the worker run its whole
            // DiagnosticList, the same modules the boxes were built from.
            RunningDiagBoxManagerList = new List<DiagBoxManager>(DiagBoxManagerList);
            StartWorkerThread();
        }

        /// <summary>
        /// Run only a single diagnostic.
        /// </summary>
        /// <param name="module">Module that needs to be run.</param>
        public void RunSingleDiagnostic(DiagBoxManager module)
        {
            List<GenericDiagnostic> runList = new List<GenericDiagnostic>();

            // Reuses the existing list object rather than replacing it; Main clears it again once
            // the run has finished.
            RunningDiagBoxManagerList.Clear();
            RunningDiagBoxManagerList.Add(module);
            // Only this path resets a box before running it; the other Run methods start boxes
            // with whatever state they already show.
            module.Reset();
            runList.Add(module.getBackendModule());

            StartWorkerThread(runList);
        }

        /// <summary>
        /// Run only selected diagnostics.
        /// </summary>
        public void RunSelectedDiagnostics()
        {
            List<GenericDiagnostic> runList = new List<GenericDiagnostic>();
            // A snapshot of the selection, so checking or unchecking boxes during the run does not
            // change the list used for progress.
            RunningDiagBoxManagerList = new List<DiagBoxManager>(SelectedDiagBoxManagerList);

            foreach (DiagBoxManager selectedDiag in SelectedDiagBoxManagerList)
            {
                runList.Add(selectedDiag.getBackendModule());
            }
            
            StartWorkerThread(runList);
        }

        /// <summary>
        /// Run spcific or all diagnostics.
        /// </summary>
        /// <param name="Diagnostics">List of diagnostics to run</param>
        public void RunDiagnostics(List<DiagBoxManager> Diagnostics)
        {
            List<GenericDiagnostic> runList = new List<GenericDiagnostic>();
            // Copied so that later changes to the caller's list do not affect progress tracking or
            // UpdatePressedRunButton.
            RunningDiagBoxManagerList = new List<DiagBoxManager>(Diagnostics);

            foreach (DiagBoxManager selectedDiag in Diagnostics)
            {
                runList.Add(selectedDiag.getBackendModule());
            }
            
            StartWorkerThread(runList);
        }
        /// <summary>
        /// Precondition: Main has already created Worker. A null runList makes the worker run its
        /// whole DiagnosticList. The job counts as started only once its thread runs, so the loop
        /// in Main never takes the previous run's thread for it.
        /// </summary>
        public void StartWorkerThread(List<GenericDiagnostic>? runList = null)
        {
            /* Reset cancelation token */
            CancelationTokenSource = new CancellationTokenSource();
            // Modules read the token through GenericDiagnostic's static, so this keeps the new run
            // from seeing a source already canceled by StopDiagnostic.
            GenericDiagnostic.CancelationTokenSource = CancelationTokenSource;

            // Worker.Main receives runList as its object parameter; null selects every detected
            // module.
            WorkerThread = new Thread(Worker.Main);
            // A background thread does not keep the process alive when the foreground threads end.
            WorkerThread.IsBackground = true;
            WorkerThread.Start(runList);
            IsJobStarted = true;
        }

        public void Cancel()
        {
            IsJobCanceled = true;
        }

        /// <summary>
        /// Cancels only the current run's source; the next StartWorkerThread installs a fresh one,
        /// so a stop does not carry over to later runs.
        /// </summary>
        public void StopDiagnostic()
        {
            /* Raise cancelation token to stop all diagnostics */
            CancelationTokenSource.Cancel();
        }

        public void DisableAllRunButtons()
        {
            View.Dispatcher.Invoke(() =>
            {
                foreach (var diagboxmanager in DiagBoxManagerList)
                {
                    diagboxmanager.DisableRunButton();
                }
            });
        }

 
        /// <summary>
        /// Get report info from log context to use in MainWindow.
        /// </summary>
        /// <returns>String composed by timestamp + name of Logfolder to handle.</returns>
        public string GetReportInfo()
        {
            LogContext context = LogContext.Instance;
            string timestamp = context.logTimestamp.ToString();
            string logFolder = context.logFolder.ToString();

            // The '?' separates the two parts so a caller can split them back apart; each part is
            // whatever its ToString produces.
            return timestamp + "?" + logFolder;
        }
        /// <summary>
        /// Set the handler used by the run buttons of the diagnostics.
        /// </summary>
        /// <param name="handler">Handler attached to each run button.</param>
        public void SetButtonsHandlerMethod(RoutedEventHandler handler)
        {
            RunButtonsHandlerMethod = handler;
        }

        private void AddButtonsHandler()
        {
            View.Dispatcher.Invoke(() =>
            {
                foreach (var diagboxmanager in DiagBoxManagerList)
                {
                    // Passes the delegate the field holds at this moment; assigning a new handler
                    // later does not reach boxes already wired here.
                    diagboxmanager.AddButtonHandler(RunButtonsHandlerMethod);
                }
            });
        }

        public void ResetDiagnosticModules()
        {
            try
            {
                View.Dispatcher.Invoke(() =>
                {
                    foreach (var diagboxmanager in DiagBoxManagerList)
                    {
                        diagboxmanager.Reset();
                    }
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception running ResetDiagnosticModules(): " + ex.ToString());
            }
        }

        /// <summary>
        /// Update UI Components while processing.
        /// </summary>
        private void UpdateUIComponents()
        {
            try
            {
                View.Dispatcher.Invoke(() =>
                {
                    int totalSubSteps = 0;
                    int currentSubSteps = 0;
                    double progressBar = 0.0;

                    foreach (var module in RunningDiagBoxManagerList)
                    {
                        module.UpdateUIComponents();
                        totalSubSteps += module.SubSteps;
                        currentSubSteps += module.CurrentSubStep;
                    }

                    // Example: two running boxes with 4 and 6 sub-steps, currently at 2 and 3,
                    // give 5 of 10, so 50.0 and the bar shows "50%".
                    progressBar = ((double)currentSubSteps / (double)totalSubSteps) * 100;

                    UpdateProgressBar(progressBar);

                    // Checked within the same dispatched pass, so the bar can be filled and hidden
                    // in one UI update.
                    if (IsJobFinished())
                        FinishAndCollapseProgressBar();
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception running UpdateUIComponents(): " + ex.ToString());
            }
            return;
        }

        private void UpdateLiveUIComponents()
        {
            try
            {
                View.Dispatcher.Invoke(() =>
                {
                    foreach (var module in LiveUIDiagBoxList)
                    {
                        module.UpdateUIComponents();
                    }
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception running UpdateLiveUIComponents(): " + ex.ToString());
            }
        }

        private bool HasLogs()
        {
            // DiagnosticSettings defaults every timestamp to DateTime.MinValue, so that value
            // means no run has ended since the settings file was created or reset.
            return !SettingsController.GetLastExecution().Equals(DateTime.MinValue);
        }

        private void EnableDeleteLogsButton()
        {
            try
            {
                View.Dispatcher.Invoke(() =>
                {
                    View.DeleteLogs.IsEnabled = true;
                    View.DeleteLogs.Visibility = Visibility.Visible;
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception running EnableDeleteLogsButton(): " + ex.ToString());
            }
        }
        private void EnableExportLogsButton()
        {
            try
            {
                View.Dispatcher.Invoke(() =>
                {
                    View.ExportLogs.IsEnabled = true;
                    View.ExportLogs.Visibility = Visibility.Visible;
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception running EnableExportLogsButton(): " + ex.ToString());
            }
        }

        private void DeleteLoadAnimation()
        {
            try
            {
                View.Dispatcher.Invoke(() =>
                {      
                    View.UiLoading.Visibility = Visibility.Hidden;

                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        private bool IsJobFinished()
        {
            // Before Main creates Worker there is no job that could be finished.
            if (Worker == null)
            {
                return false;
            }
            // The reused worker still reports finished from the previous run until the new
            // thread starts its Main, so a job whose thread is alive is not finished.
            return Worker.IsFinished && WorkerThread?.IsAlive != true;
        }

        /// <summary>
        /// Setup runs once and in order, then the method loops until Cancel.
        /// </summary>
        public void Main(Object? data)
        {
            // The argument must be a DiagnosticMainView; any other object makes the cast throw
            // before setup starts.
            View = (Views.DiagnosticMainView)data!;

            // Delegate all necessary threads to the worker.
            Worker = new DiagnosticWorker();
            // Detection comes first because the boxes, checkboxes and Motherboard data are all
            // built from this list.
            DiagnosticModules = Worker.DetectDevices();
            DeleteLoadAnimation();

            PopulateAdditionalData();
            // Boxes must exist before the following steps, which all iterate DiagBoxManagerList.
            PrepareUIExpanders();

            // UI events
            AddButtonsHandler();
            EnableRunAllDiagnosticsButton();
            EnableRunDiagnosticButtons();
            AddDiagnosticCheckBoxes();

            // The last report, export and delete controls appear only when a finished run was
            // recorded earlier.
            if(HasLogs())
            {
                EnableLastExecutionView();
                EnableExportLogsButton();
                EnableDeleteLogsButton();
            }
   
            while (!IsJobCanceled)
            {
                // Runs on every pass, whether or not a job is active.
                UpdateLiveUIComponents();
                if (IsJobStarted)
                {
                    UpdateUIComponents();
                    if (IsJobFinished())
                    {
                        // Waits up to 5 seconds for the run's thread to exit; a timeout is only
                        // logged and the loop carries on.
                        if (WorkerThread != null && !WorkerThread.Join(5000))
                        {
                            Debug.WriteLine("WorkerThread is expected to be finished already at this point. Please investigate.");
                        }
                        // A second refresh after the join shows the final sub-step counts and
                        // hides the progress bar.
                        UpdateUIComponents();
                        // Must run before the list is cleared, because it chooses which button to
                        // restore by the number of running boxes.
                        UpdatePressedRunButton();

                        IsJobStarted = false;
                        RunningDiagBoxManagerList.Clear();

                        // Checked again after every run, because the worker stores a new
                        // LastExecution when it ends, and the static settings object makes it
                        // visible here.
                        if(HasLogs())
                        {
                            EnableLastExecutionView();
                            EnableExportLogsButton();
                            EnableDeleteLogsButton();
                        }

                        EnableRunAllDiagnosticsButton();
                        EnableRunDiagnosticButtons();
                        EnableRunSelectedDiagnosticsButton();
                    }
                }

                // One pass per second, so progress, live boxes and Cancel are picked up at that
                // rate.
                Thread.Sleep(1000);
            }
        }

        private void EnableLastExecutionView()
        {
            try
            {
                View.Dispatcher.Invoke(() =>
                {
                    var lastExecution = SettingsController.GetLastExecution();
                    // "HH" gives a 24-hour clock, so 2:05 in the afternoon is shown as 14h05min.
                    var hour = lastExecution.ToString("HH");
                    var minute = lastExecution.ToString("mm");
                    // In a custom format string '/' is replaced by the current culture's date
                    // separator.
                    var date = lastExecution.ToString("dd/MM/yyyy");
                    var logFolder = LogContext.Instance.logFolder;
                    // Cleared first because this runs at start-up and after each run, and would
                    // otherwise stack the text.
                    View.DiagnosticsReportTextBlockLastExecution.Inlines.Clear();
                    View.DiagnosticsReportTextBlockLastExecution.Inlines.Add(new Run($"Última execução do diagnóstico em {date}, às {hour}h{minute}min. "));

                    // A log folder that Uri cannot parse throws inside the delegate, and the
                    // exception reaches the catch below through Invoke.
                    Uri targetUri = new Uri(logFolder);
                    Hyperlink hyperLink = new Hyperlink(new Run("Acessar Relatório"));

                    hyperLink.NavigateUri = targetUri;
                    hyperLink.RequestNavigate += (s, e) =>
                    {
                        // UseShellExecute lets the shell open the folder's URI with its default
                        // handler.
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = e.Uri.AbsoluteUri,
                            UseShellExecute = true,
                        });
                        e.Handled = true;
                    };

                    View.DiagnosticsReportTextBlockLastExecution.Inlines.Add(hyperLink);
                    View.DiagnosticsReportContainer.Visibility = Visibility.Visible;
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception running EnableLastExecutionView(): " + ex.ToString());
            }
        }

        /// <summary>
        /// Triggers changes on tests' buttons and normal buttons based on which button was pressed previously.
        /// </summary>
        private void UpdatePressedRunButton()
        {
            View.Dispatcher.Invoke(() =>
            {
                if (SelectedDiagBoxManagerList.Count > 0)
                {
                    View.ChangeRunTestsButton(true, false);
                }
                View.ChangeCheckboxesAvailability(true);

                // A run of exactly one box, whether a single run or a selection of one, changes
                // that box's own button; any other count, including zero, goes to
                // ChangeRunTestsButton(true, true).
                if (RunningDiagBoxManagerList.Count == 1)
                {
                    /* Triggers appearance on individual test's button */
                    RunningDiagBoxManagerList[0].ChangeRunButton(true);
                }
                else
                {
                    /* Triggers appearance on run all tests' button */
                    View.ChangeRunTestsButton(true, true);
                }
            });
        }

        /// <summary>
        /// Triggers changes on the smart check box of diagnostic module.
        /// </summary>
        private void AddDiagnosticCheckBoxes()
        {
            try
            {
                View.Dispatcher.Invoke(() =>
                {
                    View.CustomDiagnosticsContainer.Visibility = Visibility.Visible;

                    Style currentStyle = (Style)View.FindResource("DefaultCheckBoxStyle");
                    FontFamily montserratFont = (FontFamily)View.FindResource("Montserrat");

                    // Create and append checkBox
                    foreach (var diagnostic in DiagBoxManagerList)
                    {
                        // Content shows GetName, while Tag holds GetDisplayName, which the Checked
                        // and Unchecked handlers use to find the box again.
                        CheckBox newBox = new()
                        {
                            Style = currentStyle,
                            Content = diagnostic.getBackendModule().GetName(),
                            Tag = diagnostic.getBackendModule().GetDisplayName(),
                            FontSize = 14,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            FontFamily = montserratFont,
                            Margin = new Thickness(10, 0, 10, 0)
                        };

                        newBox.Checked += DiagnosticCheckBoxChecked;
                        newBox.Unchecked += DiagnosticCheckBoxUnchecked;

                        View.CheckBoxWrapPanel.Children.Add(newBox);
                    }
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception running AddDiagnosticCheckBoxes(): " + ex.ToString());
            }
        }

        private void DiagnosticCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            string diagnosticDisplayName = (string)checkBox.Tag;
            // Takes the first box whose display name equals the Tag, so if two modules share a
            // display name the first one is always the one picked.
            DiagBoxManager selectedDiagnostic = DiagBoxManagerList.FirstOrDefault(diagnostic => diagnostic.getBackendModule().GetDisplayName() == diagnosticDisplayName);

            // Each Checked event adds one entry and each Unchecked event removes one, so the list
            // follows the boxes' states.
            SelectedDiagBoxManagerList.Add(selectedDiagnostic);

            View.Dispatcher.Invoke(() =>
            {
                if (View.RunSelectedTestsButton.IsEnabled)
                    return;

                View.RunSelectedTestsButton.IsEnabled = true;
            });
        }

        private void DiagnosticCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            string diagnosticDisplayName = (string)checkBox.Tag;
            DiagBoxManager selectedDiagnostic = DiagBoxManagerList.FirstOrDefault(diagnostic => diagnostic.getBackendModule().GetDisplayName() == diagnosticDisplayName);

            // Remove drops only the first matching entry.
            SelectedDiagBoxManagerList.Remove(selectedDiagnostic);

            View.Dispatcher.Invoke(() =>
            {
                // The button is disabled only when no selection remains; otherwise it is left as
                // it is.
                if (SelectedDiagBoxManagerList.Count == 0)
                {
                    View.RunSelectedTestsButton.IsEnabled = false;
                }
            });
        }

        /// <summary>
        /// Config Progress Bar showing up while running and not showing at final animation
        /// </summary>
        private void UpdateProgressBar(double progressValue)
        { //Configura/muda os valores da barra de progresso
            // Touches controls directly, so it must run on the UI thread; it is called only from
            // UpdateUIComponents' dispatched delegate. The report container stays hidden until
            // EnableLastExecutionView shows it again.
            View.DiagnosticsReportContainer.Visibility = Visibility.Hidden;
            View.DiagnosticsProgressContainer.Visibility = Visibility.Visible;
            // "F0" rounds to a whole percent, so 33.33 shows as "33%".
            View.DiagnosticsProgressBarTextBlock.Text = progressValue.ToString("F0") + "%";
            View.DiagnosticsProgressTrackBar.Value = progressValue;
        }

        /// <summary>
        /// Called only when IsJobFinished holds during a dispatched UpdateUIComponents pass.
        /// </summary>
        private void FinishAndCollapseProgressBar()
        { // Volta para tela inicial pós-execução do diagnóstico
            View.DiagnosticsProgressBarTextBlock.Text = "100%";
            View.DiagnosticsProgressTrackBar.Value = 100;
            View.DiagnosticsProgressContainer.Visibility = Visibility.Hidden;
        }
    }
}
