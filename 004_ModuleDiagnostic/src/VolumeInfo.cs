namespace ModuleDiagnostic
{
    /// <summary>
    /// Container class that holds information about a volume on a storage device.
    /// </summary>
    public class VolumeInfo
    {
        public string VolumeName { get; set; } = string.Empty;
        /// <summary>
        /// Compared with the benchmark's minimum free space to decide whether the volume is
        /// benchmarked.
        /// </summary>
        public ulong TotalFreeSpace { get; set; } = 0;

        /// <summary>
        /// Only volumes with this set get the system-file check.
        /// </summary>
        public bool IsSystemPartition { get; set; } = false;

        public VolumeInfo() { }
    }
}
