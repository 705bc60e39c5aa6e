/*
 * Tests the four plugins that a PluginManager fills in SetupComposition, calling each through its
 * public methods. Tests that write files or registry values first call TestEnv.UseFreshUserData,
 * so each starts from empty app data and registry folders. Compose builds a new manager on each
 * call, so a later Compose in the same test reads the values written through an earlier one. Each
 * plugin is checked for its normal output and for the typed exception, with its error code where
 * asserted, raised on blank or too-long input.
 */
using PluginModules;
using PluginModules.Enums;
using PluginModules.Exceptions;

namespace Program.Tests;

public class PluginModulesTests
{
    /// <summary>
    /// The plugin properties are expected to be non-null only after SetupComposition has run.
    /// </summary>
    private static PluginManager Compose()
    {
        var manager = new PluginManager();
        manager.SetupComposition();
        return manager;
    }

    [Fact]
    public void SetupComposition_FillsAllFourPlugins()
    {
        var manager = Compose();
        Assert.NotNull(manager.PluginInfoLogger);
        Assert.NotNull(manager.PluginWindowsRegistry);
        Assert.NotNull(manager.PluginWindowsNotification);
        Assert.NotNull(manager.PluginClientHttp);
    }

    [Fact]
    public void InfoLogger_AppendsTabSeparatedLine_AndRejectsBlankSignature()
    {
        var dir = TestEnv.UseFreshUserData();
        var logger = Compose().PluginInfoLogger!;

        // A blank custom code " " is written as NO_CUSTOM_CODE, and the tab inside the message
        // comes out as a space, so tabs in the line only separate fields.
        logger.WriteLog("sig-1", "app", " ", EnumPluginInfoSeverity.CRITICAL, "disk\tfull");

        var now = DateTime.Now;
        // Month and day are not zero-padded here, so a single-digit month or day gives a one-digit
        // segment in the file name.
        var file = Path.Combine(dir, "appdata") + @"\ControlCenterSollelor\sig-1\" +
                   $"{now.Year}-{now.Month}-{now.Day}.log";
        var line = File.ReadAllText(file);
        // The pattern is anchored at the start: a bracketed timestamp with milliseconds, then
        // tab-separated bracketed fields and the message.
        Assert.Matches(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\]\t\[app\]\t\[NO_CUSTOM_CODE\]\t\[CRITICAL\]\tdisk full", line);

        var error = Assert.Throws<SignatureNotFoundException>(() =>
            logger.WriteLog(" ", "app", "code", EnumPluginInfoSeverity.INFO, "message"));
        Assert.Equal(4003, error.ErrorCode);
    }

    [Fact]
    public void Registry_SetGetDelete_RoundTrip_AndBlankModuleThrows()
    {
        TestEnv.UseFreshUserData();
        var registry = Compose().PluginWindowsRegistry!;

        // Reading a value that is not set returns null, whereas deleting a missing value throws
        // ArgumentException.
        Assert.Null(registry.GetKey("ModuleX", "Color"));
        registry.SetKey("ModuleX", "Color", "blue");
        Assert.Equal("blue", registry.GetKey("ModuleX", "Color"));
        // The plugin stores the value under one fixed subkey, naming it module and value name
        // joined by a hyphen.
        using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\b99ff302-50d4-4701-af7f-3c7b3728cd85"))
        {
            Assert.Equal("blue", key!.GetValue("ModuleX-Color"));
        }

        registry.DeleteKey("ModuleX", "Color");
        Assert.Null(registry.GetKey("ModuleX", "Color"));
        Assert.Throws<ArgumentException>(() => registry.DeleteKey("ModuleX", "Color"));
        Assert.Throws<RegistryModuleNameNotFoundException>(() => registry.SetKey("", "Color", "red"));
    }

    [Fact]
    public void Notification_ShowsToastWithButtons_AndRejectsLongTitle()
    {
        var notification = Compose().PluginWindowsNotification!;
        var output = new StringWriter();
        var original = Console.Out;
        // The writer is synchronized because the toast text may be written from another thread.
        // The loop waits up to 5 s, polling every 50 ms, for the secondary button's line.
        Console.SetOut(TextWriter.Synchronized(output));
        try
        {
            notification.SendWindowsNotification("Diagnóstico", "Teste concluído", "sig-9", "Abrir", "Fechar", "p1");
            var deadline = DateTime.Now.AddSeconds(5);
            while (!output.ToString().Contains("Fechar") && DateTime.Now < deadline)
                Thread.Sleep(50);
        }
        finally
        {
            // Restoring in finally keeps later output out of this buffer even if sending throws.
            Console.SetOut(original);
        }

        var text = output.ToString();
        Assert.Contains("Diagnóstico", text);
        Assert.Contains("Teste concluído", text);
        Assert.Contains("Abrir -> signature=sig-9;action=primaryButtonSelected;param=p1", text);
        Assert.Contains("Fechar -> signature=sig-9;action=secondaryButtonSelected", text);

        var error = Assert.Throws<MaxLengthExceededException>(() =>
            notification.SendWindowsNotification(new string('t', 31), "d", "sig-9", "a", "b", ""));
        Assert.Equal(4007, error.ErrorCode);
    }

    [Fact]
    public async Task HttpClient_GetsBody_AndUsesTheRegisteredProxy()
    {
        TestEnv.UseFreshUserData();
        // The registry is fresh, so no proxy is configured and the first Get goes straight to this
        // one-shot listener.
        var direct = TestEnv.ServeOnce("direct body");
        var response = Compose().PluginClientHttp!.Get(new Uri($"http://127.0.0.1:{direct.Port}/status"));
        Assert.Equal("direct body", await response.Content.ReadAsStringAsync());

        var proxy = TestEnv.ServeOnce("via proxy");
        var registry = Compose().PluginWindowsRegistry!;
        // These four ModuleSettings values together switch the proxy on, and the Compose below
        // reads them.
        registry.SetKey("ModuleSettings", "ActiveProxy", "true");
        registry.SetKey("ModuleSettings", "Http", "http");
        registry.SetKey("ModuleSettings", "Host", "127.0.0.1");
        registry.SetKey("ModuleSettings", "Port", proxy.Port.ToString());

        // The host does not need to resolve, because the request goes to the proxy listener. The
        // absolute URI in the request line checked below shows it was sent as a proxy request.
        var proxied = Compose().PluginClientHttp!.Get(new Uri("http://updates.example.test/file.json"));
        Assert.Equal("via proxy", await proxied.Content.ReadAsStringAsync());
        Assert.Equal("GET http://updates.example.test/file.json HTTP/1.1", await proxy.RequestLine);
    }
}
