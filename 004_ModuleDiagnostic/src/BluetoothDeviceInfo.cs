namespace ModuleDiagnostic
{
    /// <summary>
    /// A Bluetooth adapter (a Win32_PNPEntity of the BTHUSB service).
    /// </summary>
    public class BluetoothDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Win32_PNPEntity.Status: "OK", "Degraded", "Error"; anything else is Unknown.
        /// </summary>
        public enum EDeviceStatus
        {
            Ok,
            Degraded,
            Error,
            Unknown
        }

        public string PNPDeviceID { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Service { get; set; } = string.Empty;
        public EDeviceStatus Status { get; set; } = EDeviceStatus.Unknown;

        public BluetoothDeviceInfo() { }
    }
}
