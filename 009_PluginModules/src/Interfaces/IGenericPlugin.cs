/*
 * Identity members shared by every plugin: description, version text and code.
 */
namespace PluginModules.Interfaces;

public interface IGenericPlugin
{
    string GetDescription();
    string GetVersion();
    string GetCode();
}
