namespace InfrastructureShared.Models;

/// <summary>
/// Allowed only on assemblies, and only once each, since AllowMultiple defaults to false.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
public class CustomAttributeAssembly: Attribute
{

    /// <summary>
    /// Arguments are positional: their order must match the property order assigned below.
    /// </summary>
    public CustomAttributeAssembly(
        string value1,
        string value2,
        string value3,
        string value4,
        string value5,
        string value6,
        string value7
    )
    {
        DefaultPageView = value1;
        NamespaceProject = value2;
        ModuleClassName = value3;
        Signature = value4;
        MenuName = value5;
        MenuIconName = value6;
        MenuRegion = value7;
    }

    public string DefaultPageView { get; }
    public string NamespaceProject { get; }
    public string ModuleClassName { get; }
    public string Signature { get; }
    public string MenuName { get; }
    public string MenuIconName { get; }
    public string MenuRegion { get; }
}
