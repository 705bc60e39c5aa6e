/*
 * Builds the diagnostic device modules as detection does, checks which modules and sub-modules
 * appear for the given hardware, and runs the few that need no Windows facility. Device data comes
 * from a JSON description that TestEnv.UseWmi writes into the run folder. Audio detection calls
 * CoCreateInstance in a shared library compiled from the C source below; Lazy builds it once, and
 * each test that detects audio touches it before doing so. Each test starts with
 * ModuleDiagnosticCoreTests.NewRun for a fresh log folder and cancellation source. The audio test
 * also works on the static AudioDataShare state and empties its selection at the end.
 */
using ModuleDiagnostic;
using static DiagnosticResult;

namespace Program.Tests;

/// <summary>
/// 004's device modules as HardwareDetection builds them from a WMI description (the WMI stand-in
/// reads the file named by WMI_STAND_IN_FILE), and run where they need no Windows facility.
/// </summary>
public class ModuleDiagnosticDevicesTests
{
    /// <summary>
    /// ole32's CoCreateInstance, which NAudio's audio scan calls: a shared library built here with
    /// the machine's C compiler; it hands out a device enumerator whose endpoint lists are empty and
    /// which has no default endpoint, as on a machine without sound devices.
    /// </summary>
    private static readonly Lazy<IntPtr> Ole32 = new(() => TestEnv.UseNativeLibrary("ole32", """
        typedef struct { void **vtbl; } obj;
        static long query(obj *o, void *iid, void **out) { *out = o; return 0; }
        static unsigned long ref(obj *o) { return 1; }
        static long count(obj *o, unsigned *n) { *n = 0; return 0; }
        static void *collection_vtbl[] = { query, ref, ref, count };
        static obj collection = { collection_vtbl };
        static long endpoints(obj *o, int flow, unsigned mask, obj **out) { *out = &collection; return 0; }
        static long no_default(obj *o, int flow, int role, void **out) { return 0x80070490; }
        static void *enumerator_vtbl[] = { query, ref, ref, endpoints, no_default };
        static obj enumerator = { enumerator_vtbl };
        long CoCreateInstance(void *clsid, void *outer, unsigned context, void *iid, obj **out) { *out = &enumerator; return 0; }
        """, typeof(NAudio.CoreAudioApi.MMDeviceEnumerator).Assembly));

    [Fact]
    public void DetectedDevicesGiveOneModulePerDeviceAndStorageFollowsTheFixedVolumes()
    {
        // The run folder receives the WMI description file.
        var dir = ModuleDiagnosticCoreTests.NewRun();
        // Disk 0's two partitions map to logical disks "/" and "/proc" through
        // Win32_LogicalDiskToPartition, joined by the partition DeviceID in Antecedent and the
        // logical disk DeviceID in Dependent. TotalVisibleMemorySize is in KiB: 16777216 KiB is 16
        // GiB, shown as 16 GB. Each FreeSpace of 2147483648 is 2 GiB.
        TestEnv.UseWmi(dir, """
            {"root\\CIMV2": {
              "Win32_DiskDrive": [{"Index": 0, "DeviceID": "\\\\.\\PHYSICALDRIVE0", "Caption": "SSD 512GB", "PNPDeviceID": "SCSI\\DISK&VEN_NVME\\1"}],
              "Win32_DiskPartition": [{"DeviceID": "Disk #0, Partition #0", "DiskIndex": 0}, {"DeviceID": "Disk #0, Partition #1", "DiskIndex": 0}],
              "Win32_LogicalDiskToPartition": [
                {"Antecedent": "\\\\PC\\root\\cimv2:Win32_DiskPartition.DeviceID=\"Disk #0, Partition #0\"", "Dependent": "\\\\PC\\root\\cimv2:Win32_LogicalDisk.DeviceID=\"/\""},
                {"Antecedent": "\\\\PC\\root\\cimv2:Win32_DiskPartition.DeviceID=\"Disk #0, Partition #1\"", "Dependent": "\\\\PC\\root\\cimv2:Win32_LogicalDisk.DeviceID=\"/proc\""}],
              "Win32_LogicalDisk": [{"DeviceID": "/", "FreeSpace": 2147483648}, {"DeviceID": "/proc", "FreeSpace": 2147483648}],
              "Win32_OperatingSystem": [{"TotalVisibleMemorySize": 16777216, "FreePhysicalMemory": 102400}],
              "Win32_PhysicalMemory": [{"BankLabel": "BANK 0"}, {"BankLabel": "BANK 1"}],
              "Win32_Processor": [{"Name": "CPU 8-core", "Manufacturer": "GenuineIntel", "NumberOfCores": 8}],
              "Win32_VideoController": [{"Name": "GPU", "Description": "GPU 1", "AdapterRAM": 1073741824, "CurrentBitsPerPixel": 32,
                "CurrentHorizontalResolution": 1920, "CurrentVerticalResolution": 1080, "CurrentRefreshRate": 60}]}}
            """);

        // Builds and loads the native ole32 before NAudio's audio scan runs inside DetectDevices.
        _ = Ole32.Value;
        // As DiagnosticMonitor.Main detects the devices when the page opens.
        var list = new DiagnosticWorker().DetectDevices();

        // Two memory banks still give a single memory module, named by the total size.
        var memory = Assert.Single(list.OfType<UnifiedMemoryTest>());
        Assert.Equal("Total instalado: 16 GB", memory.GetDisplayName());
        // One disk gives one Storage module, named by the drive's Caption.
        var storage = Assert.Single(list.OfType<Storage>());
        Assert.Equal("SSD 512GB", storage.GetDisplayName());
        // "/proc" is not a fixed volume; off Windows there is no system volume and no health check.
        Assert.Equal(["Verificação de Disco - (/)", "Teste de Desempenho - (/)"],
            storage.GetSubModule().Select(m => m.GetDisplayName()));
        // One Cpu module holding a single IpdtRunner sub-module.
        Assert.IsType<IpdtRunner>(Assert.Single(Assert.Single(list.OfType<Cpu>()).GetSubModule()));
        // The video module takes its display name from Description, not Name.
        Assert.Equal("GPU 1", Assert.Single(list.OfType<Video>()).GetDisplayName());
        // A machine without sound devices still gets one audio-in and one audio-out test, empty.
        Assert.Empty(Assert.Single(list.OfType<AudioIn>()).GetSubModule());
        Assert.Empty(Assert.Single(list.OfType<AudioOut>()).GetSubModule());
    }

