using ModuleSettings.Resources;
using LibraryProxy = GeneralLibrary.ProxyService;
using PluginProxy = PluginModules.Services.ProxyService;
using SettingsProxy = ModuleSettings.Services.ProxyService;

namespace Program.Tests;

/// <summary>The settings module's proxy form storage.</summary>
public class ModuleSettingsTests
{
    [Fact]
    public void SaveProxy_FullForm_IsActive_AndTheProxyReadersGiveItsUrl()
    {
        TestEnv.UseFreshUserData();

        // The form hands over the combo's text and the switch's text.
        SettingsProxy.SaveProxy("127.0.0.1", "8080", "Https", "Sim");

        Assert.Equal(("true", "Https", "127.0.0.1", "8080"), SettingsProxy.GetProxy());
        // The view reads the protocol back under the constant it switches on.
        Assert.Equal(TextResource.Https, SettingsProxy.GetProxy().http);
        Assert.True(PluginProxy.ProxyIsSetUp());
        Assert.Equal("Https://127.0.0.1:8080", PluginProxy.ProxyGetSettingsUrl());
        Assert.True(LibraryProxy.ProxyIsSetUp());
        Assert.Equal("https://127.0.0.1:8080", LibraryProxy.ProxyGetSettingsValues());
    }

    [Fact]
    public void SaveProxy_FirstRun_No_BlankHost_OrPortZero_ClearTheProxy()
    {
        TestEnv.UseFreshUserData();
        // First run: the untouched form, nothing stored yet.
        SettingsProxy.SaveProxy("", "", "Nenhum", "Não");
        Assert.Equal(("false", null, null, null), SettingsProxy.GetProxy());

        foreach (var (host, port, toggle) in new[] { ("127.0.0.1", "8080", "Não"), (" ", "8080", "Sim"), ("127.0.0.1", "0", "Sim") })
        {
            SettingsProxy.SaveProxy("127.0.0.1", "8080", "Http", "Sim");
            SettingsProxy.SaveProxy(host, port, "Http", toggle);

            Assert.Equal(("false", null, null, null), SettingsProxy.GetProxy());
            Assert.False(PluginProxy.ProxyIsSetUp());
            Assert.False(LibraryProxy.ProxyIsSetUp());
        }
    }
}
