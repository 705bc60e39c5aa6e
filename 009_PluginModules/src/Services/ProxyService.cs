/*
 * Reads proxy settings stored through PluginWindowsRegistry under the module name ModuleSettings.
 * ProxyIsSetUp reports whether the ActiveProxy value holds true, and ProxyGetSettingsUrl builds
 * the proxy address from Host, Port and an optional protocol.
 */
using PluginModules.Plugins;
using InfrastructureShared.Helpers;

namespace PluginModules.Services;

internal static class ProxyService
{
    // Module Name
    private const string ModuleName = "ModuleSettings";

    // Key name inside module
    private const string ProxyHost = "Host";
    private const string ProxyPort = "Port";
    /// <summary>
    /// The protocol is stored under the value name ModuleSettings-Http.
    /// </summary>
    private const string ProxyProtocol = "Http";
    private const string ProxyActive = "ActiveProxy";

    // Used to get current registry values.
    private static readonly PluginWindowsRegistry RegistryObject = new();

    public static bool ProxyIsSetUp()
    {
        var isActive = false;
        var activeProxyValue = RegistryObject.GetKey(ModuleName, ProxyActive);

        if (activeProxyValue.TrimIfNotNull().NotNullOrEmpty())
        {
            // Anything that does not parse as a boolean, such as yes, leaves the result false.
            var parsed = bool.TryParse(activeProxyValue, out _);
            isActive = parsed ? bool.Parse(activeProxyValue!) : isActive;
        }

        return isActive;
    }

    public static string ProxyGetSettingsUrl()
    {
        var host = RegistryObject.GetKey(ModuleName, ProxyHost);
        var port = RegistryObject.GetKey(ModuleName, ProxyPort);
        var protocol = RegistryObject.GetKey(ModuleName, ProxyProtocol);
        if (host.TrimIfNotNull().IsNullOrEmpty() || port.TrimIfNotNull().IsNullOrEmpty())
        {
            throw new NotImplementedException();
        }

        if (protocol.TrimIfNotNull().NotNullOrEmpty())
        {
            return $"{protocol}://{host}:{port}";
        }

        return "http://" + host + ":" + port;
    }
}
