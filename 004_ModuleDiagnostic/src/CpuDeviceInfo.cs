namespace ModuleDiagnostic
{
    /// <summary>
    /// A processor as the CPU scan reports it. Clock speeds are in MHz and cache sizes in KiB, as
    /// WMI gives them.
    /// </summary>
    public class CpuDeviceInfo : DeviceInfo
    {
        public string CpuBrandString { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public uint NumOfCores { get; set; }
        public uint NumOfLogProcs { get; set; }
        public uint BaseClockSpeed { get; set; }
        public uint CurrentClockSpeed { get; set; }
        public uint L1InstCacheSize { get; set; }
        public uint L1DataCacheSize { get; set; }
        public uint L2CacheSize { get; set; }
        public uint L3CacheSize { get; set; }

        /// <summary>
        /// Instruction-set features by name (CpuFeatureDetection); null until the CPU module fills
        /// it, and the processor test then fails at once.
        /// </summary>
        public Dictionary<string, bool>? SupportedFeatures { get; set; }

        public CpuDeviceInfo() { }
    }
}
