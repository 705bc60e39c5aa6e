/*
 * Reads the machine's BIOS serial number and computer model through WMI queries, for the details
 * written into each diagnostic folder.
 */
using System.Management;
using GeneralLibrary;

namespace DiagnosticUploader.Service;

internal static class SystemService
{
    public static string GetSerialNumber()
    {
        var serialNumber = string.Empty;
        using var serialSearcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS");

        // If the query returns several objects, the last one's value is kept; with none, the empty
        // starting value is returned.
        foreach (var managementObject in serialSearcher.Get())
        {
            serialNumber = managementObject["SerialNumber"].ToString();
        }

        return serialNumber.TrimIfNotNull() ?? string.Empty;
    }

    /// <summary>
    /// The computer model, read like the serial number; empty when WMI gives none.
    /// </summary>
    public static string GetModel()
    {
        var model = string.Empty;
        using var modelSearcher = new ManagementObjectSearcher("SELECT Model FROM Win32_ComputerSystem");

        foreach (var managementObject in modelSearcher.Get())
        {
            model = managementObject["Model"]?.ToString();
        }

        return model.TrimIfNotNull() ?? string.Empty;
    }
}
