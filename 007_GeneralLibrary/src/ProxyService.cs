/*
 * Reads proxy settings stored as strings under a fixed key in the current user's registry hive,
 * and reports whether a proxy is active and what its URL is; a missing key or value reads as null.
 */
using Microsoft.Win32;

namespace GeneralLibrary;

public static class ProxyService
{
    private const string SubKey = @"SOFTWARE\b99ff302-50d4-4701-af7f-3c7b3728cd85";
    private const string ProxyHost = "ModuleSettings-Host";
    private const string ProxyPort = "ModuleSettings-Port";
    private const string ProxyProtocol = "ModuleSettings-Http";
    private const string ProxyActive = "ModuleSettings-ActiveProxy";

    private static string? GetRegistryValue(string key)
    {
        using var baseKey = Registry.CurrentUser.OpenSubKey(SubKey);
        return baseKey?.GetValue(key)?.ToString();
    }

    public static bool ProxyIsSetUp()
    {
        var valueSaved = false;
        var active = GetRegistryValue(ProxyActive);
        if (!string.IsNullOrEmpty(active.TrimIfNotNull()))
            valueSaved = active != null && (bool.TryParse(active, out _) ? bool.Parse(active) : valueSaved);

        return valueSaved;
    }

    public static string ProxyGetSettingsValues()
    {
        var host = GetRegistryValue(ProxyHost);
        var port = GetRegistryValue(ProxyPort);
        var protocol = GetRegistryValue(ProxyProtocol);
        if (string.IsNullOrEmpty(host.TrimIfNotNull()) || string.IsNullOrEmpty(port.TrimIfNotNull())) throw new NotImplementedException();

        return $"{protocol?.ToLower()}://{host}:{port}";
    }
}
