// Stand-in for the Hardware.Info library, which the package registry does not serve: the hardware
// lists that 004's HardwareDetection reads, each refreshed from WMI (System.Management) by its
// Refresh method. A value WMI leaves null reads as 0 or "".
using System.Globalization;
using System.Management;
using System.Text.RegularExpressions;

namespace Hardware.Info;

public class HardwareInfo
{
    /// <summary>
    /// The library's constructor takes useAsteriskInWMI first, and its default queries SELECT *. In
    /// this stub the default true names the properties instead, and no WMI timeout parameter
    /// exists.
    /// </summary>
    private readonly bool nameProperties;

    /// <param name="nameProperties">true selects only the properties read; false queries "SELECT *".</param>
    public HardwareInfo(bool nameProperties = true)
    {
        this.nameProperties = nameProperties;
    }

    public List<Drive> DriveList { get; private set; } = [];
    public List<Motherboard> MotherboardList { get; private set; } = [];
    public MemoryStatus MemoryStatus { get; private set; } = new();
    public List<Memory> MemoryList { get; private set; } = [];
    public List<CPU> CpuList { get; private set; } = [];
    /// <summary>
    /// Unlike the library, this stub has no other lists, such as BatteryList or MonitorList, and
    /// its item classes carry only a few of the library's members.
    /// </summary>
    public List<VideoController> VideoControllerList { get; private set; } = [];

    /// <summary>Disks (Win32_DiskDrive), their partitions by disk index and each partition's
    /// logical disks through Win32_LogicalDiskToPartition.</summary>
    public void RefreshDriveList()
    {
        var volumes = Query("Win32_LogicalDisk", "DeviceID", "FreeSpace")
            .ToDictionary(v => Text(v, "DeviceID"), v => new Volume { Name = Text(v, "DeviceID"), FreeSpace = U64(v, "FreeSpace") });
        var links = Query("Win32_LogicalDiskToPartition", "Antecedent", "Dependent")
            .Select(l => (Partition: ReferencedId(Text(l, "Antecedent")), Volume: ReferencedId(Text(l, "Dependent")))).ToList();
        var partitions = Query("Win32_DiskPartition", "DeviceID", "DiskIndex").Select(p =>
        (
            DiskIndex: U32(p, "DiskIndex"),
            Partition: new Partition
            {
                VolumeList = links.Where(l => l.Partition == Text(p, "DeviceID") && volumes.ContainsKey(l.Volume))
                    .Select(l => volumes[l.Volume]).ToList()
            }
        )).ToList();

        DriveList = Query("Win32_DiskDrive", "Index", "DeviceID", "Caption").Select(d => new Drive
        {
            Index = U32(d, "Index"),
            Name = Text(d, "DeviceID"),
            Caption = Text(d, "Caption"),
            PartitionList = partitions.Where(p => p.DiskIndex == U32(d, "Index")).Select(p => p.Partition).ToList()
        }).ToList();
    }

    public void RefreshMotherboardList()
    {
        MotherboardList = Query("Win32_BaseBoard", "Manufacturer", "Product", "SerialNumber").Select(b => new Motherboard
        {
            Manufacturer = Text(b, "Manufacturer"),
            Product = Text(b, "Product"),
            SerialNumber = Text(b, "SerialNumber")
        }).ToList();
    }

    /// <summary>Physical totals in bytes (Win32_OperatingSystem gives KiB).</summary>
    public void RefreshMemoryStatus()
    {
        var os = Query("Win32_OperatingSystem", "TotalVisibleMemorySize", "FreePhysicalMemory").FirstOrDefault();
        MemoryStatus = os == null ? new MemoryStatus() : new MemoryStatus
        {
            TotalPhysical = U64(os, "TotalVisibleMemorySize") * 1024,
            AvailablePhysical = U64(os, "FreePhysicalMemory") * 1024
        };
    }

    public void RefreshMemoryList()
    {
        MemoryList = Query("Win32_PhysicalMemory", "BankLabel").Select(m => new Memory { BankLabel = Text(m, "BankLabel") }).ToList();
    }

