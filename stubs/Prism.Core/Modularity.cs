// Stand-in for Prism's module abstractions (Prism.Modularity), which are not served by the registry.
using Prism.Ioc;

namespace Prism.Modularity;

/// <summary>A plug-in: registers its types, then is initialized once all are registered.</summary>
public interface IModule
{
    void RegisterTypes(IContainerRegistry containerRegistry);

    void OnInitialized(IContainerProvider containerProvider);
}

public interface IModuleInfo
{
    string ModuleName { get; }

    /// <summary>Assembly-qualified name of the IModule class.</summary>
    string ModuleType { get; }

    /// <summary>File URI of the assembly that holds ModuleType; empty when it is already loaded.</summary>
    string Ref { get; }
}

public class ModuleInfo : IModuleInfo
{
    public string ModuleName { get; set; } = "";

    public string ModuleType { get; set; } = "";

    public string Ref { get; set; } = "";
}

public interface IModuleCatalog
{
    IEnumerable<IModuleInfo> Modules { get; }

    void AddModule(IModuleInfo moduleInfo);
}

/// <summary>The modules in the order they were added, which is the order they are loaded in.</summary>
public class ModuleCatalog : IModuleCatalog
{
    private readonly List<IModuleInfo> _modules = new();

    public IEnumerable<IModuleInfo> Modules => _modules;

    public void AddModule(IModuleInfo moduleInfo) => _modules.Add(moduleInfo);
}
