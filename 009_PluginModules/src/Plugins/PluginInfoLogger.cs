/*
 * Appends one tab-separated line per WriteLog call to a daily file under the user's local
 * application data, in a folder named after the signature. Signature, app name and message are
 * checked in that order, and the first null or blank one throws; a blank custom code becomes
 * NO_CUSTOM_CODE.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using PluginModules.Enums;
using PluginModules.Exceptions;
using PluginModules.Interfaces;
using InfrastructureShared.Helpers;

namespace PluginModules.Plugins;

[Export(typeof(IPluginInfoLogger))]
public class PluginInfoLogger : IPluginInfoLogger
{
    private static string? GetFileLog(string signature)
    {
        var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                   @"\ControlCenterSollelor\" + signature;
        // Creating the folder on each call does nothing when it already exists; month and day in
        // the file name are not zero-padded, unlike the entry timestamp.
        Directory.CreateDirectory(path);
        var now = DateTime.Now;
        return path + @"\" + now.Year + "-" + now.Month + "-" + now.Day + ".log";
    }

    public void WriteLog(string signature, string appName, string customCode, EnumPluginInfoSeverity severity,
        string message)
    {
        if (signature.TrimIfNotNull().IsNullOrEmpty())
        {
            throw new SignatureNotFoundException();
        }

        if (appName.TrimIfNotNull().IsNullOrEmpty())
        {
            throw new AppNameNotFoundException();
        }

        if (message.TrimIfNotNull().IsNullOrEmpty())
        {
            throw new MessageNotFoundException();
        }

        if (customCode.TrimIfNotNull().IsNullOrEmpty())
        {
            customCode = "NO_CUSTOM_CODE";
        }

        // Tabs in the message become spaces, keeping each line at five tab-separated fields.
        message = message.Replace("\t", " ");

        var timeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        // Severity prints as its enum name, e.g. CRITICAL.
        var messageToSave = $"[{timeStamp}]\t[{appName}]\t[{customCode}]\t[{severity}]\t{message}";
        File.AppendAllText(GetFileLog(signature) ?? "", messageToSave + ' ' + Environment.NewLine);
    }


    public string GetDescription()
    {
        return "This is plugin Managed Extensibility Framework Info Logger";
    }

    public string GetVersion()
    {
        return Version.Parse("1.0.0.1").ToString();
    }
    
    public string GetCode()
    {
        return "MEF_INFO_LOGGER";
    }
}
