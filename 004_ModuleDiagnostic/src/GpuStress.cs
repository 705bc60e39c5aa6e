
/*
 * Runs the gpustressw.exe tool found under IpdtRunner.IpdtPath and maps its exit code onto the
 * diagnostic result for one video device. Run logs the device details and checks that the
 * executable exists. It then starts the tool with "-s 15" in background mode or "-s 45" otherwise,
 * waits under the shared cancellation token, and logs the tool's output and exit code. Exit code 0
 * gives OK, 2 a warning and any other value an error, and exceptions are reported as errors.
 */
namespace ModuleDiagnostic
{
    /// <summary>
    /// GpuStress diagnostic class.
    /// </summary>
    public class GpuStress : GenericDiagnostic
    {
        /// <summary>
        /// Only read for the device log lines at the start of Run.
        /// </summary>
        private readonly VideoDeviceInfo videoInfo;
        private readonly int processTimeout = -1;

        /// <summary>
        /// Constructor of the GpuStress diagnostic class.
        /// </summary>
        /// <param name="info">VideoDeviceInfo containing parameters about the requested video device.</param>
        /// <param name="parentDiagnostic">The parent diagnostic object forwarded to this diagnostic.</param>
        public GpuStress(VideoDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            Name = "GPU Stress Test";
            DisplayName = "Teste de Estresse da GPU";
            Description = "Adds mathematical load to the GPU device by running N-body simulation.";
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
            Result.AddMessage("Starting GPU Stress Test Diagnostic");
            Result.AddMessage("Card Name: " + videoInfo.VideoCardName);
            Result.AddMessage("Memory Size (Bytes): " + videoInfo.VideoMemory);
            Result.AddMessage("Horizontal Resolution: " + videoInfo.CurrentHorizontalResolution);
            Result.AddMessage("Vertical Resolution: " + videoInfo.CurrentVerticalResolution);
            Result.AddMessage("Refresh Rate: " + videoInfo.CurrentRefreshRate);

            // A cancel that is already pending skips the whole run without finishing the result.
            if (IsCancelationRequested()) return;
            try
            {
                // Plain concatenation, so IpdtPath must end with a path separator.
                string processFile = IpdtRunner.IpdtPath + "gpustressw.exe";
                // A missing tool finishes the run as an error, while exit code 2 from the tool
                // only gives a warning.
                if (!File.Exists(processFile))
                {
                    Result.AddMessage("Error during 'gpustressw' execution: Intel(R) IPDT Installation not found.");
                    Result.SetFailLogs("Ferramenta de teste de vídeo não encontrada.");
                    Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    return;
                }

                // The value after -s is the test length; background mode shortens it from 45 to
                // 15.
                string test_time = Options.BackgroundMode ? "15" : "45";
                // The tool folder is passed again, and the token is the static one shared by all
                // diagnostics, so a global cancel reaches this wait.
                ExternalProcessResults processResults = ExternalProcess.Execute(processFile, "-s " + test_time, processTimeout, IpdtRunner.IpdtPath, GenericDiagnostic.CancelationTokenSource.Token);
                // A run cancelled during the tool's execution returns without counting the step or
                // finishing the result.
                if (IsCancelationRequested()) return;
                Progress.CurrentStep += 1;
                if (!String.IsNullOrEmpty(processResults.Output)) { Result.AddMessage(processResults.Output); }
                if (!String.IsNullOrEmpty(processResults.Error)) { Result.AddMessage(processResults.Error); }
                int exitCode = processResults.ExitCode;
                Result.AddExitCode(exitCode);
                DiagnosticResult.ResultCodes resultCode = DiagnosticResult.ResultCodes.DIAG_OK;

                // For example, exit code 0 gives OK, 2 gives a warning, and 1 or -1 gives an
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
                // Any exception, including one from the existence check or the process start, ends
                // the run as an error.
                Result.AddMessage("Error during 'gpustressw' execution: " + ex.Message);
                Result.SetFailLogs("Erro identificado ao executar teste de vídeo.");
                Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }
        }
    }
}
