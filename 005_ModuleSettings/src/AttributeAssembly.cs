/*
 * Registers the settings module with the host through an assembly-level attribute that gives its
 * default view, namespace, module class, a signature string, menu caption, icon file and menu
 * region, all passed unchanged to CustomAttributeAssembly.
 */
using InfrastructureShared.Models;
using ModuleSettings;

[assembly: AttributeAssembly("SettingsView", "ModuleSettings", "PrismModuleSettings",
    "5e7dd40d-59eb-4712-a960-718a5fd4a321", "Configurações", "setting.png", "Bottom")]

namespace ModuleSettings;

#region Argumentadores da classe

internal class AttributeAssembly : CustomAttributeAssembly
{
    #region Construtor da classe

    public AttributeAssembly(string defaultPageView, string namespaceProject, string moduleClassName, string signature, string menuName, string menuIconName, string menuRegion)
        : base(defaultPageView, namespaceProject, moduleClassName, signature, menuName, menuIconName, menuRegion)
    {
    }

    #endregion
}

#endregion
