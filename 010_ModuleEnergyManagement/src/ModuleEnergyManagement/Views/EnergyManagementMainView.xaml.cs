/*
 * Code-behind for the energy page. It loads stored brightness and smart-charger settings from
 * EnergyManagementController into toggles and sliders, and pushes them to the brightness and
 * charger controllers. It then saves and reapplies the settings whenever the user flips a toggle
 * or moves a slider. The smart-charger slider runs from 0 to 100, while the stored level spans 60
 * to 100, so MapValue converts in both directions. Writes from the slider are also rounded down to
 * a multiple of ten. A separate button launches a packaged battery app through the shell if it is
 * installed, and reports failures in a dialog.
 */
using InfrastructureShared.Constants;
using ModuleEnergyManagement.Brightness;
using ModuleEnergyManagement.SmartCharger;
using ModuleDiagnostic.Views.ViewResources.UiElements;
using static ModuleDiagnostic.Views.ViewResources.UiElements.GenericSmartDialogBox;
using Prism.Events;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Windows.Management.Deployment;

namespace ModuleEnergyManagement.Views
{
    /// <summary>
    /// EnergyManagementMainView.xaml.cs.
    /// </summary>
    public partial class EnergyManagementMainView : Page
    {
        /// <summary>
        /// The single controller instance that every handler uses to read and save settings and to
        /// query the charging state.
        /// </summary>
        private EnergyManagementController EnergyManagementControllerInstance;

        public EnergyManagementMainView(IEventAggregator eventAggregator)
        {
            this.EnergyManagementControllerInstance = new EnergyManagementController();
            // InitializeComponent must run before the setup calls, because they write to named
            // controls that it creates.
            InitializeComponent();
            Application.Current.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(this.MainView_Closing);
            LogContext.Instance.InitLogContext(Project.GetPathDirectoryAppDataLocal(""));
            this.SetupBrightness();
            this.SetupSmartCharger();
        }

        private void MainView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Environment.Exit(Environment.ExitCode);
            Console.WriteLine("closing...");
            System.Threading.Thread.Sleep(5000);
        }

        private void SetupBrightness()
        {
            ModuleEnergyManagement.Brightness.BrightnessController.CheckBrightnessMethodsAvailability();

            // The toggle is set before the grid visibility is read from it. IsChecked.Value on the
            // next lines relies on the toggle now holding a definite value.
            this.BrightnessFeatureToggle.IsChecked = this.EnergyManagementControllerInstance.GetBrightnessCheckedState();
            this.BrightnessSettingsValueSlider.Value = this.EnergyManagementControllerInstance.GetBrightnessLevel();
            this.BrightnessSettingsValueText.Text = this.EnergyManagementControllerInstance.GetBrightnessLevel().ToString() + "%";

            bool isChecked = this.BrightnessFeatureToggle.IsChecked.Value;
            this.BrightnessSettingsGrid.Visibility = isChecked ? Visibility.Visible : Visibility.Collapsed;

            // The stored brightness is applied only when the toggle is on and the device is not
            // charging; otherwise the current screen brightness is left alone.
            if (isChecked && !this.EnergyManagementControllerInstance.IsCharging())
            {
                ModuleEnergyManagement.Brightness.BrightnessController.SetBrightnessLevel(this.EnergyManagementControllerInstance.GetBrightnessLevel());
            }
        }

        private void SetupSmartCharger()
        {
            SmartChargerController.CheckSmartChargerAvailability();

            bool isAvailable = SmartChargerController.SmartChargerAvailable;
            // Hidden, unlike Collapsed, keeps the container's layout space when the charger is
            // unavailable.
            this.SmartChargerContainer.Visibility = isAvailable ? Visibility.Visible : Visibility.Hidden;

            if (!isAvailable)
                return;

            this.SmartChargerFeatureToggle.IsChecked = this.EnergyManagementControllerInstance.GetSmartChargerCheckedState();
            int smartChargerLevel = this.EnergyManagementControllerInstance.GetSmartChargerLevel();
            // Converts the stored 60–100 level to the slider's 0–100 scale. For example, a level
            // of 80 gives (80−60)/40 = 0.5, which becomes 50.
            int valueToMap = this.MapValue(smartChargerLevel, 60, 100, 0, 100);
            this.SmartChargerSettingsValueSlider.Value = valueToMap;
            // The text shows the stored level itself, not the slider position.
            this.SmartChargerSettingsValueText.Text = smartChargerLevel.ToString() + "%";

            bool isChecked = this.SmartChargerFeatureToggle.IsChecked.Value;
            this.SmartChargerSettingsGrid.Visibility = isChecked ? Visibility.Visible : Visibility.Collapsed;

            if (isChecked)
            {
                ModuleEnergyManagement.SmartCharger.SmartChargerController.SetSmartCharger(smartChargerLevel);
            }
        }

