/*
 * Holds the shared list of navigation menu items and switches their icons between normal and hover
 * images. Two tables map a module class name to a pack URI inside the application assembly, and an
 * empty class name stands for the manual entry. SetNewIconOver puts one item on its hover image,
 * and ResetIcons puts every item back on its normal image, so calling ResetIcons first and then
 * SetNewIconOver leaves exactly one item on its hover image.
 */
using ControlCenterSollelor.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace ControlCenterSollelor.Models
{
    /// <summary>
    /// Pairs a menu control with the module class name used as the key into the icon tables; an
    /// empty name selects the manual icon.
    /// </summary>
    internal class ModelMenuItem
    {
        public MenuItem Item { get; set; }
        public string ModuleClassName { get; set; } = string.Empty;
    }

    internal static class ModelControlMenuItem
    {
        /// <summary>
        /// Both tables are looked up with the same class name, so a key present in one table but
        /// missing from the other makes one of the two lookups fail.
        /// </summary>
        private static readonly Dictionary<string, string> ModuleIconsOver = new Dictionary<string, string>
        {
            { "PrismModuleSettings", "pack://application:,,,/ControlCenterSollelor;Component/Assets/Menu/Over/setting_over.png" },
            { "PrismModuleHub", "pack://application:,,,/ControlCenterSollelor;Component/Assets/Menu/Over/hub_over.png" },
            { "PrismModuleDiagnostic", "pack://application:,,,/ControlCenterSollelor;Component/Assets/Menu/Over/diagnostic_over.png" },
            { "PrismModuleEnergyManagement", "pack://application:,,,/ControlCenterSollelor;Component/Assets/Menu/Over/battery_over.png" },
            { "PrismModuleHome", "pack://application:,,,/ControlCenterSollelor;Component/Assets/Menu/Over/home_over.png" },
            { "Manual", "pack://application:,,,/ControlCenterSollelor;Component/Assets/Menu/Over/manual_over.png" },
        };

        private static readonly Dictionary<string, string> ModuleIcons = new Dictionary<string, string>
        {
            { "PrismModuleSettings", "pack://application:,,,/ControlCenterSollelor;Component/Assets/Menu/setting.png" },
            { "PrismModuleHub", "pack://application:,,,/ControlCenterSollelor;Component/Assets/Menu/hub.png" },
            { "PrismModuleDiagnostic", "pack://application:,,,/ControlCenterSollelor;Component/Assets/Menu/diagnostic.png" },
            { "PrismModuleEnergyManagement", "pack://application:,,,/ControlCenterSollelor;Component/Assets/Menu/battery.png" },
            { "PrismModuleHome", "pack://application:,,,/ControlCenterSollelor;Component/Assets/Menu/home.png" },
            { "Manual", "pack://application:,,,/ControlCenterSollelor;Component/Assets/Menu/manual.png" },
        };

        /// <summary>
        /// Shared static state with a public setter; every icon method in this class reads this
        /// list.
        /// </summary>
        public static List<ModelMenuItem> Listing { get; set; } = new List<ModelMenuItem>();

        public static void SetNewIconOver(string moduleClassName)
        {
            // Only the first item with that class name changes; if none matches, nothing happens.
            var model = Listing.FirstOrDefault(x => x.ModuleClassName == moduleClassName);

            if (model != null)
            {
                model.Item.ImageMenu = GetIconOver(moduleClassName);
            }
        }
        private static BitmapImage GetIconOver(string moduleClassName)
        {
            // A null or empty name goes to the "Manual" entry, so an item without a module class
            // still gets an icon.
            if (string.IsNullOrEmpty(moduleClassName))
            {
                var iconManual = ModuleIconsOver.FirstOrDefault(x => x.Key == "Manual");
                return new BitmapImage(new Uri(iconManual.Value));
            }
            else
            {
                // For a name not in the table, FirstOrDefault returns the default pair whose Value
                // is null, and the Uri constructor then throws ArgumentNullException.
                var icon = ModuleIconsOver.FirstOrDefault(x => x.Key == moduleClassName);
                return new BitmapImage(new Uri(icon.Value));
            }
        }

        public static void ResetIcons()
        {
            foreach (var item in Listing)
            {
                // Each item is looked up by its own class name, so one name missing from the table
                // stops the loop partway, leaving the items before it reset.
                item.Item.ImageMenu = GetIcon(item.ModuleClassName);
            }
        }
        private static BitmapImage GetIcon(string moduleClassName)
        {
            if (string.IsNullOrEmpty(moduleClassName))
            {
                var iconManual = ModuleIcons.FirstOrDefault(x => x.Key == "Manual");
                return new BitmapImage(new Uri(iconManual.Value));
            }
            else
            {
                var icon = ModuleIcons.FirstOrDefault(x => x.Key == moduleClassName);
                return new BitmapImage(new Uri(icon.Value));
            }
        }
    }
}
