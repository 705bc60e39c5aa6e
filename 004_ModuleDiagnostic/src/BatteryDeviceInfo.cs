/*
 * Holds a battery's properties along with the figures needed to estimate its charge during a timed
 * test. It projects the expected remaining percentage from the median discharge rate and the time
 * elapsed.
 */
using System.Diagnostics;
using System.Management;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Represents detailed information about a battery device.
    /// </summary>
    public class BatteryDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Encapsulates detailed battery properties.
        /// </summary>
        public BatteryDeviceProperties BatteryProperties;
        /// <summary>
        /// Read as milliwatts: the estimate divides it by 1000 to get watts.
        /// </summary>
        public int DischargeRateMedian = 0;
        public int CapacityRemainingAtTestStart = 0;

        public Stopwatch BatteryTestTimer = new Stopwatch();

        public BatteryDeviceInfo()
        {
            BatteryProperties = new BatteryDeviceProperties();
        }


        public double GetExpectedCapacityByDischargeInPercentage()
        {
            double drainRateInWatts = DischargeRateMedian / 1000.0; // Watts

            // Reads the elapsed time, and below the full-charge capacity, from
            // BatteryDataShare.BatteryInfo rather than from this instance's own fields.
            var powerDrainInWattPerHour = drainRateInWatts * (BatteryDataShare.BatteryInfo.BatteryTestTimer.Elapsed.TotalSeconds / 3600.0);
            var powerDrainInMilliwattPerHour = powerDrainInWattPerHour * 1000;

            // Example: a median of 10000 over 1800 s gives 10 W × 0.5 h = 5, which is 5000 in
            // thousandths. From 40000 at test start that leaves 35000, and with a full charge of
            // 50000 the result is 70.
            var remainingCapacity = CapacityRemainingAtTestStart - powerDrainInMilliwattPerHour;
            var remainingCapacityInPercentage = remainingCapacity / BatteryDataShare.BatteryInfo.BatteryProperties.FullChargedCapacity * 100;

            return remainingCapacityInPercentage;


        }


        /// <summary>
        /// Represents the detailed properties of a battery.
        /// </summary>
        public class BatteryDeviceProperties
        {

            public string BatteryName { get; set; } = string.Empty;
            public bool IsDefault { get; set; } = false;

            public string ManufactureName { get; set; } = string.Empty;
            public string SerialNumber { get; set; } = string.Empty;
            public string PowerState { get; set; } = string.Empty;

            /// <summary>
            /// -1 marks a value not yet read; if FullChargedCapacity is left at -1, the estimate's
            /// sign flips.
            /// </summary>
            public int FullChargedCapacity { get; set; } = -1;
            public int RemainingCapacity { get; set; } = -1;

            public double CurrentCapacityInPercentageValue { get; set; } = -1;
            public int DesignedCapacity { get; set; } = -1;
            public double BatteryHealth { get; set; } = -1;
            public int Voltage { get; set; } = -1;
            public int ChargeRate { get; set; } = -1;
            public int DischargeRate { get; set; } = -1;
            public string Chemistry { get; set; } = string.Empty;
            public int ChargeDischargeCycles { get; set; } = -1;
            public string RemainingBatteryTime { get; set; } = string.Empty;
            public string RemainingTimeCharging { get; set; } = string.Empty;
        }
    }
}
