/*
 * Shows a toast with a header, text and two foreground buttons whose activation arguments carry
 * the signature and the chosen action. Before building it, the method clears earlier
 * notifications, rejects blank required text, then enforces length limits. The toast is scheduled
 * one second ahead rather than shown at once.
 */
using System;
using System.ComponentModel.Composition;
using InfrastructureShared.Helpers;
using Microsoft.Toolkit.Uwp.Notifications;
using PluginModules.Exceptions;
using PluginModules.Interfaces;

namespace PluginModules.Plugins;

[Export(typeof(IPluginWindowsNotification))]
public class PluginWindowsNotification : IPluginWindowsNotification
{
    public void SendWindowsNotification(string title, string description, string signature, string primaryButtonText,
        string secondaryButtonText,
        string primaryParam)
    {
        // Clearing comes before validation, so a call that then throws still removes the earlier
        // notifications.
        ToastNotificationManagerCompat.History.Clear();

        if (signature.TrimIfNotNull().IsNullOrEmpty())
        {
            throw new SignatureNotFoundException();
        }

        if (title.TrimIfNotNull().IsNullOrEmpty())
        {
            throw new TitleNotFoundException();
        }

        if (description.TrimIfNotNull().IsNullOrEmpty())
        {
            throw new DescriptionNotFoundException();
        }

        if (primaryButtonText.TrimIfNotNull().IsNullOrEmpty() ||
            secondaryButtonText.TrimIfNotNull().IsNullOrEmpty())
        {
            throw new ButtonTextNotFoundException();
        }
        
        // Limits apply to the untrimmed text after the blank checks; a 31-character title throws
        // naming title and 30.
        ValidateMaxLength(title, nameof(title), 30);
        ValidateMaxLength(description, nameof(description), 128);
        ValidateMaxLength(primaryButtonText, nameof(primaryButtonText), 12);
        ValidateMaxLength(secondaryButtonText, nameof(secondaryButtonText), 12);
        ValidateMaxLength(primaryParam, nameof(primaryParam), 128);

        // A fresh GUID gives each toast its own header id. With signature app and param 42, the
        // primary button's argument is signature=app;action=primaryButtonSelected;param=42, while
        // the secondary one carries no param. The expiration is set five seconds after the
        // scheduling callback runs.
        new ToastContentBuilder()
            .AddHeader(Guid.NewGuid().ToString(), title, "")
            .SetToastDuration(ToastDuration.Long)
            .AddButton(primaryButtonText, ToastActivationType.Foreground,
                "signature=" + signature + ";action=primaryButtonSelected;param=" + primaryParam)
            .AddButton(secondaryButtonText, ToastActivationType.Foreground,
                "signature=" + signature + ";action=secondaryButtonSelected")
            .AddText(description)
            .Schedule(DateTime.Now.AddSeconds(1),
                toast => { toast.ExpirationTime = DateTime.Now.AddSeconds(5); });
    }

    private static void ValidateMaxLength(string value, string field, int maxLength)
    {
        if (value.Length > maxLength)
        {
            throw new MaxLengthExceededException(field, maxLength);
        }
    }

    public string GetDescription()
    {
        return "This is plugin Managed Extensibility Framework Windows Notification";
    }

    public string GetVersion()
    {
        return Version.Parse("1.0.0.1").ToString();
    }
    
    public string GetCode()
    {
        return "MEF_WINDOWS_NOTIFICATION";
    }
}