    [Fact]
    public void AVideoControllerWithoutResolutionStillGetsItsTest()
    {
        var dir = ModuleDiagnosticCoreTests.NewRun();
        // As on a headless machine: WMI gives the controller no resolution or refresh rate.
        TestEnv.UseWmi(dir, """
            {"root\\CIMV2": {"Win32_VideoController": [{"Name": "GPU", "Description": "GPU 1", "AdapterRAM": 1073741824,
              "PNPDeviceID": "PCI\\VEN_1", "CurrentHorizontalResolution": null, "CurrentVerticalResolution": null, "CurrentRefreshRate": null}]}}
            """);
        // Needed here too, because detection still runs the audio scan.
        _ = Ole32.Value;

        // Null resolution and refresh fields must not stop the Video module from being built.
        Assert.Equal("GPU 1", Assert.Single(new DiagnosticWorker().DetectDevices().OfType<Video>()).GetDisplayName());
    }

    [Fact]
    public void StorageChecksEveryVolumeBenchmarksRoomyOnesAndSystemFilesOnlyOnTheSystemVolume()
    {
        ModuleDiagnosticCoreTests.NewRun();
        // Disk 1 has two volumes: C: is the system partition with 2 GiB free, and D: has only 1
        // MiB free.
        var disk = new StorageDeviceInfo { Disk = 1, DisplayName = "HDD" };
        disk.Volumes.Add(new VolumeInfo { VolumeName = "C:", TotalFreeSpace = 2UL << 30, IsSystemPartition = true });
        disk.Volumes.Add(new VolumeInfo { VolumeName = "D:", TotalFreeSpace = 1UL << 20 });

        // Sub-modules are built in the constructor, so no Run is needed to inspect them.
        var storage = new Storage(disk);

        // [^3..^1] takes the two characters before the last, e.g. "C:" from a name ending "(C:)".
        // ChkDsk comes first for every volume; Benchmark goes only to C:, which has 2 GiB; Sfc
        // goes only to the system volume.
        Assert.Equal([("ChkDsk", "C:"), ("ChkDsk", "D:"), ("Benchmark", "C:"), ("Sfc", "C:")],
            storage.GetSubModule().Select(m => (m.GetType().Name, m.GetDisplayName()[^3..^1])));
        // One step per ChkDsk, four for the benchmark and one for Sfc: 1 + 1 + 4 + 1 = 7.
        Assert.Equal(1 + 1 + 4 + 1, storage.GetProgress().Steps);
    }

