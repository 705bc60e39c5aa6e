/*
 * Holds machine details and two UTC timestamps, serialized as JSON into each diagnostic folder
 * before zipping.
 */
namespace DiagnosticUploader.Models;

internal class DiagnosticConfigModel
{
    /// <summary>
    /// Both dates are overwritten for each folder on the one shared instance.
    /// </summary>
    public string DateDiagnosed { get; set; } = string.Empty;
    public string DateQueued { get; set; } = string.Empty;
    public string Model { get; init; } = string.Empty;
    public string SerialNumber { get; init; } = string.Empty;

    public override string ToString()
    {
        return $"Model: {Model} - SerialNumber: {SerialNumber}";
    }
}
