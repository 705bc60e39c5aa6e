using System.Globalization;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text.Json;
using ModuleDiagnostic;

namespace Program.Tests;

/// <summary>
/// What the diagnostics page sets going: a run through DiagnosticWorker, the log buttons' LogContext
/// calls.
/// </summary>
public class ModuleDiagnosticPageTests
{
    private const uint Continuous = 0x80000000, SystemAndDisplay = 0x3;

    /// <summary>
    /// kernel32's SetThreadExecutionState, which the worker calls through PowerManagement: a shared
    /// library built here with the machine's C compiler; it records the flags it is given.
    /// </summary>
    private static readonly Lazy<IntPtr> Kernel32 = new(() => TestEnv.UseNativeLibrary("kernel32", """
        unsigned int last_state, all_states;
        unsigned int SetThreadExecutionState(unsigned int flags)
        { unsigned int previous = last_state; last_state = flags; all_states |= flags; return previous; }
        """, typeof(PowerManagement).Assembly));

    private static uint ReadState(string name) => (uint)Marshal.ReadInt32(NativeLibrary.GetExport(Kernel32.Value, name));

    [Fact]
    public void WorkerRunRecordsItsTimesAndTurnsTmpIntoOneRunFolderWithTheResultsJson()
    {
        var dir = ModuleDiagnosticCoreTests.NewRun();
        _ = Kernel32.Value;
        if (Directory.Exists(IpdtRunner.IpdtPath))
            Directory.Delete(IpdtRunner.IpdtPath, true);
        var started = DateTime.Now;
        // Memory passes (less than one chunk to test); the processor fails without its tools.
        var modules = new List<GenericDiagnostic>
        {
            new UnifiedMemoryTest(new MemoryDeviceInfo { TotalPhysical = 16UL << 30, AvailablePhysical = 100UL << 20 }),
            new Cpu(new CpuDeviceInfo { DisplayName = "CPU 8-core" })
        };

        // As DiagnosticMonitor.StartWorkerThread starts a run of chosen modules.
        var worker = new DiagnosticWorker();
        var thread = new Thread(worker.Main) { IsBackground = true };
        thread.Start(modules);
        Assert.True(thread.Join(120_000));

        Assert.True(worker.IsFinished);
        Assert.Equal((Continuous | SystemAndDisplay, Continuous), (ReadState("all_states"), ReadState("last_state")));
        using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "ModulesConfig", "diagnostic_settings.json")));
        DateTime Time(string name) => settings.RootElement.GetProperty(name).GetDateTime();
        Assert.True(Time("LastStartTimeExecution") >= started);
        Assert.True(Time("LastExecution") >= Time("LastStartTimeExecution"));
        Assert.True(Time("LastUnsuccessfulExecution") >= Time("LastExecution"));

        var logs = Path.Combine(dir, "DiagnosticLogs");
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(logs, "tmp")));
        var run = Assert.Single(Directory.GetDirectories(logs), d => Path.GetFileName(d) != "tmp");
        // The uploader takes folders whose name holds '_' and '-' and reads the time from it.
        DateTime.ParseExact(Path.GetFileName(run), LogContext.TIME_STAMP_FORMAT + "'_0'", CultureInfo.InvariantCulture);
        Assert.Contains(Directory.GetFiles(run, "*.log"), f => Path.GetFileName(f).StartsWith("memória ram-"));
        Assert.Contains(Directory.GetFiles(run, "*.log"), f => Path.GetFileName(f).StartsWith("processador-"));
        using var json = JsonDocument.Parse(File.ReadAllText(Assert.Single(Directory.GetFiles(run, "*_0.json"))));
        var results = json.RootElement.GetProperty("modules").EnumerateArray()
            .Select(m => (m.GetProperty("parentModuleName").GetString(), m.GetProperty("result").GetString())).ToList();
        Assert.Contains(("Memória RAM", "DIAG_OK"), results);
        Assert.Contains(("Processador", "DIAG_ERROR"), results);
    }

    /// <summary>A fresh log context holding one closed run and a file of the current run in tmp.</summary>
    private static string WithOneRun()
    {
        var dir = ModuleDiagnosticCoreTests.NewRun();
        File.WriteAllText(Path.Combine(LogContext.Instance.logFolderTmp, "done.log"), "done");
        LogContext.Instance.processTmpFolder();
        File.WriteAllText(Path.Combine(LogContext.Instance.logFolderTmp, "current.log"), "current");
        return Path.Combine(dir, "DiagnosticLogs");
    }

    [Fact]
    public void DeletingLogsRemovesTheRunFoldersButKeepsTmp()
    {
        var logs = WithOneRun();

        LogContext.Instance.deleteLogFolder();

        Assert.Equal([Path.Combine(logs, "tmp")], Directory.GetDirectories(logs));
        Assert.Equal("current", File.ReadAllText(Path.Combine(logs, "tmp", "current.log")));
    }

    [Fact]
    public void ExportingLogsWritesAZipOfTheLogFolderIntoTheChosenFolder()
    {
        var logs = WithOneRun();
        var target = TestEnv.NewTempDir();

        LogContext.Instance.exportZippedLogs(target);

        using var zip = ZipFile.OpenRead(Assert.Single(Directory.GetFiles(target, "*_0.zip")));
        var run = Path.GetFileName(Assert.Single(Directory.GetDirectories(logs), d => Path.GetFileName(d) != "tmp"));
        Assert.Contains(zip.Entries, e => e.FullName == $"{run}/done.log");
        Assert.Contains(zip.Entries, e => e.FullName == "tmp/current.log");
    }
}
