/*
 * Runs the system dxdiag tool to export its report as XML, then reads two sections of that report
 * and turns them into a pass or fail result for one video device. Run logs the device details and
 * checks admin rights and cancellation. It then launches dxdiag under a two-minute timeout linked
 * with a user-cancel source, while a background task polls the framework's cancel flag every 100
 * ms and trips that linked source. GetXmlChildNode waits for the report file to appear, loads it
 * and returns each text child of the chosen node as "Name: text". Only the DxDiagNotes entries
 * that mention DisplayTab decide the result, and the XML file is deleted on the normal path.
 */
using System.Xml;
using System.Collections.Generic;

using System.Management;
using System.Threading;
using System.Threading.Tasks;
using InfrastructureShared;

namespace ModuleDiagnostic
{
    /// <summary>
    /// DirectX diagnostic class.
    /// </summary>
    public class DirectX : GenericDiagnostic
    {
        /// <summary>
        /// Set once in the constructor and only read for the log lines at the start of Run.
        /// </summary>
        private readonly VideoDeviceInfo videoInfo;
        private readonly int processTimeout = -1;
        /// <summary>
        /// Relative name, used both as the argument after /x for dxdiag and as the path read back
        /// and deleted here.
        /// </summary>
        private readonly string dxDiagXmlDocName = "DxDiagXml.xml";
        /// <summary>
        /// Absolute XPath whose text children are only logged and never affect the result.
        /// </summary>
        private readonly string dxDiagXmlSysInfoNode = "/DxDiag/SystemInformation";
        /// <summary>
        /// Absolute XPath whose children decide the result; among them only entries containing
        /// DisplayTab are judged.
        /// </summary>
        private readonly string dxDiagXmlDiagNotesNode = "/DxDiag/DxDiagNotes";


        /// <summary>
        /// Constructor of the DirectX diagnostic class.
        /// </summary>
        /// <param name="info">VideoDeviceInfo containing parameters about the requested video device.</param>
        /// <param name="parentDiagnostic">The parent diagnostic object forwarded to this diagnostic.</param>
        public DirectX(VideoDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            Name = "DirectX Diagnostic";
            DisplayName = "Diagnóstico do DirectX";
            Description = "DirectX Diagnostic Tool: Verifies DirectX functionality in the system.";
            // One step, advanced once after dxdiag returns.
            Progress.Steps = 1;
            // Without a parent, the display name also serves as the group name.
            Result.SetDiagnosticInfo(parentDiagnostic?.GetName() ?? DisplayName, DisplayName, info.DisplayName);
            videoInfo = info;
        }

