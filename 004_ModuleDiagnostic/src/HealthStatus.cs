/*
 * Summarises the results of diagnostics that have already finished into one motherboard health
 * result. Run zeroes the counters, and CheckModuleStatus tallies the finished list by result code.
 * Run then picks one of three outcomes: a warning when nothing ran, a partial-run warning or error
 * when fewer modules ran than expected, or an aggregate over a complete run. The list is held by
 * reference, so it is read as it stands when Run is called, not when the object is built.
 */
using System;
using System.Collections.Generic;

namespace ModuleDiagnostic
{
    public class HealthStatus : GenericDiagnostic
    {
        readonly List<GenericDiagnostic> DiagnosticFinishedList;
        /// <summary>
        /// The three result counters are zeroed by Run and TotalExecutedModules by
        /// CheckModuleStatus. TotalModules is fixed at construction and includes this module
        /// itself.
        /// </summary>
        int OkModules = 0, WarningModules = 0, ErrorModules = 0, TotalExecutedModules = 0, TotalModules = 0;

        public HealthStatus(List<GenericDiagnostic> diagnosticFinishedList, int totalModules)
        {
            DiagnosticFinishedList = diagnosticFinishedList;

            Description = "Status de saúde da Placa-mãe.";
            Name = "MotherboardHealthStatus";
            DisplayName = "Saúde da placa-mãe: ";
            TotalModules = totalModules;

            // Set the steps to increase precision of progress bar
            Progress.Steps = 1;
        }

        private void CheckModuleStatus()
        {
            TotalExecutedModules = 0;
            foreach (var module in DiagnosticFinishedList)
            {
                // This is an exact runtime-type match: only an object whose type is Motherboard
                // itself is skipped, while a subclass of it would be counted.
                if (module.GetType() == typeof(Motherboard))
                {
                    // skipping motherboard health as it is being analyzed here
                    continue;
                }
                // Unknown and not-supported results count as executed but join none of the three
                // tallies. For example, OK, OK and NOTSUPPORTED give 3 executed and 2 OK, and with
                // no warnings or errors a complete run ends OK.
                TotalExecutedModules++;
                switch (module.GetResult().GetResultCode())
                {
                    case DiagnosticResult.ResultCodes.DIAG_OK:
                        OkModules++;
                        break;
                    case DiagnosticResult.ResultCodes.DIAG_WARNING:
                        WarningModules++;
                        break;
                    case DiagnosticResult.ResultCodes.DIAG_ERROR:
                        ErrorModules++;
                        break;
                    case DiagnosticResult.ResultCodes.DIAG_UNKNOWN:
                    case DiagnosticResult.ResultCodes.DIAG_NOTSUPPORTED:
                        // do nothing
                        break;
                }
            }
        }

        public override void Run()
        {
            // Increment current step
            Progress.CurrentStep++;

            // Reset before every tally so repeated runs do not pile up counts from earlier calls.
            OkModules = 0;
            WarningModules = 0;
            ErrorModules = 0;

            // Check modules
            CheckModuleStatus();

            // Starting Check
            Result.Start(LogFile);

            // Starting function
            Result.AddMessage("Starting Status Check");

            // Check if some diagnostic test was run previously
            if (DiagnosticFinishedList == null || TotalExecutedModules == 0)
            {
                Result.AddMessage("No diagnostic was run prior to motherboard analisys.");
                Result.SetWarningLogs("Nenhum diagnóstico foi realizado até o momento. Por gentileza, execute os diagnósticos para prosseguir.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);

                // Finish Test
                Result.Finish();

                return;
            }

            // Check if all the diagnostic test modules were run.
            int test_modules = TotalModules - 1; // remove self from count
            // Example: TotalModules 6 expects 5. If 3 ran with one error, the result is an error;
            // if 3 ran with no errors, it is a warning even when all 3 were OK. Running as many as
            // or more than expected falls through to the aggregate.
            if (TotalExecutedModules < test_modules)
            {
                var statusBranco = "Atenção: " + TotalExecutedModules.ToString() + " módulo/os de " + test_modules.ToString() + " foram executados.\nPara ter um diagnóstico completo da placa-mãe, execute todos os diagnósticos.\nStatus geral:\n- Modulos OK: " + OkModules.ToString() + ";\n- Modulos com pontos de atenção: " + WarningModules.ToString() + ";\n- Modulos com erros: " + ErrorModules.ToString() + ";";
                var statusLog = "Warning: " + TotalExecutedModules.ToString() + " modules out of " + test_modules.ToString() + " were executed.\nFor a full motherboard diagnostic, run all modules.\nStatus:\n- OK: " + OkModules.ToString() + ";\n- Warnings: " + WarningModules.ToString() + ";\n- Errors: " + ErrorModules.ToString() + ";";

                // Within a partial run, a single error is enough to fail; otherwise the shortfall
                // alone gives a warning.
                if (ErrorModules > 0)
                {
                    Result.AddMessage(statusLog);
                    Result.SetFailLogs(statusBranco);
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
                }
                else
                {
                    Result.AddMessage(statusLog);
                    Result.SetWarningLogs(statusBranco);
                    Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
                }
                // Finish Test
                Result.Finish();

                return;
            }

            // Compute final result
            AddModulesMessage(OkModules, WarningModules, ErrorModules);
            // On a full run, errors outrank warnings. For example, 2 warnings and 1 error take the
            // last branch, whose message counts only the errors.
            if (WarningModules == 0 && ErrorModules == 0)
            {
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_OK);
            }
            else if (WarningModules > 0 && ErrorModules == 0)
            {
                Result.AddMessage(WarningModules.ToString() + " out of " + TotalExecutedModules.ToString() + " with Warnings. Verify executed modules.");
                Result.SetWarningLogs(WarningModules.ToString() + " de " + TotalExecutedModules.ToString() + " com pontos de Atenção. Verifique nos diagnósticos executados.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
            }
            else
            {
                Result.AddMessage(ErrorModules.ToString() + " out of " + TotalExecutedModules.ToString() + " with errors. Verify executed modules.");
                Result.SetFailLogs(ErrorModules.ToString() + " de " + TotalExecutedModules.ToString() + " com erros. Verifique nos diagnósticos executados.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }
            // Finish Test
            Result.Finish();
        }

        private void AddModulesMessage(int okModules, int warningModules, int errorModules)
        {
            Result.AddMessage("Modules OK: " + okModules);
            Result.AddMessage("Modules Warnings: " + warningModules);
            Result.AddMessage("Modules Errors: " + errorModules);
        }
    }
}
