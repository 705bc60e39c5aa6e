/*
 * Wraps Windows power APIs from kernel32 and powrprof. The execution-state helpers keep the system
 * or display awake, the suspend helpers sleep or hibernate the machine, and the Is...Supported
 * checks each read one field of the native power capabilities. Those capabilities are fetched
 * through GetPwrCapabilities on the first check and kept in a static cache, so later checks reuse
 * that result. Every execution-state helper ORs in ES_CONTINUOUS, so its request stays in force
 * for the calling thread until another call, such as RestoreDefaultPowerSettings, replaces it.
 */
using System.Runtime.InteropServices;

namespace ModuleDiagnostic
{
    public class PowerManagement
    {
        /// <summary>
        /// Bit flags passed to SetThreadExecutionState; values combine with |, so system plus
        /// display required is 3.
        /// </summary>
        [Flags]
        public enum ExecutionState : uint
        {
            ES_AWAYMODE_REQUIRED = 0x00000040,
            /// <summary>
            /// The high bit makes the requested state persist until the next call; without it the
            /// request only resets the idle timer once.
            /// </summary>
            ES_CONTINUOUS = 0x80000000,
            ES_DISPLAY_REQUIRED = 2,
            ES_SYSTEM_REQUIRED = 1,
        }

        /// <summary>
        /// Receives the native SYSTEM_POWER_CAPABILITIES block, so field order and sizes must stay
        /// exactly as declared; each BOOLEAN is marshalled as one byte through U1 rather than as
        /// the default four-byte bool.
        /// </summary>
        public struct SystemPowerCapabilities
        {
            [MarshalAs(UnmanagedType.U1)] public bool PowerButtonPresent;
            [MarshalAs(UnmanagedType.U1)] public bool SleepButtonPresent;
            [MarshalAs(UnmanagedType.U1)] public bool LidPresent;
            [MarshalAs(UnmanagedType.U1)] public bool SystemS1;
            [MarshalAs(UnmanagedType.U1)] public bool SystemS2;
            [MarshalAs(UnmanagedType.U1)] public bool SystemS3;
            [MarshalAs(UnmanagedType.U1)] public bool SystemS4;
            [MarshalAs(UnmanagedType.U1)] public bool SystemS5;
            [MarshalAs(UnmanagedType.U1)] public bool HiberFilePresent;
            [MarshalAs(UnmanagedType.U1)] public bool FullWake;
            [MarshalAs(UnmanagedType.U1)] public bool VideoDimPresent;
            [MarshalAs(UnmanagedType.U1)] public bool ApmPresent;
            [MarshalAs(UnmanagedType.U1)] public bool UpsPresent;
            [MarshalAs(UnmanagedType.U1)] public bool ThermalControl;
            [MarshalAs(UnmanagedType.U1)] public bool ProcessorThrottle;
            public byte ProcessorMinThrottle;
            public byte ProcessorMaxThrottle;
            [MarshalAs(UnmanagedType.U1)] public bool FastSystemS4;
            [MarshalAs(UnmanagedType.U1)] public bool HiberBoot;
            [MarshalAs(UnmanagedType.U1)] public bool WakeAlarmPresent;
            [MarshalAs(UnmanagedType.U1)] public bool AoAc;
            [MarshalAs(UnmanagedType.U1)] public bool DiskSpinDown;
            public byte HiberFileType;
            [MarshalAs(UnmanagedType.U1)] public bool AoAcConnectivitySupported;
            /// <summary>
            /// Six reserved bytes that keep the later fields at their native offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.U1)]
            public bool[] spare1;
            [MarshalAs(UnmanagedType.U1)] public bool SystemBatteriesPresent;
            [MarshalAs(UnmanagedType.U1)] public bool BatteriesAreShortTerm;
            /// <summary>
            /// Inline array of three BatteryReportingScale entries, each made of two uints.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public BatteryReportingScale[] BatteryScale;
            public SystemPowerStateAc AcOnLineWake;
            public SystemPowerStateAc SoftLidWake;
            public SystemPowerStateAc RtcWake;
            public SystemPowerStateAc MinDeviceWakeState;
            public SystemPowerStateAc DefaultLowLatencyWake;
        }

        public struct BatteryReportingScale
        {
            public uint Granularity;
            public uint Capacity;
        }

        /// <summary>
        /// Null until the first successful query; a failed query throws before assignment, so the
        /// next check tries again.
        /// </summary>
        private static SystemPowerCapabilities? cachedCapabilities;

        /// <summary>
        /// Public so callers can pass raw flags; the native call returns the previous state, or
        /// zero on failure.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern ExecutionState SetThreadExecutionState(ExecutionState esFlags);

