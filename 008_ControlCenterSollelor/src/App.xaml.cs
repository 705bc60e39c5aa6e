/*
 * Starts the application as a single instance, builds the Prism module catalog from plugin DLLs
 * and keeps the menu data of each accepted plugin for the main window. A named mutex taken in
 * OnStartup ends any second copy before Prism's base startup runs, and the first copy releases it
 * in OnExit. During base startup Prism calls ConfigureModuleCatalog. It loads each DLL in the
 * modules folder, reads its assembly attribute and validates its signature, then registers both a
 * Prism ModuleInfo and a Models.ModuleInfo in the shared AssemblyModuleInfo singleton. CreateShell
 * then resolves MainWindow, which reads that singleton to build its menu.
 */
using ControlCenterSollelor.Constants;
using ControlCenterSollelor.Exceptions;
using ControlCenterSollelor.Models;
using ControlCenterSollelor.Views;
using InfrastructureShared;
using InfrastructureShared.Exceptions;
using InfrastructureShared.Models;
using PluginModules;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using ModuleInfo = Prism.Modularity.ModuleInfo;

namespace ControlCenterSollelor;

/// <summary>
///     Interação lógica para App.xam
/// </summary>
internal partial class App : PrismApplication
{
    /// <summary>
    /// Process-wide registry filled in ConfigureModuleCatalog; MainWindow reads the same instance,
    /// so it has to be populated before the shell is resolved.
    /// </summary>
    private AssemblyModuleInfo? _assemblyModuleInfo;
    private PluginManager? _pluginManager;
    /// <summary>
    /// File names are lowered before the lookup, so entries must stay lowercase; these framework
    /// assemblies are skipped by the scan even when found in the modules folder.
    /// </summary>
    private static readonly List<string> IgnoreDlls = new(capacity: 3)
    {
        "prism.dll",
        "prism.unity.wpf.dll",
        "prism.wpf.dll"
    };

    private Mutex? _mutex;
    private const string MutexName = "ControlCenterMutex";

    protected override void OnStartup(StartupEventArgs e)
    {
        // With initiallyOwned true the first process owns the mutex from here until OnExit;
        // isOnlyInstance is false when another process already created this name.
        _mutex = new Mutex(initiallyOwned: true, MutexName, out var isOnlyInstance);
        if (!isOnlyInstance)
        {
            // Closing and nulling the handle here means OnExit finds no mutex and does not release
            // one this process never owned.
            _mutex.Close();
            _mutex = null;
            Shutdown();
            return;
        }

        // Prism's base startup runs container setup, ConfigureModuleCatalog and CreateShell, so
        // only the surviving instance loads plugins and shows a window.
        base.OnStartup(e);
        // Both handlers are attached after base startup, so they cover exceptions raised once the
        // shell and modules are up.
        Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
    }

    private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        ControlLogger.GetInstance().WriteLog(message: "Handle exceptions on the UI thread");
        MessageBox.Show($"An unhandled exception on the UI thread occurred: {e.Exception.Message}", caption: "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        // Marking the exception handled keeps WPF from ending the application after the message
        // box closes.
        e.Handled = true;
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        ControlLogger.GetInstance()
            .WriteLog(message: "Handle exceptions on non-UI threads");
        // ExceptionObject is typed object, so a thrown non-Exception gives null here and the
        // message shows an empty text.
        var exception = e.ExceptionObject as Exception;
        MessageBox.Show($"An unhandled exception on non-UI threads occurred: {exception?.Message}", caption: "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        if (exception?.StackTrace != null) ControlLogger.GetInstance().WriteLog(exception.StackTrace);
        // Exceptions from other threads cannot be marked handled, and the runtime ends the process
        // as soon as this handler returns, so the executable is started again by a command that
        // waits for this process to end.
        ControlLogger.GetInstance()
            .WriteLog(InfrastructureShared.Constants.Project.ApplicationBaseDirectoryExe);
        Helpers.StartProcess.RestartDormevanApp();
    }

    protected override Window CreateShell()
    {
        return Container.Resolve<MainWindow>();
    }

    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
    }

