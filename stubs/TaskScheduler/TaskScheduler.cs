// Stand-in for the Windows Task Scheduler (package TaskScheduler) on a non-Windows host. Each task
// registered in the root folder is a JSON file <name>.json under TASK_SCHEDULER_STAND_IN_DIR (else
// LocalApplicationData/TaskSchedulerStandIn). Run() starts the exec action's program when it exists
// and records the run's time and result in the task's file, as Windows records its last run result:
// 0x80070002 when the program is missing, 0x00041301 while it runs, then its exit code.
using System.ComponentModel;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Microsoft.Win32.TaskScheduler;

public enum TaskLogonType
{
    None,
    Group
}

public enum TaskRunLevel
{
    LUA,
    Highest
}

public sealed class TaskPrincipal
{
    public TaskLogonType LogonType { get; set; }
    public TaskRunLevel RunLevel { get; set; }
    public string? GroupId { get; set; }
}

public sealed class ExecAction
{
    public ExecAction(string path, string? arguments, string? workingDirectory)
    {
        Path = path;
        Arguments = arguments;
        WorkingDirectory = workingDirectory;
    }

    public string Path { get; }
    public string? Arguments { get; }
    public string? WorkingDirectory { get; }
}

public sealed class ActionCollection : List<ExecAction>
{
}

public sealed class TaskDefinition : IDisposable
{
    public TaskPrincipal Principal { get; init; } = new();
    public ActionCollection Actions { get; init; } = new();

    public void Dispose()
    {
    }
}

/// <summary>The contents of a task's file.</summary>
internal sealed class TaskFile
{
    public string Name { get; set; } = "";
    public TaskDefinition Definition { get; set; } = new();
    public DateTime? LastRunTime { get; set; }
    public string? LastTaskResult { get; set; }
}

public sealed class Task
{
    private static readonly object FileLock = new();
    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new JsonStringEnumConverter() }
    };

    internal Task(string name)
    {
        Name = name;
    }

    public string Name { get; }

    internal static string Folder =>
        Environment.GetEnvironmentVariable("TASK_SCHEDULER_STAND_IN_DIR") is { Length: > 0 } dir
            ? dir
            : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskSchedulerStandIn");

    internal static string FileOf(string name) => System.IO.Path.Combine(Folder, name + ".json");

    internal static void Write(TaskFile file)
    {
        lock (FileLock)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(FileOf(file.Name), JsonSerializer.Serialize(file, Json));
        }
    }

    private void RecordRun(DateTime? time, int result)
    {
        lock (FileLock)
        {
            var file = JsonSerializer.Deserialize<TaskFile>(File.ReadAllText(FileOf(Name)), Json)!;
            file.LastRunTime = time ?? file.LastRunTime;
            file.LastTaskResult = $"0x{result:X8}";
            Write(file);
        }
    }

    /// <summary>Starts the task's exec actions; the outcome goes to the task's file, not to the caller.</summary>
    public void Run()
    {
        var file = JsonSerializer.Deserialize<TaskFile>(File.ReadAllText(FileOf(Name)), Json)!;
        foreach (var action in file.Definition.Actions)
        {
            var now = DateTime.Now;
            if (!File.Exists(action.Path))
            {
                RecordRun(now, unchecked((int)0x80070002));
                continue;
            }

            try
            {
                var process = Process.Start(new ProcessStartInfo(action.Path, action.Arguments ?? "")
                {
                    WorkingDirectory = action.WorkingDirectory ?? "",
                    UseShellExecute = false
                })!;
                RecordRun(now, 0x00041301);
                process.EnableRaisingEvents = true;
                process.Exited += (_, _) => RecordRun(null, process.ExitCode);
            }
            catch (Win32Exception ex)
            {
                RecordRun(now, ex.HResult);
            }
        }
    }
}

public sealed class TaskFolder
{
    internal TaskFolder()
    {
    }

    public Task RegisterTaskDefinition(string path, TaskDefinition definition)
    {
        // A task of the same name is replaced, its run history with it.
        Task.Write(new TaskFile { Name = path, Definition = definition });
        return new Task(path);
    }

    public void DeleteTask(string name, bool exceptionOnNotExists = true)
    {
        if (File.Exists(Task.FileOf(name)))
            File.Delete(Task.FileOf(name));
        else if (exceptionOnNotExists)
            throw new FileNotFoundException("The task does not exist.", name);
    }
}

public sealed class TaskService : IDisposable
{
    public TaskFolder RootFolder { get; } = new();

    public TaskDefinition NewTask() => new();

    /// <summary>Null when no task of that name is registered; the stand-in has only the root folder.</summary>
    public Task? FindTask(string name, bool searchAllFolders = true) =>
        File.Exists(Task.FileOf(name)) ? new Task(name) : null;

    public void Dispose()
    {
    }
}
