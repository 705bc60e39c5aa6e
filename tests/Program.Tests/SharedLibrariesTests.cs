/*
 * Checks that GeneralLibrary's proxy settings read back what the registry plugin wrote. It also
 * checks that both ToLogString variants put the message first, then the frames of the throwing
 * method, then the frames of its callers.
 */
using PluginModules;

namespace Program.Tests;

public class SharedLibrariesTests
{
    [Fact]
    public void GeneralLibraryProxyService_ReadsWhatTheRegistryPluginWrote()
    {
        TestEnv.UseFreshUserData();
        var manager = new PluginManager();
        manager.SetupComposition();
        var registry = manager.PluginWindowsRegistry!;

        Assert.False(GeneralLibrary.ProxyService.ProxyIsSetUp());
        registry.SetKey("ModuleSettings", "ActiveProxy", "True");
        registry.SetKey("ModuleSettings", "Http", "HTTPS");
        registry.SetKey("ModuleSettings", "Host", "proxy.local");
        registry.SetKey("ModuleSettings", "Port", "3128");

        Assert.True(GeneralLibrary.ProxyService.ProxyIsSetUp());
        Assert.Equal("https://proxy.local:3128", GeneralLibrary.ProxyService.ProxyGetSettingsValues());
    }

    /// <summary>
    /// Runs thrower and, on an exception, formats it together with the stack captured inside this
    /// catch, which still contains the calling test's frame. Returns "" if nothing is thrown.
    /// </summary>
    private static string LogOf(Action thrower, Func<Exception, string, string> toLogString)
    {
        try
        {
            thrower();
            return "";
        }
        catch (Exception ex)
        {
            return toLogString(ex, Environment.StackTrace);
        }
    }

    /// <summary>
    /// A separate method, so its name appears in the exception's trace but not in the caller's
    /// stack.
    /// </summary>
    private static void ThrowingFrame() => throw new InvalidOperationException("boom");

    [Fact]
    public void ToLogString_PutsMessageThenThrowingFramesThenCallerFrames()
    {
        foreach (var toLogString in new Func<Exception, string, string>[]
                 {
                     InfrastructureShared.ExceptionExtensions.ToLogString,
                     GeneralLibrary.ExceptionExtensions.ToLogString
                 })
        {
            var log = LogOf(ThrowingFrame, toLogString);
            Assert.StartsWith("boom" + Environment.NewLine, log);
            // Requiring thrower > 0 also makes sure the message comes before that frame, and
            // caller > thrower fixes the order of the two parts.
            var thrower = log.IndexOf(nameof(ThrowingFrame), StringComparison.Ordinal);
            var caller = log.IndexOf(nameof(ToLogString_PutsMessageThenThrowingFramesThenCallerFrames), StringComparison.Ordinal);
            Assert.True(thrower > 0 && caller > thrower, log);
        }
    }
}
