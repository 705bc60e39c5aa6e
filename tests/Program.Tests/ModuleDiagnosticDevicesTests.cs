using ModuleDiagnostic;
using static DiagnosticResult;

namespace Program.Tests;

/// <summary>
/// 004's device modules as HardwareDetection builds them from a WMI description (the WMI stand-in
/// reads the file named by WMI_STAND_IN_FILE), and run where they need no Windows facility.
/// </summary>
public class ModuleDiagnosticDevicesTests
{
    [Fact]
    public void CoreListFromWmiBuildsOneModulePerDeviceAndStorageFollowsTheFixedVolumes()
    {
        var dir = ModuleDiagnosticCoreTests.NewRun();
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
                "CurrentHorizontalResolution": 1920, "CurrentVerticalResolution": 1080, "CurrentRefreshRate": 60}],
              "Win32_PNPEntity": [{"PNPDeviceID": "USB\\BT", "Caption": "BT", "Description": "BT", "Name": "BT adapter",
                "Manufacturer": "X", "Service": "BTHUSB", "Status": "Degraded"}]}}
            """);

        var list = new HardwareDetection().BuildCoreDiagnosticList();

        var memory = Assert.Single(list.OfType<UnifiedMemoryTest>());
        Assert.Equal("Total instalado: 16 GB", memory.GetDisplayName());
        var storage = Assert.Single(list.OfType<Storage>());
        Assert.Equal("SSD 512GB", storage.GetDisplayName());
        // "/proc" is not a fixed volume; off Windows there is no system volume and no health check.
        Assert.Equal(["Verificação de Disco - (/)", "Teste de Desempenho - (/)"],
            storage.GetSubModule().Select(m => m.GetDisplayName()));
        Assert.IsType<IpdtRunner>(Assert.Single(Assert.Single(list.OfType<Cpu>()).GetSubModule()));
        Assert.Equal("GPU 1", Assert.Single(list.OfType<Video>()).GetDisplayName());

        var bluetooth = Assert.Single(list.OfType<Bluetooth>());
        bluetooth.Run();
        Assert.Equal(("BT adapter", ResultCodes.DIAG_WARNING), (bluetooth.GetDisplayName(), bluetooth.GetResult().GetResultCode()));
    }

    [Fact]
    public void StorageChecksEveryVolumeBenchmarksRoomyOnesAndSystemFilesOnlyOnTheSystemVolume()
    {
        ModuleDiagnosticCoreTests.NewRun();
        var disk = new StorageDeviceInfo { Disk = 1, DisplayName = "HDD" };
        disk.Volumes.Add(new VolumeInfo { VolumeName = "C:", TotalFreeSpace = 2UL << 30, IsSystemPartition = true });
        disk.Volumes.Add(new VolumeInfo { VolumeName = "D:", TotalFreeSpace = 1UL << 20 });

        var storage = new Storage(disk);

        Assert.Equal([("ChkDsk", "C:"), ("ChkDsk", "D:"), ("Benchmark", "C:"), ("Sfc", "C:")],
            storage.GetSubModule().Select(m => (m.GetType().Name, m.GetDisplayName()[^3..^1])));
        Assert.Equal(1 + 1 + 4 + 1, storage.GetProgress().Steps);
    }

    [Fact]
    public void ProcessorModuleWithoutTheProcessorToolsEndsWithInstallationNotFound()
    {
        ModuleDiagnosticCoreTests.NewRun();
        if (Directory.Exists(IpdtRunner.IpdtPath))
            Directory.Delete(IpdtRunner.IpdtPath, true);
        var cpu = new Cpu(new CpuDeviceInfo { DisplayName = "CPU 8-core" });

        cpu.Run();

        Assert.Equal(ResultCodes.DIAG_ERROR, cpu.GetResult().GetResultCode());
        Assert.Equal(["Ferramenta de teste do processador não encontrada."], cpu.GetResult().GetFailLogs());
        var log = File.ReadAllText(Assert.Single(Directory.GetFiles(LogContext.Instance.logFolderTmp, "processador-*.log")));
        Assert.Contains("IPDT Toolset not found", log);
        Assert.Equal("DIAG_ERROR", Assert.Single(cpu.LogFile.GetJsonModuleLogs()).Result);
    }

    private const string BatteryWmi = """
        {"root\\WMI": {
          "BatteryStaticData": [{"DeviceName": "Battery 1", "DesignedCapacity": 50000}],
          "BatteryFullChargedCapacity": [{"FullChargedCapacity": 45000}],
          "BatteryStatus": [{"RemainingCapacity": REMAINING, "DischargeRate": 9000, "PowerOnline": false, "Charging": false}]}}
        """;

    [Fact]
    public void BatteryTestRunsThenFinishesAndFailsABatteryThatDrainsFasterThanItsRate()
    {
        var dir = ModuleDiagnosticCoreTests.NewRun();
        TestEnv.UseWmi(dir, BatteryWmi.Replace("REMAINING", "36000"));
        var info = new BatteryDeviceInfo();
        // As HardwareDetection's battery scan sets it up.
        BatteryDataShare.BatteryInfo = info;
        BatteryDataShare.ScanBatteryInfo();
        var battery = new Battery(info);
        var test = (BatteryDiagnostic)Assert.Single(battery.GetSubModule());
        BatteryDiagnostic.SampleInterval = TimeSpan.FromMilliseconds(5);

        ResultCodes RunWhileRunning(Action whileRunning)
        {
            var run = Task.Run(battery.Run);
            SpinWait.SpinUntil(() => test.GetRunningState() == GenericDiagnostic.DiagnosticRunningState.Running, 5000);
            Assert.Equal(GenericDiagnostic.DiagnosticRunningState.Running, test.GetRunningState());
            whileRunning();
            run.Wait();
            Assert.Equal(GenericDiagnostic.DiagnosticRunningState.Finished, test.GetRunningState());
            return test.GetResult().GetResultCode();
        }

        Assert.Equal(ResultCodes.DIAG_OK, RunWhileRunning(() => { }));
        Assert.Equal((80.0, 90.0), (info.BatteryProperties.CurrentCapacityInPercentageValue, info.BatteryProperties.BatteryHealth));
        Assert.Equal((36000, 9000), (info.CapacityRemainingAtTestStart, info.DischargeRageMedian));
        Assert.Equal(100, BatteryDataShare.BatteryStressTestProgress);

        battery.Reset();
        // 9 W for well under a second drains nothing measurable, yet the gauge drops to 60 %.
        Assert.Equal(ResultCodes.DIAG_ERROR, RunWhileRunning(() => TestEnv.UseWmi(dir, BatteryWmi.Replace("REMAINING", "27000"))));
        Assert.Equal(["A bateria descarregou mais rápido do que o esperado."], test.GetResult().GetFailLogs());
    }

    [Fact]
    public void AudioModulesTestEachDeviceAndWaitForTheUsersAnswer()
    {
        ModuleDiagnosticCoreTests.NewRun();
        var devices = new AudioDeviceInfo();
        devices.InputDevices.Add(new AudioDeviceInfo.DeviceProperties { DeviceName = "Mic A" });
        devices.InputDevices.Add(new AudioDeviceInfo.DeviceProperties { DeviceName = "Mic B" });
        devices.OutputDevices.Add(new AudioDeviceInfo.DeviceProperties { DeviceName = "Speakers" });
        var audioIn = new AudioIn(devices);
        Assert.Equal(["Mic A", "Mic B"], audioIn.GetSubModule().Select(m => m.GetName()));
        Assert.IsType<AudioOutExec>(Assert.Single(new AudioOut(devices).GetSubModule()));
        // Only the devices the user selected run: none here.
        audioIn.Run();
        Assert.Equal(ResultCodes.DIAG_UNKNOWN, audioIn.GetResult().GetResultCode());

        AudioDataShare.SelectedInputDevices.Add("Mic A");
        AudioDataShare.InputDevicesStatus["Mic A"] = true;
        AudioDataShare.OutputDevicesStatus["Speakers"] = false;
        _ = Task.Delay(300).ContinueWith(_ => AudioDataShare.InputDevicesStatus["Mic B"] = true);
        Assert.Equal(AudioDataShare.UserAudioResponse.Yes, AudioDataShare.WaitForUserResponse("Mic A", 5));
        Assert.Equal(AudioDataShare.UserAudioResponse.No, AudioDataShare.WaitForUserResponse("Speakers", 5));
        Assert.Equal(AudioDataShare.UserAudioResponse.Yes, AudioDataShare.WaitForUserResponse("Mic B", 5));
        Assert.Equal(AudioDataShare.UserAudioResponse.Timeout, AudioDataShare.WaitForUserResponse("Headset", 0));

        AudioDataShare.Reset();
        Assert.Equal(AudioDataShare.UserAudioResponse.Timeout, AudioDataShare.WaitForUserResponse("Mic A", 0));
        Assert.Equal(["Mic A"], AudioDataShare.SelectedInputDevices);
        GenericDiagnostic.CancelationTokenSource.Cancel();
        Assert.Equal(AudioDataShare.UserAudioResponse.DiagnosticInterrupted, AudioDataShare.WaitForUserResponse("Mic A", 30));
        AudioDataShare.SelectedInputDevices.Clear();
    }

    [Fact]
    public void NvmeHealthIsReadForTheDiskNumber()
    {
        var dir = ModuleDiagnosticCoreTests.NewRun();
        TestEnv.UseWmi(dir, """
            {"root\\Microsoft\\Windows\\Storage": {"MSFT_PhysicalDisk": [
              {"DeviceId": "0", "FriendlyName": "NVMe A", "HealthStatus": 0},
              {"DeviceId": "1", "FriendlyName": "NVMe B", "HealthStatus": 2}]}}
            """);
        ResultCodes Health(uint disk)
        {
            var check = new SmartNVMe(new StorageDeviceInfo { Disk = disk }, null!) { LogFile = new DiagnosticLog("nvme") };
            check.Run();
            return check.GetResult().GetResultCode();
        }

        Assert.Equal([ResultCodes.DIAG_OK, ResultCodes.DIAG_ERROR, ResultCodes.DIAG_WARNING], new uint[] { 0, 1, 2 }.Select(Health));
    }
}
