/*
 * Acts as a parent diagnostic whose submodules sit in one list and share the parent's log. The
 * constructor creates the log, reads the CPU features and then adds IpdtRunner. Run, GetProgress
 * and GetLogs each walk only the submodules that the options select; Run folds each submodule's
 * result into this module's result.
 */
namespace ModuleDiagnostic
{
    /// <summary>
    /// Groups the processor checks for one CPU: the instruction-set and cache stress run by
    /// IpdtRunner, gated by the features CPUID reports.
    /// </summary>
    public class Cpu : GenericDiagnostic
    {
        private readonly CpuDeviceInfo CpuInfo;
        private readonly List<GenericDiagnostic> cpuModules = [];

        public Cpu(CpuDeviceInfo cpuInfo)
        {
            Name = "Processador";
            Description = "Testa o processador executando cargas de estresse nos conjuntos de instruções suportados e na memória cache.";
            DisplayName = cpuInfo.DisplayName;
            CpuInfo = cpuInfo;
            // The log must exist before AddModule, which hands this same instance to the
            // submodule.
            LogFile = new DiagnosticLog(GetModuleId());

            try
            {
                // Read once here and kept on the CpuDeviceInfo that IpdtRunner receives.
                CpuInfo.SupportedFeatures = CpuFeatureDetection.GetCpuFeatures();
            }
            catch (PlatformNotSupportedException ex)
            {
                // SupportedFeatures stays null, and IpdtRunner then ends at once with an error.
                Result.AddMessage("An exception occurred while fetching the CPU features: " + ex.Message);
            }

            AddModule(new IpdtRunner(CpuInfo, this));

            // Totals steps over all submodules; GetProgress later recounts over only the selected
            // ones.
            foreach (GenericDiagnostic module in cpuModules)
                Progress.Steps += module.GetProgress().Steps;
        }

        private void AddModule(GenericDiagnostic module)
        {
            module.LogFile = LogFile;
            cpuModules.Add(module);
        }

        public override void Run()
        {
            // Submodules run one after another on the calling thread, and each receives the
            // parent's options before it runs.
            foreach (GenericDiagnostic subModule in cpuModules.Where(subModule => Options.CheckOption(Options.Submodules, subModule)))
            {
                subModule.SetOptions(Options);
                subModule.Run();
                // Each submodule's result is merged into this module's Result right after it runs.
                SetFinalResult(subModule.GetResult(), Result);
            }
        }

        public override DiagnosticProgress GetProgress()
        {
            int progress = 0;
            int steps = 0;
            // Recomputed on every call, so a changed selection shows at once, e.g. a single
            // selected submodule at 2 of 5 steps gives 2 of 5.
            foreach (GenericDiagnostic module in cpuModules.Where(module => Options.CheckOption(Options.Submodules, module)))
            {
                progress += module.GetProgress().CurrentStep;
                steps += module.GetProgress().Steps;
            }
            Progress.CurrentStep = progress;
            Progress.Steps = steps;
            return Progress;
        }

        public override List<string> GetLogs()
        {
            List<string> logs = [];
            foreach (GenericDiagnostic module in cpuModules.Where(module => Options.CheckOption(Options.Submodules, module)))
                logs.AddRange(module.GetLogs());
            return logs;
        }

        public override string GetModuleId()
        {
            // Lowercased Name, "processador".
            return Name?.ToLower() ?? "unknown";
        }

        public override List<GenericDiagnostic> GetSubModule()
        {
            // Returns the list itself, so callers see and can change the submodules.
            return cpuModules;
        }

        public override void Reset()
        {
            base.Reset();
            // Resets every submodule, whether selected or not.
            foreach (GenericDiagnostic module in cpuModules)
                module.Reset();
        }

        public override string GetIconPath()
        {
            return base.GetIconPath("developer_board");
        }
    }
}
