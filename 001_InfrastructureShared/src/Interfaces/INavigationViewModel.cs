/*
 * View models using this are destructible, and Prism removes them from their region when they are
 * left.
 */
using Prism.Navigation;
using Prism.Regions;

namespace InfrastructureShared.Interfaces;

public interface INavigationViewModel : IDestructible, IRegionMemberLifetime
{
    bool IRegionMemberLifetime.KeepAlive => false;
}
