/*
 * Persists the four execution timestamps as indented JSON in diagnostic_settings.json under
 * LogContext's saveFolder. State lives in the static SettingsSave, so every controller instance
 * shares it. The first read or update loads the file once, creating a default file if none exists.
 * Later calls use the cached object until ResetRegistry replaces it, and each update changes one
 * timestamp and rewrites the whole file.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Media.Effects;
using ModuleDiagnostic.Views;

namespace ModuleDiagnostic
{
    class DiagnosticSettingsController
    {

        private static readonly JsonSerializerOptions serializer = new JsonSerializerOptions { WriteIndented = true };
        private const string SettingsSaveFile = "diagnostic_settings.json";
        /// <summary>
        /// Starts out not loaded, so the first LoadSettings reads the file; a deserialized instance
        /// has Loaded set, which stops further reads.
        /// </summary>
        private static DiagnosticSettings SettingsSave = new DiagnosticSettings();


        private string InitializeSettings()
        {
            string? saveFolder = LogContext.Instance.saveFolder;
            return Path.Combine(saveFolder, DiagnosticSettingsController.SettingsSaveFile);
        }

        private void SaveSettings(DiagnosticSettings settings)
        {
            string filename = InitializeSettings();
            string content = JsonSerializer.Serialize(settings, serializer);

            File.WriteAllText(filename, content);
        }

        /// <summary>
        /// Overwrites all four values without loading first, since none of the file's values are
        /// kept.
        /// </summary>
        public void SaveSettings(DateTime LastStartTimeExecution, DateTime LastExecution, DateTime LastSuccessfulExecution, DateTime LastUnsuccessfulExecution)
        {
            SettingsSave.LastStartTimeExecution = LastStartTimeExecution;
            SettingsSave.LastExecution = LastExecution;
            SettingsSave.LastSuccessfulExecution = LastSuccessfulExecution;
            SettingsSave.LastUnsuccessfulExecution = LastUnsuccessfulExecution;

            SaveSettings(SettingsSave);
        }

        public void SaveResultTimeExecution(bool isSuccessful)
        {
            // Loads first so the file's other timestamps survive when the whole object is written
            // back.
            LoadSettings();

            if (isSuccessful)
            {
                SettingsSave.LastSuccessfulExecution = DateTime.Now;
            }
            else
            {
                SettingsSave.LastUnsuccessfulExecution = DateTime.Now;
            }
            SaveSettings(SettingsSave);
        }

        public void SaveStartTimeExecution()
        {
            LoadSettings();
            SettingsSave.LastStartTimeExecution = DateTime.Now;
            SaveSettings(SettingsSave);
        }

        public void SaveStopTimeExecution()
        {
            LoadSettings();
            SettingsSave.LastExecution = DateTime.Now;
            SaveSettings(SettingsSave);
        }

        public void ResetRegistry()
        {
            // The new default is not marked loaded, so the next read goes back to the file that
            // was just written with MinValue values.
            SettingsSave = new DiagnosticSettings();
            SaveSettings(SettingsSave);
        }

        private void LoadSettings()
        {
            if (DiagnosticSettingsController.SettingsSave.Loaded)
                return;

            string filename = InitializeSettings();
            if (!File.Exists(filename))
            {
                // A missing file is written with defaults first, so the read below finds MinValue
                // timestamps.
                SaveSettings(new DiagnosticSettings());
            }

            try
            {
                string content = File.ReadAllText(filename);

                DiagnosticSettings? settings = JsonSerializer.Deserialize<DiagnosticSettings>(content);
                if (settings != null)
                    DiagnosticSettingsController.SettingsSave = settings;

            }
            catch (Exception e)
            {
                // On failure SettingsSave keeps its current, unloaded value, so the next call
                // tries the file again.
                Console.WriteLine("Error on loading module settings: " + e.Message);
            }
        }

        public DateTime GetLastExecution()
        {
            // Returns DateTime.MinValue when no run has ended since the file was created or reset.
            LoadSettings();
            return SettingsSave.LastExecution;
        }

        public DateTime GetLastStartTimeExecution()
        {
            LoadSettings();
            return SettingsSave.LastStartTimeExecution;
        }

        public DateTime GetLastSuccessfulExecution()
        {
            LoadSettings();
            return SettingsSave.LastSuccessfulExecution;
        }

        public DateTime GetLastUnsuccessfulExecution()
        {
            LoadSettings();
            return SettingsSave.LastUnsuccessfulExecution;
        }
    }
}
