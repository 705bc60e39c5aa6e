
/*
 * Carries an adapter's name, used for lookups, and its logged description.
 */
namespace ModuleDiagnostic
{
    public class NetworkDeviceInfo : DeviceInfo
    {
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
    }
}
