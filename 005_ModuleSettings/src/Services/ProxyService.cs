using InfrastructureShared.Helpers;
using ModuleSettings.Resources;
using PluginModules;
using PluginModules.Interfaces;

namespace ModuleSettings.Services;

internal static class ProxyService
{
    #region Variáveis de valores estáticos

    //Nome do módulo a qual o plugin pertence, mas não necessáriamente o nome da chave de registro
    private const string SettingsKeyModuleName = "ModuleSettings";

    //Nome da Chave para salvar o toggle do proxy
    private const string SettingsKeyActiveProxy = "ActiveProxy";

    //Nome da Chave para salvar o host do proxy
    private const string SettingsKeyHost = "Host";

    //Nome da chave para salvar a porta do proxy
    private const string SettingsKeyPort = "Port";

    //Nome da chave para salvar o protocolo Http/Https do proxy
    private const string SettingsKeyHttp = "Http";

    //Interface responsável pelo registro do Windows
    private static readonly IPluginWindowsRegistry WindowsRegistry;

    /// <summary>
    /// If plugin setup throws here, every later use of ProxyService throws
    /// TypeInitializationException.
    /// </summary>
    static ProxyService()
    {
        using var pluginManager = new PluginManager();
        pluginManager.SetupComposition();

        // The registry plugin is read before the using block disposes the manager, and it is kept
        // for the life of the process.
        WindowsRegistry = pluginManager.PluginWindowsRegistry;
    }

    #endregion

    #region Métodos de Apagar

    /// <summary>
    /// Apaga as chaves do proxy.
    /// </summary>
    private static void DeleteProxy()
    {
        // A key is only deleted when it currently holds a non-blank value. ActiveProxy is never
        // deleted here; the caller overwrites it.
        var (_, http, host, port) = GetProxy();

        if (!string.IsNullOrEmpty(http.TrimIfNotNull()))
        {
            WindowsRegistry.DeleteKey(SettingsKeyModuleName, SettingsKeyHttp);
        }

        if (!string.IsNullOrEmpty(host.TrimIfNotNull()))
        {
            WindowsRegistry.DeleteKey(SettingsKeyModuleName, SettingsKeyHost);
        }

        if (!string.IsNullOrEmpty(port.TrimIfNotNull()))
        {
            WindowsRegistry.DeleteKey(SettingsKeyModuleName, SettingsKeyPort);
        }
    }

    #endregion

    #region Métodos de Salvar

    /// <summary>
    /// Salva as chaves do proxy.
    /// </summary>
    /// <param name="host">Host do proxy.</param>
    /// <param name="port">Porta do proxy.</param>
    /// <param name="http">Http do proxy.</param>
    /// <param name="toggleProxy">Ativação do Proxy</param>
    public static void SaveProxy(string? host, string? port, string? http,
        string? toggleProxy)
    {
        //Caso seja falso ou se os campos Host e Port ou "Não" for selecionado, deleta as chaves
        if (string.IsNullOrEmpty(host.TrimIfNotNull()) ||
            string.IsNullOrEmpty(port.TrimIfNotNull()) ||
            toggleProxy == Text.No ||
            port == TextResource.StringZero)
        {
            // Blank host, blank port, switch No, or port exactly "0" clears the proxy. A port of
            // "00" or " 0" is not caught by this check.
            DeleteProxy();
            WindowsRegistry.SetKey(SettingsKeyModuleName, SettingsKeyActiveProxy, TextResource.StringFalse);

            return;
        }

        // ActiveProxy is written before the values it describes.
        WindowsRegistry.SetKey(SettingsKeyModuleName, SettingsKeyActiveProxy, TextResource.StringTrue);
        WindowsRegistry.SetKey(SettingsKeyModuleName, SettingsKeyHttp, http!);
        WindowsRegistry.SetKey(SettingsKeyModuleName, SettingsKeyHost, host);
        WindowsRegistry.SetKey(SettingsKeyModuleName, SettingsKeyPort, port);
    }

    #endregion

    #region Métodos de Pegar

    /// <summary>
    /// Pega as chaves do proxy a partir do plugin.
    /// </summary>
    /// <returns>Retorna uma tupla (ativação, http, host, port)</returns>
    public static (string toggleProxy, string http, string host, string port) GetProxy()
    {
        // GetKey's result is taken as non-null here, but callers still guard with TrimIfNotNull
        // and ??.
        var toggleProxy = WindowsRegistry.GetKey(SettingsKeyModuleName, SettingsKeyActiveProxy)!;
        var http = WindowsRegistry.GetKey(SettingsKeyModuleName, SettingsKeyHttp)!;
        var host = WindowsRegistry.GetKey(SettingsKeyModuleName, SettingsKeyHost)!;
        var port = WindowsRegistry.GetKey(SettingsKeyModuleName, SettingsKeyPort)!;

        return (toggleProxy, http, host, port);
    }

    #endregion
}
