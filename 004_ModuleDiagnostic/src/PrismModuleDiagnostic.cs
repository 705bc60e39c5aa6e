/*
 * Registers DiagnosticMainView for Prism navigation when the module registers its types;
 * initialization does nothing.
 */
using ModuleDiagnostic.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace ModuleDiagnostic
{
    public class PrismModuleDiagnostic : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider) { }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<DiagnosticMainView>();
        }
    }
}
