using Microsoft.Win32;
using ModuleEnergyManagement.Brightness;
using System.IO;
using System.Text.Json;
using System.Windows.Forms;

namespace ModuleEnergyManagement
{
    /// <summary>
    /// The settings objects are static and shared by all instances. Each construction adds another
    /// SystemEvents subscription.
    /// </summary>
    internal class EnergyManagementController
    {
        // Energy Management Save file Names
        private const string BrightnessSaveFile = "brigthness_settings.json";
        private const string SmartChargerSaveFile = "smartcharger_settings.json";

        // Brightness Save object, load a default object if no file is found
        private static BrightnessSettings BrightnessSettingSave = new(false, 80, 80);
        /// <summary>
        /// These defaults apply until a load replaces them. Note that a first-run file is written
        /// with the control enabled, while this in-memory default has it disabled.
        /// </summary>
        private static SmartChargerSettings SmartChargerSettingSave = new(false, 80);

        // brigthness fields
        private int brightnessLevel = 80;
        /// <summary>
        /// Both levels are reloaded from saved settings on every status change. The initial 80 only
        /// matters before the first change.
        /// </summary>
        private int brightnessLevelConnected = 80;

        // Electric Power State
        private PowerLineStatus CurrentPowerLineStatus;

        /// <summary>
        /// Adaptive brightness is turned off at start and again at process exit.
        /// </summary>
        public EnergyManagementController()
        {
            SystemEvents.PowerModeChanged += MonitorChargingStatus;
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
            CurrentPowerLineStatus = SystemInformation.PowerStatus.PowerLineStatus;
            BrightnessController.DisableAdaptiveBrightness();
        }
        private void OnProcessExit(object sender, EventArgs e)
        {
            BrightnessController.DisableAdaptiveBrightness();
        }
        /// <summary>
        /// Acts only on StatusChange events, and only while brightness control is enabled. On
        /// battery it lowers brightness above the limit, for example limit 60 and current 80 gives
        /// 60. On mains it raises brightness below the connected level, for example level 80 and
        /// current 50 gives 80. Any other line status falls through and applies the battery level.
        /// </summary>
        private void MonitorChargingStatus(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode != PowerModes.StatusChange) return;
            if (!BrightnessSettingSave.BrightnessControlChecked) return;
            CurrentPowerLineStatus = SystemInformation.PowerStatus.PowerLineStatus;
            brightnessLevel = BrightnessSettingSave.BrightnessLevel;
            brightnessLevelConnected = BrightnessSettingSave.BrightnessLevelConnected;
            int currentBrightnessLevel = BrightnessController.GetCurrentBrightness();
            if (CurrentPowerLineStatus == PowerLineStatus.Offline && brightnessLevel >= currentBrightnessLevel)
            {
                return;
            }
            if (CurrentPowerLineStatus == PowerLineStatus.Online)
            {
                if (currentBrightnessLevel >= brightnessLevelConnected)
                {
                    return;
                }
                else
                {
                    brightnessLevel = brightnessLevelConnected;
                }
            }
            // The level is applied twice, each after a one-second wait, which blocks the calling
            // thread for about two seconds.
            Thread.Sleep(1000);
            BrightnessController.SetBrightnessLevel(brightnessLevel);
            Thread.Sleep(1000);
            BrightnessController.SetBrightnessLevel(brightnessLevel);
        }
        public bool IsCharging()
        {
            CurrentPowerLineStatus = SystemInformation.PowerStatus.PowerLineStatus;
            return CurrentPowerLineStatus == PowerLineStatus.Online;
        }
        // Public method to save settings
        public void SaveBrightnessSetting(int brightness, int brightnessConnected, bool brightnessControlEnabled)
        {
            // Determine the full save folder path
            string path = InitializeBrightnessSettings();
            // Update save data with new values
            BrightnessSettingSave.BrightnessLevel = brightness;
            BrightnessSettingSave.BrightnessLevelConnected = brightnessConnected;
            BrightnessSettingSave.BrightnessControlChecked = brightnessControlEnabled;
            // Serialize the updated settings to JSON
            string jsonString = JsonSerializer.Serialize(BrightnessSettingSave, new JsonSerializerOptions { WriteIndented = true });
            // Use File.WriteAllText to write the JSON string to the file
            File.WriteAllText(path, jsonString);
        }
        // Public method to save settings
        public void SaveSmartChargerSetting(int chargerLevel, bool smartChargerEnabled)
        {
            // Determine the full save folder path
            string path = InitializeSmartChargerSettings();
            // Update save data with new values
            SmartChargerSettingSave.SmartChargerLevel = chargerLevel;
            SmartChargerSettingSave.SmartChargerChecked = smartChargerEnabled;
            // Serialize the updated settings to JSON
            string jsonString = JsonSerializer.Serialize(SmartChargerSettingSave, new JsonSerializerOptions { WriteIndented = true });
            // Use File.WriteAllText to write the JSON string to the file
            File.WriteAllText(path, jsonString);
        }
        /// <summary>
        /// Returns early once the settings report Loaded. A null deserialization result or a read
        /// or parse error keeps the current values, and errors are only written to the console.
        /// </summary>
        private void LoadBrightnessSettings()
        {
            if (BrightnessSettingSave.Loaded)
                return;
            // Determine the full save folder path
            string path = InitializeBrightnessSettings();
            // Check if the file exists
            if (!File.Exists(path))
            {
                // This write is outside the try, so a failed write propagates to the caller.
                SaveBrightnessSetting(80, 80, true);
            }
            try
            {
                // Read the JSON file
                string jsonString = File.ReadAllText(path);
                // Parse the JSON string
                BrightnessSettings? loadedSettings = JsonSerializer.Deserialize<BrightnessSettings>(jsonString);
                if (loadedSettings != null)
                    BrightnessSettingSave = loadedSettings;
            }
            catch (Exception ex)
            {
                // Handle exceptions (file read errors, JSON parsing errors, etc.)
                // Log or display error as necessary
                Console.WriteLine("Error loading brightness level: " + ex.Message);
            }
        }
        /// <summary>
        /// Follows the same load rules as the brightness settings.
        /// </summary>
        private void LoadSmartChargerSettings()
        {
            if (SmartChargerSettingSave.Loaded)
                return;
            // Determine the full save folder path
            string path = InitializeSmartChargerSettings();
            // Check if the file exists
            if (!File.Exists(path))
            {
                // This write is outside the try, so a failed write propagates to the caller.
                SaveSmartChargerSetting(80, true);
            }
            try
            {
                // Read the JSON file
                string jsonString = File.ReadAllText(path);
                // Parse the JSON string
                SmartChargerSettings? loadedSettings = JsonSerializer.Deserialize<SmartChargerSettings>(jsonString);
                if (loadedSettings != null)
                    SmartChargerSettingSave = loadedSettings;
            }
            catch (Exception ex)
            {
                // Handle exceptions (file read errors, JSON parsing errors, etc.)
                // Log or display error as necessary
                Console.WriteLine("Error loading brightness level: " + ex.Message);
            }
        }

