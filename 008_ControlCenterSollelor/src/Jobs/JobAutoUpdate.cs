/*
 * A Quartz job that launches ControlUpdate.exe from the application base directory and returns
 * without waiting for it; an exception while starting is logged rather than passed back to the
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

/// <summary>
/// Quartz will not run two executions of the same job key at once, but separate job details built
/// from this class can still overlap.
/// </summary>
[DisallowConcurrentExecution]
class JobAutoUpdate : IJob
{
    private static string GetParentPath()
    {
        return Project.ApplicationBaseDirectory;
    }

    public Task Execute(IJobExecutionContext context)
    {
        try
        {
            string exePath = Path.Combine(GetParentPath(), "ControlUpdate.exe");
            ControlLogger.GetInstance().WriteLog($"start ControlUpdate job || Path: {exePath}", false);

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
            process.Start();
        }
        catch (Exception e)
        {
            ControlLogger.GetInstance().WriteLog(e.ToLogString(Environment.StackTrace), false);
        }

        // The task is already complete because Process.Start returns once the child is launched;
        // disposing the Process object releases its handle and leaves the child running.
        return Task.CompletedTask;
    }
}