    [Fact]
    public void AudioModulesTestEachDeviceAndWaitForTheUsersAnswer()
    {
        ModuleDiagnosticCoreTests.NewRun();
        var devices = new AudioDeviceInfo();
        devices.InputDevices.Add(new AudioDeviceInfo.DeviceProperties { DeviceName = "Mic A" });
        devices.InputDevices.Add(new AudioDeviceInfo.DeviceProperties { DeviceName = "Mic B" });
        devices.OutputDevices.Add(new AudioDeviceInfo.DeviceProperties { DeviceName = "Speakers" });
        // One sub-module per input device, named by DeviceName.
        var audioIn = new AudioIn(devices);
        Assert.Equal(["Mic A", "Mic B"], audioIn.GetSubModule().Select(m => m.GetName()));
        // The single output device gives a single AudioOutExec.
        Assert.IsType<AudioOutExec>(Assert.Single(new AudioOut(devices).GetSubModule()));
        // Only the devices the user selected run: none here.
        audioIn.Run();
        // With no device selected, nothing runs and the code stays DIAG_UNKNOWN.
        Assert.Equal(ResultCodes.DIAG_UNKNOWN, audioIn.GetResult().GetResultCode());

        // AudioDataShare is static and shared with other tests; the selection is emptied at the
        // end, since Reset keeps it.
        AudioDataShare.SelectedInputDevices.Add("Mic A");
        AudioDataShare.InputDevicesStatus["Mic A"] = true;
        AudioDataShare.OutputDevicesStatus["Speakers"] = false;
        // Mic B's answer arrives after 300 ms, so its wait below must keep checking until the
        // status appears, inside its limit of 5.
        _ = Task.Delay(300).ContinueWith(_ => AudioDataShare.InputDevicesStatus["Mic B"] = true);
        // A recorded true answers Yes, and a recorded false answers No.
        Assert.Equal(AudioDataShare.UserAudioResponse.Yes, AudioDataShare.WaitForUserResponse("Mic A", 5));
        Assert.Equal(AudioDataShare.UserAudioResponse.No, AudioDataShare.WaitForUserResponse("Speakers", 5));
        Assert.Equal(AudioDataShare.UserAudioResponse.Yes, AudioDataShare.WaitForUserResponse("Mic B", 5));
        // An unknown device with a limit of 0 times out at once.
        Assert.Equal(AudioDataShare.UserAudioResponse.Timeout, AudioDataShare.WaitForUserResponse("Headset", 0));

        // Reset clears the recorded answers but keeps the selected devices, as the next two
        // asserts show.
        AudioDataShare.Reset();
        Assert.Equal(AudioDataShare.UserAudioResponse.Timeout, AudioDataShare.WaitForUserResponse("Mic A", 0));
        Assert.Equal(["Mic A"], AudioDataShare.SelectedInputDevices);
        // Once the shared source is cancelled, the wait ends with DiagnosticInterrupted instead of
        // waiting out its limit of 30.
        GenericDiagnostic.CancelationTokenSource.Cancel();
        Assert.Equal(AudioDataShare.UserAudioResponse.DiagnosticInterrupted, AudioDataShare.WaitForUserResponse("Mic A", 30));
        // Leaves the static selection empty for later tests.
        AudioDataShare.SelectedInputDevices.Clear();
    }

    [Fact]
    public void StoppingAnAudioTestThatFoundNoDeviceLeavesItsVolumeAlone()
    {
        ModuleDiagnosticCoreTests.NewRun();
        // The native enumerator has no endpoints, so Mic A is not found.
        _ = Ole32.Value;
        var test = new AudioInExec(new AudioDeviceInfo.DeviceProperties { DeviceName = "Mic A" }, null!);

        test.Run();
        // Stop after a run that found no device must leave the volume alone and not throw.
        test.Stop();

        // A test that finds no device is rated DIAG_WARNING.
        Assert.Equal(ResultCodes.DIAG_WARNING, test.GetResult().GetResultCode());
    }

    [Fact]
    public void NvmeHealthIsReadForTheDiskNumber()
    {
        var dir = ModuleDiagnosticCoreTests.NewRun();
        // DeviceId "0" has HealthStatus 0, DeviceId "1" has 2, and disk 2 has no entry.
        TestEnv.UseWmi(dir, """
            {"root\\Microsoft\\Windows\\Storage": {"MSFT_PhysicalDisk": [
              {"DeviceId": "0", "FriendlyName": "NVMe A", "HealthStatus": 0},
              {"DeviceId": "1", "FriendlyName": "NVMe B", "HealthStatus": 2}]}}
            """);
        // Runs one check for the given disk number and returns its code.
        ResultCodes Health(uint disk)
        {
            var check = new SmartNVMe(new StorageDeviceInfo { Disk = disk }, null!) { LogFile = new DiagnosticLog("nvme") };
            check.Run();
            return check.GetResult().GetResultCode();
        }

        // HealthStatus 0 gives DIAG_OK, 2 gives DIAG_ERROR, and a disk missing from
        // MSFT_PhysicalDisk gives DIAG_WARNING.
        Assert.Equal([ResultCodes.DIAG_OK, ResultCodes.DIAG_ERROR, ResultCodes.DIAG_WARNING], new uint[] { 0, 1, 2 }.Select(Health));
    }
}
