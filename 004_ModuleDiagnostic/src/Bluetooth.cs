/*
 * Runs a single-step check on one Bluetooth adapter found by a scan. The constructor names the
 * module after the adapter and opens its own log. Run writes the adapter's details to that log,
 * then maps the reported status to a result code and finishes.
 */
namespace ModuleDiagnostic
{
    /// <summary>
    /// Checks the status Windows reports for the Bluetooth adapter: OK passes, Degraded is a
    /// warning, Error fails. The scan's placeholder for a machine without an adapter, and any
    /// unknown status, give a warning.
    /// </summary>
    public class Bluetooth : GenericDiagnostic
    {
        private readonly BluetoothDeviceInfo BluetoothInfo;

        public Bluetooth(BluetoothDeviceInfo bluetoothInfo)
        {
            Name = "Bluetooth";
            Description = "Verifica o estado do adaptador Bluetooth informado pelo sistema.";
            BluetoothInfo = bluetoothInfo;
            // Name may be empty, and then Caption is shown instead.
            DisplayName = string.IsNullOrEmpty(bluetoothInfo.Name) ? bluetoothInfo.Caption : bluetoothInfo.Name;
            Progress.Steps = 1;
            LogFile = new DiagnosticLog(GetModuleId());
            Result.SetDiagnosticInfo(Name, DisplayName, bluetoothInfo.PNPDeviceID);
        }

        public override void Run()
        {
            Result.Start(LogFile);
            Result.AddMessage("Starting Bluetooth Status Check");
            Result.AddMessage("DeviceID: " + BluetoothInfo.PNPDeviceID);
            Result.AddMessage("Caption: " + BluetoothInfo.Caption);
            Result.AddMessage("Manufacturer: " + BluetoothInfo.Manufacturer);
            Result.AddMessage("Service: " + BluetoothInfo.Service);
            Result.AddMessage("Status: " + BluetoothInfo.Status);
            // Returning here leaves the result unfinished and the step uncounted.
            if (IsCancelationRequested()) return;

            switch (BluetoothInfo.Status)
            {
                case BluetoothDeviceInfo.EDeviceStatus.Ok:
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_OK);
                    break;
                case BluetoothDeviceInfo.EDeviceStatus.Degraded:
                    Result.SetWarningLogs("O adaptador Bluetooth está funcionando com problemas.");
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
                    break;
                case BluetoothDeviceInfo.EDeviceStatus.Error:
                    Result.SetFailLogs("Erro identificado no adaptador Bluetooth.");
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    break;
                // Unknown lands here, and so does the scan's placeholder for a machine without an
                // adapter.
                default:
                    Result.SetWarningLogs("Não foi possível verificar o adaptador Bluetooth.");
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
                    break;
            }

            // The single step is counted before Finish, so progress reads 1 of 1 once the result
            // is written.
            Progress.CurrentStep++;
            Result.Finish();
        }

        public override string GetModuleId()
        {
            // Lowercased Name, "bluetooth", which also names the log created in the constructor.
            return Name?.ToLower() ?? "unknown";
        }

        public override string GetIconPath()
        {
            return base.GetIconPath("bluetooth");
        }
    }
}
