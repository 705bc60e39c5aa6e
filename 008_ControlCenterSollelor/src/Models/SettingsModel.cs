/*
 * Typed settings for the scheduled jobs, read from a JSON file embedded as a manifest resource and
 * kept in a static property for later reads.
 */
namespace ControlCenterSollelor.Models;

public class SettingsModel
{
    public int StartAtSeconds { get; set; }
    public string CronSchedule { get; set; } = string.Empty;
}

public class DataSettingsModel
{
    public SettingsModel? DiagnosticUploader { get; set; }
    public SettingsModel? ControlUpdate { get; set; }
    public SettingsModel? ControlDataAnalysisMetrics { get; set; }
    public SettingsModel? ControlDataAnalysisHistory { get; set; }
    public SettingsModel? ControlDataAnalysisMetricsUploader { get; set; }
    public SettingsModel? ControlDataAnalysisHistoryUploader { get; set; }
}

public static class AppSettings
{
    public static DataSettingsModel? DataSettings { get; set; }

    public static void Load()
    {
        using var resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ControlCenterSollelor.Resources.appsettings.json");

        if (resourceStream == null)
        {
            // Returning here leaves DataSettings at its previous value, which is null on the first
            // load.
            return;
        }

        using var reader = new System.IO.StreamReader(resourceStream);
        var json = reader.ReadToEnd();

        // System.Text.Json matches property names case-sensitively by default, so JSON keys must
        // match these names exactly; a missing key leaves StartAtSeconds at 0 and CronSchedule
        // empty.
        DataSettings = System.Text.Json.JsonSerializer.Deserialize<DataSettingsModel>(json);
    }
}
