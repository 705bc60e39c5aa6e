/*
 * Holds the update manifest's two string fields, filled by JSON deserialization.
 */
namespace ControlUpdate.Models
{
    internal class NewVersionFile(string isSilent, string latestVersion)
    {
        public string isSilent { get; set; } = isSilent;
        public string latestVersion { get; set; } = latestVersion;
    }
}
