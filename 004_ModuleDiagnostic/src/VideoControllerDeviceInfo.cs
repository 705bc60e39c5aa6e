namespace ModuleDiagnostic
{
    /// <summary>
    /// A video controller as Win32_VideoController reports it; used when no controller passes the
    /// video scan's filter.
    /// </summary>
    public class VideoControllerDeviceInfo : DeviceInfo
    {
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string PNPDeviceID { get; set; } = string.Empty;
        public ulong AdapterRAM { get; set; }
        public uint CurrentHorizontalResolution { get; set; }
        public uint CurrentVerticalResolution { get; set; }
        public uint CurrentRefreshRate { get; set; }

        public VideoControllerDeviceInfo() { }
    }
}
