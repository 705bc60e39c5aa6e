/*
 * Contract for a plugin showing a notification with title, description and two buttons.
 */
namespace PluginModules.Interfaces;

public interface IPluginWindowsNotification : IGenericPlugin
{
    public void SendWindowsNotification(string title, string description, string signature, string primaryButtonText,
        string secondaryButtonText,
        string primaryParam);
}
