/*
 * A Quartz job that launches ControlDataAnalysis.exe with a command-line argument read from the
 * job's data map. This lets one job class serve several schedules that differ only by that
 * argument. Exceptions while starting are logged, not rethrown, so the scheduler always sees a
 * completed run.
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
class JobDataAnalysis : IJob
{
    /// <summary>
    /// Computed once, when the type is first used, and reused by every execution.
    /// </summary>
    private static readonly string PathExeFile = Path.Combine(GetParentPath(), "ControlDataAnalysis.exe");

    private static string GetParentPath()
    {
        return Project.ApplicationBaseDirectory;
    }

    public Task Execute(IJobExecutionContext context)
    {
        try
        {
            // The value is the "arguments" entry that RegistryJobs stores in each job detail, for
            // example "--metrics" or "--sendHistory".
            string dataValue = context.JobDetail.JobDataMap.GetString("arguments");
            ControlLogger.GetInstance().WriteLog($"start ControlDataAnalysis job || Path: {PathExeFile}", false);

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = PathExeFile,
                Arguments = dataValue,
                RedirectStandardOutput = false,
                RedirectStandardError = false,
                UseShellExecute = false,
                CreateNoWindow = true,
                Verb = "runas"
            };

            using Process process = new Process();
            process.StartInfo = startInfo;
            // Start only launches the child; the using declaration disposes the Process wrapper
            // when the try block ends, and the child keeps running.
            process.Start();
        }
        catch (Exception e)
        {
            ControlLogger.GetInstance().WriteLog("####### - JobDataAnalysis.Execute Exception: " + e.Message, false);
            ControlLogger.GetInstance().WriteLog(e.ToLogString(Environment.StackTrace), false);
        }

        return Task.CompletedTask;
    }
}