        /// <summary>
        /// Called on every save and load. The file name is joined to the folder that
        /// InitializeSaveFolder returns.
        /// </summary>
        private string InitializeBrightnessSettings()
        {
            string folderPath = LogContext.Instance.InitializeSaveFolder();
            return Path.Combine(folderPath, BrightnessSaveFile);
        }
        private string InitializeSmartChargerSettings()
        {
            string folderPath = LogContext.Instance.InitializeSaveFolder();
            return Path.Combine(folderPath, SmartChargerSaveFile);
        }
        /// <summary>
        /// Each getter loads the settings first, so the first call may create the settings file.
        /// </summary>
        public bool GetBrightnessCheckedState()
        {
            LoadBrightnessSettings();
            return BrightnessSettingSave.BrightnessControlChecked;
        }
        public int GetBrightnessLevel()
        {
            LoadBrightnessSettings();
            return BrightnessSettingSave.BrightnessLevel;
        }
        public int GetBrightnessLevelConnected()
        {
            LoadBrightnessSettings();
            return BrightnessSettingSave.BrightnessLevelConnected;
        }
        public bool GetSmartChargerCheckedState()
        {
            LoadSmartChargerSettings();
            return SmartChargerSettingSave.SmartChargerChecked;
        }
        public int GetSmartChargerLevel()
        {
            LoadSmartChargerSettings();
            return SmartChargerSettingSave.SmartChargerLevel;
        }
    }
}
