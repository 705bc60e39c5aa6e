/*
 * Runs one upload pass and then ends the process. It loads settings, checks for diagnostic folders
 * and stamps each with machine details and a copy of the agent data file. It then zips the folders
 * and queues the zips to SQS, retrying up to three times, and deletes folders and zips only when
 * every zip was accepted. An exception that reaches Main is logged and ends the pass without
 * retry.
 */
using System.Threading;
using GeneralLibrary;
using DiagnosticUploader.Exceptions;
using DiagnosticUploader.Models;
using DiagnosticUploader.Service;


namespace DiagnosticUploader;

class Program
{
    static async Task Main(string[] args)
    {
        try
        {
            AppSettings.GetConfig();
            UploaderLogger.GetInstance().WriteLog("start", false);

            if (DirectoryFilesService.HasFilesInDirectory())
            {
                var diagnosticConfigModel = new DiagnosticConfigModel
                {
                    SerialNumber = SystemService.GetSerialNumber(),
                    Model = SystemService.GetModel()
                };

                // Missing values only produce a warning; the upload still goes ahead with empty
                // strings.
                if (string.IsNullOrEmpty(diagnosticConfigModel.Model))
                    UploaderLogger.GetInstance().WriteLog("model name is empty", false);
                
                if (string.IsNullOrEmpty(diagnosticConfigModel.SerialNumber))
                    UploaderLogger.GetInstance().WriteLog("serial number is empty", false);

                await DirectoryFilesService.AddDiagnosticInformationInFolder(diagnosticConfigModel);
                DirectoryFilesService.AddUserInformationInFolder();

                var listingZip = DirectoryFilesService.ZipFiles();

                var attempts = 0;
                bool success;
                
                do
                {
                    // Success means every zip was queued across all batches, and each retry
                    // resends the whole list, including zips already accepted earlier. An
                    // exception from Send leaves the loop and is logged below.
                    success = (await SendMessageService.Send(listingZip)).Successful.Count == listingZip.Count;
                    attempts++;
                    
                    if (success)
                    {
                        // This runs only on full success; after three failed attempts the folders
                        // and zips stay on disk.
                        DirectoryFilesService.DeleteDiagnosticFiles(listingZip);
                    }
                    else if (attempts < 3)
                    {
                        UploaderLogger.GetInstance().WriteLog($"Attempts: {attempts}", false);
                        Thread.Sleep(1000);
                    }
                } while (attempts < 3 && !success);
            }
            else
            {
                UploaderLogger.GetInstance().WriteLog("There are no log directories to send", false);
            }
        }
        catch (CustomException e)
        {
            UploaderLogger.GetInstance().WriteLog(e.ToLogString(Environment.StackTrace), false);
        }
        catch (Exception e)
        {
            UploaderLogger.GetInstance().WriteLog(e.ToLogString(Environment.StackTrace), false);
        }
        finally
        {
            // Exit calls Environment.Exit(0), so the process reports code 0 whether the pass
            // succeeded or failed.
            Exit();
        }
    }
    
    internal static void Exit()
    {
        UploaderLogger.GetInstance().WriteLog("exit", false);
        Environment.Exit(0);
    }
}
