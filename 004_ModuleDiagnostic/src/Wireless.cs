/*
 * Composite wireless-network diagnostic that owns gathering, ping, trace route and signal-strength
 * submodules, all writing to one log file. Run executes those selected in Options in insertion
 * order and passes each one's result to SetFinalResult with this object's Result. GetProgress and
 * GetLogs are limited to the selected submodules, while Reset reaches all four. GetModuleId builds
 * a file-name-safe id from the module and adapter names.
 */
using InfrastructureShared;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ModuleDiagnostic
{
    public class Wireless : GenericDiagnostic
    {
        /// <summary>
        /// Protected, unlike the other fields, so derived classes can read the adapter details.
        /// </summary>
        protected readonly NetworkDeviceInfo WirelessInfo;
        private readonly List<GenericDiagnostic> wirelessModules = new List<GenericDiagnostic>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Wireless"/> class.
        /// </summary>
        public Wireless(NetworkDeviceInfo wirelessInfo)
        {
            Name = "Rede sem Fio";
            Description = "Examina a qualidade da conexão sem fio, desde a força do sinal até a estabilidade da rede, identificando interferências e problemas de segurança que possam impactar a experiência de uso.";
            WirelessInfo = wirelessInfo;
            DisplayName = wirelessInfo.DisplayName;

            System.Net.IPAddress? gatewayAddress = Network.GetIPv4GatewayAddress(wirelessInfo.Name);
            // GetModuleId reads Name and WirelessInfo, so both are assigned before this log is
            // created and passed to every submodule.
            LogFile = new DiagnosticLog(GetModuleId());

            // Passing this as the parent makes each submodule use this diagnostic's name as its
            // group name.
            AddModule(new GatheringDiagnostic(wirelessInfo, this));
            AddModule(new PingDiagnostic(wirelessInfo, this));
            AddModule(new TraceRouteDiagnostic(wirelessInfo, this));
            AddModule(new RssiDiagnostic(wirelessInfo, this));

            // Steps totals all four submodules; GetProgress totals again only the submodules
            // selected in Options.
            int totalSteps = 0;
            foreach (GenericDiagnostic module in wirelessModules)
            {
                // TraceRouteDiagnostic contributes 1 to this total; the other submodules
                // contribute whatever their own Steps report at construction.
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
            wirelessModules.Add(module);
        }

        /// <summary>
        /// Executes the wireless network diagnostic and logs the results.
        /// </summary>
        public override void Run()
        {
            foreach (GenericDiagnostic subModule in wirelessModules.Where(subModule => Options.CheckOption(Options.Submodules, subModule)))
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
            // Both totals are rebuilt on every call, so Steps follows the current selection in
            // Options rather than the constructor's total.
            foreach (GenericDiagnostic module in wirelessModules.Where(module => Options.CheckOption(Options.Submodules, module)))
            {
                currentStep += module.GetProgress().CurrentStep;
                totalSteps += module.GetProgress().Steps;
            }

            Progress.CurrentStep = currentStep;
            Progress.Steps = totalSteps;

            return Progress;
        }

        /// <summary>
        /// Retrieves the logs generated during the wireless network diagnostic.
        /// </summary>
        /// <returns>A list of log entries.</returns>
        public override List<string> GetLogs()
        {
            List<string> logs = new List<string>();
            // Logs are concatenated in submodule order, and unselected submodules are skipped.
            foreach (GenericDiagnostic subModule in wirelessModules.Where(module => Options.CheckOption(Options.Submodules, module)))
            {
                logs.AddRange(subModule.GetLogs());
            }

            return logs;
        }

        public override string GetModuleId()
        {
            // A null WirelessInfo leaves nothing after the hyphen instead of throwing.
            string rawName = $"{Name?.ToLower() ?? "unknown"}-{WirelessInfo?.Name}";
            // For example, "Rede sem Fio" with an adapter named "Wi-Fi" becomes
            // "rede_sem_fio-wi-fi", and the loop below then strips any characters not allowed in
            // file names.
            string sanitizedName = rawName.ToLower().Trim().Replace(" ", "_");

            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                sanitizedName = sanitizedName.Replace(invalidChar.ToString(), "");
            }

            return sanitizedName;
        }

        public override List<GenericDiagnostic> GetSubModule()
        {
            // Returns the live list, so a caller's changes affect what Run, GetLogs and Reset
            // iterate.
            return wirelessModules;
        }

        public override void Reset()
        {
            base.Reset();
            foreach (GenericDiagnostic module in wirelessModules)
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
