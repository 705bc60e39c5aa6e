/*
 * Tests reachability and latency of the adapter's IPv4 gateway with a fixed burst of pings. Run
 * resolves the gateway through Network.GetIPv4GatewayAddress, sends five echo requests, counts
 * failures and sums the round-trip times of the replies. Too many failures or a slow average give
 * DIAG_WARNING, otherwise DIAG_OK. A missing gateway is a warning and an exception is an error.
 */
using Microsoft.Win32;
using System;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using static System.Net.Mime.MediaTypeNames;

namespace ModuleDiagnostic
{
    public class PingDiagnostic : GenericDiagnostic
    {
        private readonly NetworkDeviceInfo networkInfo;

        /// <summary>
        /// Tuning for the ping burst: up to 2 of 5 failures are tolerated, an average above 10 ms
        /// warns, and each ping waits at most 1000 ms.
        /// </summary>
        private const int PING_ITERATIONS = 5;
        private const int MAX_FAILED_PINGS = 2;
        private const int MAX_ROUNDTRIP_TIME = 10;
        private const int TIMEOUT = 1000;

        public PingDiagnostic(NetworkDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            Description = "Conducts a ping diagnostic, attempting to ping the gateway address.";
            Progress.Steps = 1;
            Name = nameof(PingDiagnostic);
            DisplayName = "Teste de Ping";
            // Initialize the result with diagnostics information
            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DisplayName);
            networkInfo = info;
        }

        public override void Run()
        {
            Result.Start(LogFile);
            Result.AddMessage("Starting Ping Diagnostic");
            Result.AddMessage("Name: " + networkInfo.Name);
            Result.AddMessage("DeviceID: " + networkInfo.Description);

            // Cancellation here or between pings returns at once, without counting the step or
            // finishing the result.
            if (IsCancelationRequested())
            {
                return;
            }

            try
            {
                var gatewayAddress = Network.GetIPv4GatewayAddress(networkInfo.Name);
                if (Network.IsValidIPv4Address(gatewayAddress) && gatewayAddress != null)
                {
                    using (Ping ping = new Ping())
                    {
                        // TTL 1 with fragmentation disabled means the echo cannot be forwarded
                        // past the first router, which is enough to reach a directly attached
                        // gateway.
                        PingOptions options = new PingOptions(1, true);

                        int failedPings = 0;
                        long totalTime = 0;

                        for (int i = 0; i < PING_ITERATIONS; i++)
                        {
                            if (IsCancelationRequested())
                            {
                                return;
                            }
                            // Each request carries a 32-byte zero payload. A reply with any status
                            // other than Success, including a timeout, counts as a failure.
                            PingReply reply = ping.Send(gatewayAddress, TIMEOUT, new byte[32], options);

                            if (reply.Status == IPStatus.Success)
                            {

                                Result.AddMessage($"Roundtrip time for iteration {i + 1}: {reply.RoundtripTime} ms");
                                totalTime += reply.RoundtripTime;
                            }
                            else
                            {
                                Result.AddMessage($"Ping failed for iteration {i + 1}: {reply.Status}");
                                failedPings++;
                            }
                        }

                        // At most 2 failures means at least 3 replies were summed, so the divisor
                        // below is never zero.
                        if (failedPings <= MAX_FAILED_PINGS)
                        {
                            // Only the replies count: three replies of 12 ms and two failures
                            // give 36 / 3 = 12 ms (integer division), which warns.
                            var averageTime = totalTime / (PING_ITERATIONS - failedPings);
                            if (averageTime > MAX_ROUNDTRIP_TIME)
                            {
                                Result.AddMessage($"Warning: Average roundtrip time exceeds {MAX_ROUNDTRIP_TIME} ms");
                                Result.SetWarningLogs("A conexão de rede está lenta.");
                                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
                            }
                            else
                            {
                                Result.AddMessage($"Average Roundtrip Time: {averageTime} ms.");
                                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_OK);
                            }
                        }
                        else
                        {
                            // Three or more failed pings skip the latency check entirely.
                            Result.AddMessage($"Warning: Number of failed pings exceeds the limit ({MAX_FAILED_PINGS}).");
                            Result.SetWarningLogs("Teste de conexão falhou.");
                            Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
                        }
                    }
                }
                else
                {
                    // Reached when the gateway lookup yields no valid IPv4 address; this is a
                    // warning, not an error.
                    Result.AddMessage("Gateway not available.");
                    Result.SetWarningLogs("Problema ao acessar a rede.");
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
                }
            }
            catch (Exception e)
            {
                // Exceptions from the lookup or from Ping.Send end as DIAG_ERROR yet still reach
                // the step count and Finish below.
                Result.AddMessage("Error during 'ping' execution: " + e.Message);
                Result.SetFailLogs("Problema ao acessar a rede.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }

            Progress.CurrentStep++;
            Result.Finish();
        }
    }
}
