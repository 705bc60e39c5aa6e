/*
 * Composite wired-network diagnostic that owns gathering, ping and trace route submodules, all
 * writing to one log file. Run executes the submodules selected in Options in their insertion
 * order and passes each one's result to SetFinalResult with this object's Result. GetProgress and
 * GetLogs cover only the selected submodules, while Reset reaches all of them. GetModuleId turns
 * the module and adapter names into a file-name-safe id.
 */
using InfrastructureShared;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ModuleDiagnostic
{
    public class Wired : GenericDiagnostic
    {
        private readonly NetworkDeviceInfo WiredInfo;
        private readonly List<GenericDiagnostic> wiredModules = new List<GenericDiagnostic>();

        public Wired(NetworkDeviceInfo wiredInfo)
        {
            Name = "Rede com Fio";
            Description = "Verifica a conectividade de rede via cabo, avaliando a integridade e a estabilidade da conexão, além de diagnosticar possíveis problemas de rede que possam afetar o desempenho da comunicação.";
            WiredInfo = wiredInfo;
            DisplayName = wiredInfo.DisplayName;

            // GetModuleId reads both Name and WiredInfo.Name, so both are assigned before this log
            // is created.
            LogFile = new DiagnosticLog(GetModuleId());

            // Passing this as the parent makes each submodule use this diagnostic's name as its
            // group name.
            AddModule(new GatheringDiagnostic(wiredInfo, this));
            AddModule(new PingDiagnostic(wiredInfo, this));
            AddModule(new TraceRouteDiagnostic(wiredInfo, this));

            // Steps totals every submodule; GetProgress totals again only the submodules selected
            // in Options.
            int totalSteps = 0;
            foreach (GenericDiagnostic module in wiredModules)
            {
                // TraceRouteDiagnostic contributes 1 to this total.
                totalSteps += module.GetProgress().Steps;
            }

            Progress.Steps = totalSteps;
        }

        /// <summary>
        /// Adds a module to the list of submodules.
        /// </summary>
        private void AddModule(GenericDiagnostic module)
        {
            module.LogFile = LogFile;
            wiredModules.Add(module);
        }

        /// <summary>
        /// Executes the wired network diagnostic and logs the results.
        /// </summary>
        public override void Run()
        {
            foreach (GenericDiagnostic subModule in wiredModules.Where(subModule => Options.CheckOption(Options.Submodules, subModule)))
            {
                subModule.Run();
                SetFinalResult(subModule.GetResult(), Result);
            }
        }

        public override DiagnosticProgress GetProgress()
        {
            // Calculate the current sum of all submodules current progress
            int currentStep = 0;
            int totalSteps = 0;
            // Recomputes both totals on every call, so changing the selection in Options changes
            // the reported Steps too.
            foreach (GenericDiagnostic module in wiredModules.Where(module => Options.CheckOption(Options.Submodules, module)))
            {
                currentStep += module.GetProgress().CurrentStep;
                totalSteps += module.GetProgress().Steps;
            }

            Progress.CurrentStep = currentStep;
            Progress.Steps = totalSteps;

            return Progress;
        }

        /// <summary>
        /// Retrieves the logs generated during the wired network diagnostic.
        /// </summary>
        /// <returns>A list of log entries.</returns>
        public override List<string> GetLogs()
        {
            List<string> logs = new List<string>();
            // Logs are concatenated in submodule order; unselected submodules contribute nothing.
            foreach (GenericDiagnostic subModule in wiredModules.Where(module => Options.CheckOption(Options.Submodules, module)))
            {
                logs.AddRange(subModule.GetLogs());
            }

            return logs;
        }

        public override string GetModuleId()
        {
            // Name falls back to "unknown" when null; WiredInfo.Name is used as given.
            string rawName = $"{Name ?? "unknown"}-{WiredInfo.Name}";
            // For example, "Rede com Fio" with an adapter named "Ethernet 2" becomes
            // "rede_com_fio-ethernet_2", and the loop below then strips any characters not allowed
            // in file names.
            string sanitizedName = rawName.ToLower().Trim().Replace(" ", "_");

            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                sanitizedName = sanitizedName.Replace(invalidChar.ToString(), "");
            }

            return sanitizedName;
        }

        public override List<GenericDiagnostic> GetSubModule()
        {
            // Returns the live list, so a caller's changes affect what Run and Reset iterate.
            return wiredModules;
        }

        public override void Reset()
        {
            base.Reset();
            foreach (GenericDiagnostic module in wiredModules)
            {
                module.Reset();
            }
        }

        public override string GetIconPath()
        {
            return GetIconPath("wifi");
        }
    }
}
