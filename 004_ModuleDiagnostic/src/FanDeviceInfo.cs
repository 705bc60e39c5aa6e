/*
 * Holds what is known about one fan; defaults of empty strings, false and NotInitialized stand for
 * values not yet filled in.
 */
namespace ModuleDiagnostic
{
    public class FanDeviceInfo : DeviceInfo
    {
        public uint Fan { get; set; }
        public string PhysicalName { get; set; } = string.Empty;
        public string InstanceName { get; set; } = string.Empty;
        public string FanName { get; set; } = string.Empty;
        public bool ActiveCooling { get; set; } = false;
        public FanAvailabilityCode Availability { get; set; } = FanAvailabilityCode.NotInitialized;
        public string Status { get; set; } = string.Empty;

        public enum FanAvailabilityCode
        {
            /// <summary>
            /// -1 is the Availability default and lies outside the 2–17 range of the other codes,
            /// so it marks a value that was never assigned.
            /// </summary>
            NotInitialized = -1,
            Unknown = 2,
            Running = 3,
            Warning = 4,
            InTest = 5,
            NotApplicable = 6,
            PowerOff = 7,
            OffLine = 8,
            OffDuty = 9,
            Degraded = 10,
            NotInstalled = 11,
            InstallError = 12,
            PowerSaveUnknown = 13,
            PowerSaveLowPowerMode = 14,
            PowerSaveStandby = 15,
            PowerCycle = 16,
            PowerSaveWarning = 17
        }
    }
}