        private void BrightnessFeatureToggle_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleBtn = (ToggleButton)sender;

            // A three-state toggle can report null. In that case nothing is saved or changed.
            if (!toggleBtn.IsChecked.HasValue)
                return;

            this.BrightnessSettingsGrid.Visibility = toggleBtn.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;

            // The stored level is saved alongside the current screen brightness and the new toggle
            // state, so turning the feature off keeps the stored level.
            this.EnergyManagementControllerInstance.SaveBrightnessSetting(this.EnergyManagementControllerInstance.GetBrightnessLevel(), BrightnessController.GetCurrentBrightness(), toggleBtn.IsChecked.Value);

            if (toggleBtn.IsChecked.GetValueOrDefault())
            {
                this.BrightnessSettingsValueSlider.Value = this.EnergyManagementControllerInstance.GetBrightnessLevel();
                this.BrightnessSettingsValueText.Text = this.EnergyManagementControllerInstance.GetBrightnessLevel().ToString() + "%";

                if (!this.EnergyManagementControllerInstance.IsCharging())
                {
                    ModuleEnergyManagement.Brightness.BrightnessController.SetBrightnessLevel(this.EnergyManagementControllerInstance.GetBrightnessLevel());
                }
            }
        }


        private void BatteryManagerFeatureButton_Click(object sender, RoutedEventArgs e)
        {
            string executablePath = "explorer.exe";

            string appName = @"SollelorInformticaS.A.GerenciadordeBateria";
            string packageFamilyName = appName + "_6yhrh9dmgepzj";
            string fullAppName = "App";

            // Builds a shell:AppsFolder command that asks explorer.exe to start the packaged app
            // by its package family name and application id.
            string command = @"shell:AppsFolder\" + packageFamilyName + "!" + fullAppName;
            try
            {
                // Both the install check and the launch sit inside the try, so any exception from
                // the package lookup or Process.Start becomes a generic error dialog.
                if (IsAppInstalled(packageFamilyName))
                {
                    StartProcess(executablePath, command);
                }
                else
                {
                    this.ShowDialogInfo("Programa não instalado ou incorretamente configurado");
                }
            }
            catch (Exception e2)
            {
                Console.WriteLine(e2.Message);
                this.ShowDialogInfo("Ocorreu um erro ao buscar o aplicativo");
            }
        }

        private void SmartChargerFeatureToggle_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleBtn = (ToggleButton)sender;

            if (!toggleBtn.IsChecked.HasValue)
                return;

            this.SmartChargerSettingsGrid.Visibility = toggleBtn.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
            // The current stored level is saved together with the new state. Only the on/off flag
            // changes here.
            this.EnergyManagementControllerInstance.SaveSmartChargerSetting(this.EnergyManagementControllerInstance.GetSmartChargerLevel(), toggleBtn.IsChecked.Value);

            if (toggleBtn.IsChecked.GetValueOrDefault())
            {
                int smartChargerLevel = this.EnergyManagementControllerInstance.GetSmartChargerLevel();
                int valueToMap = this.MapValue(smartChargerLevel, 60, 100, 0, 100);
                this.SmartChargerSettingsValueSlider.Value = valueToMap;

                this.SmartChargerSettingsValueText.Text = smartChargerLevel.ToString() + "%";
                ModuleEnergyManagement.SmartCharger.SmartChargerController.SetSmartCharger(smartChargerLevel);
            }
            else
            {
                // Turning the feature off sends 0 to the charger controller, while the saved level
                // keeps its previous value.
                ModuleEnergyManagement.SmartCharger.SmartChargerController.SetSmartCharger(0);
            }
        }

        private void BrightnessSettingsValueSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider moves are ignored while the brightness toggle is off or indeterminate, so
            // nothing is saved then.
            if (this.BrightnessFeatureToggle.IsChecked == null || this.BrightnessFeatureToggle.IsChecked == false)
            {
                return;
            }

            int convertedValue = (int)e.NewValue;

            this.BrightnessSettingsValueText.Text = convertedValue.ToString() + "%";
            // The toggle state is read back from the controller rather than from the control. The
            // slider value is cast to int, so any fractional part is truncated.
            this.EnergyManagementControllerInstance.SaveBrightnessSetting(convertedValue, BrightnessController.GetCurrentBrightness(), this.EnergyManagementControllerInstance.GetBrightnessCheckedState());

            if (!this.EnergyManagementControllerInstance.IsCharging())
            {
                ModuleEnergyManagement.Brightness.BrightnessController.SetBrightnessLevel(this.EnergyManagementControllerInstance.GetBrightnessLevel());
            }

        }

        private void SmartChargerSettingsValueSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.SmartChargerFeatureToggle.IsChecked == null || this.SmartChargerFeatureToggle.IsChecked == false)
            {
                return;
            }

            int convertedValue = (int)e.NewValue;
            // Converts the slider position back to a charge level, then rounds it down to a
            // multiple of ten. For example, a slider position of 45 gives 0.45 × 40 = 18, plus 60
            // is 78, which CapValue turns into 70.
            int valueToMap = this.MapValue(convertedValue, 0, 100, 60, 100);
            valueToMap = this.CapValue(valueToMap);

            this.SmartChargerSettingsValueText.Text = valueToMap.ToString() + "%";
            // The rounded level is what gets saved, shown and sent, so the stored level is always
            // a multiple of ten after a slider move.
            this.EnergyManagementControllerInstance.SaveSmartChargerSetting(valueToMap, this.EnergyManagementControllerInstance.GetSmartChargerCheckedState());

            ModuleEnergyManagement.SmartCharger.SmartChargerController.SetSmartCharger(valueToMap);
        }

        /// <summary>
        /// Linear rescale from one range to another using float arithmetic. The int cast truncates
        /// toward zero before toMin is added. Values outside the source range extrapolate outside
        /// the target range.
        /// </summary>
        private int MapValue(int value, int fromMin, int fromMax, int toMin, int toMax)
        {
            // Normalize the original value within the range [0, 1] based on its range [fromMin, fromMax]
            float normalizedValue = (float)(value - fromMin) / (fromMax - fromMin);
            // Map the normalized value to the new range [toMin, toMax]
            float mappedValue = normalizedValue * (toMax - toMin);
            // Truncate the mapped value to an integer through casting
            int roundedValue = (int)mappedValue + toMin;
            return roundedValue;
        }
        private int CapValue(int value)
        {
            // Integer division drops the last digit, so 78 becomes 70 and 100 stays 100.
            return (value / 10) * 10;
        }

        private static void StartProcess(string executablePath, string command)
        {
            // UseShellExecute lets the shell resolve the executable name and run the shell:
            // command.
            var psi = new ProcessStartInfo
            {
                FileName = executablePath,
                Arguments = command,
                UseShellExecute = true,
            };
            // Fire and forget: the process is neither awaited nor checked; only its handle is released.
            using var proc = Process.Start(psi);
        }

        static bool IsAppInstalled(string packageFamilyName)
        {
            PackageManager packageManager = new PackageManager();

            // An empty user security id makes PackageManager search the current user's packages.
            // Any match for the family name counts as installed.
            var packages = packageManager.FindPackagesForUser(string.Empty, packageFamilyName);

            return packages.Any();
        }

        private void ShowDialogInfo(string message)
        {
            // Every message from this page uses the same title and a single neutral close button.
            var options = new SmartDialogOptions
            {
                Title = "Gestão de Energia",
                Message = message,
                NeutralButtonText = "Fechar",
                Timeout = 5,
            };

            var smartDialog = new GenericSmartDialogBox(this, options);
            smartDialog.Show(true);
        }
    }
}
