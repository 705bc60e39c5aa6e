using System.Management;

namespace ModuleEnergyManagement.SmartCharger
{
    /// <summary>
    /// The battery's charge limit through the charger's firmware interface, the ACPI-WMI class
    /// SmartChargerFirmware in root\WMI: its SetChargeLimit method takes the level, 60 to 100, or 0 to
    /// charge fully again. A machine whose firmware has no such instance has no smart charger.
    /// </summary>
    public static class SmartChargerController
    {
        private const string Scope = @"root\WMI";
        private const string Query = "SELECT * FROM SmartChargerFirmware";

        public static bool SmartChargerAvailable { get; private set; }

        public static void CheckSmartChargerAvailability()
        {
            SmartChargerAvailable = Chargers().Count > 0;
        }

        public static void SetSmartCharger(int level)
        {
            if (!SmartChargerAvailable)
                return;
            foreach (ManagementObject charger in Chargers())
            {
                try
                {
                    charger.InvokeMethod("SetChargeLimit", [(byte)level]);
                }
                catch (ManagementException ex)
                {
                    Console.WriteLine("Error setting smart charger: " + ex.Message);
                }
            }
        }

        private static List<ManagementBaseObject> Chargers()
        {
            try
            {
                using var searcher = new ManagementObjectSearcher(Scope, Query);
                return searcher.Get().Cast<ManagementBaseObject>().ToList();
            }
            catch (ManagementException ex)
            {
                Console.WriteLine("Error reading smart charger: " + ex.Message);
                return [];
            }
        }
    }
}
