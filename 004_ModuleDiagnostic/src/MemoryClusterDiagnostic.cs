/*
 * Groups RAM pattern tests into one diagnostic whose children share its log file and hide their
 * own UI. Each Run rebuilds the child list with three fixed tests plus one rotating test. The
 * rotating test is the first of twelve pattern names not yet recorded in a JSON file in the save
 * folder, and the pick is saved at once, so runs step through the patterns and start over once all
 * twelve are recorded. Only children enabled in Options.Submodules run, and they supply progress
 * and logs. The module ends DIAG_ERROR if any child has an error, else DIAG_WARNING if any has a
 * warning, else DIAG_OK.
 */
using System.Collections.Generic;

namespace ModuleDiagnostic
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text.Json;

    public class MemoryClusterDiagnostic : GenericDiagnostic
    {
        /// <summary>
        /// File name joined to the save folder by InitializeRanModulesSave.
        /// </summary>
        private const string RanMemorySubmodulesSaveFile = "ran_memory_submodules.json";
        private MemoryDeviceInfo MemoryInfo;
        /// <summary>
        /// Rebuilt by SetupTest on every Run, so it stays empty until the first Run; before that
        /// GetSubModule, GetProgress and Reset see no children.
        /// </summary>
        private readonly List<GenericDiagnostic> memoryModules = [];
        /// <summary>
        /// Names of rotating tests already run, replaced by LoadRanMemorySubmodules and written
        /// back by SaveRanMemorySubmodules.
        /// </summary>
        private List<string> RanMemorySubmodules = [];

        public MemoryClusterDiagnostic(MemoryDeviceInfo memoryInfo, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            Name = "Testes de memória - Memória RAM";
            Description = "Realiza uma série de testes rigorosos na memória RAM para garantir que ela esteja livre de " +
                          "erros e operando com eficiência. Aplica padrões de dados (Walking Ones, Walking Zeros, etc.) para" +
                          " validar o comportamento da memória RAM.";
            DisplayName = "Testes de memória RAM";
            MemoryInfo = memoryInfo;
            // Name must be assigned before this line because GetModuleId derives the log id from
            // it, giving "testes de memória - memória ram".
            LogFile = new DiagnosticLog(GetModuleId());
            Progress.Steps = 8;
            // Without a parent, the module's own DisplayName fills the parent-name slot.
            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, 
                                     DisplayName, 
                                     memoryInfo.DisplayName);
        }

        /// <summary>
        /// Configures a set of memory diagnostic tests to be run.
        /// </summary>
        /// <remarks>This method initializes and adds various memory diagnostic modules to the test suite,  including
        /// walking zeros, walking ones, and other memory pattern tests. Each module is instantiated with the provided
        /// memory information and associated with the current diagnostic context. Ensure that the  <c>MemoryInfo</c>
        /// field is properly initialized before calling this method.</remarks>
        private void SetupTest()
        {
            // Clearing first keeps repeated runs from stacking duplicate children.
            memoryModules.Clear();
            List<string> overallRamMemorySubmodules =
            [
                nameof(WalkingZeros),
                nameof(WalkingInvOnes),
                nameof(JustZero),
                nameof(JustOne),
                nameof(JustFive),
                nameof(JustA),
                nameof(FiveA),
                nameof(FiveA8),
                nameof(Long8b10b),
                nameof(Short8b10b),
                nameof(Five7),
                nameof(Zero2fd)
            ];
            LoadRanMemorySubmodules();
            // Once the record holds as many names as the rotation, it is emptied so the pick
            // starts again from WalkingZeros.
            if (RanMemorySubmodules.Count == overallRamMemorySubmodules.Count)
            {
                RanMemorySubmodules.Clear();
            }
            foreach (var submodule in RanMemorySubmodules)
            {
                // Remove returns false for a name not in the list, so unknown saved names have no
                // effect.
                _ = overallRamMemorySubmodules.Remove(submodule);
            }

            AddModule(new WalkingOnes(MemoryInfo, this));
            AddModule(new OneZero(MemoryInfo, this));
            AddModule(new Checker8b10b(MemoryInfo, this));
            // If the saved list holds WalkingZeros and WalkingInvOnes, both are removed and
            // JustZero, now first, is chosen; the saved list then has three names.
            string chosenRanMemorySubmodule = overallRamMemorySubmodules[0];
            var parameters = new object[] { MemoryInfo, this };
            // Type.GetType with a name that is not assembly-qualified searches the executing
            // assembly and the core library, so the class is found by namespace plus short name.
            // Activator then matches a constructor to the two arguments.
            var type = Type.GetType(typeof(WalkingOnes).Namespace + "." + chosenRanMemorySubmodule);
            // Only a MemoryDiagnostic instance is added, but the chosen name is recorded below
            // either way.
            if (Activator.CreateInstance(type, parameters) is MemoryDiagnostic instantiatedModule)
            {
                AddModule(instantiatedModule);
            }
            RanMemorySubmodules.Add(chosenRanMemorySubmodule);
            // Saving right after the pick means the next Run, even in a new process, advances to
            // the next pattern whatever this one's outcome.
            SaveRanMemorySubmodules();
        }

        private static string InitializeRanModulesSave()
        {
            string saveFolder = LogContext.Instance.InitializeSaveFolder();
            string fullFilePath = Path.Combine(saveFolder, RanMemorySubmodulesSaveFile);
            return fullFilePath;
        }

        /// <summary>
        /// Save the list of memory submodules that have been run to a file.
        /// </summary>
        public void SaveRanMemorySubmodules()
        {
            string fullFilePath = InitializeRanModulesSave();
            // Writes the whole list as an indented JSON array, replacing the file's contents.
            string json = JsonSerializer.Serialize(RanMemorySubmodules, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(fullFilePath, json);
        }

        /// <summary>
        /// Load the list of memory submodules that have been run from a file.
        /// </summary>
        private void LoadRanMemorySubmodules()
        {
            string fullFilePath = InitializeRanModulesSave();

            // Check if the file exists before trying to read
            if (!File.Exists(fullFilePath))
            {
                // Writing the current list when no file exists ensures the read below finds one;
                // on a first run that list is empty.
                SaveRanMemorySubmodules();
            }

            try
            {
                string json = File.ReadAllText(fullFilePath);
                // A JSON null deserializes to null and keeps the current list; read or parse
                // errors are only printed and likewise keep it.
                var loadedNames = JsonSerializer.Deserialize<List<string>>(json);
                if (loadedNames != null)
                    RanMemorySubmodules = loadedNames;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error loading ran memory submodules: " + ex.Message);
            }
        }

        private void AddModule(GenericDiagnostic module)
        {
            // Children write to the cluster's log, and HideUIInterface matches the empty list
            // returned by GetUIExposedSubModule.
            module.LogFile = LogFile;
            module.HideUIInterface = true;
            memoryModules.Add(module);
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override void Run()
        {
            // SetupTest must come first because it replaces the child list and advances the saved
            // rotation.
            SetupTest();
            Result.Start(LogFile);
            // Enabled children run in list order, and SetFinalResult folds each child's result
            // into this module's Result as soon as it finishes.
            foreach (GenericDiagnostic subModule in memoryModules.Where(subModule => Options.CheckOption(Options.Submodules, subModule)))
            {
                subModule.Run();
                SetFinalResult(subModule.GetResult(), Result);
            }

            var moduleResult = DiagnosticResult.ResultCodes.DIAG_OK;
            // Scans every child, enabled or not. The first error ends the scan, while a warning is
            // kept and scanning goes on in case a later child has an error.
            foreach (var subModule in memoryModules)
            {
                if (subModule.GetResult().GetResultCode() == DiagnosticResult.ResultCodes.DIAG_ERROR)
                {
                    moduleResult = DiagnosticResult.ResultCodes.DIAG_ERROR;
                    break;
                }
                if (subModule.GetResult().GetResultCode() == DiagnosticResult.ResultCodes.DIAG_WARNING)
                {
                    moduleResult = DiagnosticResult.ResultCodes.DIAG_WARNING;
                }
            }
            Result.SetResultCode(moduleResult);
            Result.Finish();
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override DiagnosticProgress GetProgress()
        {
            int currentStep = 0;
            foreach (var subModule in memoryModules)
            {
                if (Options.CheckOption(Options.Submodules, subModule))
                {
                    // Only enabled children add their current step, measured against the fixed
                    // Steps total set in the constructor.
                    currentStep += subModule.GetProgress().CurrentStep;
                }
            }
            Progress.CurrentStep = currentStep;
            return Progress;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override List<string> GetLogs()
        {
            // A header line comes first, then the logs of enabled children in list order.
            List<string> updatedLogs = ["Module: " + Name];
            foreach (GenericDiagnostic subModule in memoryModules)
            {
                if (!Options.CheckOption(Options.Submodules, subModule))
                    continue;
                updatedLogs.AddRange(subModule.GetLogs());
            }
            return updatedLogs;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override string GetModuleId()
        {
            // A null Name yields "unknown".
            string id = Name?.ToLower() ?? "unknown";
            return id;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override List<GenericDiagnostic> GetUIExposedSubModule()
        {
            return [];
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override List<GenericDiagnostic> GetSubModule()
        {
            // Returns the live list rather than a copy, so callers see the children of the latest
            // SetupTest.
            return memoryModules;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override void Reset()
        {
            // Resets this module first, then each child from the last setup.
            base.Reset();
            foreach (var submodule in memoryModules)
            {
                submodule.Reset();
            }
        }

        public override string GetIconPath() => base.GetIconPath("memory");

    }
}
