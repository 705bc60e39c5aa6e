
/*
 * Runs the graphicsw.exe rendering tool found under IpdtRunner.IpdtPath and turns its exit code
 * into the result for one video device. The flow matches the other external-tool checks. Device
 * details are logged, a missing executable ends as an error, and the tool is then run with "-s 15"
 * in background mode or "-s 45" otherwise under the shared cancellation token. Its output is
 * logged, and exit code 0 gives OK, 2 a warning and anything else an error.
 */
namespace ModuleDiagnostic
{
    /// <summary>
    /// Rendering diagnostic class.
    /// </summary>
    public class Rendering : GenericDiagnostic
    {
        /// <summary>
        /// Only read for the device log lines at the start of Run.
        /// </summary>
        private readonly VideoDeviceInfo videoInfo;
        private readonly int processTimeout = -1;

        /// <summary>
        /// Constructor of the Rendering diagnostic class.
        /// </summary>
        /// <param name="info">VideoDeviceInfo containing parameters about the requested video device.</param>
        /// <param name="parentDiagnostic">The parent diagnostic object forwarded to this diagnostic.</param>
        public Rendering(VideoDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            Name = "Rendering";
            DisplayName = "Teste de Renderização";
            Description = "Exercises the GPU device by running OpenGL renderizations";
            // Single step, advanced once after the tool exits.
            Progress.Steps = 1;
            // Without a parent, the display name also serves as the group name.
            Result.SetDiagnosticInfo(parentDiagnostic?.GetName() ?? DisplayName, DisplayName, info.DisplayName);
            videoInfo = info;
        }

        /// <summary>
        /// Start the execution of the diagnostic,
        /// </summary>
        public override void Run()
        {
            Result.Start(LogFile);
            Result.AddMessage("Starting GPU Rendering Diagnostic");
            Result.AddMessage("Card Name: " + videoInfo.VideoCardName);
            Result.AddMessage("Memory Size (Bytes): " + videoInfo.VideoMemory);
            Result.AddMessage("Horizontal Resolution: " + videoInfo.CurrentHorizontalResolution);
            Result.AddMessage("Vertical Resolution: " + videoInfo.CurrentVerticalResolution);
            Result.AddMessage("Refresh Rate: " + videoInfo.CurrentRefreshRate);

            // A cancel that is already pending skips the run and leaves the result unfinished.
            if (IsCancelationRequested()) return;
            try
            {
                // Plain concatenation, so IpdtPath must end with a path separator.
                string processFile = IpdtRunner.IpdtPath + "graphicsw.exe";
                // A missing tool finishes as an error, not as the warning used for exit code 2.
                if (!File.Exists(processFile))
                {
                    Result.AddMessage("Error during 'graphicsw' execution: Intel(R) IPDT Installation not found.");
                    Result.SetFailLogs("Ferramenta de teste de vídeo não encontrada.");
                    Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    return;
                }
                // The value after -s is the test length; background mode shortens it from 45 to
                // 15.
                string test_time = Options.BackgroundMode ? "15" : "45";
                // The tool folder is passed again, and the static token shared by all diagnostics
                // lets a global cancel end this wait.
                ExternalProcessResults processResults = ExternalProcess.Execute(processFile, "-s " + test_time, processTimeout, IpdtRunner.IpdtPath, GenericDiagnostic.CancelationTokenSource.Token);
                // A cancel during the run returns before counting the step or finishing the
                // result.
                if (IsCancelationRequested()) return;
                Progress.CurrentStep+=1;
                if (!String.IsNullOrEmpty(processResults.Output)) { Result.AddMessage(processResults.Output); }
                if (!String.IsNullOrEmpty(processResults.Error)) { Result.AddMessage(processResults.Error); }
                int exitCode = processResults.ExitCode;
                Result.AddExitCode(exitCode);
                DiagnosticResult.ResultCodes resultCode = DiagnosticResult.ResultCodes.DIAG_OK;

                // For example, exit code 0 gives OK, 2 gives a warning, and 3 or -1 gives an
                // error.
                if (exitCode == 2)
                {
                    Result.SetWarningLogs("Ferramenta de teste de vídeo não encontrada.");
                    resultCode = DiagnosticResult.ResultCodes.DIAG_WARNING;
                }
                else if (exitCode != 0)
                {
                    Result.SetFailLogs("Erro identificado ao executar o teste de desempenho.");
                    resultCode = DiagnosticResult.ResultCodes.DIAG_ERROR;
                }
                // The single Finish call on the normal path carries whichever code was chosen
                // above.
                Result.Finish(resultCode);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the file check or the process start, ends the
                // run as an error.
                Result.AddMessage("Error during 'graphicsw' execution: " + ex.Message);
                Result.SetFailLogs("Erro identificado ao executar o teste de renderização gráfica.");
                Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }
        }
    }
}
