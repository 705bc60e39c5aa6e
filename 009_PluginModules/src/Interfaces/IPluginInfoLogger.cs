/*
 * Contract for a plugin that writes one log entry per call.
 */
using PluginModules.Enums;

namespace PluginModules.Interfaces;

public interface IPluginInfoLogger : IGenericPlugin
{
    void WriteLog(string signature, string appName, string customCode, EnumPluginInfoSeverity severity, string message);
}
