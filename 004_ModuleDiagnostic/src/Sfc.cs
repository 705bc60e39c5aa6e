using System;
using System.Threading;
using System.Threading.Tasks;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Runs the System File Checker over the system volume in verify-only mode, which needs
    /// administrative rights. A nonzero exit code (integrity violations, or a check that could not
    /// run) is reported as DIAG_ERROR.
    /// </summary>
    public class Sfc : GenericDiagnostic
    {
        private readonly StorageDeviceInfo storageInfo;
        private readonly VolumeInfo volumeInfo;
        private readonly string externalCommand = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\sfc";
        /// <summary>
        /// 30 minutes: a full scan of the protected files takes several.
        /// </summary>
        private readonly int processTimeout = 1800000;

        public Sfc(StorageDeviceInfo info, VolumeInfo volume, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            storageInfo = info;
            volumeInfo = volume;
            Description = "System Files: Checks the integrity of the protected operating system files.";

            Progress.Steps = 1;

            Name = "Sfc";
            DisplayName = "Verificação dos Arquivos do Sistema - (" + (volumeInfo.VolumeName ?? "N/A") + ")";

            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DisplayName);
        }

        public override void Run()
        {
            var resultCode = DiagnosticResult.ResultCodes.DIAG_OK;

            Result.Start(LogFile);

            Result.AddMessage("Starting System Files verify");
            Result.AddMessage($"Disk: {storageInfo.Disk}");
            Result.AddMessage("DeviceID: " + storageInfo.PhysicalName);
            Result.AddMessage("VolumeName: " + volumeInfo.VolumeName);
            // Check for admistrative rights
            if (MissingAdmRights()) return;
            // Return if the cancel is requested
            if (IsCancelationRequested()) return;

            try
            {
                // As in ChkDsk: the linked token fires on the timeout or when the polling task
                // sees the diagnostics cancelled.
                using (var globalCancel = new CancellationTokenSource())
                using (var timeoutCts = new CancellationTokenSource(processTimeout))
                using (var linked = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, globalCancel.Token))
                {
                    var testEndedToken = new CancellationTokenSource();
                    _ = Task.Run(() =>
                    {
                        while (!linked.IsCancellationRequested && !testEndedToken.IsCancellationRequested)
                        {
                            if (IsCancelationRequested())
                                globalCancel.Cancel();

                            Thread.Sleep(100);
                        }
                    });

                    // Execute the "sfc" command
                    Task<(string output, string error, int exitCode)> processTask = ExecuteProcessAsync(externalCommand, "/verifyonly", linked.Token);
                    var processResults = processTask.Result;

                    // Return if the cancel is requested
                    if (IsCancelationRequested())
                        return;

                    Progress.CurrentStep++;

                    // sfc writes UTF-16; read as 8-bit text every other byte is NUL, and dropping
                    // them leaves the text.
                    if (!string.IsNullOrWhiteSpace(processResults.output))
                        Result.AddMessage(processResults.output.Replace("\0", ""));
                    if (!string.IsNullOrWhiteSpace(processResults.error))
                        Result.AddMessage(processResults.error.Replace("\0", ""));

                    Result.AddExitCode(processResults.exitCode);
                    testEndedToken.Cancel(); // Will cause the monitoring task to stop

                    if (processResults.exitCode != 0)
                        resultCode = DiagnosticResult.ResultCodes.DIAG_ERROR;
                }
            }
            catch (Exception e)
            {
                // Return if the cancel is requested, this is catching the expected exception when the operation is canceled
                if (IsCancelationRequested())
                    return;

                resultCode = DiagnosticResult.ResultCodes.DIAG_ERROR;
                Result.AddMessage("Error during 'sfc' execution: " + e.Message);
            }

            if (resultCode == DiagnosticResult.ResultCodes.DIAG_ERROR)
            {
                Result.SetFailLogs("Erro identificado na verificação dos arquivos do sistema.");
            }

            // Return if the cancel is requested
            if (IsCancelationRequested())
                return;

            Result.SetResultCode(resultCode);
            Result.Finish();
        }
    }
}
