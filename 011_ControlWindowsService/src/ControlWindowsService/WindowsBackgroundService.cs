/*
 * Runs once when the service starts: it deletes any scheduled task with the fixed name, registers
 * a new one that launches the configured executable with its argument for the Administrators group
 * at the highest run level, starts that task, and then ends the whole process. Each step opens its
 * own TaskService connection, in sequence, with two-second pauses after the deletion and after the
 * registration. Every step and every error message is written through InfoLogger.
 */
using System.Threading.Tasks;
using System;
using Microsoft.Win32.TaskScheduler;
using Microsoft.Extensions.Hosting;
using System.Threading;

namespace ControlWindowsService;

public sealed class WindowsBackgroundService : BackgroundService
{
    #region Constants

    private const string PathApp = @"C:\Program Files\Control Center Sollelor\ControlCenterSollelor.exe";
    /// <summary>
    /// Well-known SID of the built-in Administrators group, used below as the task's group
    /// principal.
    /// </summary>
    private const string SidAdministrator = "S-1-5-32-544";
    private const string TaskDefinitionName = "StartupControl4024aec3";
    private const string TaskAppArguments = "WindowStateMinimized";
    private const int SleepTime = 2000;

    #endregion

    #region Methods

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            try
            {
                InfoLogger.Write("control launch service execute async");

                using (var ts = new TaskService())
                {
                    // The true argument makes the search include subfolders, not just the root
                    // folder.
                    var existingTask = ts.FindTask(TaskDefinitionName, true);
                    if (existingTask is not null)
                    {
                        InfoLogger.Write("delete task");
                        ts.RootFolder.DeleteTask(existingTask.Name, true);
                        Thread.Sleep(SleepTime);
                    }
                }

                using (var ts = new TaskService())
                {
                    using var td = ts.NewTask();

                    // Group logon with the Highest run level makes the task run elevated for
                    // members of the group set by GroupId.
                    td.Principal.LogonType = TaskLogonType.Group;
                    td.Principal.RunLevel = TaskRunLevel.Highest;
                    td.Principal.GroupId = SidAdministrator;
                    td.Actions.Add(new ExecAction(PathApp, TaskAppArguments, null));
                    ts.RootFolder.RegisterTaskDefinition(TaskDefinitionName, td);

                    InfoLogger.Write("register task");
                }

                Thread.Sleep(SleepTime);

                using (var ts = new TaskService())
                {
                    // If the lookup finds nothing, the null-conditional call runs nothing, but
                    // "run task" is still logged.
                    ts.FindTask(TaskDefinitionName, true)?.Run();
                    InfoLogger.Write("run task");
                }

                await Task.Delay(TimeSpan.FromMilliseconds(SleepTime), stoppingToken);
            }
            catch (TaskCanceledException ex)
            {
                InfoLogger.Write("Error Message: " + ex.Message);
            }
            catch (Exception ex)
            {
                InfoLogger.Write("Error Message: " + ex.Message);
            }
            finally
            {
                try
                {
                    // Ends the process with exit code 1 after every path through the inner try,
                    // whether it succeeded or failed, so the host does not keep running.
                    Environment.Exit(1);
                }
                catch (Exception ex)
                {
                    InfoLogger.Write("Error Message: " + ex.Message);
                }
            }
        }
        catch (OperationCanceledException ex)
        {
            InfoLogger.Write("Error Message: " + ex.Message);
        }
        catch (Exception ex)
        {
            InfoLogger.Write("Error Message: " + ex.Message);
            Environment.Exit(1);
        }
    }

    #endregion
}
