/*
 * Holds the four timestamps written to and read from the settings JSON. The [JsonConstructor]
 * path, used when deserializing, marks an instance as Loaded. The parameterless constructor sets
 * every timestamp to MinValue and leaves Loaded false, which DiagnosticSettingsController treats
 * as not yet read from the file.
 */
using System.Text.Json.Serialization;

namespace ModuleDiagnostic
{
    class DiagnosticSettings
    {
        public DateTime LastStartTimeExecution { get; set; }
        public DateTime LastExecution { get; set; }
        public DateTime LastSuccessfulExecution { get; set; }
        public DateTime LastUnsuccessfulExecution { get; set; }
        /// <summary>
        /// A public field, which System.Text.Json skips by default, so it is never written to the
        /// file and only the constructor below sets it.
        /// </summary>
        public bool Loaded = false;

        [JsonConstructor]
        public DiagnosticSettings(
            DateTime LastStartTimeExecution,
            DateTime LastExecution,
            DateTime LastSuccessfulExecution,
            DateTime LastUnsuccessfulExecution)
        {
            Loaded = true;
            this.LastStartTimeExecution = LastStartTimeExecution;
            this.LastExecution = LastExecution;
            this.LastSuccessfulExecution = LastSuccessfulExecution;
            this.LastUnsuccessfulExecution = LastUnsuccessfulExecution;
        }

        public DiagnosticSettings()
        {
            LastStartTimeExecution = DateTime.MinValue;
            LastExecution = DateTime.MinValue;
            LastSuccessfulExecution = DateTime.MinValue;
            LastUnsuccessfulExecution = DateTime.MinValue;
        }

    }
}
