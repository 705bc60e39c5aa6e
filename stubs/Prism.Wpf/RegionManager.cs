// Stand-in for Prism.Wpf's region manager (Prism.Regions), which is not served by the registry.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Prism.Navigation;
using Unity;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Regions;

/// <summary>
/// A ContentControl becomes a region through the attached RegionName. RequestNavigate shows the
/// view registered under the name there, as the host's Content.
/// A view is reused while the region keeps it; the view navigated away from is dropped and
/// destroyed when its KeepAlive is false.
/// </summary>
public class RegionManager : IRegionManager
{
    public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
        "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

    private static readonly Dictionary<string, Region> Regions = new();

    private readonly IUnityContainer _container;

    internal RegionManager(IUnityContainer container) => _container = container;

    public static string GetRegionName(DependencyObject element) => (string)element.GetValue(RegionNameProperty);

    public static void SetRegionName(DependencyObject element, string value) => element.SetValue(RegionNameProperty, value);

    private static void OnRegionNameChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
    {
        if (element is ContentControl host && e.NewValue is string name)
            Regions[name] = new Region(host);
    }

    public void RequestNavigate(string regionName, string source)
    {
        var region = Regions[regionName];
        if (region.ActiveName == source) return;

        if (!region.Views.TryGetValue(source, out var view))
        {
            // An unknown view name fails the navigation and leaves the region as it is.
            if (!_container.IsRegistered(typeof(object), source)) return;
            view = _container.Resolve<object>(source);
            region.Views[source] = view;
        }

        var previousName = region.ActiveName;
        region.Host.Content = view;
        region.ActiveName = source;

        if (previousName is null) return;
        var previous = region.Views[previousName];
        if (previous is IRegionMemberLifetime { KeepAlive: false })
        {
            region.Views.Remove(previousName);
            (previous as IDestructible)?.Destroy();
        }
    }

    private sealed class Region(ContentControl host)
    {
        public ContentControl Host { get; } = host;

        public Dictionary<string, object> Views { get; } = new();

        public string? ActiveName { get; set; }
    }
}
