/*
 * Hosts the main window. It builds the side menu from the Prism catalog and the built-in entries
 * and navigates ContentRegion when a module button is clicked. On a toast notification click it
 * selects the module, shows the window and publishes a Prism event after a delay. Closing only
 * hides the window, so the process keeps running until the close button calls Shutdown. Exceptions
 * published through ExceptionEventHandle appear in MessageDialog, and a missing manual raises
 * MainService.ShowInfo, shown in the InfoBar. Started with the WindowStateMinimized argument, the
 * window hides as soon as it first renders.
 */
using ControlCenterSollelor.Constants;
using ControlCenterSollelor.Jobs;
using ControlCenterSollelor.Models;
using ControlCenterSollelor.Resources;
using ControlCenterSollelor.Services;
using InfrastructureShared;
using InfrastructureShared.PrismEvents;
using Microsoft.Toolkit.Uwp.Notifications;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Wpf.Ui.Controls;
using ModuleInfo = Prism.Modularity.ModuleInfo;


namespace ControlCenterSollelor.Views;

/// <summary>
///     Interação lógica para MainWindow.xam
/// </summary>
internal partial class MainWindow : FluentWindow
{
    /// <summary>
    /// The singleton App fills while configuring the catalog; LoadMenuItems, NavigateToView and the
    /// toast handler all look modules up through it.
    /// </summary>
    private readonly AssemblyModuleInfo? _assemblyModuleInfo;
    private const string Bottom = nameof(Bottom);
    private const string GroupNameMenu = nameof(ControlCenterSollelor.Controls.MenuItem);

    private readonly IEventAggregator _eventAggregator;

    private const string ArgumentStateMinimized = "WindowStateMinimized";
    private bool _isHide;
    private const int TimeSendEventWindowsNotification = 1000;
    private const int TimeChangeTopmostValue = 1000;
    private const string PrimaryButtonSelected = "primaryButtonSelected";
    /// <summary>
    /// Counts right-clicks on module buttons for the window's lifetime; from the fifth one on, the
    /// diagnostics button is shown.
    /// </summary>
    private int _rightClickCount;
    private const string PrismModuleHomeName = "PrismModuleHome";

    private IRegionManager RegionManager { get; }

    public MainWindow(
        IRegionManager regionManager,
        IModuleCatalog moduleCatalog,
        IEventAggregator eventAggregator)
    {
        InitializeComponent();

        // The window stays alive while hidden, so this subscription to the static event keeps
        // working for the whole run.
        MainService.ShowInfo += ShowInfoBar;

        // args[0] is the executable path, so the first real argument is args[1]; the flag is acted
        // on in MainWindow_OnContentRendered.
        var args = Environment.GetCommandLineArgs();
        if (args.Length > 1 && args[1] == ArgumentStateMinimized)
        {
            _isHide = true;
        }

        RegionManager = regionManager;
        _assemblyModuleInfo = AssemblyModuleInfo.Instance;
        _eventAggregator = eventAggregator;

        // Runs after _assemblyModuleInfo is assigned, because building each button reads module
        // data from it.
        LoadMenuItems(moduleCatalog);

        RegistryJobs.Start();

        WindowsNotificationOnActivated();
        
        _eventAggregator.GetEvent<ExceptionEventHandle>().Subscribe(HandleException);
        
        // Both dialog buttons only hide the dialog again.
        MessageDialog.PrimaryButtonAction = GeneralButtonClicked;
        MessageDialog.SecondaryButtonAction = GeneralButtonClicked;
    }

    /// <summary>
    /// Shows the message in MessageDialog and logs the message and stack trace; the dialog stays
    /// until one of its buttons hides it.
    /// </summary>
    private void HandleException(Exception exception)
    {
        ControlLogger.GetInstance()
            .WriteLog($"General HandleException: {exception.Message}");
        MessageDialog.Message = $"An unhandled exception occurred: {Environment.NewLine}{exception.Message}";
        MessageDialog.Title = TextResource.DialogTitle;
        MessageDialog.Visibility = Visibility.Visible;
        if(exception.StackTrace is not null)
            ControlLogger.GetInstance().WriteLog(exception.StackTrace);
    }

    private void GeneralButtonClicked(object? sender, RoutedEventArgs e)
    {
        MessageDialog.Visibility = Visibility.Hidden;
    }

