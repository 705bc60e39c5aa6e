/*
 * Code-behind for the proxy and about page. It loads stored proxy settings through ProxyService
 * into the host, port and protocol fields. It keeps the Yes/No switch, field enablement and Save
 * button consistent with each other, and writes changes back through SaveProxy. The switch
 * caption, rather than IsChecked, is the state handed to SaveProxy. The link handlers open web
 * addresses and the local manual through the shell and log failures instead of rethrowing.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using InfrastructureShared;
using InfrastructureShared.Constants;
using InfrastructureShared.Helpers;
using InfrastructureShared.Interfaces;
using InfrastructureShared.PrismEvents;
using ModuleSettings.Resources;
using ModuleSettings.Services;
using Prism.Events;
using Prism.Navigation;
using Prism.Regions;
using UIResourcesShared.Model;

namespace ModuleSettings.Views;

#region Argumentadores da classe

internal partial class SettingsView : Page, INavigationViewModel, IDestructible, IRegionMemberLifetime
{
    #region Métodos privados

    private void CheckDebugMode()
    {
    }

    /// <summary>
    /// Método que habilita o hyperink da Page
    /// </summary>
    private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        try
        {
            // AbsoluteUri throws for a relative Uri, which ends up in the catch block.
            // UseShellExecute lets the OS choose the default handler for the address.
            var startInfo = new ProcessStartInfo(e.Uri.AbsoluteUri)
            {
                UseShellExecute = true
            };

            Process.Start(startInfo);

            // Handled is set only after a successful start.
            e.Handled = true;
        }
        catch (Exception exception)
        {
            SettingsLogger
                .GetInstance()
                .WriteLog(exception.ToLogString(Environment.StackTrace), false);

            Console.Write($"Error: {exception.Message}");
        }
    }

    /// <summary>
    /// Salva as configurações do servidor de proxy
    /// </summary>
    private void ButtonOnClickSave(object sender, RoutedEventArgs e)
    {
        string? host = HostField.Text;
        string? port = PortField.Text;
        var http = HttpField.Text;
        string toggleProxy = ControlProxySwitch.Content.ToString()!;

        if (SettingsInfoBar.Visibility == Visibility.Visible)
        {
            SettingsInfoBar.Visibility = Visibility.Hidden;
        }

        //Condição verdadeira
        if (string.IsNullOrEmpty(host.TrimIfNotNull()) ||
            string.IsNullOrEmpty(port.TrimIfNotNull()) ||
            toggleProxy == TextResource.No ||
            port == TextResource.StringZero)
        {
            // This is the same test SaveProxy uses to delete the keys, so an error shown here
            // means the save below also clears the stored values. For example, host "proxy" with
            // port "0" shows the error and stores ActiveProxy as "false".
            SettingsInfoBar.Severity = EnumDormevanInfoBar.Error;
            SettingsInfoBar.Title = TextResource.Error;
            SettingsInfoBar.Message = TextResource.ProxyVerifyForm;

            SettingsInfoBar.Visibility = Visibility.Visible;
        }
        //Conição falsa
        else
        {
            SettingsInfoBar.Severity = EnumDormevanInfoBar.Success;
            SettingsInfoBar.Title = TextResource.Success;
            SettingsInfoBar.Message = TextResource.FormSaved;

            SettingsInfoBar.Visibility = Visibility.Visible;
        }

        // SaveProxy runs on both branches, so the registry is updated even when the form is
        // reported invalid.
        ProxyService.SaveProxy(host, port, http, toggleProxy);
    }

    /// <summary>
    /// Controla o comportamento do switch de ativação do servidor de proxy
    /// </summary>
    private void ProxyFormsToggleControl(object sender, RoutedEventArgs e)
    {
        //Mudando para não
        if (ControlProxySwitch.IsChecked.GetValueOrDefault() == false)
        {
            // Content is set before it is read back, so state equals TextResource.No and SaveProxy
            // takes its delete path.
            ControlProxySwitch.Content = TextResource.No;

            var state = ControlProxySwitch.Content.ToString();

            HostField.Text = string.Empty;
            PortField.Text = string.Empty;

            HostField.IsEnabled = false;
            PortField.IsEnabled = false;
            HttpField.IsEnabled = false;

            SaveButton.IsEnabled = false;

            ProxyService.SaveProxy(string.Empty, string.Empty, string.Empty, state!);
        }
        //Mudando para sim
        else
        {
            // Save is not enabled here. ProxyFormsInputsControl decides that, and nothing is
            // stored until Save is clicked.
            ControlProxySwitch.Content = TextResource.Yes;

            HostField.IsEnabled = true;
            PortField.IsEnabled = true;
            HttpField.IsEnabled = true;
        }
    }

    /// <summary>
    /// Habilita o botão de salvar com uma validação
    /// </summary>
    private void ProxyFormsInputsControl(object sender, RoutedEventArgs e)
    {
        var state = ControlProxySwitch.Content.ToString();

        // Only blank fields and the No caption are checked here. A port of "0" still enables Save
        // and is then reported as an error on click.
        if (state == TextResource.No ||
            string.IsNullOrEmpty(HostField.Text.TrimIfNotNull()) ||
            string.IsNullOrEmpty(PortField.Text.TrimIfNotNull()))
        {
            SaveButton.IsEnabled = false;
            return;
        }

        SaveButton.IsEnabled = true;
    }

    #endregion

    #region Construtor da classe

    public SettingsView(IEventAggregator eventAggregator)
    {
        try
        {
            InitializeComponent();

            CheckDebugMode();

            // Bindings in the page markup resolve against the page instance.
            DataContext = this;

            VersionApp.Text = Project.ApplicationVersion;

            //peguento informaçoes dos servidores
            var (toggle, http, host, port) = ProxyService.GetProxy();

            // When nothing is stored, the initial field and switch values are written back. If
            // either field is blank, SaveProxy clears the keys and records "false".
            if (string.IsNullOrEmpty(host.TrimIfNotNull()) &&
                string.IsNullOrEmpty(port.TrimIfNotNull()))
            {
                var fieldHost = HostField.Text;
                var fieldPort = PortField.Text;
                var fieldHttp = HttpField.Text;
                var state = ControlProxySwitch.Content.ToString();

                ProxyService.SaveProxy(fieldHost, fieldPort, fieldHttp, state!);
            }
            else
            {
                HostField.Text = host ?? string.Empty;
                PortField.Text = port ?? string.Empty;
            }

            //estado false ou campo vazio desativa os campos
            //estado true ou campos preenchidos ativa os campos
            // The switch is turned on only when stored ActiveProxy is not "false" and both host
            // and port are present.
            if (toggle == TextResource.StringFalse ||
                string.IsNullOrEmpty(HostField.Text.TrimIfNotNull()) ||
                string.IsNullOrEmpty(PortField.Text.TrimIfNotNull()))
            {
                ControlProxySwitch.Content = TextResource.No;
                ControlProxySwitch.IsChecked = false;

                HostField.IsEnabled = false;
                PortField.IsEnabled = false;
                HttpField.IsEnabled = false;

                SaveButton.IsEnabled = false;
            }
            else
            {
                ControlProxySwitch.Content = TextResource.Yes;
                ControlProxySwitch.IsChecked = true;

                HostField.IsEnabled = true;
                PortField.IsEnabled = true;
                HttpField.IsEnabled = true;

                SaveButton.IsEnabled = true;
            }

            // Any value other than "Http" or "Https", including null, selects index 0.
            HttpField.SelectedIndex = http switch
            {
                TextResource.Http => 1,
                TextResource.Https => 2,
                _ => 0
            };
        }
        catch (Exception e)
        {
            // A setup failure, including one raised while ProxyService initializes, is published
            // as an event instead of propagating, so the page is still constructed.
            eventAggregator
                .GetEvent<ExceptionEventHandle>()
                .Publish(e);
        }
    }

    #endregion

    #region Implementação da Interface

    public void Destroy()
    {
    }
    #endregion

    #region Controles da página

    private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            const string documents = "Documents";
            // This resolves to Documents/usermanual.pdf under the application base directory. If
            // the file is missing, Process.Start throws and the error is logged below.
            var userManualPath = Path.Combine(documents, "usermanual.pdf");
            var docDormevan = Path.Combine(Project.ApplicationBaseDirectory, userManualPath);

            var userManual = new ProcessStartInfo
            {
                FileName = docDormevan,
                UseShellExecute = true
            };

            Process.Start(userManual);
        }
        catch (Exception exception)
        {
            SettingsLogger
                .GetInstance()
                .WriteLog(exception.ToLogString(Environment.StackTrace), false);

            Console.Write($"Error: {exception.Message}");
        }
    }

    #endregion
}

#endregion
