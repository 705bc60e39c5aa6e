/*
 * Groups the status, availability and active cooling tests for one fan under a single diagnostic
 * that shares one log. Run, GetProgress and GetLogs cover only the children enabled through
 * Options.Submodules, while the constructor's step total and Reset cover all three. After each
 * child runs, its result is folded into this diagnostic's result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModuleDiagnostic
{
    public class Fan : GenericDiagnostic
    {
        private readonly FanDeviceInfo fanDeviceInfo;
        /// <summary>
        /// Holds the children in the order status, availability, active cooling, and Run follows
        /// that order.
        /// </summary>
        private readonly List<GenericDiagnostic> fanModules = new();

        public Fan(FanDeviceInfo fanDeviceInfo)
        {
            if (fanDeviceInfo == null)
            {
                throw new ArgumentNullException(nameof(fanDeviceInfo), "Fan device information cannot be null.");
            }

            Name = "Ventilador";
            Description = "Examina a integridade e a performance dos dissollelors de resfriamento, como ventiladores de cooler, realizando testes de confiabilidade de performance e desempenho.";
            DisplayName = $"{fanDeviceInfo.DisplayName} {fanDeviceInfo.Fan}";
            this.fanDeviceInfo = fanDeviceInfo;
            // Must come after Name and fanDeviceInfo are set, because GetModuleId reads both to
            // build the log's identifier.
            LogFile = new DiagnosticLog(GetModuleId());

            AddFanDiagnostic();

            // Calculando o progresso
            int totalSteps = 0;

            // Runs after AddFanDiagnostic so Steps covers all three tests; GetProgress counts again
            // only the tests enabled through Options.
            foreach (var module in fanModules)
            {
                totalSteps += module.GetProgress().Steps;
            }

            Progress.Steps = totalSteps;
        }

        private void AddFanDiagnostic()
        {
            AddModule(new FanStatusTest(fanDeviceInfo, this));
            AddModule(new FanAvailabilityTest(fanDeviceInfo, this));
            AddModule(new FanActiveCoolingTest(fanDeviceInfo, this));
        }

        private void AddModule(GenericDiagnostic module)
        {
            // Each child writes to this diagnostic's log file.
            module.LogFile = LogFile;
            fanModules.Add(module);
        }

        public override void Run()
        {
            foreach (GenericDiagnostic module in fanModules.Where(module => Options.CheckOption(Options.Submodules, module)))
            {
                module.Run();
                // Folds each child's result into this diagnostic's Result right after that child
                // finishes.
                SetFinalResult(module.GetResult(), Result);
            }
        }

        public override DiagnosticProgress GetProgress()
        {
            int currentStep = 0;
            int totalSteps = 0;
            foreach (GenericDiagnostic module in fanModules.Where(module => Options.CheckOption(Options.Submodules, module)))
            {
                // Progress is the sum across enabled children, recomputed on every call.
                currentStep += module.GetProgress().CurrentStep;
                totalSteps += module.GetProgress().Steps;
            }

            Progress.CurrentStep = currentStep;
            Progress.Steps = totalSteps;
            return Progress;
        }

        public override List<string> GetLogs()
        {
            List<string> logs = new();
            foreach (GenericDiagnostic module in fanModules.Where(module => Options.CheckOption(Options.Submodules, module)))
            {
                logs.AddRange(module.GetLogs());
            }
            return logs;
        }

        public override string GetModuleId()
        {
            string name = Name?.ToLower() ?? "unknown";
            uint? fanNumber = fanDeviceInfo?.Fan;
            // With Name "Ventilador" and Fan 2, this gives "ventilador-drive2"; with no device
            // number, the suffix after drive is empty.
            string finalName = $"{name}-drive{fanNumber}";
            return finalName;
        }
    
        public override List<GenericDiagnostic> GetSubModule() => fanModules;
        
        public override void Reset()
        {
            base.Reset();
            // Resets every child, including those disabled through Options.
            foreach (GenericDiagnostic module in fanModules)
            {
                module.Reset();
            }
        }

        public override string GetIconPath()
        {
            return base.GetIconPath("fan");
        }
    }
}
