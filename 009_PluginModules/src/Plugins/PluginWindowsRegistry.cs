/*
 * Stores string values in the current user's registry under one fixed subkey, naming each value
 * moduleName-key. All three operations validate both names first, throwing for a blank module name
 * before a blank key. When the subkey is absent, GetKey returns null and DeleteKey does nothing,
 * while SetKey creates it.
 */
using System.ComponentModel.Composition;
using Microsoft.Win32;
using PluginModules.Exceptions;
using PluginModules.Interfaces;
using InfrastructureShared.Helpers;

namespace PluginModules.Plugins;

[Export(typeof(IPluginWindowsRegistry))]
public class PluginWindowsRegistry : IPluginWindowsRegistry
{
    private const string SubKey = @"SOFTWARE\b99ff302-50d4-4701-af7f-3c7b3728cd85";
    
    private static void ValidateRegisterKey(string moduleName, string key)
    {
        if (moduleName.TrimIfNotNull().IsNullOrEmpty())
        {
            throw new RegistryModuleNameNotFoundException();
        }

        if (key.TrimIfNotNull().IsNullOrEmpty())
        {
            throw new RegistryKeyNotFoundException();
        }
    }

    /// <summary>
    /// ModuleSettings and Host combine to the value name ModuleSettings-Host.
    /// </summary>
    private static string CombineNameWithKey(string moduleName, string key)
    {
        return moduleName + "-" + key;
    }
    
    public void SetKey(string moduleName, string key, string value)
    {
        ValidateRegisterKey(moduleName, key);
        key = CombineNameWithKey(moduleName, key);
        var pluginRegistry = Registry.CurrentUser.OpenSubKey(SubKey, true);
        // A missing subkey is created, closed and reopened writable before the value is written.
        if (pluginRegistry == null)
        {
            Registry.CurrentUser.CreateSubKey(SubKey, true).Close();
            pluginRegistry = Registry.CurrentUser.OpenSubKey(SubKey, true);
        }

        // A null value leaves any stored value untouched; the key is still closed.
        if (value != null)
        {
            pluginRegistry?.SetValue(key, value);
        }
        pluginRegistry?.Close();
    }

    public string? GetKey(string moduleName, string key)
    {
        ValidateRegisterKey(moduleName, key);
        key = CombineNameWithKey(moduleName, key);
        using var pluginRegistry = Registry.CurrentUser.OpenSubKey(SubKey);
        // A missing value yields null; a stored value is returned through ToString.
        var valueToReturn = pluginRegistry?.GetValue(key);
        return valueToReturn?.ToString();
    }

    public void DeleteKey(string moduleName, string key)
    {
        ValidateRegisterKey(moduleName, key);
        key = CombineNameWithKey(moduleName, key);
        using var pluginRegistry = Registry.CurrentUser.OpenSubKey(SubKey, true);
        // DeleteValue throws when the named value does not exist.
        pluginRegistry?.DeleteValue(key);
    }
    
    public string GetDescription()
    {
        return "This is plugin Managed Extensibility Framework Registry Editor";
    }

    public string GetVersion()
    {
        return Version.Parse("1.0.0.1").ToString();
    }
    
    public string GetCode()
    {
        return "MEF_WINDOWS_REGISTRY";
    }
}
