/*
 * Composes motherboard checks into one diagnostic whose submodules all write to the log created
 * here. Run executes those selected in Options in list order and passes each submodule's result to
 * SetFinalResult along with this object's Result. Progress and Reset, unlike Run, cover every
 * submodule, whether selected or not.
 */
using InfrastructureShared;
using System.Collections.Generic;
using System.Linq;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Motherboard summary made of BIOS version and memory slot submodules. A health status
    /// submodule is added later through SetDiagnosticAdditionalData.
    /// </summary>
    public class Motherboard : GenericDiagnostic
    {
        private readonly List<GenericDiagnostic> motherboardModules = new List<GenericDiagnostic>();
        private List<GenericDiagnostic> DiagnosticFinishedList { get; set; } = new List<GenericDiagnostic>();

        public Motherboard(MotherboardDeviceInfo motherboardInfo)
        {
            string manufacturer = motherboardInfo.Manufacturer;
            string product = motherboardInfo.Product;
            string serialNumber = motherboardInfo.SerialNumber;

            Name = "Placa-mãe";
            Description = "Exibe uma visão geral do estado da placa-mãe.";
            DisplayName = $"{manufacturer} {product} {serialNumber}";

            // GetModuleId reads Name, so Name must be assigned first. Every module passed to
            // AddModule afterwards shares this log.
            LogFile = new DiagnosticLog(GetModuleId());

            AddModule(new BIOSversion());
            AddModule(new MemorySlots());

            // Steps is fixed at 2 and is not raised when SetDiagnosticAdditionalData appends a
            // third submodule.
            Progress.Steps = 2;
        }

        public void SetDiagnosticAdditionalData(List<GenericDiagnostic> diagnosticFinishedList, int totalDiagnostics)
        {
            DiagnosticFinishedList = diagnosticFinishedList;
            // Each call appends another HealthStatus, so calling this twice makes Run execute the
            // health check twice.
            AddModule(new HealthStatus(DiagnosticFinishedList, totalDiagnostics));
        }

        /// <summary>
        /// Adds a module to the list of submodules.
        /// </summary>
        private void AddModule(GenericDiagnostic module)
        {
            module.LogFile = LogFile;
            motherboardModules.Add(module);
        }

        public override void Run()
        {
            foreach (GenericDiagnostic subModule in motherboardModules.Where(subModule => Options.CheckOption(Options.Submodules, subModule)))
            {
                subModule.Run();
                SetFinalResult(subModule.GetResult(), Result);
            }
        }

        public override string GetModuleId()
        {
            // With the Name set in the constructor, this yields "placa-mãe".
            return Name?.ToLower() ?? "unknown";
        }

        public override DiagnosticProgress GetProgress()
        {
            // Sums CurrentStep over every submodule, selected in Options or not, and stores the
            // total in this object's Progress.
            int currentStep = 0;
            foreach (GenericDiagnostic module in motherboardModules)
            {
                currentStep += module.GetProgress().CurrentStep;
            }

            Progress.CurrentStep = currentStep;

            return Progress;
        }

        public override List<GenericDiagnostic> GetSubModule()
        {
            // Returns the live list rather than a copy, so a caller's changes affect what Run,
            // GetProgress and Reset iterate.
            return motherboardModules;
        }

        public override void Reset()
        {
            base.Reset();
            foreach (GenericDiagnostic module in motherboardModules)
            {
                module.Reset();
            }
        }

        public override string GetIconPath()
        {
            return GetIconPath("Motherboard");
        }
    }
}
