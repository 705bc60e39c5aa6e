using System.Text.Json.Serialization;

namespace ModuleEnergyManagement.Brightness
{
    /// <summary>
    /// What ModulesConfig/brigthness_settings.json holds. Loaded is true for settings read from that
    /// file and false for those made in code; it is not written.
    /// </summary>
    public class BrightnessSettings
    {
        public BrightnessSettings(bool brightnessControlChecked, int brightnessLevel, int brightnessLevelConnected)
        {
            this.BrightnessControlChecked = brightnessControlChecked;
            this.BrightnessLevel = brightnessLevel;
            this.BrightnessLevelConnected = brightnessLevelConnected;
        }

        [JsonConstructor]
        private BrightnessSettings()
        {
            this.Loaded = true;
        }

        public bool BrightnessControlChecked { get; set; }
        public int BrightnessLevel { get; set; }
        public int BrightnessLevelConnected { get; set; }

        [JsonIgnore]
        public bool Loaded { get; }
    }
}
