/*
 * Keeps one battery description that both the battery box and the battery test read, and refreshes
 * it from WMI. ScanBatteryInfo runs four queries in turn, each taking only the first instance. It
 * writes the raw values into the battery properties, then derives the charge percentage, health
 * and remaining times from them. A WMI error returns before the derived values are touched.
 */
using System.Management;

namespace ModuleDiagnostic
{
    /// <summary>
    /// The battery shared by the battery box (UI thread) and the battery test (worker thread), and
    /// the test's progress from 0 to 100.
    /// </summary>
    public static class BatteryDataShare
    {
        /// <summary>
        /// Each scan writes into the properties of whichever instance is stored here when
        /// ScanBatteryInfo is called.
        /// </summary>
        public static BatteryDeviceInfo BatteryInfo { get; set; } = new BatteryDeviceInfo();

        /// <summary>
        /// BatteryDiagnostic writes this as the share of samples done, e.g. 15 of 30 samples gives
        /// 50.
        /// </summary>
        public static double BatteryStressTestProgress { get; set; } = 0;

        /// <summary>
        /// Refreshes BatteryInfo.BatteryProperties from the first battery of WMI's root\WMI battery
        /// classes: capacities in mWh, rates in mW, voltage in mV. The percentages and times are
        /// derived from them. Without a battery, or without WMI, the values stay as they were.
        /// </summary>
        public static void ScanBatteryInfo()
        {
            BatteryDeviceInfo.BatteryDeviceProperties properties = BatteryInfo.BatteryProperties;
            try
            {
                foreach (ManagementBaseObject data in Query("SELECT DeviceName, ManufactureName, SerialNumber, DesignedCapacity FROM BatteryStaticData"))
                {
                    properties.BatteryName = data["DeviceName"]?.ToString()?.Trim() ?? string.Empty;
                    properties.ManufactureName = data["ManufactureName"]?.ToString()?.Trim() ?? string.Empty;
                    properties.SerialNumber = data["SerialNumber"]?.ToString()?.Trim() ?? string.Empty;
                    // A missing value becomes -1, which the derivations below treat as unknown
                    // because they need capacities above 0, or at least 0.
                    properties.DesignedCapacity = Convert.ToInt32(data["DesignedCapacity"] ?? -1);
                }
                foreach (ManagementBaseObject data in Query("SELECT FullChargedCapacity FROM BatteryFullChargedCapacity"))
                    properties.FullChargedCapacity = Convert.ToInt32(data["FullChargedCapacity"] ?? -1);
                foreach (ManagementBaseObject data in Query("SELECT CycleCount FROM BatteryCycleCount"))
                    properties.ChargeDischargeCycles = Convert.ToInt32(data["CycleCount"] ?? -1);
                foreach (ManagementBaseObject data in Query("SELECT RemainingCapacity, ChargeRate, DischargeRate, Voltage, PowerOnline, Charging FROM BatteryStatus"))
                {
                    properties.RemainingCapacity = Convert.ToInt32(data["RemainingCapacity"] ?? -1);
                    // Rates default to 0 rather than -1, so a missing rate leaves the matching
                    // time empty.
                    properties.ChargeRate = Convert.ToInt32(data["ChargeRate"] ?? 0);
                    properties.DischargeRate = Convert.ToInt32(data["DischargeRate"] ?? 0);
                    properties.Voltage = Convert.ToInt32(data["Voltage"] ?? -1);
                    // Charging wins over PowerOnline. Only a boxed bool true matches, so a missing
                    // or non-bool value counts as discharging.
                    properties.PowerState = data["Charging"] is true ? "Carregando" :
                                            data["PowerOnline"] is true ? "Conectado à energia" : "Descarregando";
                }
            }
            catch (ManagementException ex)
            {
                // Returning here skips the derived values, so they keep the previous scan's
                // figures even when some queries above already wrote new raw values.
                Console.WriteLine("An error occurred while querying for WMI data: " + ex.Message);
                return;
            }

            // Charge is remaining over full-charge capacity, e.g. 30000 of 50000 mWh gives 60.00.
            if (properties.FullChargedCapacity > 0 && properties.RemainingCapacity >= 0)
                properties.CurrentCapacityInPercentageValue = Math.Round(100.0 * properties.RemainingCapacity / properties.FullChargedCapacity, 2);
            // Health is full-charge over design capacity, e.g. 45000 over 50000 mWh gives 90.00.
            if (properties.DesignedCapacity > 0 && properties.FullChargedCapacity > 0)
                properties.BatteryHealth = Math.Round(100.0 * properties.FullChargedCapacity / properties.DesignedCapacity, 2);

            // mWh over mW gives hours; a rate of 0 leaves the time empty.
            properties.RemainingBatteryTime = properties.DischargeRate > 0
                ? FormatHours((double)properties.RemainingCapacity / properties.DischargeRate) : string.Empty;
            // Time to full uses the missing capacity, e.g. (50000 - 30000) mWh at 10000 mW gives 2
            // hours, "2h 00min".
            properties.RemainingTimeCharging = properties.ChargeRate > 0
                ? FormatHours((double)(properties.FullChargedCapacity - properties.RemainingCapacity) / properties.ChargeRate) : string.Empty;
        }

        private static IEnumerable<ManagementBaseObject> Query(string query)
        {
            using ManagementObjectSearcher searcher = new(@"root\WMI", query);
            // Take(1) keeps only the first instance, so only one battery is read on a machine with
            // several. ToList builds the list before the searcher is disposed.
            return searcher.Get().Cast<ManagementBaseObject>().Take(1).ToList();
        }

        private static string FormatHours(double hours)
        {
            TimeSpan time = TimeSpan.FromHours(Math.Max(hours, 0));
            // TotalHours is truncated and can pass 24, e.g. 1.5 gives "1h 30min" and 26.25 gives
            // "26h 15min". Negative hours are clamped to "0h 00min".
            return $"{(int)time.TotalHours}h {time.Minutes:00}min";
        }
    }
}
