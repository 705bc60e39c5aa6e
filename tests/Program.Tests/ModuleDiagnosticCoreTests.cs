/*
 * Runs the diagnostic module's tests directly on this machine and checks what they leave behind.
 * Most tests first call NewRun, which points LogContext at a fresh temp folder and gives
 * GenericDiagnostic a new cancellation source. They then build a device info object, run one
 * diagnostic, and check its result code, its progress, and the JSON entries and log files its
 * DiagnosticLog wrote. The memory rotation test keeps both of its runs under one NewRun, because
 * the rotation state is saved in that folder's ModulesConfig. The last tests check a native struct
 * layout through Marshal, and the merge of sub-results through a private GenericDiagnostic
 * subclass.
 */
using System.Runtime.InteropServices;
using ModuleDiagnostic;
using static DiagnosticResult;

namespace Program.Tests;

/// <summary>
/// 004's diagnostics run as the module runs them: each writes through the run's DiagnosticLog into
/// LogContext's tmp folder under a fresh temp folder.
/// </summary>
public class ModuleDiagnosticCoreTests
{
    /// <summary>
    /// Bytes in one mebibyte; for example, 320 * MiB is 335,544,320 bytes.
    /// </summary>
    private const ulong MiB = 1024 * 1024;

    /// <summary>A fresh log context and a live cancellation source, as the monitor sets them.</summary>
    internal static string NewRun()
    {
        // A folder made for this run; the Single asserts on logFolderTmp and ModulesConfig rely on
        // it holding nothing from other tests.
        var dir = TestEnv.NewTempDir();
        LogContext.Instance.InitLogContext(dir);
        // The source is static and shared, and some tests cancel it; reusing a cancelled source
        // would start the next test already cancelled.
        GenericDiagnostic.CancelationTokenSource = new CancellationTokenSource();
        // Returned so callers can find files written under it, such as ModulesConfig, or use it as
        // a volume.
        return dir;
    }

    [Fact]
    public void WalkingOnesTestsOneChunkAndWritesItsLogAndJsonEntry()
    {
        NewRun();
        // 80 % of 320 MiB is exactly one 256 MiB chunk.
        var memory = new MemoryDeviceInfo { AvailablePhysical = 320 * MiB, DisplayName = "DIMM0" };
        // The test sets LogFile itself; the name given to DiagnosticLog becomes the log file's
        // prefix, matched below as "memória ram-*.log".
        var test = new WalkingOnes(memory, null!) { LogFile = new DiagnosticLog("memória ram") };

        test.Run();

        Assert.Equal(ResultCodes.DIAG_OK, test.GetResult().GetResultCode());
        Assert.True(test.GetResult().isModuleFinished());
        // A finished run has advanced its progress through all of its steps.
        Assert.Equal(test.GetProgress().Steps, test.GetProgress().CurrentStep);
        // Run without a parent cluster, the single entry carries the test's own name as both
        // parent and module name.
        var entry = Assert.Single(test.LogFile.GetJsonModuleLogs());
        Assert.Equal(("Teste padrão 1", "Teste padrão 1", "DIMM0", "DIAG_OK"),
            (entry.ParentModuleName, entry.ModuleName, entry.DeviceId, entry.Result));
        var log = File.ReadAllText(Assert.Single(Directory.GetFiles(LogContext.Instance.logFolderTmp, "memória ram-*.log")));
        // 0.25 GB is the one 256 MiB chunk: 256 / 1024.
        Assert.Contains("Successfully allocated 0.25 GB", log);
        Assert.Contains("Memory test success!", log);
    }

