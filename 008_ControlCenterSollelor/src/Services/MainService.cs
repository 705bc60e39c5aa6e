/*
 * Resolves the text and icon of each menu entry and supplies the built-in manual entry that
 * MainWindow adds next to the plugin modules. Entries with a module class name take their icon
 * from a fixed table, the others from their own icon file name. Clicking the manual entry calls
 * ShowPdf, which opens the file or raises ShowInfo so the window can show a notice.
 */
using ControlCenterSollelor.Models;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Media.Imaging;

namespace ControlCenterSollelor.Services;

internal static class MainService
{
    private const string CustomManualSollelor = "custommanualsollelor";
    /// <summary>
    /// Pack URI into this app's Assets/Menu resources; icon file names such as "hub.png" are
    /// appended to it.
    /// </summary>
    private static readonly string PathIcon = $"pack://application:,,,/{InfrastructureShared.Constants.Project.ApplicationProcessesName};Component/Assets/Menu/";
    private const string PathCustomManualSollelor = "C:\\Fabricante\\Manual do Usuario\\Manual do Usuario.pdf";

    private static readonly Dictionary<string, string> ModuleIcons = new()
    {
        { "PrismModuleSettings", "setting.png" },
        { "PrismModuleHub", "hub.png" },
        { "PrismModuleDiagnostic", "diagnostic.png" },
        { "PrismModuleEnergyManagement", "battery.png" },
        { "PrismModuleHome", "home.png" }
    };

    private static readonly Dictionary<string, string> DisplayTextOverrides = new()
    {
        { "PrismModuleEnergyManagement", "Gestão de Energia" },
        { "PrismModuleDiagnostic", "Diagnósticos" },
        { "ManualButton", "Manual" }
    };

    public static event Action? ShowInfo;

    private static BitmapImage GetIconByModuleClassName(string moduleClassName)
    {
        // A non-empty class name missing from ModuleIcons throws ArgumentOutOfRangeException, so a
        // new plugin needs an icon entry here.
        if (ModuleIcons.TryGetValue(moduleClassName, out var icon))
        {
            return new BitmapImage(new Uri($"{PathIcon}{icon}"));
        }

        throw new ArgumentOutOfRangeException();
    }

    private static BitmapImage GetIconByMenuName(string menuIconName)
    {
        return new BitmapImage(new Uri($"{PathIcon}{menuIconName}"));
    }

    public static string GetDisplayText(Models.ModuleInfo moduleInfo)
    {
        return DisplayTextOverrides.TryGetValue(moduleInfo.ModuleClassName, out var displayText)
            ? displayText
            : moduleInfo.MenuName;
    }

    public static BitmapImage? GetMenuIcon(Models.ModuleInfo moduleInfo)
    {
        return !string.IsNullOrEmpty(moduleInfo.ModuleClassName)
            ? GetIconByModuleClassName(moduleInfo.ModuleClassName)
            : GetIconByMenuName(moduleInfo.MenuIconName);
    }

    public static List<Models.ModuleInfo> GetCustomModules()
    {
        // Arguments follow the Models.ModuleInfo order used in App: the manual key goes into
        // PathDll, which the menu button later passes to ShowPdf, the class name stays empty and
        // "Bottom" puts the entry in the lower panel.
        return new List<Models.ModuleInfo>
        {
            new(
                CustomManualSollelor,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                "Manual",
                "manual.png",
                "Bottom")
        };
    }

    public static void ShowPdf(string fileName)
    {
        // Only the manual key is handled; any other name returns without doing anything.
        if (!string.Equals(fileName, CustomManualSollelor))
            return;
        
        if (File.Exists(PathCustomManualSollelor))
        {
            // UseShellExecute lets the shell open the PDF with its associated viewer.
            Process.Start(new ProcessStartInfo
            {
                FileName = PathCustomManualSollelor,
                UseShellExecute = true
            });
            return;
        }

        ShowInfo?.Invoke();
    }
}
