/*
 * Maps a fan's reported availability code to an OK, warning or error result. Each non-OK case
 * writes an English message to the log and sets a Portuguese text for the user. The constructor
 * fixes the name, the label and a single progress step. Run opens the result, classifies the code
 * in a switch, appends the fan's identity fields whatever branch was taken, then finishes. An
 * exception raised while classifying becomes an error result rather than leaving Run.
 */
using System;

namespace ModuleDiagnostic
{
    public class FanAvailabilityTest : GenericDiagnostic
    {
        readonly FanDeviceInfo fanDeviceInfo;

        public FanAvailabilityTest(FanDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            fanDeviceInfo = info;

            Description = "Availability Check: Performs a check up on the availability of the fan.";

            // Set the steps to increase precision of progress bar
            Progress.Steps = 1;
            // Unlike the label below, the name does not replace a null FanName with N/A.
            Name = "FanAvailabilityTest-" + fanDeviceInfo.FanName;
            DisplayName = "Teste de Disponibilidade - (" + (fanDeviceInfo.FanName ?? "N/A") + " " + fanDeviceInfo.Availability.ToString() + ")";
            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DisplayName);
        }

        public override void Run()
        {
            // Starting Test
            Result.Start(LogFile);

            // Starting function
            Result.AddMessage("Starting Availability Check");

            try
            {
                Progress.CurrentStep++;
                // Idle, powered-off, not-installed and power-save states all count as OK. Only
                // Unknown, Warning, PowerSaveUnknown and InstallError warn; only NotInitialized also
                // warns; only OffLine and Degraded fail. A code not listed in any case leaves the
                // result code unchanged.
                switch (fanDeviceInfo.Availability)
                {
                    case FanDeviceInfo.FanAvailabilityCode.Running:
                    case FanDeviceInfo.FanAvailabilityCode.InTest:
                    case FanDeviceInfo.FanAvailabilityCode.NotApplicable:
                    case FanDeviceInfo.FanAvailabilityCode.PowerOff:
                    case FanDeviceInfo.FanAvailabilityCode.OffDuty:
                    case FanDeviceInfo.FanAvailabilityCode.NotInstalled:
                    case FanDeviceInfo.FanAvailabilityCode.PowerSaveLowPowerMode:
                    case FanDeviceInfo.FanAvailabilityCode.PowerSaveStandby:
                    case FanDeviceInfo.FanAvailabilityCode.PowerCycle:
                    case FanDeviceInfo.FanAvailabilityCode.PowerSaveWarning:
                        Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_OK);
                        break;
                    case FanDeviceInfo.FanAvailabilityCode.Unknown:
                    case FanDeviceInfo.FanAvailabilityCode.Warning:
                    case FanDeviceInfo.FanAvailabilityCode.PowerSaveUnknown:
                    case FanDeviceInfo.FanAvailabilityCode.InstallError:
                        // The four codes in this group share one message, and it names the actual
                        // code, so the log still tells them apart.
                        Result.AddMessage("Warning during 'FanAvailabilityTest' execution: Fan Availability is " + fanDeviceInfo.Availability.ToString());
                        Result.SetWarningLogs("O sistema não detectou o ventilador.");
                        Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
                        break;
                    // NotInitialized gets its own log message and user text, although its result
                    // code is the same warning as the group above.
                    case FanDeviceInfo.FanAvailabilityCode.NotInitialized:
                        Result.AddMessage("Warning during 'FanAvailabilityTest' execution: Fan Availability is not initialized");
                        Result.SetWarningLogs("O sistema não inicializou o ventilador.");
                        Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
                        break;
                    // Only OffLine and Degraded mark the fan as failed.
                    case FanDeviceInfo.FanAvailabilityCode.OffLine:
                        Result.AddMessage("Error during 'FanAvailabilityTest' execution: Fan Availability is offline");
                        Result.SetFailLogs("O ventilador não está funcionando.");
                        Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
                        break;
                    case FanDeviceInfo.FanAvailabilityCode.Degraded:
                        Result.AddMessage("Error during 'FanAvailabilityTest' execution: Fan Availability is degraded");
                        Result.SetFailLogs("O ventilador está apresentando baixo desempenho.");
                        Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception raised inside the try replaces whatever code was set so far with
                // an error.
                Result.AddMessage("Error during 'FanTest' execution: " + e.Message);
                Result.SetFailLogs("Erro identificado ao testar o ventilador.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }

            // These identity fields are logged after the try block, so they appear in every
            // outcome. A throw from one of these reads is not caught here.
            Result.AddMessage($"Fan: {fanDeviceInfo.Fan}");
            Result.AddMessage("DeviceID: " + fanDeviceInfo.PhysicalName);
            Result.AddMessage("FanName: " + fanDeviceInfo.FanName);
            Result.AddMessage("InstanceName: " + fanDeviceInfo.InstanceName);
            Result.AddMessage($"Availability: {fanDeviceInfo.Availability}");

            // Finish test
            Result.Finish();
        }
    }
}
