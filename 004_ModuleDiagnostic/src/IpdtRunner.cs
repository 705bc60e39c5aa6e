/*
 * Runs a set of bundled CPU stress executables and folds their exit codes into one diagnostic
 * result. The constructor extracts embedded resources under a fixed resource prefix into a temp
 * folder. It also builds the command list, presetting as not supported each test whose CPU
 * features are missing. Run reads a version attribute from a config file, checks the folder, and
 * executes each supported command in order through ExternalProcess with the cancellation token. It
 * records per-executable results, then sets an error if any command failed. Reset rebuilds the
 * result map and command list so the diagnostic can run again.
 */
using InfrastructureShared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace ModuleDiagnostic
{
    public class IpdtRunner : GenericDiagnostic
    {
        // Messages
        private static readonly string IPDT_NOT_FOUND_ERROR = "Ferramenta de teste do processador não encontrada.";
        // Paths
        public static readonly string IpdtPath = Path.Combine(Path.GetTempPath(), "IPDT\\");

        /// <summary>
        /// Starts as an empty instance but is replaced by the constructor argument.
        /// </summary>
        private readonly CpuDeviceInfo cpuInfo = new();

        /// <summary>
        /// Keyed by executable file name and written by Run as commands finish, with a skipped test
        /// stored as OK. Commands that are invalid or fail to launch leave their entry at
        /// DIAG_UNKNOWN. This class only writes the map.
        /// </summary>
        public Dictionary<string, DiagnosticResult.ResultCodes> ipdtResults = InitResults();
        /// <summary>
        /// Set by the summary loop and cleared only by Reset, so a second Run without Reset starts
        /// from the earlier value.
        /// </summary>
        private bool isFailureDetected = false;
        private string? ipdtVersion = string.Empty;

        /// <summary>
        /// One executable to launch. Result starts as DIAG_UNKNOWN and is preset to
        /// DIAG_NOTSUPPORTED when the CPU lacks the needed features, which makes Run skip the
        /// command.
        /// </summary>
        private class IpdtCommand
        {
            public DiagnosticResult.ResultCodes Result { get; set; } = DiagnosticResult.ResultCodes.DIAG_UNKNOWN;

            public IpdtCommand(string cmd, string args, int timeout)
            {
                Command = cmd;
                Arguments = args;
                Timeout = timeout;
            }

            public string Command { get; set; }
            public string Arguments { get; set; }
            /// <summary>
            /// Passed unchanged to ExternalProcess.Execute; every command built in this class uses
            /// -1.
            /// </summary>
            public int Timeout { get; set; }
        }

        private List<IpdtCommand> ipdtCommands = [];

        public IpdtRunner(CpuDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            Name = "Diagnóstico de cache e estresse de conjunto de instruções";
            DisplayName = "Diagnóstico de cache e estresse de conjunto de instruções";
            Description = "Runs Intel Processor Diagnostic Tools and custom AMD-specific tools.";

            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DisplayName);

            cpuInfo = info;
            // Without a features map, the result is finished as an error at once. Nothing is
            // extracted and the command list stays empty, so Run later ends with an error as well.
            if (cpuInfo.SupportedFeatures == null)
            {
                Result.AddMessage("ERROR: No supported features found!");
                Result.SetFailLogs("O processador não conseguiu executar o test.");
                Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }
            else
            {
                // Extract IPDT from Resources
                ExtractAllResources("ModuleDiagnostic.IPDT", IpdtPath);

                // Initialize list of commands
                ipdtCommands = InitIPDTCommands(cpuInfo);

                // Increase the steps to be more precised
                Progress.Steps = ipdtCommands.Count;
            }
        }
        /// <summary>
        /// Runs on every construction. Each matching resource is written again, replacing any file
        /// of the same name.
        /// </summary>
        private void ExtractAllResources(string resourceFolder, string outputFolder)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resources = from r in assembly.GetManifestResourceNames() where r.StartsWith(resourceFolder) select r;

            // Resource names use dots rather than folders, so the part after the prefix and its
            // separating dot becomes the output file name. For example,
            // "ModuleDiagnostic.IPDT.cache.exe" is written as cache.exe in the output folder.
            foreach (var resource in resources)
            {
                // Computing the absolute path for the resource to be placed
                string outputPath = Path.Combine(outputFolder, resource.Substring(resourceFolder.Length + 1));

                // Creating the resource absolute path and specifying its name
                Directory.CreateDirectory(Path.GetDirectoryName(outputPath));

                // Copying individual resources contents to specified locations
                using (var stream = assembly.GetManifestResourceStream(resource))
                {
                    // FileMode.Create truncates any earlier copy before the resource is copied in.
                    using (var fileStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                    {
                        stream.CopyTo(fileStream);
                    }
                }
            }
        }

        public override void Run()
        {
            // Starting Test
            Result.Start(LogFile);
            // A cancellation requested before the run begins ends it here, before the version is
            // read or any command starts.
            if (IsCancelationRequested()) return;

            // Get IPDT version info
            try
            {
                // The version is only informational: a missing file or attribute is logged and the
                // run carries on.
                ipdtVersion = GetXmlAttribute(IpdtPath + "ipdt_gui_config.xml", "IPDTPatchVersion");

                if (string.IsNullOrEmpty(ipdtVersion))
                {
                    Result.AddMessage("Could not get IPDT version. Please make sure that the ipdt_gui_config.xml is in the IPDT folder.");
                }
            }
            catch (Exception e)
            {
                Result.AddMessage("An error occurred while trying to fetch the Intel(R) IPDT version: " + e.Message);
            }

            // Get IPDT information:
            if (IpdtPath == null || !Directory.Exists(IpdtPath))
            {
                // The folder check comes after the version read, so a missing folder first logs a
                // version failure and then this error.
                Result.AddMessage("Intel(R) IPDT Toolset not found! Please make sure that there is an " + IpdtPath + " folder:");
                Result.AddMessage("PaxCore.exe");
                Result.AddMessage("|__" + IpdtPath);
                Result.AddMessage("   |__<IPDTExecutable>.exe");
                Result.SetFailLogs(IPDT_NOT_FOUND_ERROR);
                Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            // Printing IPDT information & display the list of commands
            Result.AddMessage("ipdt_runner_init", "-----------------------------");
            Result.AddMessage("ipdt_runner_init", "Name: " + Name);
            Result.AddMessage("ipdt_runner_init", "Description: " + Description);
            Result.AddMessage("ipdt_runner_init", "Intel IPDT Path: " + IpdtPath);
            Result.AddMessage("ipdt_runner_init", "Intel IPDT Patch Version: " + ipdtVersion);
            Result.AddMessage("ipdt_runner_init", "-----------------------------");

            // If no command was initiated
            if (ipdtCommands.Count == 0)
            {
                // The list is empty only when the constructor found no features map; with features
                // present, InitIPDTCommands always adds eight commands.
                Result.AddMessage("ipdt_runner_init", "ERROR: no commands to run");
                Result.SetFailLogs("O processador não conseguiu executar o teste.");
                Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            try
            {
                // Running commands
                foreach (var cmd in ipdtCommands)
                {
                    // Every command advances one step, skipped and invalid ones included, so
                    // progress ends at Steps equal to the command count.
                    Progress.CurrentStep++;
                    if (cmd.Command == null)
                    {
                        Result.AddMessage("ipdt_runner_exec", "ERROR: invalid command!");
                        Result.SetFailLogs("O processador não conseguiu executar o teste.");
                        cmd.Result = DiagnosticResult.ResultCodes.DIAG_ERROR;
                        continue;
                    }

                    // Removes the first occurrence of IpdtPath, turning "<temp>\IPDT\avx.exe" into
                    // "avx.exe" to match the keys from InitResults. If the path were absent,
                    // IndexOf would return -1 and Remove would throw, which the catch below turns
                    // into an error for the whole run.
                    string testeName = cmd.Command.Remove(cmd.Command.IndexOf(IpdtPath), IpdtPath.Length);   // removing base folder name for displaying

                    if (cmd.Result == DiagnosticResult.ResultCodes.DIAG_NOTSUPPORTED)
                    {
                        Result.AddMessage("ipdt_runner_exec", $"[{testeName}] ----- Skipped {testeName} Test ------");
                        // ipdtResults records OK, but cmd.Result stays DIAG_NOTSUPPORTED. The
                        // summary therefore lists it as not supported without raising a failure.
                        ipdtResults[testeName] = DiagnosticResult.ResultCodes.DIAG_OK; // Mark as OK as no warnings should impact this
                        continue;
                    }

                    Result.AddMessage("ipdt_runner_exec", $"[{testeName}] ----- Running {testeName} Test ------");
                    ExternalProcessResults ret = ExternalProcess.Execute(cmd.Command, cmd.Arguments, cmd.Timeout, CancelationTokenSource.Token);
                    // A cancellation seen after a command stops the loop and the summary; results
                    // already gathered stay in ipdtResults.
                    if (IsCancelationRequested()) return;

                    // A null result or output is treated as the executable not having launched.
                    // The Contains check adds the fail text only once, even when several
                    // executables are missing.
                    if (ret == null || ret.Output == null)
                    {
                        Result.AddMessage("ipdt_runner_exec", "ERROR: exe not found - " + cmd.Command);
                        if (!Result.GetFailLogs().Contains(IPDT_NOT_FOUND_ERROR))
                        {
                            Result.SetFailLogs(IPDT_NOT_FOUND_ERROR);
                        }
                        cmd.Result = DiagnosticResult.ResultCodes.DIAG_ERROR;
                        continue;
                    }

                    if (!string.IsNullOrEmpty(ret.Output))
                    {
                        Result.AddMessage(ret.Output);
                    }
                    if (!string.IsNullOrEmpty(ret.Error))
                    {
                        Result.AddMessage(ret.Error);
                    }

                    int exitCode = ret.ExitCode;
                    // Only exit code 0 counts as success; the output and error text are logged but
                    // never change the result.
                    cmd.Result = exitCode == 0 ? DiagnosticResult.ResultCodes.DIAG_OK : DiagnosticResult.ResultCodes.DIAG_ERROR;

                    ipdtResults[testeName] = cmd.Result;
                }

                Result.AddMessage("ipdt_runner_rest", "----- Result Summary ------");
                foreach (var command in ipdtCommands)
                {
                    // In the summary, a null command counts as a failure.
                    if (command.Command == null)
                    {
                        Result.AddMessage("ipdt_runner_rest", "ERROR: invalid command!");
                        isFailureDetected = true;
                        continue;
                    }

                    string testeName = command.Command.Remove(command.Command.IndexOf(IpdtPath), IpdtPath.Length);   // removing base folder name for displaying
                    Result.AddMessage("ipdt_runner_rest", $"Command:{testeName}, Result: {command.Result}");

                    // Only DIAG_ERROR sets the failure flag; DIAG_NOTSUPPORTED and DIAG_UNKNOWN do
                    // not. For example, with the cache test skipped on a non-Intel CPU and every
                    // other command exiting 0, the run ends OK.
                    if (command.Result == DiagnosticResult.ResultCodes.DIAG_ERROR)
                    {
                        isFailureDetected = true;
                    }
                }

                // Linkage with UI
                if (isFailureDetected)
                {
                    Result.SetFailLogs("Erro identificado ao executar o teste do processador.");
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
                }
                else
                {
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_OK);
                }
            }
            catch (Exception e)
            {
                // Any exception from the loops, such as one from ExternalProcess.Execute, sets an
                // error, and Finish below still runs.
                Result.AddMessage("Error during " + Name + " execution: " + e.Message);
                Result.SetFailLogs("Erro identificado ao executar o teste do processador.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }
            Result.Finish();
        }

        public override void Reset()
        {
            // InitIPDTCommands writes its messages into Result, so they are added again after
            // base.Reset has run.
            base.Reset();
            isFailureDetected = false;
            ipdtResults = InitResults();
            ipdtCommands = InitIPDTCommands(cpuInfo);
            Progress.Steps = ipdtCommands.Count;
        }

        /// <summary>
        /// The keys are the executable names with IpdtPath stripped, so Run's assignments overwrite
        /// these entries instead of adding new keys.
        /// </summary>
        private static Dictionary<string, DiagnosticResult.ResultCodes> InitResults()
        {
            return new Dictionary<string, DiagnosticResult.ResultCodes>
            {
                { "cache.exe", DiagnosticResult.ResultCodes.DIAG_UNKNOWN },
                { "Math_FP.exe", DiagnosticResult.ResultCodes.DIAG_UNKNOWN },
                { "mmxsse.exe", DiagnosticResult.ResultCodes.DIAG_UNKNOWN },
                { "avx.exe", DiagnosticResult.ResultCodes.DIAG_UNKNOWN },
                { "fma3.exe", DiagnosticResult.ResultCodes.DIAG_UNKNOWN },
                { "dgemm.exe", DiagnosticResult.ResultCodes.DIAG_UNKNOWN },
                { "Math_PrimeNum.exe", DiagnosticResult.ResultCodes.DIAG_UNKNOWN },
                { "SSE4A.exe", DiagnosticResult.ResultCodes.DIAG_UNKNOWN }
            };
        }
        
        /// <summary>
        /// Commands are built in execution order, eight in all when features are present. Only
        /// Math_FP and Math_PrimeNum are added without a feature check. A test with missing
        /// features is still added, preset to DIAG_NOTSUPPORTED, so Run skips it while the step
        /// count stays the same.
        /// </summary>
        private List<IpdtCommand> InitIPDTCommands(CpuDeviceInfo cpuInfo)
        {
            List<IpdtCommand> cmds = [];
            if (cpuInfo?.SupportedFeatures == null) return cmds;

            // Intel test
            cmds.Add(new IpdtCommand(IpdtPath + "cache.exe", "", -1));
            // Any value other than true marks the test not supported.
            if (cpuInfo.SupportedFeatures["isGenuineIntel"] == true)
            {
                Result.AddMessage("CACHE test successfully added!");
            }
            else
            {
                // Last() is the command added just above, so only that test is marked.
                cmds.Last().Result = DiagnosticResult.ResultCodes.DIAG_NOTSUPPORTED;
                Result.AddMessage("Running on non-Intel CPU. The CPU Cache test is not available at the moment.");
            }


            // Math.FP with custom arguments
            cmds.Add(new IpdtCommand(IpdtPath + "Math_FP.exe", "-s 15", -1));
            Result.AddMessage("MATH FPU test successfully added!");

            // Intel and AMD compatible - Floating point computation
            cmds.Add(new IpdtCommand(IpdtPath + "mmxsse.exe", "", -1));
            // All seven features must be true; a single missing one skips the whole test.
            if (cpuInfo.SupportedFeatures["MMX"] == true && cpuInfo.SupportedFeatures["SSE"] == true && cpuInfo.SupportedFeatures["SSE2"] == true && cpuInfo.SupportedFeatures["SSE3"] == true && cpuInfo.SupportedFeatures["SSSE3"] == true && cpuInfo.SupportedFeatures["SSE41"] == true && cpuInfo.SupportedFeatures["SSE42"] == true)
            {
                Result.AddMessage("MMXSSE test successfully added!");
            }
            else
            {
                cmds.Last().Result = DiagnosticResult.ResultCodes.DIAG_NOTSUPPORTED;
                Result.AddMessage("One of the following CPU features are missing: MMX, SSE, SSE2, SSE3, SSSE3, SSE41 e SSE42.\nThe CPU diagnostic test that targets these instructions is going to be skipped.");
            }

            // Intel AVX2 commands
            cmds.Add(new IpdtCommand(IpdtPath + "avx.exe", "-s 15", -1));
            if (cpuInfo.SupportedFeatures["AVX"] == true && cpuInfo.SupportedFeatures["AVX2"] == true && cpuInfo.SupportedFeatures["AES"] == true && cpuInfo.SupportedFeatures["PCLMULQDQ"] == true)
            {
                Result.AddMessage("AVX, AVX2, AES & PCLMULQDQ tests successfully added!");
            }
            else
            {
                cmds.Last().Result = DiagnosticResult.ResultCodes.DIAG_NOTSUPPORTED;
                Result.AddMessage("One of the following CPU features are missing: AVX, AVX2, AES, PCLMULQDQ.\nThe CPU diagnostic test that targets these instructions is going to be skipped.");
            }

            // FMA stress with custom arguments
            cmds.Add(new IpdtCommand(IpdtPath + "fma3.exe", "-s 15", -1));
            if (cpuInfo.SupportedFeatures["FMA"] == true)
            {
                Result.AddMessage("FMA3 test successfully added!");
            }
            else {
                cmds.Last().Result = DiagnosticResult.ResultCodes.DIAG_NOTSUPPORTED;
                Result.AddMessage("The FMA3 Feature is not supported by the processor.\nThe CPU diagnostic test that targets FMA3 instructions is going to be skipped.");
            }

            // DGEMM stress with custom arguments
            cmds.Add(new IpdtCommand(IpdtPath + "dgemm.exe", "-s 15", -1));
            // The dgemm test is gated on SSE4.2 alone.
            if (cpuInfo.SupportedFeatures["SSE42"] == true)
            {
                Result.AddMessage("DGEMM LOAD/STRESS test successfully added!");
            }
            else {
                cmds.Last().Result = DiagnosticResult.ResultCodes.DIAG_NOTSUPPORTED;
                Result.AddMessage("The minimum requirement for running the CPU dgemm stress test (SSE4.2) is not satisfied.\nThe CPU dgemmm stress test is going to be skipped.");
            }

            // PrimeNumStress with custom arguments
            cmds.Add(new IpdtCommand(IpdtPath + "Math_PrimeNum.exe", "-s 15", -1));
            Result.AddMessage("MATH PRIMENUM LOAD/STRESS test successfully added!");

            // SSE4A (AMD specific)
            cmds.Add(new IpdtCommand(IpdtPath + "SSE4A.exe", "", -1));
            if (cpuInfo.SupportedFeatures["SSE4a"] == true)
            {
                Result.AddMessage("SSE4A test successfully added!");
            }
            else {
                cmds.Last().Result = DiagnosticResult.ResultCodes.DIAG_NOTSUPPORTED;
                Result.AddMessage("The SSE4A Feature is not supported by the processor.\nThe CPU diagnostic test that targets SSE4A instructions is going to be skipped.");
            }

            return cmds;
        }

        private string? GetXmlAttribute(string xmlPath, string attr)
        {
            // These checks sit outside the try, so a null argument escapes as
            // ArgumentNullException instead of being wrapped; Run catches either kind.
            ArgumentNullException.ThrowIfNull(xmlPath, nameof(xmlPath));
            ArgumentNullException.ThrowIfNull(attr, nameof(attr));

            string value = string.Empty;

            try
            {
                XmlDocument doc = new();
                doc.Load(xmlPath ?? "");
                XmlElement? element = doc.DocumentElement;
                // GetAttribute returns an empty string for a missing attribute, which Run then
                // reports as no version found.
                if (element != null)
                    value = element.GetAttribute(attr ?? "");
            }
            catch (Exception ex)
            {
                // Load failures such as a missing file or malformed XML are rethrown with the
                // original kept as the inner exception.
                throw new Exception("Could not get requested XML attribute: " + ex.Message, ex);
            }

            return value;
        }

    }
}
