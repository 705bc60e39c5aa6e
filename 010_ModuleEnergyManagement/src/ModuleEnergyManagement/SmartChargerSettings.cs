using System.Text.Json.Serialization;

namespace ModuleEnergyManagement
{
    /// <summary>
    /// What ModulesConfig/smartcharger_settings.json holds. Loaded is true for settings read from that
    /// file and false for those made in code; it is not written.
    /// </summary>
    public class SmartChargerSettings
    {
        public SmartChargerSettings(bool smartChargerChecked, int smartChargerLevel)
        {
            this.SmartChargerChecked = smartChargerChecked;
            this.SmartChargerLevel = smartChargerLevel;
        }

        [JsonConstructor]
        private SmartChargerSettings()
        {
            this.Loaded = true;
        }

        public bool SmartChargerChecked { get; set; }
        public int SmartChargerLevel { get; set; }

        [JsonIgnore]
        public bool Loaded { get; }
    }
}
