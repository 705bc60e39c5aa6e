/*
 * Groups the battery checks under one parent module. Its constructor creates a single log, hands
 * it to each sub-module as it is added and sums their step counts. Run executes only the
 * sub-modules enabled in Options.Submodules and folds each result into this module's result
 * through SetFinalResult. GetProgress and GetLogs aggregate the same enabled subset.
 */
using System.Management;

namespace ModuleDiagnostic
{
    public class Battery : GenericDiagnostic
    {
        private readonly BatteryDeviceInfo BatteryInfo;
        private readonly List<GenericDiagnostic> batteryModules = [];

        public Battery(BatteryDeviceInfo batteryInfo)
        {
            Name = "Bateria";
            Description = "Realiza testes detalhados na bateria, incluindo teste de saúde e status atual da bateria.";
            DisplayName = "Bateria";
            BatteryInfo = batteryInfo;
            // Name must be set first because the log is created from the module id, which comes
            // from Name. The log must exist before AddModule, which copies the reference into each
            // sub-module.
            LogFile = new DiagnosticLog(GetModuleId());

            AddModule(new BatteryDiagnostic(batteryInfo, this));

            // Computed from every sub-module; GetProgress counts again only the enabled ones.
            Progress.Steps = batteryModules.Sum(module => module.GetProgress().Steps);
        }

        private void AddModule(GenericDiagnostic module)
        {
            module.LogFile = LogFile;
            batteryModules.Add(module);
        }

        public override void Run()
        {
            foreach (var subModule in batteryModules.Where(subModule => Options.CheckOption(Options.Submodules, subModule)))
            {
                subModule.Run();
                SetFinalResult(subModule.GetResult(), Result);
            }
        }

        public override DiagnosticProgress GetProgress()
        {
            int currentStep = 0;
            int totalSteps = 0;
            foreach (var module in batteryModules.Where(module => Options.CheckOption(Options.Submodules, module)))
            {
                currentStep += module.GetProgress().CurrentStep;
                // Totals are recomputed on every call, so enabling or disabling a sub-module
                // changes Steps as well as CurrentStep.
                totalSteps += module.GetProgress().Steps;
            }

            Progress.CurrentStep = currentStep;
            Progress.Steps = totalSteps;
            return Progress;
        }

        public override List<string> GetLogs()
        {
            List<string> logs = [];

            foreach (var module in batteryModules.Where(m => Options.CheckOption(Options.Submodules, m)))
            {
                logs.AddRange(module.GetLogs());
            }

            return logs;
        }

        public override string GetModuleId()
        {
            // For the Name set in the constructor this yields "bateria"; a null Name falls back to
            // "unknown".
            var moduleId = Name?.ToLower() ?? "unknown";
            return moduleId;
        }

        public override List<GenericDiagnostic> GetSubModule()
        {
            return batteryModules;
        }

        public BatteryDeviceInfo GetBatteryDeviceInfo()
        {
            return BatteryInfo;
        }

        public override void Reset()
        {
            base.Reset();

            foreach (var module in batteryModules)
            {
                module.Reset();
            }
        }

        public override string GetIconPath()
        {
            return base.GetIconPath("battery");
        }
    }
}
