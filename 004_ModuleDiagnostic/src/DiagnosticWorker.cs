using ModuleDiagnostic.Views;
using System.Linq;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Runs a list of diagnostics in order on its own thread and records start, stop and pass/fail
    /// times.
    /// </summary>
    public class DiagnosticWorker
    {
        public bool IsRunning { get; private set; } = false;
        /// <summary>
        /// Starts true so that an idle worker counts as finished.
        /// </summary>
        public bool IsFinished { get; private set; } = true;

        public GenericDiagnostic? CurrentModule { get; private set; } = null;

        /// <summary>
        /// List of all diagnostics, usable when running the full smartdiag.
        /// </summary>
        public List<GenericDiagnostic> DiagnosticList { get; private set; } = new List<GenericDiagnostic>();

        /// <summary>
        /// List of diagnostics that should be run, usable when running selected diagnostics or retrying (like display).
        /// </summary>
        public List<GenericDiagnostic> CurrentDiagnosticList { get; private set; } = new List<GenericDiagnostic>();



        /// <summary>
        /// List of diagnostics that was already finished 
        /// </summary>
        public List<GenericDiagnostic> DiagnosticFinishedList { get; } = new List<GenericDiagnostic>();

        public List<GenericDiagnostic> DetectDevices()
        {
            var hardwareDetection = new HardwareDetection();
            DiagnosticList = hardwareDetection.BuildDiagnosticList();
            return DiagnosticList;
        }

        public void Main(Object? data)
        {
            IsRunning = true;
            IsFinished = false;

            DiagnosticSettingsController settingsController = new DiagnosticSettingsController();
            JsonLogger jsonLogger = new JsonLogger();

            // When we need to run all diagnostics we pass no data (null) as parameter.
            // When we need to run specific diagnostics we pass the list with the items in it (not null).
            if (data == null)
            {
                // ToList copies, so CurrentDiagnosticList does not alias DiagnosticList.
                CurrentDiagnosticList = DiagnosticList.ToList();
            }
            else
            {
                CurrentDiagnosticList = (List<GenericDiagnostic>)data;
            }

            /* If repeated, replace the old test with the new one */
            foreach (var diagnostic in CurrentDiagnosticList)
            {
                // Matched by display name, so a rerun replaces the earlier entry instead of adding
                // a duplicate.
                GenericDiagnostic? existingDiagnostic = DiagnosticFinishedList.Find(Item => Item.GetDisplayName() == diagnostic.GetDisplayName());
                if (existingDiagnostic != null) DiagnosticFinishedList.Remove(existingDiagnostic);
            }

            //lock to prevent sleep mode and display off.
            PowerManagement.PreventSystemAndDisplaySleep();

            settingsController.SaveStartTimeExecution();
            LogContext context = LogContext.Instance;
            foreach (var currentDiagnostic in CurrentDiagnosticList)
            {
                CurrentModule = currentDiagnostic;
                CurrentModule.Run();
                if (currentDiagnostic.LogFile != null)
                {
                    AddJsonLogs(currentDiagnostic, jsonLogger);
                }

                // Added after each run, so DiagnosticFinishedList grows one module at a time
                // during the run.
                DiagnosticFinishedList.Add(CurrentModule);
            }
            settingsController.SaveStopTimeExecution();
            // unlock to restore defaults
            PowerManagement.RestoreDefaultPowerSettings();


            // IsFinished is set before the result and report are saved; the monitor joins this
            // thread before reading them.
            IsRunning = false;
            IsFinished = true;
            // A run passes only if every module in this run returns Success. An empty list counts
            // as success.
            var success = !CurrentDiagnosticList.Exists(d => 
                d.GetResult().GetResultCode() != DiagnosticResult.ResultCodes.DIAG_OK);
            settingsController.SaveResultTimeExecution(success);
            context.processTmpFolder(false, jsonLogger.GetJsonRoot());
        }

        /// <summary>
        /// Submodule logs are added before their parent's, depth first.
        /// </summary>
        private void AddJsonLogs(GenericDiagnostic diagnostic, JsonLogger logger)
        {
            foreach (var submodule in diagnostic.GetSubModule())
            {
                AddJsonLogs(submodule, logger);
            }
            if (diagnostic.LogFile != null)
                logger.AddModules(diagnostic.LogFile.GetJsonModuleLogs());
        }
    }

}
