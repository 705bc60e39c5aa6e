/*
 * Groups the checks for one storage device into a single diagnostic. The constructor builds the
 * child list, and the overrides fan calls out to those children. Added in this order: one ChkDsk
 * per volume, one Benchmark per volume with enough free space, one Sfc per system-partition
 * volume, and then, on Windows with a non-empty instance name, either SmartNVMe or Smart, all
 * writing to one shared log. Run, GetProgress and GetLogs visit only children that
 * Options.CheckOption selects from Options.Submodules, while Reset and GetSubModule cover all of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Versioning;

namespace ModuleDiagnostic
{
    public class Storage : GenericDiagnostic
    {
        /// <summary>
        /// Set once in the constructor and never null, because a null argument is rejected before
        /// any use.
        /// </summary>
        private readonly StorageDeviceInfo StorageInfo;
        /// <summary>
        /// Children in insertion order, which is also the order Run executes them.
        /// </summary>
        private readonly List<GenericDiagnostic> storageModules = [];

        public Storage(StorageDeviceInfo storageInfo)
        {
            if (storageInfo == null)
            {
                throw new ArgumentNullException(nameof(storageInfo), "Storage device information cannot be null.");
            }
            this.Name = "Armazenamento";
            this.Description = "Examina a integridade e a performance dos dissollelors de armazenamento, como discos rígidos e SSDs, realizando testes de confiabilidade dos dados e desempenho do sistema.";
            this.DisplayName = storageInfo.DisplayName;
            this.StorageInfo = storageInfo;
            // Created from GetModuleId, which needs Name and StorageInfo set above. It must exist
            // before the Add calls, because AddModule hands this log to each child.
            LogFile = new DiagnosticLog(GetModuleId());

            // The call order fixes the run order: disk checks, then benchmarks, Sfc and finally
            // SMART.
            AddChkdskDiagnostic();
            AddBenchmarkDiagnostic();
            AddSfcDiagnostic();
            AddSmartDiagnostic();

            // Steps counts every module added here; GetProgress counts again only the ones the
            // options select.
            int totalProgressSteps = 0;
            foreach (GenericDiagnostic module in storageModules)
            {
                totalProgressSteps += module.GetProgress().Steps;
            }
            Progress.Steps = totalProgressSteps;
        }

        private void AddSmartDiagnostic()
        {
            // SMART is added only on Windows and only with a non-empty InstanceName, which
            // defaults to an empty string.
            if (OperatingSystem.IsWindows() && !string.IsNullOrEmpty(StorageInfo.InstanceName))
            {
                // Case-sensitive match: a name containing "NVME" picks SmartNVMe, while one with
                // only lower-case "nvme" gets Smart.
                if (StorageInfo.InstanceName.Contains("NVME"))
                {
                    this.AddModule(new SmartNVMe(StorageInfo, this));
                }
                else
                {
                    this.AddModule(new Smart(StorageInfo, this));
                }
            }
        }

        private void AddChkdskDiagnostic()
        {
            // A device with no volumes gets no ChkDsk children.
            foreach (VolumeInfo volume in StorageInfo.Volumes)
            {
                this.AddModule(new ChkDsk(StorageInfo, volume, this));
            }
        }

        private void AddBenchmarkDiagnostic()
        {
            foreach (VolumeInfo volume in StorageInfo.Volumes)
            {
                // The minimum is read again for each volume and cast to UInt64 for the comparison.
                UInt64 minimumAcceptableFreeSpace = (UInt64)Benchmark.GetMinimumFreeSpace();
                // Equal free space still qualifies; with a minimum of 1000 and 1000 free, the
                // volume is benchmarked.
                if (volume.TotalFreeSpace >= minimumAcceptableFreeSpace)
                {
                    this.AddModule(new Benchmark(StorageInfo, volume, this));
                }
                else
                {
                    // A skipped volume leaves only debug output and adds no child or result.
                    Debug.WriteLine("Skipping benchmark diagnostic due to insufficient disk space");
                }
            }
        }

        private void AddSfcDiagnostic()
        {
            foreach (VolumeInfo volume in StorageInfo.Volumes)
            {
                // Only volumes flagged IsSystemPartition get an Sfc check; with none, no Sfc child
                // exists.
                if (volume.IsSystemPartition)
                {
                    this.AddModule(new Sfc(this.StorageInfo, volume, this));
                }
            }
        }

        private void AddModule(GenericDiagnostic module)
        {
            // Replaces the child's own log, so every child writes into this device's log.
            module.LogFile = this.LogFile;
            this.storageModules.Add(module);
        }

        public override void Run()
        {
            // Selected children run one after another on the calling thread; unselected ones never
            // run.
            foreach (GenericDiagnostic subModule in from GenericDiagnostic subModule in this.storageModules
                                                    where Options.CheckOption(Options.Submodules, subModule)
                                                    select subModule)
            {
                subModule.Run();
                // Each child's result is handed to SetFinalResult together with this diagnostic's
                // Result right after that child runs.
                SetFinalResult(subModule.GetResult(), Result);
            }
        }

        public override DiagnosticProgress GetProgress()
        {
            // Recomputed on every call from the selected children; for example, children at 1/1
            // and 0/15 give 1/16.
            int totalCurrentSteps = 0;
            int totalProgressSteps = 0;
            foreach (GenericDiagnostic module in from GenericDiagnostic module in this.storageModules
                                                 where Options.CheckOption(Options.Submodules, module)
                                                 select module)
            {
                totalCurrentSteps += module.GetProgress().CurrentStep;
                totalProgressSteps += module.GetProgress().Steps;
            }

            Progress.CurrentStep = totalCurrentSteps;
            Progress.Steps = totalProgressSteps;

            return this.Progress;
        }

        public override List<string> GetLogs()
        {
            List<string> logMessages = [];
            // Logs are concatenated in child order, covering selected children only.
            foreach (GenericDiagnostic module in from GenericDiagnostic module in this.storageModules
                                                 where Options.CheckOption(Options.Submodules, module)
                                                 select module)
            {
                logMessages.AddRange(module.GetLogs());
            }
            return logMessages;
        }

        public override string GetModuleId()
        {
            // For example, Name "Armazenamento" with Disk 0 gives "armazenamento-drive0".
            string name = Name?.ToLower() ?? "unknown";
            uint? disk = this.StorageInfo?.Disk;
            string id = $"{name}-drive{disk}";
            return id;
        }

        public override List<GenericDiagnostic> GetSubModule()
        {
            // Returns the live list, so callers see the same child objects this class runs.
            return this.storageModules;
        }

        public override void Reset()
        {
            // Resets the base state first, then every child, including ones the options currently
            // exclude.
            base.Reset();

            foreach (GenericDiagnostic module in storageModules)
            {
                module.Reset();
            }
        }

        [SupportedOSPlatform("windows")]
        public override string GetIconPath()
        {
            return GetIconPath("adf_scanner");
        }
    }
}
