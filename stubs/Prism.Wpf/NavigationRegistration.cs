// Stand-in for Prism.Wpf's navigation registration (Prism.Ioc), which is not served by the registry.
namespace Prism.Ioc;

public static class NavigationRegistration
{
    /// <summary>Registers the view under its type name, the name RequestNavigate is given.</summary>
    public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry) =>
        containerRegistry.Register(typeof(object), typeof(TView), typeof(TView).Name);
}
