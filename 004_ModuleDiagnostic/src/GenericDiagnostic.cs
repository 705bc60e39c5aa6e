using System.Diagnostics;
using System.Text;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Base for every diagnostic module. It holds progress, result and options, and provides
    /// cancellation, administrator checks, result merging and running external programs.
    /// </summary>
    public abstract class GenericDiagnostic
    {
        public string GetName() => Name;
        public string GetDescription() => Description;
        public string GetDisplayName() => DisplayName;
        public virtual DiagnosticProgress GetProgress() => Progress;
        public virtual List<GenericDiagnostic> GetSubModule() => [];
        public virtual List<GenericDiagnostic> GetUIExposedSubModule() => GetSubModule();
        public virtual DiagnosticResult GetResult() => Result;
        public virtual List<string> GetLogs() => Result.GetLogs();
        public void SetOptions(CommandLineOptions options) => Options = options;
        public virtual string GetModuleId() => ModuleId;

        public enum DiagnosticRunningState
        {
            Idle,
            Running,
            Finished
        }

        protected string Name { get; set; } = "";
        protected string Description { get; set; } = "";
        protected string DisplayName { get; set; } = "";
        protected DiagnosticProgress Progress { get; private set; }
        protected DiagnosticResult Result { get; private set; }
        protected CommandLineOptions Options { get; set; } = new CommandLineOptions();
        protected string ModuleId { get; set; } = "";
        /// <summary>
        /// Set only by the constructor that takes a parent; otherwise it stays null.
        /// </summary>
        public GenericDiagnostic ParentDiagnostic { get; } = null;
        public bool HideUIInterface { get; set; } = false;
        public DiagnosticLog LogFile { get; set; }
        /// <summary>
        /// This is static, so one token source is shared by every diagnostic. Cancelling it stops
        /// each module the next time it calls IsCancelationRequested.
        /// </summary>
        public static CancellationTokenSource CancelationTokenSource { get; set; }

        public abstract void Run();

        protected GenericDiagnostic()
        {
            this.Progress = new DiagnosticProgress();
            this.Result = new DiagnosticResult();
        }

        protected GenericDiagnostic(GenericDiagnostic ParentDiagnostic)
        {
            this.ParentDiagnostic = ParentDiagnostic;
            this.Progress = new DiagnosticProgress();
            this.Result = new DiagnosticResult();
        }

        /// <summary>
        /// Checks if the user has requested to cancel the current operation and, if so, stops the process.
        /// </summary>
        /// <returns>True if the operation was cancelled; otherwise, false.</returns>
        public virtual bool IsCancelationRequested()
        {
            // Checks if the token source is null, indicating no cancellation source is available. 
            if (CancelationTokenSource == null || !CancelationTokenSource.IsCancellationRequested)
            {
                return false;
            }

            Stop();
            return true;
        }

        public virtual void Stop()
        {
            // Jumping to the last step makes the interrupted module count as complete in progress
            // totals.
            Progress.CurrentStep = Progress.Steps;
            Result.AddMessage("Diagnostics has been interrupted. Some checks may not have been completed.");
            Result.SetWarningLogs("O diagnóstico foi interrompido. Algumas verificações podem não ter sido concluídas.");
            Result.Finish(DiagnosticResult.ResultCodes.DIAG_WARNING);
        }

        /// <summary>
        /// Checks if the user has the necessary administrative rights to run the diagnostic modules.
        /// </summary>
        /// <returns>True if the user lacks the necessary administrative rights; otherwise, false.</returns>
        public virtual bool MissingAdmRights()
        {
            if (!HelperTools.IsAdministrator())
            {
                this.NoAdmRightsInterruption();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Interrupt the module diagnostic adding the correct status message.
        /// </summary>
        public virtual void NoAdmRightsInterruption()
        {
            this.Progress.CurrentStep = this.Progress.Steps;
            this.Result.AddMessage("Insuficient rights to run the diagnostic.");
            this.Result.SetWarningLogs("Este diagnóstico necessita de privilégios de administrador para executar. Para obter os privilégios, encerre esta aplicação e abra novamente clicando com o direito selecionando \"Executar como Administrador\".");
            this.Result.Finish(DiagnosticResult.ResultCodes.DIAG_WARNING);
        }

        public virtual void Reset()
        {
            this.LogFile?.Reset();
            this.Progress.Reset();
            this.Result.Reset();
        }

        public virtual string GetIconPath()
        {
            return "";
        }

        public virtual string GetIconPath(string iconName)
        {
            return @"/ModuleDiagnostic;component/Views/ViewResources/Icons/" + iconName + ".png";
        }

        protected static void SetFinalResult(DiagnosticResult submoduleResult, DiagnosticResult moduleResult)
        {

            DiagnosticResult.ResultCodes finalResultCode = moduleResult.GetResultCode();
            DiagnosticResult.ResultCodes submoduleResultCode = submoduleResult.GetResultCode();

            // Logs are copied before the early returns below, so warnings and failures from every
            // submodule reach the module even when its code can no longer change.
            foreach (string warningLog in submoduleResult.GetWarningLogs())
                moduleResult.SetWarningLogs(warningLog);

            foreach (string failLog in submoduleResult.GetFailLogs())
                moduleResult.SetFailLogs(failLog);

            // If the module is in error, this cannot be changed
            if (finalResultCode == DiagnosticResult.ResultCodes.DIAG_ERROR)
                return;

            // If the module is in warning and the submodule has ran normally, this cannot be changed
            if (finalResultCode == DiagnosticResult.ResultCodes.DIAG_WARNING && submoduleResultCode == DiagnosticResult.ResultCodes.DIAG_OK)
                return;

            // Example: a module at OK with a WARNING submodule becomes WARNING. A later OK
            // submodule leaves it at WARNING, and a later ERROR submodule makes it ERROR, after
            // which nothing changes it.
            moduleResult.SetResultCode(submoduleResultCode);
        }

        /// <summary>
        /// Executes an external process, captures its standard output and error streams, and returns them along with the exit code.
        /// </summary>
        /// <param name="fileName">The path or name of the executable to run.</param>
        /// <param name="arguments">Command-line arguments to pass to the process.</param>
        /// <param name="cancellationToken">Token to cancel the process execution.</param>
        /// <returns>A tuple containing the output, error output, and exit code.</returns>
        protected async Task<(string output, string error, int exitCode)> ExecuteProcessAsync(
            string fileName, string arguments, CancellationToken cancellationToken)
        {
            var outputBuilder = new StringBuilder();
            var errorBuilder = new StringBuilder();

            // UseShellExecute must be false for standard output and error to be redirected.
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                },
                EnableRaisingEvents = true // Required for exit events
            };

            // Setup event handlers to capture output
            TaskCompletionSource<bool> outputTcs = new TaskCompletionSource<bool>();
            // Each source completes when its stream delivers null data, which marks the end of
            // that stream.
            TaskCompletionSource<bool> errorTcs = new TaskCompletionSource<bool>();

            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                    outputTcs.TrySetResult(true);
                else
                    outputBuilder.AppendLine(e.Data);
            };

            process.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                    errorTcs.TrySetResult(true);
                else
                    errorBuilder.AppendLine(e.Data);
            };

            // Start the process and capture output asynchronously
            process.Start();
            // Reading can only begin after Start. Both streams are read asynchronously, so a full
            // pipe buffer cannot block the child process.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // Setup cancellation to kill the process
            using (cancellationToken.Register(() =>
            {
                // On cancellation the whole process tree is killed, and WaitForExitAsync throws
                // OperationCanceledException, so the caller gets that exception instead of a
                // tuple. Kill failures are ignored, for example when the process exits between the
                // check and the kill.
                try
                {
                    if (!process.HasExited)
                        process.Kill(entireProcessTree: true);
                }
                catch
                {
                    // Ignore exceptions during kill
                }
            }))
            {
                // Wait for process to exit
                await process.WaitForExitAsync(cancellationToken);

                // Wait for output and error streams to be fully read
                await Task.WhenAll(outputTcs.Task, errorTcs.Task);
            }

            // ExitCode is valid here because the process has exited, and it is read before the
            // using declaration disposes the process.
            return (outputBuilder.ToString(), errorBuilder.ToString(), process.ExitCode);
        }
    }
}