    [Fact]
    public void MemoryRotationRunsAnotherPatternEachTimeAndRecordsIt()
    {
        // The folder is kept to find the rotation file that the runs save under it.
        var dir = NewRun();
        // Less than one chunk: every pattern runs over no memory, so the runs are quick.
        var memory = new MemoryDeviceInfo { TotalPhysical = 16UL << 30, AvailablePhysical = 100 * MiB };
        var unified = new UnifiedMemoryTest(memory);
        // The cluster's sub-module list changes between runs, so it is read again after each Run.
        var cluster = Assert.Single(unified.GetSubModule());
        var saved = Path.Combine(dir, "ModulesConfig", "ran_memory_submodules.json");

        unified.Run();
        // Names are taken right after the first run, before Reset.
        var first = cluster.GetSubModule().Select(m => m.GetName()).ToList();
        var ranAfterFirst = File.ReadAllText(saved);
        // Reset clears the first result; the second Run then reads the saved file and picks the
        // pattern not yet run.
        unified.Reset();
        unified.Run();
        var second = cluster.GetSubModule().Select(m => m.GetName()).ToList();

        Assert.Equal("Total instalado: 16 GB", unified.GetDisplayName());
        // The first three patterns stay the same, and only the fourth slot rotates: Walking Zeros
        // first, then Walking Inverted Ones.
        Assert.Equal(["Walking Ones", "OneZero", "Checker8b10b", "Walking Zeros"], first);
        Assert.Equal(["Walking Ones", "OneZero", "Checker8b10b", "Walking Inverted Ones"], second);
        // The saved file names each pattern that ran in its form without spaces; the first run
        // adds only WalkingZeros.
        Assert.Contains("\"WalkingZeros\"", ranAfterFirst);
        Assert.DoesNotContain("WalkingInvOnes", ranAfterFirst);
        Assert.Contains("\"WalkingInvOnes\"", File.ReadAllText(saved));
        Assert.Equal(ResultCodes.DIAG_OK, unified.GetResult().GetResultCode());
        // The cluster started before its tests wrote their entries; its own entry still gets its result.
        var entries = unified.LogFile.GetJsonModuleLogs();
        // entries[^1] is the cluster's own entry, appended last although the cluster started
        // before its tests.
        Assert.Equal(("Memória RAM", "DIAG_OK"), (entries[^1].ParentModuleName, entries[^1].Result));
        Assert.All(entries, e => Assert.Equal("DIAG_OK", e.Result));
    }

    [Fact]
    public void ProcessorTestWithoutItsProgramsEndsInErrorNotException()
    {
        NewRun();
        // The tool folder exists but holds no executables, so the failure comes from the missing
        // exe, as the "exe not found" log shows; finally removes it for later tests.
        Directory.CreateDirectory(IpdtRunner.IpdtPath);
        try
        {
            // Every feature flag is true, so no processor test is left out for a missing feature;
            // the run still reaches step 8 and ends in DIAG_ERROR.
            var features = new[] { "isGenuineIntel", "MMX", "SSE", "SSE2", "SSE3", "SSSE3", "SSE41", "SSE42", "AVX",
                "AVX2", "AES", "PCLMULQDQ", "FMA", "SSE4a" }.ToDictionary(f => f, _ => true);
            var cpu = new CpuDeviceInfo { DisplayName = "CPU0", SupportedFeatures = features };
            var runner = new IpdtRunner(cpu, null!) { LogFile = new DiagnosticLog("cpu") };

            runner.Run();

            Assert.Equal(ResultCodes.DIAG_ERROR, runner.GetResult().GetResultCode());
            Assert.Equal(8, runner.GetProgress().CurrentStep);
            // The user-facing fail message must appear exactly once in the fail logs.
            Assert.Single(runner.GetResult().GetFailLogs(), "Ferramenta de teste do processador não encontrada.");
            Assert.Contains(runner.GetResult().GetLogs(), l => l.Contains("ERROR: exe not found") && l.Contains("avx.exe"));
            Assert.Equal("DIAG_ERROR", Assert.Single(runner.LogFile.GetJsonModuleLogs()).Result);
        }
        finally
        {
            // Recursive delete, so the page test and others start without the tool folder.
            Directory.Delete(IpdtRunner.IpdtPath, true);
        }
    }

