/*
 * Holds total and available physical memory and a bank label on top of DeviceInfo.
 */
namespace ModuleDiagnostic
{
    public class MemoryDeviceInfo : DeviceInfo
    {
        public ulong TotalPhysical { get; set; }
        public ulong AvailablePhysical { get; set; }
        public string BankLabel { get; set; } = string.Empty;

        public MemoryDeviceInfo() { }
    }
}
