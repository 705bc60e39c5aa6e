using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using PluginModules.Interfaces;
using PluginModules.Plugins;

namespace PluginModules;

/// <summary>
/// Holds the four plugin contracts that MEF fills in. Each field stays null until SetupComposition
/// has run.
/// </summary>
public class PluginManager : IDisposable
{
    [Import(typeof(IPluginInfoLogger))]
    public IPluginInfoLogger? PluginInfoLogger;

    [Import(typeof(IPluginWindowsRegistry))]
    public IPluginWindowsRegistry? PluginWindowsRegistry;

    [Import(typeof(IPluginWindowsNotification))]
    public IPluginWindowsNotification? PluginWindowsNotification;

    [Import(typeof(IPluginClientHttp))]
    public IPluginClientHttp? PluginClientHttp;

    public void SetupComposition()
    {
        try
        {
            var aggregateCatalog = new AggregateCatalog();
            // Only the assembly that contains PluginInfoLogger is scanned, so exports from any
            // other assembly are never picked up.
            aggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(PluginInfoLogger).Assembly));
            var container = new CompositionContainer(aggregateCatalog);
            container.ComposeParts(this);
        }
        catch (CompositionException compositionException)
        {
            // The error is printed and then rethrown, so a failed composition still stops the
            // caller.
            Console.WriteLine(compositionException);
            throw;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            throw;
        }
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