    /// <param name="readCacheMemory">true also reads the L1 instruction and data cache sizes
    /// (KiB) from Win32_CacheMemory (Level 3 = primary; CacheType 3 = instruction, 4 = data).</param>
    public void RefreshCPUList(bool readCacheMemory)
    {
        // The library's RefreshCPUList takes includePercentProcessorTime as its first bool. This
        // stub uses that argument to read L1 cache sizes instead, and it never fills processor
        // load or a per-core list.
        var caches = readCacheMemory
            ? Query("Win32_CacheMemory", "Level", "CacheType", "InstalledSize").Where(c => U32(c, "Level") == 3).ToList()
            : [];
        uint L1(uint cacheType) => (uint)caches.Where(c => U32(c, "CacheType") == cacheType).Sum(c => U32(c, "InstalledSize"));

        CpuList = Query("Win32_Processor", "Name", "Manufacturer", "NumberOfCores", "NumberOfLogicalProcessors",
            "MaxClockSpeed", "CurrentClockSpeed", "L2CacheSize", "L3CacheSize").Select(p => new CPU
        {
            Name = Text(p, "Name"),
            Manufacturer = Text(p, "Manufacturer"),
            NumberOfCores = U32(p, "NumberOfCores"),
            NumberOfLogicalProcessors = U32(p, "NumberOfLogicalProcessors"),
            MaxClockSpeed = U32(p, "MaxClockSpeed"),
            CurrentClockSpeed = U32(p, "CurrentClockSpeed"),
            L1InstructionCacheSize = L1(3),
            L1DataCacheSize = L1(4),
            L2CacheSize = U32(p, "L2CacheSize"),
            L3CacheSize = U32(p, "L3CacheSize")
        }).ToList();
    }

    public void RefreshVideoControllerList()
    {
        VideoControllerList = Query("Win32_VideoController", "Name", "Description", "AdapterRAM", "CurrentBitsPerPixel",
            "CurrentHorizontalResolution", "CurrentVerticalResolution", "CurrentRefreshRate").Select(v => new VideoController
        {
            Name = Text(v, "Name"),
            Description = Text(v, "Description"),
            AdapterRAM = U64(v, "AdapterRAM"),
            CurrentBitsPerPixel = U32(v, "CurrentBitsPerPixel"),
            CurrentHorizontalResolution = U32(v, "CurrentHorizontalResolution"),
            CurrentVerticalResolution = U32(v, "CurrentVerticalResolution"),
            CurrentRefreshRate = U32(v, "CurrentRefreshRate")
        }).ToList();
    }

    private List<ManagementBaseObject> Query(string wmiClass, params string[] properties)
    {
        using var searcher = new ManagementObjectSearcher(
            $"SELECT {(nameProperties ? string.Join(", ", properties) : "*")} FROM {wmiClass}");
        return searcher.Get().Cast<ManagementBaseObject>().ToList();
    }

    /// <summary>The DeviceID in a WMI object path such as
    /// \\PC\root\cimv2:Win32_LogicalDisk.DeviceID="C:".</summary>
    private static string ReferencedId(string path) =>
        Regex.Match(path, "DeviceID=\"(?<id>.*)\"").Groups["id"].Value.Replace("\\\\", "\\");

    private static string Text(ManagementBaseObject o, string name) => o[name]?.ToString()?.Trim() ?? "";
    private static uint U32(ManagementBaseObject o, string name) => Convert.ToUInt32(o[name] ?? 0u, CultureInfo.InvariantCulture);
    private static ulong U64(ManagementBaseObject o, string name) => Convert.ToUInt64(o[name] ?? 0ul, CultureInfo.InvariantCulture);
}

public class Drive
{
    public uint Index { get; set; }
    /// <summary>Win32_DiskDrive.DeviceID, e.g. \\.\PHYSICALDRIVE0.</summary>
    public string Name { get; set; } = "";
    public string Caption { get; set; } = "";
    public List<Partition> PartitionList { get; set; } = [];
}

public class Partition
{
    public List<Volume> VolumeList { get; set; } = [];
}

public class Volume
{
    /// <summary>The drive letter with its colon, e.g. "C:".</summary>
    public string Name { get; set; } = "";
    public ulong FreeSpace { get; set; }
}

public class MemoryStatus
{
    public ulong TotalPhysical { get; set; }
    public ulong AvailablePhysical { get; set; }
}

public class Memory
{
    public string BankLabel { get; set; } = "";
}

public class Motherboard
{
    public string Manufacturer { get; set; } = "";
    public string Product { get; set; } = "";
    public string SerialNumber { get; set; } = "";
}

public class CPU
{
    public string Name { get; set; } = "";
    public string Manufacturer { get; set; } = "";
    public uint NumberOfCores { get; set; }
    public uint NumberOfLogicalProcessors { get; set; }
    public uint MaxClockSpeed { get; set; }
    public uint CurrentClockSpeed { get; set; }
    public uint L1InstructionCacheSize { get; set; }
    public uint L1DataCacheSize { get; set; }
    public uint L2CacheSize { get; set; }
    public uint L3CacheSize { get; set; }
}

public class VideoController
{
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public ulong AdapterRAM { get; set; }
    public uint CurrentBitsPerPixel { get; set; }
    public uint CurrentHorizontalResolution { get; set; }
    public uint CurrentVerticalResolution { get; set; }
    public uint CurrentRefreshRate { get; set; }
}
