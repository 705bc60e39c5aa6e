// Stand-in for Prism.Unity's PrismApplication, which is not served by the registry.
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Unity;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]

namespace Prism.Unity;

/// <summary>
/// On startup: one event aggregator, region manager and module catalog in a Unity container;
/// RegisterTypes, ConfigureModuleCatalog, then each catalog module is loaded (assembly from Ref,
/// class from ModuleType), registers its types and is initialized; last the shell is created,
/// made the main window and shown.
/// </summary>
public abstract class PrismApplication : Application
{
    private readonly UnityContainerExtension _container = new(new UnityContainer());

    public IContainerProvider Container => _container;

    protected abstract Window CreateShell();

    protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

    protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
    {
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var unity = _container.Instance;
        var moduleCatalog = new ModuleCatalog();
        unity.RegisterInstance<IContainerProvider>(_container);
        unity.RegisterInstance<IContainerRegistry>(_container);
        unity.RegisterInstance<IEventAggregator>(new EventAggregator());
        unity.RegisterInstance<IRegionManager>(new RegionManager(unity));
        unity.RegisterInstance<IModuleCatalog>(moduleCatalog);

        RegisterTypes(_container);
        ConfigureModuleCatalog(moduleCatalog);
        foreach (var moduleInfo in moduleCatalog.Modules)
        {
            var module = (IModule)unity.Resolve(LoadModuleType(moduleInfo));
            module.RegisterTypes(_container);
            module.OnInitialized(_container);
        }

        MainWindow = CreateShell();
        MainWindow.Show();
    }

    private static Type LoadModuleType(IModuleInfo moduleInfo)
    {
        if (string.IsNullOrEmpty(moduleInfo.Ref)) return Type.GetType(moduleInfo.ModuleType, throwOnError: true)!;

        var assembly = Assembly.LoadFrom(new Uri(moduleInfo.Ref).LocalPath);
        return Type.GetType(moduleInfo.ModuleType, _ => assembly, null, throwOnError: true)!;
    }
}
