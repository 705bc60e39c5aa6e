namespace ModuleDiagnostic
{
    using System.Collections.Generic;

    /// <summary>
    /// Container class that holds information about a storage device.
    /// </summary>
    public class StorageDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Appears as the number in the module id "…-driveN".
        /// </summary>
        public uint Disk { get; set; }
        public string PhysicalName { get; set; } = string.Empty;
        /// <summary>
        /// When empty, the drive-health check is skipped. When it contains "NVME", the NVMe variant
        /// is used.
        /// </summary>
        public string InstanceName { get; set; } = string.Empty;

        /// <summary>
        /// A list of volumes on the storage device.
        /// An empty list indicates that no available volumes were found.
        /// </summary>
        public List<VolumeInfo> Volumes = [];

        public StorageDeviceInfo() { }
    }
}