        /// <summary>
        /// Start the execution of the diagnostic,
        /// </summary>
        public override void Run()
        {
            Result.Start(LogFile);
            Result.AddMessage("Starting DirectX Diagnostic");
            Result.AddMessage("Card Name: " + videoInfo.VideoCardName);
            Result.AddMessage("Memory Size (Bytes): " + videoInfo.VideoMemory);
            Result.AddMessage("Horizontal Resolution: " + videoInfo.CurrentHorizontalResolution);
            Result.AddMessage("Vertical Resolution: " + videoInfo.CurrentVerticalResolution);
            Result.AddMessage("Refresh Rate: " + videoInfo.CurrentRefreshRate);

            // Admin rights are checked first, so dxdiag is never launched without them; both early
            // returns leave the result unfinished here.
            if (MissingAdmRights()) return;
            if (IsCancelationRequested()) return;
            // Ends the cancel-watcher loop when the run leaves the try block, however it leaves.
            var testEndedToken = new CancellationTokenSource();
            try
            {
                // Starts as OK; only a failing DisplayTab note or the else branch below lowers it
                // to error.
                DiagnosticResult.ResultCodes resultCode = DiagnosticResult.ResultCodes.DIAG_OK;
                using CancellationTokenSource globalCancel = new();
                using CancellationTokenSource timeoutCancel = new(TimeSpan.FromMilliseconds(120000));
                // Trips when either the 120000 ms timer expires or the watcher cancels
                // globalCancel. The same token bounds both the dxdiag wait and the XML polling, so
                // they share one two-minute budget.
                using var linked = CancellationTokenSource.CreateLinkedTokenSource(timeoutCancel.Token, globalCancel.Token);
                // Monitor global cancel token
                Task.Run(() =>
                {
                    // The testEndedToken check is what stops this loop after a normal finish,
                    // because nothing cancels the linked source in that case.
                    while (!linked.IsCancellationRequested && !testEndedToken.IsCancellationRequested)
                    {
                        if (IsCancelationRequested())
                            globalCancel?.Cancel();
                        // With a 100 ms poll, a user cancel reaches dxdiag and the XML wait within
                        // about that delay.
                        Thread.Sleep(100);
                    }
                });
                // A report left by an earlier run that ended before deleting it is not this run's.
                File.Delete(dxDiagXmlDocName);
                (string output, string error, int exitCode) = ExecuteProcessAsync(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\" + "dxdiag", "/x " + dxDiagXmlDocName, linked.Token).Result;
                // Checked before counting the step, so a cancelled run neither advances progress
                // nor logs the tool output.
                if (IsCancelationRequested()) return;
                Progress.CurrentStep++;
                if (!string.IsNullOrEmpty(output)) { Result.AddMessage(output); }
                if (!string.IsNullOrEmpty(error)) { Result.AddMessage(error); }

                if (IsCancelationRequested()) return;
                // A nonzero exit code is only logged; the result still depends on the XML content.
                if (exitCode != 0)
                {
                    Result.AddMessage("Execution of 'dxdiag' exited with code: " + exitCode);
                }

                // Open and query the XML file
                Result.AddMessage("Querying output XML file...");
                // Each call polls until the file exists and then loads it again; the timeout or a
                // user cancel ends the polling when dxdiag wrote no file.
                List<string>? dxDiagSystemInformation = GetXmlChildNode(dxDiagXmlDocName, dxDiagXmlSysInfoNode, linked);
                List<string>? dxDiagDiagNotes = GetXmlChildNode(dxDiagXmlDocName, dxDiagXmlDiagNotesNode, linked);
                // GetXmlChildNode returns an empty list when a node is absent, and an empty notes
                // list leaves the result OK because no DisplayTab entry is checked.
                if (dxDiagSystemInformation != null && dxDiagDiagNotes != null)
                {
                    Result.AddMessage(dxDiagXmlSysInfoNode + ":");
                    foreach (string value in dxDiagSystemInformation) { Result.AddMessage(value ?? ""); }
                    Result.AddMessage(dxDiagXmlDiagNotesNode + ":");
                    foreach (string value in dxDiagDiagNotes)
                    {
                        // Each value has the form "Name: text", so DisplayTab may match in either
                        // part. An entry reading "DisplayTab1: No problems found." passes; any
                        // other DisplayTab text marks an error.
                        if (value.Contains("DisplayTab"))
                        {
                            Result.AddMessage(value ?? "");
                            if (!value.Contains("No problems found."))
                            {
                                Result.AddMessage("Execution of 'dxdiag' found an error: " + value + ".");
                                resultCode = DiagnosticResult.ResultCodes.DIAG_ERROR;
                                Result.SetFailLogs("Erro identificado ao testar as informações gráficas.");
                                // Stops at the first failing DisplayTab note, so only one such
                                // error is reported.
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (IsCancelationRequested()) return;
                    Result.AddMessage("Error: XML node is empty.");
                    resultCode = DiagnosticResult.ResultCodes.DIAG_ERROR;
                    Result.SetFailLogs("Erro identificado ao testar as informações gráficas.");
                }

                // The catch block and the early cancel returns skip this delete.
                if (File.Exists(dxDiagXmlDocName))
                {
                    Result.AddMessage("Deleting " + dxDiagXmlDocName + " file...");
                    File.Delete(dxDiagXmlDocName);
                }
                Result.SetResultCode(resultCode);
                Result.Finish();
            }
            catch (Exception ex)
            {
                // A cancel can surface here as an exception from the process wait or from
                // GetXmlChildNode. It returns without recording an error.
                if (IsCancelationRequested()) return;
                Result.AddMessage("Error during 'dxdiag' execution: " + ex.Message);
                Result.SetFailLogs("Erro identificado ao testar as informações gráficas.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
                Result.Finish();
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns inside it, so
                // the watcher task always stops.
                testEndedToken.Cancel();
            }
        }

        /// <summary>
        /// Method to retrieve all child node Values from XML node 
        /// </summary>
        /// <param name="xmlPath">Full path for XML file</param>
        /// <param name="parentNode">Parent node of lood for your child nodes</param>
        /// <returns>A List with all child node Values</returns>
        private static List<string> GetXmlChildNode(string xmlPath, string parentNode, CancellationTokenSource cancellationTokenSource)
        {
            // All three arguments are required; a null throws before any file access.
            ArgumentNullException.ThrowIfNull(xmlPath);
            ArgumentNullException.ThrowIfNull(parentNode);
            ArgumentNullException.ThrowIfNull(cancellationTokenSource);

            XmlDocument xmlDocument = new();
            List<string> xmlValues = [];
            // Checks for the file again on every pass with no delay; only the file appearing or
            // the source being cancelled ends the loop.
            while (!cancellationTokenSource.IsCancellationRequested)
            {
                if (File.Exists(xmlPath))
                {
                    // Loads on the first pass that sees the file. If the file is still being
                    // written, Load can throw, and that exception reaches Run's catch block.
                    xmlDocument.Load(xmlPath ?? "");
                    // A missing node gives null here, so the method returns an empty list.
                    XmlNode? node = xmlDocument.SelectSingleNode(parentNode);
                    if (node?.ChildNodes != null)
                        foreach (XmlNode child in node.ChildNodes)
                        {
                            // Skips children whose first child carries no text, such as elements
                            // that hold only nested elements.
                            if (child.FirstChild != null && child.FirstChild.Value != null)
                            {
                                // Only CRLF pairs are removed, keeping each entry on one log line;
                                // for example, <Time>12:00</Time> becomes "Time: 12:00".
                                xmlValues.Add(child.Name + ": " + child.FirstChild?.Value.Replace("\r\n", string.Empty));
                            }
                        }
                    // Returns after the first successful load, even if the node was missing or had
                    // no text children.
                    return xmlValues;
                }

            } throw new OperationCanceledException("Operation was canceled before the XML file was created.");
        }
    }
}
