/*
 * A Quartz job that starts DiagnosticUploader.exe from the application base directory without
 * waiting for it to finish. Any exception from the start is logged instead of being passed to the
 * scheduler.
 */
using Quartz;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using InfrastructureShared;
using InfrastructureShared.Constants;
using InfrastructureShared.Helpers;

namespace ControlCenterSollelor.Jobs;

[DisallowConcurrentExecution]
class JobLogUploader : IJob
{
    private static string GetParentPath()
    {
        return Project.ApplicationBaseDirectory;
    }

    public Task Execute(IJobExecutionContext context)
    {
        try
        {
            // The path is rebuilt on each run from Project.ApplicationBaseDirectory.
            string exePath = Path.Combine(GetParentPath(), "DiagnosticUploader.exe");
            ControlLogger.GetInstance().WriteLog($"start DiagnosticUploader job || Path: {exePath}", false);

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = exePath,
                RedirectStandardOutput = false,
                RedirectStandardError = false,
                UseShellExecute = false,
                CreateNoWindow = true,
                Verb = "runas"
            };

            using Process process = new Process();
            process.StartInfo = startInfo;
            // Start only launches the child; disposing the Process wrapper when the try block ends
            // leaves the child running.
            process.Start();
        }
        catch (Exception e)
        {
            ControlLogger.GetInstance().WriteLog(e.ToLogString(Environment.StackTrace), false);
        }

        return Task.CompletedTask;
    }
}
