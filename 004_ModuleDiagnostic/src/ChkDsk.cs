using InfrastructureShared;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Runs chkdsk on the volume name; this requires administrative rights. A nonzero exit code is
    /// reported as DIAG_ERROR.
    /// </summary>
    public class ChkDsk : GenericDiagnostic
    {
        private readonly StorageDeviceInfo storageInfo;
        private readonly VolumeInfo volumeInfo;
        private readonly string externalCommand = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\chkdsk";
        private readonly int processTimeout = -1;

        public ChkDsk(StorageDeviceInfo info, VolumeInfo volume, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            storageInfo = info;
            volumeInfo = volume;
            // This replaces the field default of −1 with 180,000 ms, or 3 minutes, which is used
            // as the CancellationTokenSource timeout.
            processTimeout = 180000;
            Description = "Logical Failures: Checks the file system structure on HDD/SSD for inconsistencies.";

            Progress.Steps = 1;

            Name = "ChkDsk";
            DisplayName = "Verificação de Disco - (" + (volumeInfo.VolumeName ?? "N/A") + ")";

            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DisplayName);
        }

        public override void Run()
        {
            var resultCode = DiagnosticResult.ResultCodes.DIAG_OK;

            Result.Start(LogFile);

            Result.AddMessage("Starting Logical Failures verify");
            Result.AddMessage($"Disk: {storageInfo.Disk}");
            Result.AddMessage("DeviceID: " + storageInfo.PhysicalName);
            Result.AddMessage("VolumeName: " + volumeInfo.VolumeName);
            Result.AddMessage("InstanceName: " + storageInfo.InstanceName);
            Result.AddMessage($"TotalFreeSpace: {volumeInfo.TotalFreeSpace}");
            // Check for admistrative rights
            if (MissingAdmRights()) return;
            // Return if the cancel is requested
            if (IsCancelationRequested()) return;

            // This monitors GenericDiagnostic's global CancelationTokenSource and signals the process
            var testEndedToken = new CancellationTokenSource();
            try
            {
                // The linked token fires on the timeout or on globalCancel. globalCancel is local
                // and is driven by the polling task from the diagnostic's own cancel flag.
                using (var globalCancel = new CancellationTokenSource())
                using (var timeoutCts = new CancellationTokenSource(processTimeout))
                using (var linked = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, globalCancel.Token))
                {
                    // The flag is polled every 100 ms. The loop exits when the linked token fires
                    // or when testEndedToken is cancelled after the results are read or on an error.
                    _ = Task.Run(() =>
                    {
                        while (!linked.IsCancellationRequested && !testEndedToken.IsCancellationRequested)
                        {
                            if (IsCancelationRequested())
                                globalCancel.Cancel();

                            Thread.Sleep(100);
                        }
                    });

                    // Execute the "chkdsk" command
                    Task<(string output, string error, int exitCode)> processTask = ExecuteProcessAsync(externalCommand, volumeInfo.VolumeName, linked.Token);
                    // This blocks until the task completes. If the task faults or is cancelled,
                    // .Result throws an AggregateException, which the catch below handles.
                    var processResults = processTask.Result;

                    // Return if the cancel is requested
                    if (IsCancelationRequested())
                        return;

                    Progress.CurrentStep++;

                    if (!string.IsNullOrWhiteSpace(processResults.output))
                        Result.AddMessage(processResults.output);
                    if (!string.IsNullOrWhiteSpace(processResults.error))
                        Result.AddMessage(processResults.error);

                    Result.AddExitCode(processResults.exitCode);
                    // This stops the polling loop before the using block disposes the token
                    // sources it reads.
                    testEndedToken.Cancel(); // Will cause the monitoring task to stop

                    // Unlike tracert, any nonzero chkdsk exit code is treated as an error.
                    if (processResults.exitCode != 0)
                        resultCode = DiagnosticResult.ResultCodes.DIAG_ERROR;
                }
            }
            catch (Exception e)
            {
                // A failed run stops the polling loop too; its token sources are disposed by now
                // and can no longer end it.
                testEndedToken.Cancel();
                // Return if the cancel is requested, this is catching the expected exception when the operation is canceled
                if (IsCancelationRequested())
                    return;

                resultCode = DiagnosticResult.ResultCodes.DIAG_ERROR;
                Result.AddMessage("Error during 'chkdsk' execution: " + e.Message);
            }

            // Check if the result code is an error
            if (resultCode == DiagnosticResult.ResultCodes.DIAG_ERROR)
            {
                Result.SetFailLogs("Erro identificado durante a verificação do disco.");
            }

            // Return if the cancel is requested
            if (IsCancelationRequested())
                return;

            Result.SetResultCode(resultCode);
            Result.Finish();
        }
    }
}
