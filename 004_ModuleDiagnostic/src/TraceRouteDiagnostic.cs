/*
 * Traces the route to an adapter's IPv4 gateway by running the system folder's tracert with the
 * gateway address as its argument, then logs the process output, error text and exit code. An exit
 * code of 0 gives OK and any other exit code gives a warning. A missing or invalid gateway also
 * gives a warning, and an exception gives an error. Cancellation checks before and after the
 * process return without finishing the result or advancing progress.
 */
using InfrastructureShared;
using System;

namespace ModuleDiagnostic
{
    public class TraceRouteDiagnostic : GenericDiagnostic
    {
        private readonly NetworkDeviceInfo networkInfo;
        /// <summary>
        /// Never reassigned in this class, so Execute always receives -1 here.
        /// </summary>
        private readonly int processTimeout = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceRouteDiagnostic"/> class.
        /// </summary>
        public TraceRouteDiagnostic(NetworkDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            Description = "Conducts a trace route diagnostic, using the tracert command to trace the route to the gateway address.";

            Progress.Steps = 1;

            Name = nameof(TraceRouteDiagnostic);
            DisplayName = "Rastreamento de Rota";

            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DisplayName);

            networkInfo = info;
        }

        /// <summary>
        /// Executes the trace route diagnostic and logs the results.
        /// </summary>
        public override void Run()
        {
            Result.Start(LogFile);

            Result.AddMessage("Starting Trace Route Diagnostic");
            Result.AddMessage("Name: " + networkInfo.Name);
            Result.AddMessage("DeviceID: " + networkInfo.Description);
            // Return if the cancel is requested
            if (IsCancelationRequested())
                return;

            try
            {
                // The adapter is looked up by its Name, and the call may return null.
                System.Net.IPAddress? gatewayAddress = Network.GetIPv4GatewayAddress(networkInfo.Name);
                // The null test lets the compiler treat gatewayAddress as non-null for the
                // ToString call below.
                if (Network.IsValidIPv4Address(gatewayAddress) && gatewayAddress != null)
                {
                    // Execute the "tracert" command
                    ExternalProcessResults processResults = ExternalProcess.Execute(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\tracert", gatewayAddress.ToString(), processTimeout, CancelationTokenSource.Token);

                    // Returning here skips the exit-code handling, the progress step and Finish.
                    if (IsCancelationRequested()) return;

                    // Logs the result
                    if (!string.IsNullOrEmpty(processResults.Output))
                    {
                        Result.AddMessage(processResults.Output);
                    }

                    // Logs any error
                    if (!string.IsNullOrEmpty(processResults.Error))
                    {
                        Result.AddMessage(processResults.Error);
                    }

                    // Process exit code
                    int resultExit = processResults.ExitCode;
                    Result.AddExitCode(resultExit);

                    // Define the DiagnosticResult
                    DiagnosticResult.ResultCodes resultCode = resultExit == 0 ? DiagnosticResult.ResultCodes.DIAG_OK : DiagnosticResult.ResultCodes.DIAG_WARNING;
                    // Any nonzero exit becomes a warning rather than an error, so an unreachable
                    // hop does not fail the diagnostic.
                    Result.SetResultCode(resultCode);
                }
                else
                {
                    Result.AddMessage("Gateway not available.");
                    Result.SetWarningLogs("Problema ao acessar a rede.");
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
                }

            }
            catch (Exception e)
            {
                Result.AddMessage("Error during 'tracert' execution: " + e.Message);
                Result.SetFailLogs("Problema ao acessar a rede.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }

            // Reached on the success, warning and exception paths, so the single step is counted
            // whichever way the run ended.
            Progress.CurrentStep++;

            Result.Finish();
        }
    }
}
