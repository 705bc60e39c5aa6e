/*
 * Contract for storing, reading and deleting string values grouped by module name.
 */
namespace PluginModules.Interfaces;

public interface IPluginWindowsRegistry : IGenericPlugin
{
    void SetKey(string moduleName, string key, string value);
    void DeleteKey(string moduleName, string key);
    string? GetKey(string moduleName, string key);
}
