using InfrastructureShared.Models;
using ModuleSettings;

[assembly: AttributeAssembly("SettingsView", "ModuleSettings", "PrismModuleSettings",
    "5e7dd40d-59eb-4712-a960-718a5fd4a321", "Configurações", "setting.png", "Bottom")]

namespace ModuleSettings;

#region Argumentadores da classe

/// <summary>
/// Passes the seven values straight to the base attribute in the same order.
/// </summary>
internal class AttributeAssembly : CustomAttributeAssembly
{
    #region Construtor da classe

    public AttributeAssembly(string value1, string value2, string value3, string value4, string value5, string value6, string value7)
        : base(value1, value2, value3, value4, value5, value6, value7)
    {
    }

    #endregion
}

#endregion
