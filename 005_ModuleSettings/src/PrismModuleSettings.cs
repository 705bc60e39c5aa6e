using ModuleSettings.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace ModuleSettings;

#region Argumentadores da classe

internal class PrismModuleSettings : IModule
{
    #region Métodos principais do Prism

    /// <summary>
    ///    Método núcleo inicializador da primeira tela.
    /// </summary>
    /// <param name="containerProvider">Provedor do container.</param>
    public void OnInitialized(IContainerProvider containerProvider)
    {
    }

    /// <summary>
    /// Registers SettingsView for region navigation, keyed by its type name.
    /// </summary>
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterForNavigation<SettingsView>();
    }

    #endregion
}

#endregion
