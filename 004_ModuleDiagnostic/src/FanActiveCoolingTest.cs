/*
 * Logs a fan's identity fields and its active-cooling flag as a single-step diagnostic, and sets
 * an OK result whatever the flag holds. The constructor builds the name and label from the fan
 * info. Run writes the fields between Result.Start and Result.Finish.
 */
using System;

namespace ModuleDiagnostic
{
    public class FanActiveCoolingTest : GenericDiagnostic
    {
        readonly FanDeviceInfo fanDeviceInfo;

        public FanActiveCoolingTest(FanDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            fanDeviceInfo = info;

            Description = "Status Check:Check the type of the fan.";

            // Set the steps to increase precision of progress bar
            Progress.Steps = 1;
            Name = "FanActiveCoolingTest-" + fanDeviceInfo.FanName;
            // The cooling word only feeds the label; Run reports OK whether the flag is true or
            // false.
            var cooling = fanDeviceInfo.ActiveCooling ? "Ativo" : "Passivo";
            DisplayName = "Teste de resfriamento ativo - (" + (fanDeviceInfo.FanName ?? "N/A") + " " + cooling + ")";
            // The first argument is the parent's name when a parent is given, and otherwise this
            // test's own label, so a standalone test groups under itself.
            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DisplayName);
        }

        public override void Run()
        {
            // The single step is counted before Start, so progress already shows 1 of 1 while the
            // messages are written.
            Progress.CurrentStep++;

            // Starting Test
            Result.Start(LogFile);

            // Starting function
            Result.AddMessage("Starting active cooling Check");
            Result.AddMessage($"Fan: {fanDeviceInfo.Fan}");
            Result.AddMessage("DeviceID: " + fanDeviceInfo.PhysicalName);
            Result.AddMessage("FanName: " + fanDeviceInfo.FanName);
            Result.AddMessage("InstanceName: " + fanDeviceInfo.InstanceName);
            Result.AddMessage($"ActiveCooling: {fanDeviceInfo.ActiveCooling}");

            Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_OK);

            // Finish test
            Result.Finish();
        }
    }
}
