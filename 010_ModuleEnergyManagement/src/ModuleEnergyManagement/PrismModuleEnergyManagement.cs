/*
 * Prism module entry point: RegisterTypes registers EnergyManagementMainView for region
 * navigation, and OnInitialized does nothing after loading.
 */
using Prism.Ioc;
using Prism.Modularity;
using ModuleEnergyManagement.Views;

namespace ModuleEnergyManagement;

public class PrismModuleEnergyManagement : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterForNavigation<EnergyManagementMainView>();
    }
}
