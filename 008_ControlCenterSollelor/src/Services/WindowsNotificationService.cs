/*
 * Turns a toast notification into app actions. It parses the toast's argument string into a
 * dictionary, publishes a Prism event chosen by module signature, and selects and clicks the
 * navigation button whose name matches a module class. ClearMenuColors lets the caller deselect
 * every menu item before one is highlighted.
 */
using System;
using System.Windows;
using ControlCenterSollelor.Constants;
using ControlCenterSollelor.Controls;
using Prism.Events;
using InfrastructureShared.Constants;
using InfrastructureShared.PrismEvents;
using System.Collections.Generic;
using System.Linq;
using InfrastructureShared.Helpers;
using System.Windows.Controls.Primitives;

namespace ControlCenterSollelor.Services;

internal static class WindowsNotificationService
{
    public static void ClearMenuColors(IEnumerable<ToggleButton> listing)
    {
        foreach (var item in listing)
        {
            // Buttons whose content is not a MenuItem are skipped.
            if (item.Content is ControlCenterSollelor.Controls.MenuItem menuItem)
            {
                menuItem.IsSelected = false;
            }
        }
    }

    public static void NavigateMenuByNotification(IEnumerable<ToggleButton> listing, string moduleClassName)
    {
        // The button's Name has to equal the module class name; with no match, nothing is selected
        // or clicked.
        var matchingButton = listing.FirstOrDefault(button => button.Name == moduleClassName);

        if (matchingButton != null)
        {
            // Seleciona o MenuItem dentro do botão
            if (matchingButton.Content is ControlCenterSollelor.Controls.MenuItem menuItem)
            {
                menuItem.IsSelected = true;
            }

            // Raising ClickEvent runs the Click handlers attached to the button without a real
            // mouse click.
            matchingButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }
    }

    public static void PublishPrismEvent(string signature, string param, IEventAggregator eventAggregator)
    {
        switch (signature)
        {
            case ModuleSignatures.UuidModuleDriverUp:
                eventAggregator.GetEvent<WindowsNotificationDriverUpEvent>().Publish(param);
                break;
            case ModuleSignatures.UuidModuleAgent:
                eventAggregator.GetEvent<WindowsNotificationAgentEvent>().Publish(param);
                break;
            case ModuleSignatures.UuidModuleDiagnostic:
                eventAggregator.GetEvent<WindowsNotificationModuleDiagnostic>().Publish(param);
                break;
            case ModuleSignatures.UuidModuleEnergyManagement:
                eventAggregator.GetEvent<WindowsNotificationModuleEnergyManagement>().Publish(param);
                break;
            // Any signature not listed above, null included, publishes the test event.
            default:
                eventAggregator.GetEvent<WindowsNotificationTestEvent>().Publish(param);
                break;
        }
    }

    public static Dictionary<string, string> GetToastArguments(string argumentsString)
    {
        var argumentsDict = new Dictionary<string, string>();
        // For example, "id=5;page=home" becomes {"id": "5", "page": "home"}.
        if (!string.IsNullOrEmpty(argumentsString.TrimIfNotNull()))
        {
            // Split always returns at least one element, so the length check below always passes.
            var arguments = argumentsString.Split(";");
            if (arguments.Length > 0)
            {
                var keyValuePairs = arguments.Select(argument => argument.Split('=')).ToList();
                // A segment without '=', such as the empty one after a trailing ';', throws
                // IndexOutOfRangeException; a repeated key throws ArgumentException; and any text
                // after a second '=' in a segment is dropped.
                keyValuePairs.ForEach(keyValue => argumentsDict.Add(keyValue[0], keyValue[1]));
            }
        }
        return argumentsDict;
    }
}