    /// <summary>
    /// Returns the Prism module class name from ModuleSignatures, or an empty string when
    /// validation throws CustomException. With an empty name the caller builds a type name ending
    /// in a dot, GetType finds nothing and the module is rejected. Other exceptions reach the
    /// caller's outer catch.
    /// </summary>
    private static string ValidateDll(string signatureModule, string moduleClassName)
    {
        var prismModuleClassName = string.Empty;
        
        try
        {
            prismModuleClassName = ModuleSignatures.ValidateSignature(signatureModule, moduleClassName);
        }
        catch (CustomException customException)
        {
            ControlLogger.GetInstance()
                .WriteLog(customException.ToLogString(Environment.StackTrace));
        }

        return prismModuleClassName;
    }

    protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
    {
        var pluginsDirectory = InfrastructureShared.Constants.Project.GetPathDirectoryModules();
        _assemblyModuleInfo = AssemblyModuleInfo.Instance;
        _pluginManager = new PluginManager(); 
        _pluginManager.SetupComposition();

        // Each DLL is handled inside its own try, so a file that fails to load or validate is
        // logged and the scan moves on to the next one.
        foreach (var dllModule in Directory.GetFiles(pluginsDirectory, searchPattern: "*.dll"))
        {
            try
            {
                var dllModuleName = Path.GetFileName(dllModule);

                if (IgnoreDlls.Contains(dllModuleName.ToLower()))
                    continue;

                // The assembly is loaded so its assembly-level attribute can be read; DLLs without
                // CustomAttributeAssembly are skipped without a log entry.
                var assemblyModule = Assembly.LoadFrom(dllModule);
                var customAttribute = Attribute.GetCustomAttribute(assemblyModule, typeof(CustomAttributeAssembly)) as CustomAttributeAssembly;
                if (customAttribute is null) continue;

                var prismModuleClassName = ValidateDll(customAttribute.Signature, customAttribute.ModuleClassName);

                var namespaceProject = customAttribute.NamespaceProject;
                // For example, NamespaceProject "Plugins.Hub" and class "PrismModuleHub" give
                // "Plugins.Hub.PrismModuleHub".
                var fullName = $"{namespaceProject}.{prismModuleClassName}";

                var type = assemblyModule.GetType(fullName);

                try
                {
                    if (type is null) throw new PrismModuleClassException();

                    var moduleTypeName = type.Name;
                    var moduleTypeAssemblyQualifiedName = type.AssemblyQualifiedName;
                    // Ref holds the DLL as a file URI and ModuleType the assembly-qualified name,
                    // which Prism uses to locate and create the module; ModuleName is the bare
                    // class name that MainWindow matches against its menu order.
                    var refUrl = new Uri(dllModule, UriKind.RelativeOrAbsolute).AbsoluteUri;

                    moduleCatalog.AddModule(new ModuleInfo
                    {
                        ModuleName = moduleTypeName,
                        ModuleType = moduleTypeAssemblyQualifiedName,
                        Ref = refUrl
                    });

                    var pageView = customAttribute.DefaultPageView;
                    var menuName = customAttribute.MenuName;
                    var signature = customAttribute.Signature;
                    var menuIconName = customAttribute.MenuIconName;
                    var menuRegion = customAttribute.MenuRegion;

                    // Only reached after AddModule returns, so each module recorded here also has
                    // a Prism catalog entry.
                    _assemblyModuleInfo.AddModuleInfo(new Models.ModuleInfo(dllModule, pageView, namespaceProject, prismModuleClassName, signature, menuName, menuIconName, menuRegion));
                }
                catch (CustomException customException)
                {
                    ControlLogger.GetInstance()
                        .WriteLog(customException.ToLogString(Environment.StackTrace));
                }
            }
            catch (Exception e)
            {
                ControlLogger.GetInstance()
                    .WriteLog(e.ToLogString(Environment.StackTrace));
            }
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        try
        {
            // Null for a second instance, so only the owning process releases; release comes
            // before Close because a closed handle cannot be released.
            _mutex?.ReleaseMutex();
            _mutex?.Close();
            base.OnExit(e);
        }
        catch (Exception exception)
        {
            ControlLogger.GetInstance().WriteLog(exception.ToLogString(Environment.StackTrace));
        }
    }
}
