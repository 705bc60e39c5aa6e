/*
 * Reads the drive's failure prediction from WMI and turns it into one result for the disk. Run
 * logs the disk, then returns before querying when rights are missing or the run is cancelled.
 * Otherwise it takes the first MSStorageDriver_FailurePredictStatus instance whose name starts
 * with the disk's InstanceName and maps the outcome: no match gives a warning, a predicted failure
 * gives an error, and anything else is OK. A WMI query failure is also an error.
 */
using System.Management;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Reads the drive's S.M.A.R.T. failure prediction (root\WMI MSStorageDriver_FailurePredictStatus,
    /// which needs administrative rights) for the instance whose name starts with the disk's
    /// PNPDeviceID. A predicted failure is DIAG_ERROR; a drive that reports no prediction is a
    /// warning.
    /// </summary>
    public class Smart : GenericDiagnostic
    {
        private readonly StorageDeviceInfo storageInfo;

        public Smart(StorageDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            storageInfo = info;
            Description = "Drive Health: Checks the failure prediction reported by the drive (S.M.A.R.T.).";
            Progress.Steps = 1;
            Name = "Smart";
            DisplayName = "Saúde do Disco - S.M.A.R.T.";
            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DisplayName);
        }

        public override void Run()
        {
            Result.Start(LogFile);
            Result.AddMessage("Starting S.M.A.R.T. failure prediction check");
            Result.AddMessage($"Disk: {storageInfo.Disk}");
            Result.AddMessage("InstanceName: " + storageInfo.InstanceName);
            // Both early returns leave before Progress.CurrentStep++ and Result.Finish, so neither
            // runs on these paths.
            if (MissingAdmRights()) return;
            if (IsCancelationRequested()) return;

            try
            {
                using ManagementObjectSearcher searcher = new(@"root\WMI", "SELECT InstanceName, PredictFailure, Reason FROM MSStorageDriver_FailurePredictStatus");
                // The match is a case-insensitive prefix, not equality, because the WMI
                // InstanceName carries an instance suffix after the device path.
                // storageInfo.InstanceName must not be null: StartsWith throws
                // ArgumentNullException on null, and only ManagementException is caught below.
                ManagementBaseObject? status = searcher.Get().Cast<ManagementBaseObject>().FirstOrDefault(drive =>
                    drive["InstanceName"]?.ToString()?.StartsWith(storageInfo.InstanceName, StringComparison.OrdinalIgnoreCase) == true);

                // No matching instance, whether the drive does not answer the class or WMI lists
                // none, is reported as a warning rather than an error.
                if (status == null)
                {
                    Result.AddMessage("The drive reports no failure prediction.");
                    Result.SetWarningLogs("O disco não informa a sua saúde (S.M.A.R.T.).");
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
                }
                else if (status["PredictFailure"] is true)
                {
                    Result.AddMessage($"Failure predicted, reason: {status["Reason"]}");
                    Result.SetFailLogs("O disco indica uma falha iminente (S.M.A.R.T.).");
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
                }
                else
                {
                    // This branch is reached when PredictFailure is false, null or not a bool,
                    // because "is true" matches only a boxed true.
                    Result.AddMessage("No failure predicted.");
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_OK);
                }
            }
            catch (ManagementException e)
            {
                // Only ManagementException is handled here, for example a class the namespace does
                // not provide. Any other exception type propagates and skips Finish.
                Result.AddMessage("Error during S.M.A.R.T. query: " + e.Message);
                Result.SetFailLogs("Erro identificado ao verificar a saúde do disco.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }

            // Every path that gets this far advances the single step, whether the result is OK,
            // warning or error.
            Progress.CurrentStep++;
            Result.Finish();
        }
    }
}
