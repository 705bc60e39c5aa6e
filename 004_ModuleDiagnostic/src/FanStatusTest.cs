/*
 * Classifies a fan by its status string. Text containing "OK" passes, text containing "Unknown"
 * fails as an undetected fan, and anything else is thrown as an exception that the catch block
 * turns into a generic error. Like the other fan tests, it has one progress step, logs the fan's
 * identity after classifying, and closes the result with Finish.
 */
using System;

namespace ModuleDiagnostic
{
    public class FanStatusTest : GenericDiagnostic
    {
        readonly FanDeviceInfo fanDeviceInfo;

        public FanStatusTest(FanDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            fanDeviceInfo = info;

            Description = "Status Check:Check the current working status os the fan.";

            // Set the steps to increase precision of progress bar
            Progress.Steps = 1;
            Name = "FanStatusTest-" + fanDeviceInfo.FanName;
            DisplayName = "Teste de Status - (" + (fanDeviceInfo.FanName ?? "N/A") + " " + fanDeviceInfo.Status + ")";
            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DisplayName);
        }

        public override void Run()
        {
            // Starting Test
            Result.Start(LogFile);

            // Starting function
            Result.AddMessage("Starting Status Check");

            try
            {
                Progress.CurrentStep++;
                // Contains is an ordinal, case-sensitive substring match, and "OK" is tested
                // first, so a status holding both words counts as OK. A null Status throws here
                // and ends in the catch as an error.
                if (fanDeviceInfo.Status.Contains("OK"))
                {
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_OK);
                }
                else if (fanDeviceInfo.Status.Contains("Unknown"))
                {
                    Result.AddMessage("Fan not implemented by BIOS and motherboard.");
                    Result.SetFailLogs("O sistema não detectou o ventilador.");
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
                }
                else
                {
                    // Throwing sends every other status through the catch. It then gets the same
                    // error code and user text as unexpected failures, with the status carried in
                    // the exception message.
                    throw new Exception("Fan Status error: " + fanDeviceInfo.Status);
                }
            }
            catch (Exception e)
            {
                Result.AddMessage("Error during 'FanStatusTest' execution: " + e.Message);
                Result.SetFailLogs("Erro identificado ao testar o ventilador.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }

            Result.AddMessage($"Fan: {fanDeviceInfo.Fan}");
            Result.AddMessage("DeviceID: " + fanDeviceInfo.PhysicalName);
            Result.AddMessage("FanName: " + fanDeviceInfo.FanName);
            Result.AddMessage("InstanceName: " + fanDeviceInfo.InstanceName);
            Result.AddMessage("Status: " + fanDeviceInfo.Status);

            // Finish test
            Result.Finish();
        }
    }
}
