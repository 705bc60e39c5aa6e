/*
 * Reads the health status that the Windows storage provider reports for one physical disk and
 * turns it into one result. Run logs the disk and stops if the run is cancelled. It then queries
 * MSFT_PhysicalDisk by DeviceId, logs the disk's name and raw status, and switches on the numeric
 * value. A WMI failure fails the check. Unlike the S.M.A.R.T. check, no administrative-rights
 * check comes before the query.
 */
using System.Management;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Health of an NVMe drive, which does not answer the S.M.A.R.T. failure-prediction class: the
    /// HealthStatus that Windows' storage provider (root\Microsoft\Windows\Storage MSFT_PhysicalDisk)
    /// reports for the disk number. 0 Healthy passes, 1 Warning warns, 2 Unhealthy fails; any other
    /// value, or no such disk, is a warning.
    /// </summary>
    public class SmartNVMe : GenericDiagnostic
    {
        private readonly StorageDeviceInfo storageInfo;

        public SmartNVMe(StorageDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            storageInfo = info;
            Description = "Drive Health: Checks the health status reported for the NVMe drive.";
            Progress.Steps = 1;
            Name = "SmartNVMe";
            DisplayName = "Saúde do Disco - NVMe";
            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DisplayName);
        }

        public override void Run()
        {
            Result.Start(LogFile);
            Result.AddMessage("Starting NVMe health check");
            Result.AddMessage($"Disk: {storageInfo.Disk}");
            Result.AddMessage("InstanceName: " + storageInfo.InstanceName);
            // Cancellation is the only check before the query. Returning here skips both
            // Progress.CurrentStep++ and Result.Finish.
            if (IsCancelationRequested()) return;

            try
            {
                using ManagementObjectSearcher searcher = new(@"root\Microsoft\Windows\Storage",
                    $"SELECT FriendlyName, HealthStatus FROM MSFT_PhysicalDisk WHERE DeviceId = \"{storageInfo.Disk}\"");
                // The query compares MSFT_PhysicalDisk's string DeviceId with storageInfo.Disk
                // exactly as given. When no disk matches, FirstOrDefault yields null.
                ManagementBaseObject? disk = searcher.Get().Cast<ManagementBaseObject>().FirstOrDefault();
                // The null-conditionals keep a missing disk from throwing: healthStatus and
                // FriendlyName become null, and the log line shows them empty.
                object? healthStatus = disk?["HealthStatus"];
                Result.AddMessage($"Disk: {disk?["FriendlyName"]}, HealthStatus: {healthStatus}");

                // A null status maps to -1 and falls into the default case as a warning.
                // HealthStatus is a WMI uint16 that Convert.ToInt32 widens. For example, 2 reaches
                // the Unhealthy case and fails the check, while 5 (Unknown) goes to default.
                switch (healthStatus == null ? -1 : Convert.ToInt32(healthStatus))
                {
                    case 0:
                        Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_OK);
                        break;
                    case 1:
                        Result.SetWarningLogs("O disco informa um alerta de saúde.");
                        Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
                        break;
                    case 2:
                        Result.SetFailLogs("O disco informa que não está saudável.");
                        Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
                        break;
                    // This case covers -1 (no disk or no value) and every unlisted code. It writes
                    // only a warning log, never a fail log.
                    default:
                        Result.SetWarningLogs("O disco não informa a sua saúde.");
                        Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
                        break;
                }
            }
            catch (ManagementException e)
            {
                // A WMI error, such as the storage namespace being absent, fails the check. Other
                // exception types are not caught here.
                Result.AddMessage("Error during NVMe health query: " + e.Message);
                Result.SetFailLogs("Erro identificado ao verificar a saúde do disco.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }

            // This line runs after every switch case and after the catch.
            Progress.CurrentStep++;
            Result.Finish();
        }
    }
}