    [Fact]
    public void ProcessorTestWithoutFeaturesCanBeResetAndRunAgain()
    {
        NewRun();
        // A CpuDeviceInfo with no features: Reset before the first Run must not throw, and the run
        // ends in DIAG_ERROR rather than an exception.
        var runner = new IpdtRunner(new CpuDeviceInfo(), null!) { LogFile = new DiagnosticLog("cpu") };

        runner.Reset();
        runner.Run();

        Assert.Equal(ResultCodes.DIAG_ERROR, runner.GetResult().GetResultCode());
    }

    [Fact]
    public void ModulesCountOnlyTheSubmodulesTheOptionsSelect()
    {
        NewRun();
        // Submodules selects by name; each option list here matches one sub-module, so each module
        // counts one step.
        var fan = new Fan(new FanDeviceInfo { FanName = "CPU", Status = "OK" });
        fan.SetOptions(new CommandLineOptions { Submodules = ["FanStatusTest-CPU"] });
        // 2UL << 30 is 2 GiB free on C:.
        var storage = new Storage(new StorageDeviceInfo { Volumes = [new VolumeInfo { VolumeName = "C:", TotalFreeSpace = 2UL << 30 }] });
        storage.SetOptions(new CommandLineOptions { Submodules = ["ChkDsk"] });
        var wired = new Wired(new NetworkDeviceInfo { Name = "eth0" });
        wired.SetOptions(new CommandLineOptions { Submodules = ["PingDiagnostic"] });
        var wireless = new Wireless(new NetworkDeviceInfo { Name = "wlan0" });
        wireless.SetOptions(new CommandLineOptions { Submodules = ["PingDiagnostic"] });

        // Only the fan is run; the other three modules are checked for their step count alone,
        // which is set without a Run.
        fan.Run();

        Assert.Equal((1, 1), (fan.GetProgress().CurrentStep, fan.GetProgress().Steps));
        Assert.Equal((1, 1, 1), (storage.GetProgress().Steps, wired.GetProgress().Steps, wireless.GetProgress().Steps));
    }

    [Fact]
    public void FanWithAnInstallErrorIsAWarning()
    {
        NewRun();
        // InstallError availability is rated DIAG_WARNING, not DIAG_ERROR.
        var fan = new FanDeviceInfo { Availability = FanDeviceInfo.FanAvailabilityCode.InstallError };
        var test = new FanAvailabilityTest(fan, null!) { LogFile = new DiagnosticLog("fan") };

        test.Run();

        Assert.Equal(ResultCodes.DIAG_WARNING, test.GetResult().GetResultCode());
    }

    [Fact]
    public async Task BenchmarkCancelledAfterItsFileIsMadeLeavesNothingOnTheVolume()
    {
        // The run folder serves as the volume, so the benchmark writes inside it.
        var volume = NewRun();
        // 2 GiB free is enough for a benchmark, as the storage module test also shows.
        var info = new VolumeInfo { VolumeName = volume, TotalFreeSpace = 2UL << 30 };
        var benchmark = new Benchmark(new StorageDeviceInfo(), info, null!) { LogFile = new DiagnosticLog("storage") };
        // The folder the benchmark creates on the volume; once it exists there are files to clean
        // up.
        var folder = Path.Combine(volume, "DrariRa");

        // Runs on a pool thread so the test thread can cancel while the benchmark is busy.
        var run = Task.Run(benchmark.Run);
        // Waits up to 60 s for the folder; cancelling before it exists would leave nothing to
        // clean up.
        Assert.True(SpinWait.SpinUntil(() => Directory.Exists(folder), 60_000));
        // Cancels through the shared static source that NewRun set.
        GenericDiagnostic.CancelationTokenSource.Cancel();
        // WaitAsync bounds the wait at two minutes and throws TimeoutException if the run does not
        // end.
        await run.WaitAsync(TimeSpan.FromMinutes(2));

        // A cancelled benchmark is a warning, and its folder is gone from the volume.
        Assert.Equal(ResultCodes.DIAG_WARNING, benchmark.GetResult().GetResultCode());
        Assert.False(Directory.Exists(folder));
    }