    private void WindowsNotificationOnActivated()
    {
        // Toast activations arrive off the UI thread, so every control access below goes through
        // the dispatcher.
        ToastNotificationManagerCompat.OnActivated += toastArgs =>
        {
            var action = string.Empty;
            try
            {
                var args = WindowsNotificationService.GetToastArguments(toastArgs.Argument);
                
                // Without an action argument, action stays empty and ShowApp only schedules the
                // Topmost reset.
                if (args.ContainsKey("action"))
                {
                    action = args["action"];
                }

                if (action == PrimaryButtonSelected)
                {
                    // A missing signature or param key throws KeyNotFoundException; the catch logs
                    // it and ShowApp still runs with the action read so far.
                    var signature = args["signature"];
                    var moduleInfo = _assemblyModuleInfo!.GetModuleInfoBySignature(signature);
                    var param = args["param"];

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Buttons from both panels are collected so all highlights are cleared and
                        // the target module is found in whichever panel holds its button.
                        var childrenMenu = PanelMenu.Children
                            .OfType<System.Windows.Controls.Primitives.ToggleButton>()
                            .ToList();
                        
                        childrenMenu.AddRange(PanelMenuBottom.Children
                            .OfType<System.Windows.Controls.Primitives.ToggleButton>()
                            .ToList());

                        WindowsNotificationService.ClearMenuColors(childrenMenu);
                        WindowsNotificationService.NavigateMenuByNotification(childrenMenu, moduleClassName: moduleInfo.ModuleClassName);
                    });
                    
                    // The event is published from a worker thread 1000 ms later, after the
                    // dispatcher call above has returned, so the UI thread is not blocked while
                    // waiting.
                    Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(TimeSendEventWindowsNotification);
                        
                        WindowsNotificationService.PublishPrismEvent(signature, param, _eventAggregator);
                    });
                }
            }
            catch (Exception exception)
            {
                ControlLogger.GetInstance()
                    .WriteLog(exception.ToLogString(Environment.StackTrace));
            }

            ShowApp(action);
        };
    }

    private void ShowApp(string action)
    {
        // Restores a minimized window and sets Topmost before Activate so it comes in front of
        // other windows.
        if (action == PrimaryButtonSelected)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }

                Application.Current.MainWindow!.Topmost = true;
                Show();
                Application.Current.MainWindow?.Activate();
            });
        }

        // Runs for every activation: after 1000 ms Topmost is cleared so the window does not stay
        // above others.
        Task.Delay(TimeChangeTopmostValue)
            .ContinueWith(_ => Dispatcher.Invoke(() =>
            {
                Application.Current.MainWindow!.Topmost = false;
            }));
    }

    /// <summary>
    /// Cancelling the close keeps the window and its subscriptions alive; only OnClickClose ends
    /// the application.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        Hide();
        e.Cancel = true;
    }

    private void LoadMenuItems(IModuleCatalog moduleCatalog)
    {
        // Only catalog modules named here get a button, in this order; custom entries are added
        // first, so in a shared panel they come before the modules.
        Dictionary<string, int> moduleOrder = new Dictionary<string, int>
        {
            { PrismModuleHomeName, 1 },
            { "PrismModuleEnergyManagement", 2 },
            { "PrismModuleHub", 3 },
            { "PrismModuleDiagnostic", 4 },
            { "PrismModuleSettings", 5 }
        };
        
        AddCustomModules();
        
        foreach (var module in moduleCatalog.Modules
                     .Where(m => moduleOrder.ContainsKey(m.ModuleName))  
                     .OrderBy(m => moduleOrder[m.ModuleName])            
                     .ToList())
        {
            var moduleInfo = _assemblyModuleInfo!.GetModuleInfo(module.ModuleName);
            var menuIcon = MainService.GetMenuIcon(moduleInfo);
            AddMenuItem(moduleInfo, menuIcon);
        }
    }

    private void AddMenuItem(Models.ModuleInfo moduleInfo, System.Windows.Media.Imaging.BitmapImage? menuIcon)
    {
        // MenuRegion "Bottom" goes to the lower panel, anything else to the main one.
        var toggleButton = CreateMenuButton(moduleInfo, menuIcon);
        (moduleInfo.MenuRegion == Bottom ? PanelMenuBottom : PanelMenu).Children.Add(toggleButton);
    }

    private void AddCustomModules()
    {
        foreach (var moduleInfo in MainService.GetCustomModules())
        {
            var menuIcon = MainService.GetMenuIcon(moduleInfo);
            AddMenuItem(moduleInfo, menuIcon);
        }
    }

    private System.Windows.Controls.Primitives.ToggleButton CreateMenuButton(Models.ModuleInfo moduleInfo, System.Windows.Media.Imaging.BitmapImage? menuIcon)
    {
        // Name carries the module class name; NavigateToView and Window_Loaded find modules by it,
        // and custom entries get an empty name.
        var button = new System.Windows.Controls.Primitives.ToggleButton
        {
            Name = moduleInfo.ModuleClassName, 
            Content = CreateMenuItemControl(moduleInfo, menuIcon),
            Style = (Style)FindResource("PopupButtonStyle")
        };

        // Module buttons navigate and count right-clicks; entries with no class name open the PDF
        // keyed by PathDll instead.
        if (!string.IsNullOrEmpty(moduleInfo.ModuleClassName))
        {
            button.Click += NavigateToView;
            button.MouseRightButtonDown += MenuButton_OnMouseRightButtonDown;
                
            button.Loaded += (_, _) =>
            {
                // Home starts checked; the click that loads its view comes from Window_Loaded.
                if (button.Name == PrismModuleHomeName)
                {
                    button.IsChecked = true;
                }
            };
        }
        else
        {
            button.Click += (_, _) => NavigateToPdf(moduleInfo.PathDll);
        }

        // Registered in ModelControlMenuItem.Listing so SetIconMenu can reset and highlight icons
        // by class name.
        var modelMenuItem = new Models.ModelMenuItem();
        modelMenuItem.Item = button.Content as ControlCenterSollelor.Controls.MenuItem;
        modelMenuItem.ModuleClassName = moduleInfo.ModuleClassName;
        Models.ModelControlMenuItem.Listing.Add(modelMenuItem);

        return button;
    }

    private ControlCenterSollelor.Controls.MenuItem CreateMenuItemControl(Models.ModuleInfo moduleInfo, System.Windows.Media.Imaging.BitmapImage? menuIcon)
    {
        return new ControlCenterSollelor.Controls.MenuItem
        {
            IndicatorBrush = (System.Windows.Media.SolidColorBrush)FindResource("PrimaryColor"),
            GroupName = GroupNameMenu,
            IconWidth = 24,
            IconHeight = 24,
            ImageMenu = menuIcon,
            Text = MainService.GetDisplayText(moduleInfo)
        };
    }

    private void NavigateToView(object sender, RoutedEventArgs e)
    {
        if (sender is not System.Windows.Controls.Primitives.ToggleButton toggleButton) return;

        var moduleInfo = _assemblyModuleInfo!.GetModuleInfo(toggleButton.Name);

        SetIconMenu(moduleInfo.ModuleClassName);

        // Navigates the shell's ContentRegion to the view name stored as DefaultPageView for the
        // module.
        RegionManager.RequestNavigate("ContentRegion", moduleInfo.DefaultPageView);
    }

    private static void NavigateToPdf(string fileName)
    {
        SetIconMenu(string.Empty);

        MainService.ShowPdf(fileName);
    }

    private static void SetIconMenu(string moduleClassName)
    {
        // Resets every icon first, then marks the one for moduleClassName; NavigateToPdf passes an
        // empty name.
        ModelControlMenuItem.ResetIcons();
        ModelControlMenuItem.SetNewIconOver(moduleClassName);
    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        // Starts DiagnosticUploader.exe from the application base directory in its own window,
        // without reading its output.
        var path = Path.Combine(InfrastructureShared.Constants.Project.ApplicationBaseDirectory, "DiagnosticUploader.exe");

        var startInfo = new ProcessStartInfo
        {
            FileName = path,
            RedirectStandardOutput = false,
            RedirectStandardError = false,
            UseShellExecute = false,
            CreateNoWindow = false,
            Verb = "runas"
        };

        var process = new Process
        {
            StartInfo = startInfo
        };
        process.Start();
    }

    private void OnClickClose(object sender, RoutedEventArgs e)
    {
        Application.Current.Shutdown();
    }

    private void MainWindow_OnContentRendered(object? sender, EventArgs e)
    {
        // Hides the window once on its first render when started minimized, then clears the flag
        // so later renders leave it visible.
        if (_isHide == false)
        {
            return;
        }

        Hide();
        _isHide = false;
    }

    private void MenuButton_OnMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        _rightClickCount++;

        if (_rightClickCount > 4)
        {
            ButtonSendDiagnostics.Visibility = Visibility.Visible;
        }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // ContextIdle runs this after layout and the buttons' Loaded handlers; raising Click on
        // the home button calls NavigateToView, so the home view opens at startup. Only the main
        // panel is searched, so a home button in the bottom panel would not be clicked.
        Dispatcher.InvokeAsync(() =>
        {
            var button = PanelMenu.Children
                .OfType<System.Windows.Controls.Primitives.ToggleButton>()
                .ToList()
                .FirstOrDefault(x => x.Name == PrismModuleHomeName);

            button?.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }, DispatcherPriority.ContextIdle);
    }

    private void ShowInfoBar()
    {
        // Hidden then Visible, so each call changes the visibility again even when the bar is
        // already shown.
        InfoBar.Visibility = Visibility.Hidden;

        InfoBar.Title = "Manual não encontrado.";
        InfoBar.Message = "Verifique o modelo em nossa página: ";
        InfoBar.Hyperlink = "https://support.example/manuais";

        InfoBar.Visibility = Visibility.Visible;
    }
}
