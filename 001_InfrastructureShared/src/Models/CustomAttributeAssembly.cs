/*
 * Assembly-level attribute that records a module's default view, namespace, class name, signature,
 * menu name, menu icon and menu region. These are seven read-only strings set only by the
 * constructor.
 */
namespace InfrastructureShared.Models;

/// <summary>
/// AllowMultiple keeps its default of false, so an assembly can carry at most one of these.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
public class CustomAttributeAssembly: Attribute
{

    public CustomAttributeAssembly(
        string defaultPageView,
        string namespaceProject,
        string moduleClassName,
        string signature,
        string menuName,
        string menuIconName,
        string menuRegion
    )
    {
        DefaultPageView = defaultPageView;
        NamespaceProject = namespaceProject;
        ModuleClassName = moduleClassName;
        Signature = signature;
        MenuName = menuName;
        MenuIconName = menuIconName;
        MenuRegion = menuRegion;
    }

    public string DefaultPageView { get; }
    public string NamespaceProject { get; }
    public string ModuleClassName { get; }
    public string Signature { get; }
    public string MenuName { get; }
    public string MenuIconName { get; }
    public string MenuRegion { get; }
}
