// Stand-in for Prism's region abstractions (Prism.Regions, Prism.Navigation), which are not served.
namespace Prism.Regions
{
    /// <summary>Shows views, registered for navigation by name, in the named regions of the shell.</summary>
    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source);
    }

    /// <summary>A view whose KeepAlive is false is dropped from its region when navigated away.</summary>
    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }
}

namespace Prism.Navigation
{
    /// <summary>Called when a region drops the view.</summary>
    public interface IDestructible
    {
        void Destroy();
    }
}
