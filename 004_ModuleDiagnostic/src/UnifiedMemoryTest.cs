/*
 * Groups memory submodules under one top-level diagnostic. It shares its log file with them, hides
 * their own UI, and aggregates their progress, logs and results. Only submodules selected in
 * Options.Submodules run and count toward progress and logs, while Reset and GetSubModule cover
 * all of them. Run executes the selected ones in order and combines each result into this one
 * through SetFinalResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModuleDiagnostic
{
    public class UnifiedMemoryTest : GenericDiagnostic
    {
        private readonly List<GenericDiagnostic> memoryModules = [];

        public UnifiedMemoryTest(MemoryDeviceInfo memoryInfo)
        {
            Name = "Memória RAM";
            Description = "Realiza uma série de testes rigorosos na memória RAM para garantir que ela esteja livre de erros e operando com eficiência. Aplica padrões de dados (Walking Ones, Walking Zeros, etc.) para validar o comportamento da memória RAM.";
            // Bytes are divided by 1024³ and rounded, so 17,179,869,184 bytes shows as 16 GB.
            DisplayName = $"Total instalado: {Math.Round((float)memoryInfo.TotalPhysical / (1024f * 1024f * 1024f))} GB";

            // GetModuleId derives the id from Name, so Name must already be set here; "Memória
            // RAM" becomes "memória ram".
            LogFile = new(GetModuleId());

            AddModule(new MemoryClusterDiagnostic(memoryInfo, this));

            // Progress.Steps is the total of all submodules' steps; GetProgress totals again only the
            // selected ones.
            foreach (GenericDiagnostic subModule in memoryModules)
            {
                Progress.Steps += subModule.GetProgress().Steps;
            }
        }

        private void AddModule(GenericDiagnostic module)
        {
            // Submodules write to this module's log file, so AddModule must be called after
            // LogFile is assigned.
            module.LogFile = LogFile;
            module.HideUIInterface = true;
            memoryModules.Add(module);
        }

        public override void Run()
        {
            // Each selected submodule runs in turn, and its result is combined into this module's
            // result right after it finishes.
            foreach (var subModule in memoryModules.Where(subModule => Options.CheckOption(Options.Submodules, subModule)))
            {
                subModule.Run();
                SetFinalResult(subModule.GetResult(), Result);
            }
        }

        /// <summary>
        /// The current step and the total are recomputed on every call as the sums of the selected
        /// submodules' steps. Any value stored earlier is overwritten.
        /// </summary>
        public override DiagnosticProgress GetProgress()
        {
            int currentStep = 0;
            int totalSteps = 0;
            foreach (GenericDiagnostic module in memoryModules)
            {
                if (Options.CheckOption(Options.Submodules, module))
                {
                    // Only selected submodules contribute, so deselecting one shrinks both the
                    // current step and the total.
                    currentStep += module.GetProgress().CurrentStep;
                    totalSteps += module.GetProgress().Steps;
                }
            }

            Progress.CurrentStep = currentStep;
            Progress.Steps = totalSteps;

            return Progress;
        }

        public override List<string> GetLogs()
        {
            List<string> logs = ["Module: " + Name];
            foreach (GenericDiagnostic module in memoryModules)
            {
                if (Options.CheckOption(Options.Submodules, module))
                {
                    logs.AddRange(module.GetLogs());
                }                
            }

            return logs;
        }
        public override string GetModuleId()
        {
            // A null Name falls back to "unknown" instead of throwing.
            return Name?.ToLower() ?? "unknown";
        }

        public override List<GenericDiagnostic> GetSubModule()
        {
            return memoryModules;
        }

        public override void Reset()
        {
            base.Reset();

            foreach (GenericDiagnostic module in memoryModules)
            {
                module.Reset();
            }
        }

        public override string GetIconPath()
        {
            return base.GetIconPath("memory");
        }
    }
}