        /// <summary>
        /// Returns nonzero on success; the suspend wrappers turn that into a bool.
        /// </summary>
        [DllImport("powrprof.dll")]
        private static extern byte SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);

        [DllImport("powrprof.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool GetPwrCapabilities(out SystemPowerCapabilities lpSystemPowerCapabilities);

        /// <summary>
        /// Fills the cache on first use and then returns the cached struct; throws
        /// InvalidOperationException when the native call reports failure.
        /// </summary>
        private static SystemPowerCapabilities GetPowerCapabilities()
        {
            if (!cachedCapabilities.HasValue)
            {
                if (!GetPwrCapabilities(out var psPowerCapabilities))
                {
                    throw new InvalidOperationException("Failed to retrieve system power capabilities.");
                }
                cachedCapabilities = psPowerCapabilities;
            }
            return cachedCapabilities.Value;
        }

        private static void SetExecutionState(ExecutionState state)
        {
            // Always adds ES_CONTINUOUS, so PreventSystemSleep sends 0x80000001 and the request
            // remains until the next call.
            SetThreadExecutionState(ExecutionState.ES_CONTINUOUS | state);
        }

        /// <summary>
        /// Shared by all Is...Supported methods: it loads the cached capabilities, then applies the
        /// given field selector.
        /// </summary>
        private static bool IsCapabilitySupported(Func<SystemPowerCapabilities, bool> capabilityCheck)
        {
            var psPowerCapabilities = GetPowerCapabilities();
            return capabilityCheck(psPowerCapabilities);
        }

        public static void PreventSystemSleep() => SetExecutionState(ExecutionState.ES_SYSTEM_REQUIRED);
        public static void PreventDisplaySleep() => SetExecutionState(ExecutionState.ES_DISPLAY_REQUIRED);
        public static void EnableAwayMode() => SetExecutionState(ExecutionState.ES_AWAYMODE_REQUIRED);
        public static void PreventSystemAndDisplaySleep() => SetExecutionState(ExecutionState.ES_DISPLAY_REQUIRED | ExecutionState.ES_SYSTEM_REQUIRED);
        /// <summary>
        /// ES_CONTINUOUS alone clears any system, display or away-mode requirement this thread set
        /// earlier.
        /// </summary>
        public static void RestoreDefaultPowerSettings() => SetExecutionState(ExecutionState.ES_CONTINUOUS);

        /// <summary>
        /// Passes hibernate true so SetSuspendState hibernates instead of sleeping; returns false
        /// when the native call returns zero.
        /// </summary>
        public static bool SystemHibernate(bool forceCritical = false, bool disableWakeEvent = false)
        {
            return SetSuspendState(hibernate: true, forceCritical, disableWakeEvent) != 0;
        }

        public static bool SystemSuspend(bool forceCritical = false, bool disableWakeEvent = false)
        {
            return SetSuspendState(hibernate: false, forceCritical, disableWakeEvent) != 0;
        }

        /// <summary>
        /// Sleep support is read from S3 and hibernate support from S4; the first check in the
        /// process performs the native query.
        /// </summary>
        public static bool IsSleepSupported() => IsCapabilitySupported(c => c.SystemS3);
        public static bool IsHibernateSupported() => IsCapabilitySupported(c => c.SystemS4);
        public static bool IsPowerButtonSupported() => IsCapabilitySupported(c => c.PowerButtonPresent);
        public static bool IsSleepButtonSupported() => IsCapabilitySupported(c => c.SleepButtonPresent);
        public static bool IsLidSupported() => IsCapabilitySupported(c => c.LidPresent);
        public static bool IsThermalControlSupported() => IsCapabilitySupported(c => c.ThermalControl);
        public static bool IsProcessorThrottleSupported() => IsCapabilitySupported(c => c.ProcessorThrottle);
        public static bool IsWakeAlarmSupported() => IsCapabilitySupported(c => c.WakeAlarmPresent);
        public static bool IsBatterySupported() => IsCapabilitySupported(c => c.SystemBatteriesPresent);

        /// <summary>
        /// Numbered to match the native SYSTEM_POWER_STATE values, so the wake-state fields read
        /// directly as these members; Unspecified is 0.
        /// </summary>
        public enum SystemPowerStateAc
        {
            PowerSystemUnspecified = 0,
            PowerSystemWorking = 1,
            PowerSystemSleeping1 = 2,
            PowerSystemSleeping2 = 3,
            PowerSystemSleeping3 = 4,
            PowerSystemHibernate = 5,
            PowerSystemShutdown = 6,
            PowerSystemMaximum = 7
        }
    }
}
