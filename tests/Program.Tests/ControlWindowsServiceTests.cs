/*
 * Runs the built service twice in one temp folder and checks the startup task's JSON file after
 * each run. The second run starts from an altered, never-run copy of that file, so passing shows
 * the service replaces an existing task.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;

namespace Program.Tests;

public class ControlWindowsServiceTests
{
    private const string TaskName = "StartupControl4024aec3";

    /// <summary>Runs the built service (copied beside the tests) in the folder, its tasks kept in tasks/.</summary>
    private static int RunService(string dir)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ControlWindowsService.dll"));
        start.Environment["TASK_SCHEDULER_STAND_IN_DIR"] = Path.Combine(dir, "tasks");
        using var process = Process.Start(start)!;
        // Output is drained before waiting, so the child cannot stall on a full pipe.
        process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(60_000));
        return process.ExitCode;
    }

    private static void AssertStartupTaskRan(JsonNode task)
    {
        var principal = task["Definition"]!["Principal"]!;
        Assert.Equal("Group", (string?)principal["LogonType"]);
        Assert.Equal("Highest", (string?)principal["RunLevel"]);
        Assert.Equal("S-1-5-32-544", (string?)principal["GroupId"]);
        var action = Assert.Single(task["Definition"]!["Actions"]!.AsArray())!;
        Assert.Equal(@"C:\Program Files\Control Center Sollelor\ControlCenterSollelor.exe", (string?)action["Path"]);
        Assert.Equal("WindowStateMinimized", (string?)action["Arguments"]);
        // The app is not installed here, so the run is recorded with Windows' file-not-found result.
        Assert.NotNull(task["LastRunTime"]);
        Assert.Equal("0x80070002", (string?)task["LastTaskResult"]);
    }

    [Fact]
    public void Run_RegistersAndRunsTheStartupTask_ReplacingOneOfThatName_ThenExitsWith1()
    {
        var dir = TestEnv.NewTempDir();
        var file = Path.Combine(dir, "tasks", TaskName + ".json");

        Assert.Equal(1, RunService(dir));
        var task = JsonNode.Parse(File.ReadAllText(file))!;
        AssertStartupTaskRan(task);

        // An older definition of that name, never run, is deleted and registered anew.
        task["Definition"]!["Actions"]![0]!["Arguments"] = "Old";
        // With the run record removed and the arguments changed, the next check passes only if the
        // task was registered afresh and run again.
        task.AsObject().Remove("LastRunTime");
        task.AsObject().Remove("LastTaskResult");
        File.WriteAllText(file, task.ToJsonString());

        Assert.Equal(1, RunService(dir));
        // A single file shows the task was replaced, not stored twice.
        Assert.Equal(file, Assert.Single(Directory.GetFiles(Path.Combine(dir, "tasks"))));
        AssertStartupTaskRan(JsonNode.Parse(File.ReadAllText(file))!);
        var log = File.ReadAllText(Assert.Single(Directory.GetFiles(dir, "*_control_launch_service_*.log")));
        Assert.Contains("delete task", log);
    }
}
