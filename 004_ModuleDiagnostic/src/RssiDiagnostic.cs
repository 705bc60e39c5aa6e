/*
 * Measures Wi-Fi signal quality for one adapter by sampling the percentage printed by netsh five
 * times, about a second apart, and grading the average. Run first checks administrator rights,
 * cancellation, network availability and the adapter's link state, collecting early exits in a
 * stop flag. Before sampling it reads the Windows location consent value through PowerShell; if
 * that value is not Allow, it sets Allow for the sampling and writes Deny back afterwards.
 * ReadRssi runs netsh with a 120-second timeout and a watcher that turns a diagnostic cancellation
 * into token cancellation.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace ModuleDiagnostic
{
    public partial class RssiDiagnostic : GenericDiagnostic
    {
        private readonly NetworkDeviceInfo networkInfo;

        private const int RSSI_ITERATIONS = 5;

        /// <summary>
        /// Thresholds are listed in descending order, and grading takes the first entry whose key
        /// the average reaches. The 0 entry therefore catches everything below 30 and is the only
        /// level that warns.
        /// </summary>
        private readonly Dictionary<int, (string, DiagnosticResult.ResultCodes)> signalQualityLevels = new Dictionary<int, (string, DiagnosticResult.ResultCodes)>
        {
            { 90, ("EXCELLENT", DiagnosticResult.ResultCodes.DIAG_OK) }, // Level 1 (Excellent)
            { 70, ("GOOD", DiagnosticResult.ResultCodes.DIAG_OK) },      // Level 2 (Good)
            { 30, ("ACCEPTABLE", DiagnosticResult.ResultCodes.DIAG_OK) },// Level 3 (Acceptable)
            { 0, ("POOR", DiagnosticResult.ResultCodes.DIAG_WARNING) }          // Level 4 (Poor)
        };

        public RssiDiagnostic(NetworkDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            Name = nameof(RssiDiagnostic);
            DisplayName = "Diagnóstico de Sinal Wi-Fi";
            Description = "Diagnostic to measure average RSSI signal strength from a network interface.";
            Progress.Steps = 1;
            // Initialize the result with diagnostics information
            Result.SetDiagnosticInfo(ParentDiagnostic != null ? ParentDiagnostic.GetName() : DisplayName, DisplayName, info.DisplayName);
            networkInfo = info;
        }

        public override void Run()
        {
            var stop = false;
            Result.Start(LogFile);
            Result.AddMessage("Starting RSSI Diagnostic");
            Result.AddMessage("Name: " + networkInfo.Name);
            Result.AddMessage("DeviceID: " + networkInfo.Description);

            // When rights are missing, Run returns before any grading or progress update.
            if (MissingAdmRights())
            {
                return;
            }
            
            // Cancellation does not return here. It sets stop, which skips the checks below and
            // leads to the early return that counts the step without finishing the result.
            if (IsCancelationRequested())
            {
                stop = true;
            }

            try
            {
                // Only the first failing check reports: each one sets stop, and the later
                // conditions test stop first, which also keeps a null netInterface from being
                // read.
                if (!NetworkInterface.GetIsNetworkAvailable() && !stop)
                {
                    Result.AddMessage("Network is not available.");
                    Result.SetWarningLogs("A rede não foi encontrada.");
                    Result.Finish(DiagnosticResult.ResultCodes.DIAG_WARNING);
                    stop = true;
                }

                NetworkInterface netInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Name == networkInfo.Name);

                if (netInterface == null && !stop)
                {
                    Result.AddMessage("Network interface not found.");
                    Result.SetWarningLogs("A rede não foi encontrada.");
                    Result.Finish(DiagnosticResult.ResultCodes.DIAG_WARNING);
                    stop = true;
                }

                if (!stop && netInterface.OperationalStatus != OperationalStatus.Up)
                {
                    Result.AddMessage("Network interface is not active.");
                    Result.SetWarningLogs("A rede não foi encontrada.");
                    Result.Finish(DiagnosticResult.ResultCodes.DIAG_WARNING);
                    stop = true;
                }

                // Each early exit already finished the result where it had a reason to report, so
                // this path only counts the step.
                if (stop)
                {
                    Progress.CurrentStep++;
                    return;
                }

                int totalRssi = 0;
                // Returns true only when the consent value reads Allow. A Deny or an unparsable
                // output gives false, which triggers the switch to Allow.
                bool perm = GetLocationPermissionStatus();

                if (!perm)
                {
                    SetLocationPermissionStatus(!perm);
                }

                for (int i = 0; i < RSSI_ITERATIONS; i++)
                {
                    if (stop)
                    {
                        break;
                    }
                    
                    // A cancellation during sampling writes Deny back if the value was switched,
                    // then returns without counting the step.
                    if (IsCancelationRequested())
                    {
                        if (!perm)
                        {
                            SetLocationPermissionStatus(perm);
                        }
                        return;
                    }
                    // A reading of -1 means netsh gave no percentage or the run was cancelled. It
                    // ends sampling and leads to DIAG_ERROR below.
                    int rssiValue = ReadRssi();
                    if (rssiValue != -1)
                    {
                        Result.AddMessage($"RSSI value for iteration {i + 1}: {rssiValue} %");
                        totalRssi += rssiValue;
                        // The one-second pause follows each successful read, so five samples add
                        // about five seconds on top of the netsh runs.
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        stop = true;
                        break;
                    }
                }

                // With perm false, this restore writes Deny, whatever the earlier unparsed value
                // was.
                if (!perm)
                {
                    SetLocationPermissionStatus(perm);
                }

                if (!stop)
                {
                    // Integer division over all five samples: 80, 81, 79, 82 and 80 sum to 402,
                    // giving 80. That is below 90 but reaches 70, so the result is GOOD and
                    // DIAG_OK.
                    int avgRssi = totalRssi / RSSI_ITERATIONS;
                    Result.AddMessage($"Average RSSI value: {avgRssi} %");

                    foreach (var level in signalQualityLevels)
                    {
                        if (avgRssi >= level.Key)
                        {
                            var res = level.Value.Item2;

                            Result.AddMessage($"RSSI value indicates {level.Value.Item1} signal quality");
                            if (level.Value.Item2 == DiagnosticResult.ResultCodes.DIAG_WARNING)
                            {
                                Result.SetWarningLogs("O sinal Wi-Fi está fraco.");
                            }
                            Result.SetResultCode(res);
                            break;
                        }
                    }
                }
                else
                {
                    Result.AddMessage("RSSI read failed during diagnostics.");
                    Result.SetFailLogs("Erro identificado durante o teste.");
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
                }
            }
            catch (Exception e)
            {
                Result.AddMessage("Error during RSSI diagnostic test: " + e.Message);
                Result.SetFailLogs("Erro identificado durante o teste.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }

            Progress.CurrentStep++;
            Result.Finish();
        }

        private int ReadRssi()
        {
            // The watcher fires globalCancel on a diagnostic cancellation, and cts fires after 120
            // seconds. The linked token given to the process runner fires on either.
            using (var globalCancel = new CancellationTokenSource())
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(120)))
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, globalCancel.Token))
            {
                // Stops the watcher loop once netsh has returned, so polling does not outlive this
                // read.
                var testEndedToken = new CancellationTokenSource();

                Task.Run(() =>
                {
                    while (!linkedCts.IsCancellationRequested && !testEndedToken.IsCancellationRequested)
                    {
                        if (IsCancelationRequested())
                            globalCancel.Cancel();
                        Thread.Sleep(100);
                    }
                });

                // Blocks on the task result. Double quotes are stripped from the adapter name so
                // it cannot close the quoted name argument early.
                var (output, error, exitCode) = ExecuteProcessAsync(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\netsh.exe",
                "wlan show interfaces name=\"" + networkInfo.Name?.Replace("\"", string.Empty) + "\"", linkedCts.Token).Result;

                testEndedToken.Cancel();

                // A cancellation noticed after netsh returns discards its output and reports -1.
                if (IsCancelationRequested())
                    return -1;

                if (!string.IsNullOrWhiteSpace(output))
                    Result.AddMessage(output);

                if (!string.IsNullOrWhiteSpace(error))
                    Result.AddMessage(error);

                // Takes the first colon, number and percent field in the output as the signal
                // value; if there is no such field, the result is -1.
                Match match = NetworkRssiRegex().Match(output);
                var rssi = match.Success ? int.Parse(match.Groups[1].Value) : -1;

                return rssi;
            }
        }

        private static void SetLocationPermissionStatus(bool isAllowed)
        {
            // Writes Allow or Deny to the Value entry of the location consent key by running
            // PowerShell Set-ItemProperty and waiting for it to exit. The exit code is not
            // checked.
            string newValue = isAllowed ? "Allow" : "Deny";

            string registryPath = @"HKLM:\SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location";
            using (var process = new Process())
            {
                process.StartInfo.FileName = $@"{Environment.GetFolderPath(Environment.SpecialFolder.System)}\WindowsPowerShell\v1.0\powershell.exe";
                process.StartInfo.Arguments = $"-Command \"Set-ItemProperty -Path '{registryPath}' -Name 'Value' -Value '{newValue}'\"";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                process.WaitForExit();
            }
        }

        private bool GetLocationPermissionStatus()
        {
            string registryPath = @"HKLM:\SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location";
            using (var process = new Process())
            {
                process.StartInfo.FileName = $@"{Environment.GetFolderPath(Environment.SpecialFolder.System)}\WindowsPowerShell\v1.0\powershell.exe";
                process.StartInfo.Arguments = $"-Command \"Get-ItemProperty -Path '{registryPath}'\"";
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();

                // Reads all standard output before WaitForExit, then pulls Value out with
                // PermissionValueRegex; anything other than Allow returns false.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                Match match = PermissionValueRegex().Match(output);
                string value = match.Success ? match.Groups[1].Value : "";

                return value.Equals("Allow");
            }
        }

        /// <summary>
        /// Captures the digits between a colon and a percent sign, as in Signal : 80%.
        /// </summary>
        [GeneratedRegex(@"\s*:\s*(\d+)%\s*")]
        private static partial Regex NetworkRssiRegex();

        [GeneratedRegex(@"\s*Value\s*:\s*(Allow|Deny)\s*")]
        private static partial Regex PermissionValueRegex();
    }
}
