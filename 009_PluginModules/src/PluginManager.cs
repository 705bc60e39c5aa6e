/*
 * Fills four public plugin fields through MEF. SetupComposition builds a catalog over the assembly
 * holding PluginInfoLogger, wraps it in a container and composes this instance, so each Import
 * field receives the export of its interface. The fields stay null until SetupComposition has run.
 * Composition errors are printed to the console and rethrown.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using PluginModules.Interfaces;
using PluginModules.Plugins;

namespace PluginModules;

public class PluginManager : IDisposable
{
    /// <summary>
    /// Each Import requires exactly one matching export; none or several make ComposeParts throw.
    /// </summary>
    [Import(typeof(IPluginInfoLogger))]
    public IPluginInfoLogger? PluginInfoLogger;

    [Import(typeof(IPluginWindowsRegistry))]
    public IPluginWindowsRegistry? PluginWindowsRegistry;

    [Import(typeof(IPluginWindowsNotification))]
    public IPluginWindowsNotification? PluginWindowsNotification;

    [Import(typeof(IPluginClientHttp))]
    public IPluginClientHttp? PluginClientHttp;

    private AggregateCatalog? _aggregateCatalog;
    private CompositionContainer? _container;

    public void SetupComposition()
    {
        try
        {
            // A second setup releases the catalog and container of the first.
            Dispose();
            var aggregateCatalog = _aggregateCatalog = new AggregateCatalog();
            aggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(PluginInfoLogger).Assembly));
            var container = _container = new CompositionContainer(aggregateCatalog);
            container.ComposeParts(this);
        }
        catch (CompositionException compositionException)
        {
            // The bare throw rethrows with the original stack intact.
            Console.WriteLine(compositionException);
            throw;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            throw;
        }
    }

    /// <summary>
    /// Releases the container and its catalog; the plugins already handed out stay usable.
    /// </summary>
    public void Dispose()
    {
        _container?.Dispose();
        _aggregateCatalog?.Dispose();
        GC.SuppressFinalize(this);
    }
}
