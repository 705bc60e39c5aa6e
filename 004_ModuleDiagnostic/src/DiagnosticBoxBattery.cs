/*
 * Builds and drives the battery section of the diagnostics page: a host expander holding two inner
 * expanders, one listing the battery's current readings and one showing stress-test progress with
 * a result row. CreateDiagnosticBox passes the battery's metadata to CreateComponent, which stores
 * the battery data and creates the control holders before handing off to the base box.
 * SetExpanderContent then assembles the two inner expanders from those holders. While a test runs,
 * UpdateProgressUI copies shared progress and charge values into the bars, and
 * UpdateBatteryTestVisibility reveals or hides them. SetResult ends a run by showing the result
 * row and the header status icon, and Reset hides both again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ModuleDiagnostic.Views;
using Wpf.Ui.Animations;
using static DiagnosticResult;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Extends GenericDiagnosticBox, whose members MainPage, MainGrid, FinalExpanderStatus,
    /// ProgressBarAnimation, ProgressBarTracking and CurrentUiObject are read and written here.
    /// Several methods check the header elements among them for null before touching them.
    /// </summary>
    public class DiagnosticBoxBattery : GenericDiagnosticBox
    {
        /// <summary>
        /// Created once per box and reused each time the layout is built; this one holds the list
        /// of battery readings.
        /// </summary>
        private readonly Expander BatteryStatusExpander = new Expander();
        /// <summary>
        /// Holds the stress-test rows and the result border; UpdateBatteryTestVisibility can open
        /// it.
        /// </summary>
        private readonly Expander BatteryStressTestExpander = new Expander();
        private readonly Expander BatteryStressTestCompleteExpander = new Expander();

        private ProgressBar BatteryTestProgressBar = null!;
        private TextBlock LableBatteryFastTest = null!;
        private TextBlock LableBatteryCompleteTest = null!;
        private TextBlock CurrentBatteryLable = null!;
        /// <summary>
        /// Result row under the stress-test bars. It is assigned only by
        /// CreateBatteryStressTestContent, so SetResult needs that method to have run first, while
        /// Reset tolerates it being null.
        /// </summary>
        private ResultBorder ResultsBattery = null!;
        /// <summary>
        /// Relative pack URIs into the module's own resources, turned into header images by
        /// SetInternalExpanderHeader.
        /// </summary>
        private readonly string BatteryStatusIcon = "/ModuleDiagnostic;component/Views/ViewResources/Icons/battery_status.png";
        private readonly string BatteryStressTestIcon = "/ModuleDiagnostic;component/Views/ViewResources/Icons/battery_stress_test.png";

        /// <summary>
        /// Source of every value in the readings list and of the actual-charge bar; set in
        /// CreateComponent.
        /// </summary>
        private BatteryDeviceInfo BatteryInfo = null!;

        /// <summary>
        /// Holds the fifteen reading labels; created fresh in CreateComponent.
        /// </summary>
        private BatteryStatusInfo BatteryStatus = null!;

        /// <summary>
        /// Holds the nine controls of the stress-test rows, laid out once in
        /// CreateBatteryStressTestContent and refreshed by UpdateProgressUI.
        /// </summary>
        private BatteryTestUIElements BatteryTestUI = null!;

        private bool CheckPerformed = false;

        private static List<CheckBox> CheckBoxes = [];
        /// <summary>
        /// Takes the battery data in addition to the generic box arguments. The holders and the
        /// battery data are assigned before the base call because the content builders throw or
        /// return early on null holders, and the readings need BatteryInfo. If the base builds
        /// content during the call, assigning them afterwards would leave the expanders empty.
        /// </summary>
        public override void CreateComponent(Page page, StackPanel diagnosticContainer, string name, string displayName, string deviceName, string description, string icon, BatteryDeviceInfo batteryInfo)
        {
            BatteryStatus = new BatteryStatusInfo();
            BatteryTestUI = new BatteryTestUIElements();

            BatteryInfo = batteryInfo;

            // FindName returns the element registered under that name in the page, or null if
            // there is none; the cast fails if the element found is not a Grid.
            MainGrid = (Grid)page.FindName("DiagnosticsGrid");
            base.CreateComponent(page, diagnosticContainer, name, displayName, deviceName, description, icon);
        }

        /// <summary>
        /// Runs the base reset, then hides the header status icon and the result row so that a new
        /// run starts without the previous outcome showing.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            // Both exist only after the header and the stress-test content have been built, so a
            // reset before that stops after the base reset.
            if (FinalExpanderStatus == null || ResultsBattery == null) return;

            FinalExpanderStatus.Visibility = Visibility.Hidden;
            ResultsBattery.GetBorder().Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Places the readings expander above the stress-test expander in a new panel, which
        /// replaces whatever content the host expander had.
        /// </summary>
        public override void SetExpanderContent(Expander expander)
        {
            StackPanel StackContent = new StackPanel();

            StackContent.Children.Add(BatteryStatusUIExpander());
            StackContent.Children.Add(BatteryStressTestUIExpander());

            expander.Content = StackContent;
        }

        /// <summary>
        /// Sets the header and fills the readings content on every call, so the readings are
        /// refreshed from BatteryInfo each time.
        /// </summary>
        private Expander BatteryStatusUIExpander()
        {
            SetInternalExpanderHeader(BatteryStatusExpander, "Status da Bateria", "Verificação dos valores atuais da bateria", BatteryStatusIcon);

            CreateBatteryStatusContent(BatteryStatusExpander);

            return BatteryStatusExpander;
        }

        /// <summary>
        /// Sets the header and rebuilds the stress-test rows and result border, which also replaces
        /// ResultsBattery with a new instance.
        /// </summary>
        private Expander BatteryStressTestUIExpander()
        {
            SetInternalExpanderHeader(BatteryStressTestExpander, "Teste de Stress de Bateria", "Realiza teste de stress de bateria", BatteryStressTestIcon);

            CreateBatteryStressTestContent(BatteryStressTestExpander);

            return BatteryStressTestExpander;
        }

        /// <summary>
        /// Reads the name, display name, description, icon path and battery data from the Battery
        /// object and forwards them, together with a name from GenerateObjName, to CreateComponent.
        /// </summary>
        public void CreateDiagnosticBox(Page page, StackPanel diagnosticContainer, Battery genericDiagnostic)
        {
            CreateComponent(page, diagnosticContainer, GenerateObjName(""), genericDiagnostic.GetName(), genericDiagnostic.GetDisplayName(), genericDiagnostic.GetDescription(), genericDiagnostic.GetIconPath(), genericDiagnostic.GetBatteryDeviceInfo());
        }



        /// <summary>
        /// Builds a header from an icon and two text lines and sets it on the expander. It also
        /// stretches the expander horizontally and sets NaN width and height, which WPF treats as
        /// automatic sizing.
        /// </summary>
        private void SetInternalExpanderHeader(Expander expander, string name, string sub, string icon)
        {
            // The name comes from DiagnosticName alone, so both inner expanders receive the same
            // value.
            expander.Name = DiagnosticName + "Expander";
            expander.HorizontalAlignment = HorizontalAlignment.Stretch;
            expander.Margin = new Thickness(20, 10, 20, 0);
            expander.Width = Double.NaN;
            expander.Height = Double.NaN;

            Border border = new Border();
            Grid grid = new Grid
            {
                Margin = new Thickness(0),
                Width = Double.NaN
            };
            // Two star rows split the height 7:6. The columns are a fixed 60 for the icon, a star
            // column for the text, a fixed 40, and two auto columns that stay zero-width because
            // nothing is placed in them.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(7, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });

            // The style is looked up in MainPage's resources; FindResource throws if the key is
            // missing.
            Image HeaderIcon = new Image
            {
                Source = new BitmapImage(new Uri(icon, UriKind.Relative)),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Height = 24,
                Width = 24,
                Margin = new Thickness(12, 7, 0, 0),
                Style = (Style)MainPage.FindResource("ExpanderIconHeader")
            };
            // No column is set, so the icon sits in column 0 and spans both rows.
            Grid.SetRowSpan(HeaderIcon, 2);
            grid.Children.Add(HeaderIcon);

            StackPanel HeaderNames = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Left
            };
            Grid.SetColumn(HeaderNames, 1);
            Grid.SetRowSpan(HeaderNames, 2);

            // Bold title above the subtitle in the normal font, both at FontDefaultSize.
            TextBlock LabelName = new TextBlock
            {
                Text = name,
                FontSize = FontDefaultSize,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 5),
                FontFamily = BoldFont
            };
            TextBlock LabelSub = new TextBlock
            {
                Text = sub,
                FontSize = FontDefaultSize,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 0),
                FontFamily = NormalFont
            };

            HeaderNames.Children.Add(LabelName);
            HeaderNames.Children.Add(LabelSub);

            grid.Children.Add(HeaderNames);

            border.Child = grid;
            expander.Header = border;
        }

        /// <summary>
        /// Refreshes the reading labels from BatteryInfo and stacks them under the expander in a
        /// fixed order.
        /// </summary>
        private void CreateBatteryStatusContent(Expander expander)
        {
            try
            {
                // Any exception, including this one, is caught at the end of the method, so the
                // expander's content is left unchanged.
                if (BatteryStatus == null)
                {
                    throw new Exception("BatteryStatus is null");
                }
                // Fills the labels before they are attached. If BatteryInfo is null, they keep
                // their English placeholder text.
                UpdateBatteryStatusInfo();

                StackPanel StackContent = new StackPanel();

                StackPanel BatteryStatusinfo = new StackPanel();
                // The order of these adds is the display order, from top to bottom.
                BatteryStatusinfo.Children.Add(BatteryStatus.BatteryNameLabel);
                BatteryStatusinfo.Children.Add(BatteryStatus.ManufactureNameLabel);
                BatteryStatusinfo.Children.Add(BatteryStatus.SerialNumberLabel);
                BatteryStatusinfo.Children.Add(BatteryStatus.PowerStateLabel);
                BatteryStatusinfo.Children.Add(BatteryStatus.FullChargedCapacityLabel);
                BatteryStatusinfo.Children.Add(BatteryStatus.CurrentCapacityValueLabel);
                BatteryStatusinfo.Children.Add(BatteryStatus.CurrentCapacityInPercentageValueLabel);
                BatteryStatusinfo.Children.Add(BatteryStatus.DesignedCapacityLabel);
                BatteryStatusinfo.Children.Add(BatteryStatus.BatteryHealthLabel);
                BatteryStatusinfo.Children.Add(BatteryStatus.VoltageLabel);
                BatteryStatusinfo.Children.Add(BatteryStatus.ChargeRateLabel);
                BatteryStatusinfo.Children.Add(BatteryStatus.DischargeRateLabel);
                BatteryStatusinfo.Children.Add(BatteryStatus.ChargeDischargeCyclesLabel);
                BatteryStatusinfo.Children.Add(BatteryStatus.RemainingBatteryTimeLabel);
                BatteryStatusinfo.Children.Add(BatteryStatus.RemainingTimeChargingLabel);

                StackContent.Children.Add(BatteryStatusinfo);

                expander.Content = StackContent;
            }
            catch { }
        }

        /// <summary>
        /// Builds three labelled rows (test progress, expected charge and actual charge). Each row
        /// is a bold title over a horizontal strip holding a percentage text and a thin bar,
        /// followed by a separator. The result border comes after the rows, and the rows are hidden
        /// until a test starts.
        /// </summary>
        private void CreateBatteryStressTestContent(Expander expander)
        {
            // Without the holder nothing is built, and ResultsBattery stays as it was.
            if (BatteryTestUI == null) return;
            StackPanel StackContent = new StackPanel();

            Grid batteryTestContainerGrid = new Grid
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            Grid.SetColumn(batteryTestContainerGrid, 1);

            Grid batteryTestGrid = new Grid();
            batteryTestGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.2, GridUnitType.Star) });

            StackPanel containerTest = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Left,
            };

            // The margins, widths and heights repeat across all three rows so that titles,
            // percentages and bars line up.
            BatteryTestUI.TestProgressLabel.Text = "Progresso do teste";
            BatteryTestUI.TestProgressLabel.VerticalAlignment = VerticalAlignment.Center;
            BatteryTestUI.TestProgressLabel.HorizontalAlignment = HorizontalAlignment.Left;
            BatteryTestUI.TestProgressLabel.Margin = new Thickness(60, 0, 10, 0);
            BatteryTestUI.TestProgressLabel.FontFamily = BoldFont;

            StackPanel testProgressRow = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
            };
            BatteryTestUI.TestProgressBar.Margin = new Thickness(5, 10, 0, 5);
            BatteryTestUI.TestProgressBar.Width = 150;
            BatteryTestUI.TestProgressBar.Height = 8;
            BatteryTestUI.TestProgressBar.Value = 0;
            // Each bar gets its own colour. The percentage text starts empty and is filled in by
            // UpdateProgressUI.
            BatteryTestUI.TestProgressBar.Foreground = new BrushConverter().ConvertFromString("#49C5B1") as Brush;

            BatteryTestUI.TestProgressPercentageLabel.Text = "";
            BatteryTestUI.TestProgressPercentageLabel.VerticalAlignment = VerticalAlignment.Center;
            BatteryTestUI.TestProgressPercentageLabel.HorizontalAlignment = HorizontalAlignment.Left;
            BatteryTestUI.TestProgressPercentageLabel.Margin = new Thickness(60, 0, 10, 0);
            BatteryTestUI.TestProgressPercentageLabel.Width = 50;


            // The percentage text is added before the bar, so it shows to the bar's left.
            testProgressRow.Children.Add(BatteryTestUI.TestProgressPercentageLabel);
            testProgressRow.Children.Add(BatteryTestUI.TestProgressBar);

            containerTest.Children.Add(BatteryTestUI.TestProgressLabel);
            containerTest.Children.Add(testProgressRow);
            containerTest.Children.Add(new Separator());


            BatteryTestUI.ExpectedBatteryChargeLabel.Text = "Carga esperada da bateria";
            BatteryTestUI.ExpectedBatteryChargeLabel.VerticalAlignment = VerticalAlignment.Center;
            BatteryTestUI.ExpectedBatteryChargeLabel.HorizontalAlignment = HorizontalAlignment.Left;
            BatteryTestUI.ExpectedBatteryChargeLabel.Margin = new Thickness(60, 0, 10, 0);
            BatteryTestUI.ExpectedBatteryChargeLabel.FontFamily = BoldFont;

            StackPanel expectedChargeRow = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
            };
            BatteryTestUI.ExpectedBatteryChargeProgressBar.Margin = new Thickness(5, 10, 0, 5);
            BatteryTestUI.ExpectedBatteryChargeProgressBar.Width = 150;
            BatteryTestUI.ExpectedBatteryChargeProgressBar.Height = 8;
            BatteryTestUI.ExpectedBatteryChargeProgressBar.Value = 0;
            BatteryTestUI.ExpectedBatteryChargeProgressBar.Foreground = new BrushConverter().ConvertFromString("#41E750") as Brush;

            BatteryTestUI.ExpectedBatteryChargePercentageLabel.Text = "";
            BatteryTestUI.ExpectedBatteryChargePercentageLabel.VerticalAlignment = VerticalAlignment.Center;
            BatteryTestUI.ExpectedBatteryChargePercentageLabel.HorizontalAlignment = HorizontalAlignment.Left;
            BatteryTestUI.ExpectedBatteryChargePercentageLabel.Margin = new Thickness(60, 0, 10, 0);
            BatteryTestUI.ExpectedBatteryChargePercentageLabel.Width = 50;

            expectedChargeRow.Children.Add(BatteryTestUI.ExpectedBatteryChargePercentageLabel);
            expectedChargeRow.Children.Add(BatteryTestUI.ExpectedBatteryChargeProgressBar);

            containerTest.Children.Add(BatteryTestUI.ExpectedBatteryChargeLabel);
            containerTest.Children.Add(expectedChargeRow);
            containerTest.Children.Add(new Separator());

            BatteryTestUI.CurrentBatteryChargeLabel.Text = "Carga real da bateria";
            BatteryTestUI.CurrentBatteryChargeLabel.VerticalAlignment = VerticalAlignment.Center;
            BatteryTestUI.CurrentBatteryChargeLabel.HorizontalAlignment = HorizontalAlignment.Left;
            BatteryTestUI.CurrentBatteryChargeLabel.Margin = new Thickness(60, 0, 10, 0);
            BatteryTestUI.CurrentBatteryChargeLabel.FontFamily = BoldFont;

            StackPanel currentChargeRow = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
            };
            BatteryTestUI.CurrentBatteryChargeProgressBar.Margin = new Thickness(5, 10, 0, 5);
            BatteryTestUI.CurrentBatteryChargeProgressBar.Width = 150;
            BatteryTestUI.CurrentBatteryChargeProgressBar.Height = 8;
            BatteryTestUI.CurrentBatteryChargeProgressBar.Value = 0;
            BatteryTestUI.CurrentBatteryChargeProgressBar.Foreground = new BrushConverter().ConvertFromString("#F47575") as Brush;

            BatteryTestUI.CurrentBatteryChargePercentageLabel.Text = "";
            BatteryTestUI.CurrentBatteryChargePercentageLabel.VerticalAlignment = VerticalAlignment.Center;
            BatteryTestUI.CurrentBatteryChargePercentageLabel.HorizontalAlignment = HorizontalAlignment.Left;
            BatteryTestUI.CurrentBatteryChargePercentageLabel.Margin = new Thickness(60, 0, 10, 0);
            BatteryTestUI.CurrentBatteryChargePercentageLabel.Width = 50;

            currentChargeRow.Children.Add(BatteryTestUI.CurrentBatteryChargePercentageLabel);
            currentChargeRow.Children.Add(BatteryTestUI.CurrentBatteryChargeProgressBar);

            containerTest.Children.Add(BatteryTestUI.CurrentBatteryChargeLabel);
            containerTest.Children.Add(currentChargeRow);
            containerTest.Children.Add(new Separator());

            batteryTestContainerGrid.Children.Add(containerTest);

            batteryTestGrid.Children.Add(batteryTestContainerGrid);
            StackContent.Children.Add(batteryTestGrid);

            // The caption passed here is the text shown in the result row.
            ResultBorder resultBorder = new ResultBorder(MainPage, "Bateria");

            StackContent.Children.Add(resultBorder.GetBorder());
            // Kept for SetResult and Reset.
            ResultsBattery = resultBorder;
            expander.Content = StackContent;

            // The rows start hidden; the result border already hides itself in its constructor.
            UpdateBatteryTestVisibility(Visibility.Hidden);
        }

        /// <summary>
        /// Shows the outcome on the box header. It picks an icon from the result code and, for
        /// anything other than DIAG_OK, attaches the messages as a tooltip. It then swaps the
        /// header progress indicators for the icon and fades the icon in.
        /// </summary>
        public void SetFinalStatus(ResultCodes resultCode, List<string> resultMessages)
        {
            string ImageToDisplay = "";
            // DIAG_ERROR, DIAG_UNKNOWN and DIAG_NOTSUPPORTED share the negative icon. Any code not
            // listed falls back to the check icon, the same as DIAG_OK.
            switch (resultCode)
            {
                case ResultCodes.DIAG_OK:
                    ImageToDisplay = CheckCircleIcon;
                    break;
                case ResultCodes.DIAG_WARNING:
                    ImageToDisplay = WarningIcon;
                    break;
                case ResultCodes.DIAG_ERROR:
                case ResultCodes.DIAG_UNKNOWN:
                case ResultCodes.DIAG_NOTSUPPORTED:
                    ImageToDisplay = NegativeIcon;
                    break;
                default:
                    ImageToDisplay = CheckCircleIcon;
                    break;
            }
            // Without the header elements there is nothing to update, so the chosen icon is not
            // applied.
            if (FinalExpanderStatus == null || ProgressBarAnimation == null || ProgressBarTracking == null)
            {
                return;
            }
            else
            {
                if (resultCode != ResultCodes.DIAG_OK)
                {
                    // The messages are joined one per line, so a list of two warnings becomes a
                    // two-line tooltip that opens 10 milliseconds after hover.
                    string Messages = string.Join(Environment.NewLine, resultMessages);
                    FinalExpanderStatus.ToolTip = CreateToolTip(Messages);
                    ToolTipService.SetInitialShowDelay(FinalExpanderStatus, 10);
                }

                FinalExpanderStatus.Source = GetImageSource(ImageToDisplay);
                FinalExpanderStatus.Visibility = Visibility.Visible;

                // Hides the header progress indicators that UpdateProgressUI made visible during
                // the run.
                ProgressBarAnimation.Visibility = Visibility.Hidden;
                ProgressBarTracking.Visibility = Visibility.Hidden;

                // The returned value is discarded; the fade-in with slide runs over a duration of
                // 500.
                _ = TransitionAnimationProvider.ApplyTransition(FinalExpanderStatus, Wpf.Ui.Animations.Transition.FadeInWithSlide, 500);
            }
        }

        /// <summary>
        /// Reports a finished test. It shows the result row with its icon and tooltip and animates
        /// the row's height from 0 to 40 over half a second. It then updates the header through
        /// SetFinalStatus.
        /// </summary>
        public void SetResult(ResultCodes result, List<string> resultMessages)
        {
            Border resultBorder = ResultsBattery.GetBorder();
            // Dispatcher.Invoke runs the block synchronously on the page's UI thread, so the
            // caller waits until the row has been updated.
            MainPage.Dispatcher.Invoke(() =>
            {
                resultBorder.Visibility = Visibility.Visible;
                ResultsBattery.SetResult(result, resultMessages);

                DoubleAnimation animation = new DoubleAnimation
                {
                    From = 0,
                    To = 40,
                    Duration = new Duration(TimeSpan.FromSeconds(0.5))
                };

                // Once finished, the animation holds Height at 40 and overrides any locally set
                // Height until the animation is removed.
                resultBorder.BeginAnimation(FrameworkElement.HeightProperty, animation);
            });

            // Runs after Invoke has returned, outside the dispatcher block.
            SetFinalStatus(result, resultMessages);
        }

        /// <summary>
        /// Rewrites each reading label as a bold Portuguese caption followed by the value from
        /// BatteryInfo.BatteryProperties. It then shows either the charging pair of rows or the
        /// discharging pair.
        /// </summary>
        public void UpdateBatteryStatusInfo()
        {
            // If either source is missing, the labels keep their current text.
            if (BatteryStatus == null || BatteryInfo == null) return;
            PrintLabel(BatteryStatus.BatteryNameLabel, "Nome da bateria: ", BatteryInfo.BatteryProperties.BatteryName);
            PrintLabel(BatteryStatus.ManufactureNameLabel, "Nome do fabricante: ", BatteryInfo.BatteryProperties.ManufactureName);
            PrintLabel(BatteryStatus.SerialNumberLabel, "Número de série: ", BatteryInfo.BatteryProperties.SerialNumber);
            PrintLabel(BatteryStatus.PowerStateLabel, "Estado de energia: ", BatteryInfo.BatteryProperties.PowerState);
            PrintLabel(BatteryStatus.FullChargedCapacityLabel, "Capacidade totalmente carregada: ", BatteryInfo.BatteryProperties.FullChargedCapacity.ToString());
            PrintLabel(BatteryStatus.CurrentCapacityValueLabel, "Valor da capacidade atual: ", BatteryInfo.BatteryProperties.RemainingCapacity.ToString());
            // Percentage and health values get a suffix. For example, a health of 87 prints as "87
            // %" with a space, while a current capacity of 87 prints as "87%".
            PrintLabel(BatteryStatus.CurrentCapacityInPercentageValueLabel, "Capacidade atual (em %): ", (BatteryInfo.BatteryProperties.CurrentCapacityInPercentageValue.ToString() + "%"));
            PrintLabel(BatteryStatus.DesignedCapacityLabel, "Capacidade projetada: ", BatteryInfo.BatteryProperties.DesignedCapacity.ToString());
            PrintLabel(BatteryStatus.BatteryHealthLabel, "Saúde da bateria: ", (BatteryInfo.BatteryProperties.BatteryHealth.ToString() + " %"));
            PrintLabel(BatteryStatus.VoltageLabel, "Voltagem: ", BatteryInfo.BatteryProperties.Voltage.ToString());
            PrintLabel(BatteryStatus.ChargeRateLabel, "Taxa de carga: ", BatteryInfo.BatteryProperties.ChargeRate.ToString());
            PrintLabel(BatteryStatus.DischargeRateLabel, "Taxa de descarga: ", BatteryInfo.BatteryProperties.DischargeRate.ToString());
            PrintLabel(BatteryStatus.ChargeDischargeCyclesLabel, "Número de ciclos de carga/descarga: ", BatteryInfo.BatteryProperties.ChargeDischargeCycles.ToString());
            PrintLabel(BatteryStatus.RemainingBatteryTimeLabel, "Tempo restante da bateria para a atividade atual (Estimado): ", BatteryInfo.BatteryProperties.RemainingBatteryTime);
            PrintLabel(BatteryStatus.RemainingTimeChargingLabel, "Tempo restante para carregar a bateria (Estimado): ", BatteryInfo.BatteryProperties.RemainingTimeCharging);

            // A positive ChargeRate counts as charging: the charge-rate and time-to-charge rows
            // show and the discharge pair hides. A rate of 0 or less shows the discharge rate and
            // remaining time instead. Hidden keeps the rows' space, so the list does not change
            // height.
            if (BatteryInfo.BatteryProperties.ChargeRate > 0)
            {
                BatteryStatus.ChargeRateLabel.Visibility = Visibility.Visible;
                BatteryStatus.RemainingTimeChargingLabel.Visibility = Visibility.Visible;

                BatteryStatus.DischargeRateLabel.Visibility = Visibility.Hidden;
                BatteryStatus.RemainingBatteryTimeLabel.Visibility = Visibility.Hidden;
            }
            else
            {
                BatteryStatus.ChargeRateLabel.Visibility = Visibility.Hidden;
                BatteryStatus.RemainingTimeChargingLabel.Visibility = Visibility.Hidden;

                BatteryStatus.DischargeRateLabel.Visibility = Visibility.Visible;
                BatteryStatus.RemainingBatteryTimeLabel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Assigning Text clears the label's existing inlines, so repeated calls replace the text
        /// rather than append to it. For example, the prefix "Voltagem: " and the value "12"
        /// produce a bold "Voltagem: " followed by a normal "12" and a line break, which leaves an
        /// empty line below each reading in the stacked list.
        /// </summary>
        private void PrintLabel(TextBlock label, string inlineText1, string inlineText2)
        {
            label.Text = "";

            label.Inlines.Add(new Run(inlineText1)
            {
                FontWeight = FontWeights.Bold
            });

            label.Inlines.Add(new Run(inlineText2 + "\n")
            {
                FontWeight = FontWeights.Normal
            });
        }

        /// <summary>
        /// Copies the current test state into the stress-test rows. Progress comes from
        /// BatteryDataShare.BatteryStressTestProgress, actual charge from this box's BatteryInfo,
        /// and expected charge from BatteryDataShare.BatteryInfo. The progress is also mirrored
        /// into the header tracking bar.
        /// </summary>
        public void UpdateProgressUI()
        {
            if (BatteryTestUI == null || BatteryInfo == null) return;

            // The bars keep the ProgressBar default range of 0 to 100, so a progress of 37 fills
            // 37 percent of the bar and the text reads "37%".
            BatteryTestUI.TestProgressBar.Value = BatteryDataShare.BatteryStressTestProgress;
            BatteryTestUI.TestProgressPercentageLabel.Text = BatteryDataShare.BatteryStressTestProgress.ToString() + "%";

            BatteryTestUI.CurrentBatteryChargeProgressBar.Value = BatteryInfo.BatteryProperties.CurrentCapacityInPercentageValue;
            BatteryTestUI.CurrentBatteryChargePercentageLabel.Text = (BatteryInfo.BatteryProperties.CurrentCapacityInPercentageValue.ToString() + "%");

            // The text is read back from the bar, whose Value WPF clamps to its range. An expected
            // 104.5 therefore shows as "100.00%", and 73.456 shows as "73.46%".
            BatteryTestUI.ExpectedBatteryChargeProgressBar.Value = BatteryDataShare.BatteryInfo.GetExpectedCapacityByDischargeInPercentage();
            BatteryTestUI.ExpectedBatteryChargePercentageLabel.Text = BatteryTestUI.ExpectedBatteryChargeProgressBar.Value.ToString("F2") + "%";

            // Each call makes both header indicators visible and moves the tracking bar to the
            // same progress; SetFinalStatus hides them again.
            if (ProgressBarTracking != null && ProgressBarAnimation != null)
            {
                ProgressBarAnimation.Visibility = Visibility.Visible;
                ProgressBarTracking.Visibility = Visibility.Visible;
                ProgressBarTracking.Value = BatteryDataShare.BatteryStressTestProgress;
            }
        }

        /// <summary>
        /// Forces the progress row to full whatever the shared progress holds; the charge rows and
        /// the header bar are left as they are.
        /// </summary>
        public void SetTestCompletionUIToFinished()
        {
            BatteryTestUI.TestProgressBar.Value = 100;
            BatteryTestUI.TestProgressPercentageLabel.Text = "100%";
        }

        /// <summary>
        /// Shows or hides all nine stress-test controls together. With updateExpander true, the
        /// box's own expander and the stress-test expander are opened; false leaves their expansion
        /// state as it is rather than closing them.
        /// </summary>
        public void UpdateBatteryTestVisibility(Visibility visibility, bool updateExpander = false)
        {
            if (BatteryTestUI == null) return;

            if (updateExpander)
            {
                // updateExpander is true here, so both expanders are set to expanded.
                CurrentUiObject.IsExpanded = updateExpander;
                BatteryStressTestExpander.IsExpanded = updateExpander;
            }

            BatteryTestUI.TestProgressBar.Visibility = visibility;
            BatteryTestUI.TestProgressLabel.Visibility = visibility;
            BatteryTestUI.TestProgressPercentageLabel.Visibility = visibility;

            BatteryTestUI.ExpectedBatteryChargeProgressBar.Visibility = visibility;
            BatteryTestUI.ExpectedBatteryChargeLabel.Visibility = visibility;
            BatteryTestUI.ExpectedBatteryChargePercentageLabel.Visibility = visibility;

            BatteryTestUI.CurrentBatteryChargeProgressBar.Visibility = visibility;
            BatteryTestUI.CurrentBatteryChargeLabel.Visibility = visibility;
            BatteryTestUI.CurrentBatteryChargePercentageLabel.Visibility = visibility;
        }

        /// <summary>
        /// A result row: a styled border holding a caption, an indeterminate progress bar and a
        /// result icon. It starts hidden, and once shown, its icon and tooltip follow SetResult.
        /// </summary>
        private class ResultBorder
        {
            private readonly Border MainBorder;
            public Page MainPage { get; set; }
            private readonly Image FinalResult;

            protected FontFamily NormalFont = null!;

            public ResultBorder(Page MainPage, string deviceName)
            {
                this.MainPage = MainPage;

                // Create the main Border
                MainBorder = new Border()
                {
                    Style = (Style)MainPage.FindResource("InternalSectionModuleBorderStyle")
                };

                // Font used by the tooltips this row creates.
                NormalFont = (FontFamily)MainPage.FindResource("Montserrat");

                // Create the inner Grid
                Grid innerGrid = new Grid();
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

                // Create the inner TextBlock
                TextBlock innerTextBlock = new TextBlock
                {
                    Style = (Style)MainPage.FindResource("InternalSectionModuleTextStyle"),
                    FontFamily = new FontFamily("Montserrat"),
                    FontSize = 14,
                    FontWeight = FontWeights.Normal,
                    Foreground = Brushes.Black,
                    Text = deviceName
                };

                innerGrid.Children.Add(innerTextBlock);

                ProgressBar BatteryProgressBar = new ProgressBar
                {
                    Name = "BatteryProgressBar",
                    IsIndeterminate = true,
                    Style = (Style)MainPage.FindResource("InternalSectionModuleProgressBarStyle"),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };

                // The bar and FinalResult share column 2, so they overlap. The icon is added later
                // and therefore draws on top of the bar.
                Grid.SetColumn(BatteryProgressBar, 2);
                innerGrid.Children.Add(BatteryProgressBar);

                FinalResult = new Image
                {
                    Name = "resultDoneIcon",
                    Source = new BitmapImage(new Uri("/ModuleDiagnostic;component/Views/ViewResources/Icons/check_circle.png", UriKind.Relative)),
                    Style = (Style)MainPage.FindResource("InternalSectionModuleIconStyle")
                };
                // Starts visible with the check icon, though the row itself is hidden.
                FinalResult.Visibility = Visibility.Visible;
                Grid.SetColumn(FinalResult, 2);
                innerGrid.Children.Add(FinalResult);

                MainBorder.Child = innerGrid;
                // Stays hidden until the owning box's SetResult shows it.
                MainBorder.Visibility = Visibility.Hidden;
            }

            public Border GetBorder()
            {
                return MainBorder;
            }

            /// <summary>
            /// DIAG_OK sets the check icon and removes any tooltip. DIAG_WARNING and DIAG_ERROR set
            /// the matching icon with the messages as a tooltip. Any other code keeps whichever
            /// icon and tooltip were already there.
            /// </summary>
            public void SetResult(ResultCodes result, List<string> resultMessage)
            {
                string Messages = string.Join(Environment.NewLine, resultMessage);
                if (result == ResultCodes.DIAG_OK)
                {
                    FinalResult.Source = GetImageSource(CheckCircleIcon);
                    FinalResult.ToolTip = null;
                }
                if (result == ResultCodes.DIAG_WARNING)
                {
                    SetTooltip(FinalResult, resultMessage, WarningIcon);
                }
                if (result == ResultCodes.DIAG_ERROR)
                {
                    SetTooltip(FinalResult, resultMessage, NegativeIcon);
                }
                FinalResult.Visibility = Visibility.Visible;
            }
            /// <summary>
            /// Builds a styled tooltip that opens to the right of its target, raised by 3, with
            /// text wrapping past a width of 400.
            /// </summary>
            private ToolTip CreateToolTip(string name)
            {
                ToolTip toolTip = new ToolTip()
                {
                    Style = (Style)MainPage.FindResource("ToolTipStyle"),
                    Placement = System.Windows.Controls.Primitives.PlacementMode.Right,
                    VerticalOffset = -3,
                    MaxWidth = 400
                };
                toolTip.Content = new TextBlock()
                {
                    Text = name,
                    TextWrapping = TextWrapping.Wrap,
                    FontFamily = NormalFont,
                    FontSize = 13
                };
                return toolTip;
            }
            /// <summary>
            /// Shows the given icon and puts the messages, one per line, in a tooltip that opens 10
            /// milliseconds after the pointer arrives.
            /// </summary>
            private void SetTooltip(Image finalResult, List<string> resultMessages, string sourceIcon)
            {
                string Messages = string.Join(Environment.NewLine, resultMessages);
                ToolTip toolTip = CreateToolTip(Messages);

                finalResult.Source = GetImageSource(sourceIcon);

                finalResult.ToolTip = toolTip;

                // One handler per icon, whatever the number of calls: it closes the tooltip the
                // icon holds when the pointer leaves.
                finalResult.MouseLeave -= FinalResultMouseLeave;
                finalResult.MouseLeave += FinalResultMouseLeave;

                ToolTipService.SetInitialShowDelay(finalResult, 10);
            }

            /// <summary>
            /// Closes the icon's tooltip when the pointer leaves, provided the tooltip is a ToolTip
            /// object.
            /// </summary>
            private void FinalResultMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
            {
                if (((Image)sender).ToolTip is ToolTip toolTip)
                    toolTip.IsOpen = false;
            }
        }

        /// <summary>
        /// Fifteen reading labels. Field initializers run per object, so each instance owns
        /// separate TextBlocks. The English starting text is replaced by PrintLabel once
        /// UpdateBatteryStatusInfo runs with data present.
        /// </summary>
        private class BatteryStatusInfo
        {
            public TextBlock BatteryNameLabel = new TextBlock()
            {
                Text = "Battery Name: ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            };
            public TextBlock ManufactureNameLabel = new TextBlock()
            {
                Text = "Manufacture Name: ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            };
            public TextBlock SerialNumberLabel = new TextBlock()
            {
                Text = "Serial Number: ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            };
            public TextBlock PowerStateLabel = new TextBlock()
            {
                Text = "Power State: ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            };
            public TextBlock FullChargedCapacityLabel = new TextBlock()
            {
                Text = "Full Charged Capacity: ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            };
            public TextBlock CurrentCapacityValueLabel = new TextBlock()
            {
                Text = "Current Capacity Value: ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            }; 
            public TextBlock CurrentCapacityInPercentageValueLabel = new TextBlock()
            {
                Text = "Current Capacity (in %): ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            };                
            public TextBlock DesignedCapacityLabel = new TextBlock()
            {
                Text = "Designed Capacity: ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            };
            public TextBlock BatteryHealthLabel = new TextBlock()
            {
                Text = "Battery Health: ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            };
            public TextBlock VoltageLabel = new TextBlock()
            {
                Text = "Voltage: ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            };            
            public TextBlock ChargeRateLabel = new TextBlock()
            {
                Text = "Charge Rate: ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            };            
            public TextBlock DischargeRateLabel = new TextBlock()
            {
                Text = "Discharge Rate: ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            };            
            public TextBlock ChargeDischargeCyclesLabel = new TextBlock()
            {
                Text = "Charge Discharge Cycles: ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            };            
            public TextBlock RemainingBatteryTimeLabel = new TextBlock()
            {
                Text = "Remaining battery time for the current activity (Estimated) ",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            };          
            public TextBlock RemainingTimeChargingLabel = new TextBlock()
            {
                Text = "Remaining time for charging the battery (Estimated)",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(60, 0, 10, 0)
            };
        }

        /// <summary>
        /// Controls of the three stress-test rows. CreateBatteryStressTestContent sets their layout
        /// and colours, UpdateProgressUI and SetTestCompletionUIToFinished set their values, and
        /// UpdateBatteryTestVisibility sets their visibility.
        /// </summary>
        private class BatteryTestUIElements
        {
            public TextBlock TestProgressLabel = new TextBlock();
            public ProgressBar TestProgressBar = new ProgressBar();
            public TextBlock TestProgressPercentageLabel = new TextBlock();

            public TextBlock ExpectedBatteryChargeLabel = new TextBlock();
            public ProgressBar ExpectedBatteryChargeProgressBar = new ProgressBar();
            public TextBlock ExpectedBatteryChargePercentageLabel = new TextBlock();
            public TextBlock CurrentBatteryChargeLabel = new TextBlock();
            public ProgressBar CurrentBatteryChargeProgressBar = new ProgressBar();
            public TextBlock CurrentBatteryChargePercentageLabel = new TextBlock();
        }
    }
}