    [Fact]
    public void PowerCapabilitiesAreReadFromTheNativeLayout()
    {
        // GetPwrCapabilities fills one-byte BOOLEANs, then three DWORD pairs of battery scale from
        // byte 32 and the wake states from byte 56.
        var native = Marshal.AllocHGlobal(256);
        try
        {
            // AllocHGlobal leaves the memory unset, so all 256 bytes are zeroed first; every field
            // not written must read as false or zero.
            Marshal.Copy(new byte[256], 0, native, 256);
            // Bytes 5, 13 and 30 are the BOOLEANs SystemS3, ThermalControl and
            // SystemBatteriesPresent; SystemS4 at byte 6 stays 0.
            Marshal.WriteByte(native, 5, 1);
            Marshal.WriteByte(native, 13, 1);
            Marshal.WriteByte(native, 30, 1);
            // Byte 36 is BatteryScale[0].Capacity: each scale entry is a Granularity DWORD, then a
            // Capacity DWORD, from byte 32.
            Marshal.WriteInt32(native, 36, 100);
            // Byte 64 is RtcWake, after AcOnLineWake at 56 and SoftLidWake at 60; 4 is
            // PowerSystemSleeping3.
            Marshal.WriteInt32(native, 64, 4);

            // Reads by the struct's declared layout, so a field at the wrong offset fails the
            // tuple below.
            var c = Marshal.PtrToStructure<PowerManagement.SystemPowerCapabilities>(native);

            Assert.Equal((true, false, true, true, PowerManagement.SystemPowerStateAc.PowerSystemSleeping3),
                (c.SystemS3, c.SystemS4, c.ThermalControl, c.SystemBatteriesPresent, c.RtcWake));
            Assert.Equal(100u, c.BatteryScale[0].Capacity);
        }
        finally
        {
            Marshal.FreeHGlobal(native);
        }
    }

    /// <summary>
    /// A minimal subclass whose only use is to reach SetFinalResult, which a subclass can call; its
    /// Run does nothing.
    /// </summary>
    private sealed class ParentDiagnostic : GenericDiagnostic
    {
        public override void Run()
        {
        }

        public static void Merge(DiagnosticResult sub, DiagnosticResult module) => SetFinalResult(sub, module);
    }

    /// <summary>
    /// Builds a finished sub-result, setting its logs before Finish gives it its code.
    /// </summary>
    private static DiagnosticResult Sub(ResultCodes code, string? warning = null, string? fail = null)
    {
        var result = new DiagnosticResult();
        if (warning != null) result.SetWarningLogs(warning);
        if (fail != null) result.SetFailLogs(fail);
        result.Finish(code);
        return result;
    }

    [Fact]
    public void MergedResultKeepsTheWorstCodeAndEveryLog()
    {
        var module = new DiagnosticResult();
        var codes = new List<ResultCodes>();
        // The module's code climbs OK, WARNING, stays WARNING on the next OK, then ERROR, and
        // stays ERROR when a WARNING follows; the last sub-result carries both a warning and a
        // fail log.
        foreach (var sub in new[] { Sub(ResultCodes.DIAG_OK), Sub(ResultCodes.DIAG_WARNING, warning: "w1"),
                     Sub(ResultCodes.DIAG_OK), Sub(ResultCodes.DIAG_ERROR, fail: "f1"), Sub(ResultCodes.DIAG_WARNING, "w2", "f2") })
        {
            ParentDiagnostic.Merge(sub, module);
            codes.Add(module.GetResultCode());
        }

        Assert.Equal([ResultCodes.DIAG_OK, ResultCodes.DIAG_WARNING, ResultCodes.DIAG_WARNING, ResultCodes.DIAG_ERROR,
            ResultCodes.DIAG_ERROR], codes);
        // Logs from every sub-result are kept in merge order, whatever that sub-result's code.
        Assert.Equal(["w1", "w2"], module.GetWarningLogs());
        Assert.Equal(["f1", "f2"], module.GetFailLogs());
    }
}
