namespace ModuleDiagnostic
{
    /// <summary>
    /// Base of the device descriptions that the hardware scans hand to the diagnostics.
    /// </summary>
    public class DeviceInfo
    {
        public string DisplayName { get; set; } = string.Empty;

        public DeviceInfo() { }
    }
}
