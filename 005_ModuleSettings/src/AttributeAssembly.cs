using InfrastructureShared.Models;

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
