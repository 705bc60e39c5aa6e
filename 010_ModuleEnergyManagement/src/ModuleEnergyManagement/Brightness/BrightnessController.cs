using System.ComponentModel;
using System.Diagnostics;
using System.Management;

namespace ModuleEnergyManagement.Brightness
{
    /// <summary>
    /// The laptop display's brightness through its WMI classes in root\WMI: WmiMonitorBrightness reads
    /// the level (0 to 100) and WmiMonitorBrightnessMethods.WmiSetBrightness sets it. A display without
    /// them (a desktop's monitor) reads as 0 and ignores the set; nothing throws.
    /// </summary>
    public static class BrightnessController
    {
        private const string Scope = @"root\WMI";

        /// <summary>Seconds WmiSetBrightness may take to apply the level.</summary>
        private const uint SetTimeoutSeconds = 1;

        /// <summary>Set by CheckBrightnessMethodsAvailability; SetBrightnessLevel acts only when true.</summary>
        public static bool BrightnessMethodsAvailable { get; private set; }

        public static void CheckBrightnessMethodsAvailability()
        {
            BrightnessMethodsAvailable = Query("SELECT * FROM WmiMonitorBrightnessMethods").Count > 0;
        }

        public static int GetCurrentBrightness()
        {
            foreach (var display in Query("SELECT CurrentBrightness FROM WmiMonitorBrightness"))
                return Convert.ToInt32(display["CurrentBrightness"]);
            return 0;
        }

        public static void SetBrightnessLevel(int brightnessLevel)
        {
            if (!BrightnessMethodsAvailable)
                return;
            foreach (ManagementObject display in Query("SELECT * FROM WmiMonitorBrightnessMethods"))
            {
                try
                {
                    display.InvokeMethod("WmiSetBrightness", [SetTimeoutSeconds, (byte)brightnessLevel]);
                }
                catch (ManagementException ex)
                {
                    Console.WriteLine("Error setting brightness level: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Turns "change brightness automatically" off in the active power plan, on mains and on
        /// battery (powercfg's SUB_VIDEO ADAPTBRIGHT), and re-applies the plan so that it takes effect.
        /// Where powercfg cannot be started the setting stays as it is.
        /// </summary>
        public static void DisableAdaptiveBrightness()
        {
            string[] commands =
            [
                "/setacvalueindex SCHEME_CURRENT SUB_VIDEO ADAPTBRIGHT 0",
                "/setdcvalueindex SCHEME_CURRENT SUB_VIDEO ADAPTBRIGHT 0",
                "/setactive SCHEME_CURRENT",
            ];
            foreach (var arguments in commands)
            {
                try
                {
                    using var powercfg = Process.Start(new ProcessStartInfo("powercfg", arguments) { CreateNoWindow = true });
                    powercfg?.WaitForExit();
                }
                catch (Win32Exception ex)
                {
                    Console.WriteLine("Error disabling adaptive brightness: " + ex.Message);
                    return;
                }
            }
        }

        private static List<ManagementBaseObject> Query(string query)
        {
            try
            {
                using var searcher = new ManagementObjectSearcher(Scope, query);
                return searcher.Get().Cast<ManagementBaseObject>().ToList();
            }
            catch (ManagementException ex)
            {
                Console.WriteLine("Error reading brightness: " + ex.Message);
                return [];
            }
        }
    }
}
