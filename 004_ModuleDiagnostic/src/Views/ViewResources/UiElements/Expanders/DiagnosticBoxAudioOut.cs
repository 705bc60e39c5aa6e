/*
 * Builds and drives the expander panel for an audio-output check: a list of check boxes for
 * choosing output devices, a left/right speaker diagram with blinking indicators and a level bar,
 * and one hidden result row per device. CreateComponent stores the device list and starting volume
 * before handing off to the base class, and SetExpanderContent builds the panel from that stored
 * state. While a test runs, callers push progress, level, indicator, label and per-device results
 * into the panel through the public setters, and can show a yes/no dialog that writes the user's
 * answer into AudioDataShare.OutputDevicesStatus. Check box changes keep
 * AudioDataShare.SelectedOutputDevices in step with the ticked device names. SetFinalStatus reads
 * AudioDataShare once to pick the summary icon and tooltip, and Reset hides the result rows and
 * clears the once-only flags so a new run can repeat the cycle.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;


namespace ModuleDiagnostic.Views.ViewResources.UiElements.Expanders
{
    public class DiagnosticBoxAudioOut : GenericDiagnosticBox
    {
        /// <summary>
        /// Device list the panel is built from; CreateAudioTestContent makes one check box and one
        /// result row per entry, so it must be assigned before the expander content is created.
        /// </summary>
        private List<AudioDeviceInfo.DeviceProperties> OutputDevices = new List<AudioDeviceInfo.DeviceProperties>();
        /// <summary>
        /// Result rows keyed by DeviceName; SetResult looks rows up here, so a name that was not in
        /// OutputDevices when the content was built has no entry.
        /// </summary>
        private readonly Dictionary<string, ResultBorder> ResultsAudio = new Dictionary<string, ResultBorder>();
        private readonly string SpeakerGroupActivatedIconUri = "/ModuleDiagnostic;component/Views/ViewResources/Icons/speaker_group_activated.png";
        private readonly string SpeakerGroupIconUri = "/ModuleDiagnostic;component/Views/ViewResources/Icons/speaker_group.png";
        private readonly string PersonOutlineIconUri = "/ModuleDiagnostic;component/Views/ViewResources/Icons/person_outline.png";
        /// <summary>
        /// Blinking indicator images start Hidden and stay null until the content is built, which
        /// is why the Turn On/Off methods check for null.
        /// </summary>
        private Image LeftAudioAnimation;
        private Image RightAudioAnimation;
        private ProgressBar AudioOutputProgressBar;
        private TextBlock LabelOut;
        private TextBlock CurrentDeviceLabelOut;
        private readonly Expander AudioExpander = new Expander();
        /// <summary>
        /// Makes SetAudioStatus collapse the expanders only the first time the last step is
        /// reached; Reset clears it.
        /// </summary>
        private bool CheckPerformed = false;
        /// <summary>
        /// Tracks whether the ask-result dialog is on screen so Show and Close each act once per
        /// dialog.
        /// </summary>
        private bool IsShowingAskResult = false;
        /// <summary>
        /// Static, so the list is shared by every instance of this class and Enable/Disable affect
        /// all check boxes ever added by any instance.
        /// </summary>
        private static List<CheckBox> CheckBoxes = new List<CheckBox>();
        /// <summary>
        /// Volume scaled to 0-100 for the level bar; stays 0.0 when no starting volume was given.
        /// </summary>
        private double InitialVolume = 0.0;
        /// <summary>
        /// Once true, SetFinalStatus does nothing until Reset clears it.
        /// </summary>
        private bool FinalStatusSet = false;

        /// <summary>
        /// Null until CreateUserDialogAskResult runs and again after CloseUserDialogAskResult.
        /// </summary>
        private GenericSmartDialogBox? UserDialogAskResult;


        /// <summary>
        /// The volume and device list are stored first because the content built for the expander
        /// reads InitialVolume and OutputDevices; the DiagnosticsGrid element is looked up on the
        /// page and kept in MainGrid.
        /// </summary>
        public override void CreateComponent(Page page, StackPanel diagnosticContainer, string name, string displayName, string deviceName, string? description, string icon, List<AudioDeviceInfo.DeviceProperties> outputDevices, float? initialVolume)
        {
            SetInitialVolume(initialVolume);
            OutputDevices = outputDevices;
            MainGrid = (Grid)page.FindName("DiagnosticsGrid");

            base.CreateComponent(page, diagnosticContainer, name, displayName, deviceName, description, icon);
        }

        /// <summary>
        /// Replaces whatever the expander held with the freshly built audio test panel.
        /// </summary>
        public override void SetExpanderContent(Expander expander)
        {
            expander.Content = CreateAudioTestContent();
        }

        /// <summary>
        /// Pulls every argument from the AudioOut object; the starting volume is read by the name
        /// of its first submodule, so GetSubModule must return at least one entry.
        /// </summary>
        public void CreateDiagnosticBox(Page page, StackPanel diagnosticContainer, AudioOut genericDiagnostic)
        {
            CreateComponent(page, diagnosticContainer, GenerateObjName(""), genericDiagnostic.GetName(), genericDiagnostic.GetDisplayName(), genericDiagnostic.GetDescription(),
                            genericDiagnostic.GetIconPath(), genericDiagnostic.GetAudioInfo().OutputDevices, Audio.GetVolume(genericDiagnostic.GetSubModule()[0].GetName()));
        }

        /// <summary>
        /// Lays out the whole panel and, as side effects, fills LabelOut, CurrentDeviceLabelOut,
        /// the two animation images, the level bar, the static check box list and ResultsAudio,
        /// which the public setters later use.
        /// </summary>
        private StackPanel CreateAudioTestContent()
        {
            StackPanel AudioOutStack = new StackPanel
            {
                Name = "TestAudio"
            };

            // This local grid is separate from the MainGrid assigned in CreateComponent; its two
            // star columns split the width 0.8 to 1.2, so the check box list gets 40% and the test
            // diagram 60%.
            Grid MainGrid = new Grid();
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });

            Grid ContainerRight = new Grid() { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(ContainerRight, 1);


            StackPanel PlaceToSetDeviceName = new StackPanel();

            Border BorderPrincipal = new Border
            {
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEFEFE")!),
                VerticalAlignment = VerticalAlignment.Center,
                BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E3E3E3")!),
                BorderThickness = new Thickness(1), // Espessura da borda
                CornerRadius = new CornerRadius(2),
                Margin = new Thickness(20, 10, 5, 0)
            };

            // Text shown until SetOutCurrentDeviceLabel runs; a fixed width of 360 with ellipsis
            // trimming keeps long device names on one line.
            CurrentDeviceLabelOut = new TextBlock
            {
                Style = TextBoxStyle,
                FontFamily = BoldFont,
                FontSize = FontDefaultSize,
                Text = "Esperando dissollelor",
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.NoWrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(10, 10, 10, 10),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Width = 360,

            };

            BorderPrincipal.Child = CurrentDeviceLabelOut;

            PlaceToSetDeviceName.Children.Add(BorderPrincipal);


            // Lower box that ends up holding the status label, speaker diagram and level bar.
            Border BorderAbaixo = new Border
            {
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEFEFE")!),
                VerticalAlignment = VerticalAlignment.Center,
                BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E3E3E3")!),
                BorderThickness = new Thickness(1), // Espessura da borda
                CornerRadius = new CornerRadius(2),
                Margin = new Thickness(20, 10, 5, 10),
            };

            PlaceToSetDeviceName.Children.Add(BorderAbaixo);
            StackPanel PlaceToSetAudioTest = new StackPanel();

            LabelOut = new TextBlock
            {
                Style = TextBoxStyle,
                FontFamily = BoldFont,
                FontSize = FontDefaultSize,
                Text = "Pronto para testar!",
                Margin = new Thickness(0, 15, 0, 5),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Center,
            };

            PlaceToSetAudioTest.Children.Add(LabelOut);

            // Single-cell grid, so the right speaker group, the left speaker group and the head
            // image overlap and are placed only by their alignment and margins.
            Grid AnimaContainer = new Grid();
            PlaceToSetAudioTest.Children.Add(AnimaContainer);

            Grid DirectionRight = new Grid()
            {
                Width = 45,
                Height = 100,
                Margin = new Thickness(0, 0, 30, 30),
                HorizontalAlignment = HorizontalAlignment.Right,
            };

            TextBlock DirectionNameRight = new TextBlock
            {
                Style = TextBoxStyle,
                FontFamily = NormalFont,
                FontSize = FontDefaultSize,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Text = "Direita",
                HorizontalAlignment = HorizontalAlignment.Center,
            };

            DirectionRight.Children.Add(DirectionNameRight);

            // Activated-speaker image drawn on top of the plain speaker icon; FlowDirection
            // RightToLeft mirrors it so it faces the other way from the left one.
            RightAudioAnimation = new Image
            {
                Name = "RightAnimation",
                Source = new BitmapImage(new Uri(SpeakerGroupActivatedIconUri, UriKind.Relative)),
                Width = 50,
                Height = 50,
                Margin = new Thickness(0, 0, 0, 0),
                Effect = new BlurEffect { Radius = 2 },
                Visibility = Visibility.Hidden,
                FlowDirection = FlowDirection.RightToLeft,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            RenderOptions.SetBitmapScalingMode(RightAudioAnimation, BitmapScalingMode.HighQuality);

            // Starts the page's BlinkAnimation storyboard when the image is loaded, so the blink
            // keeps running and TurnOn/Off only change whether it is visible.
            EventTrigger beginBlinkTrigger = new()
            {

                RoutedEvent = FrameworkElement.LoadedEvent
            };

            BeginStoryboard beginningStoryboardRight = new()
            {
                Storyboard = (Storyboard)MainPage.FindResource("BlinkAnimation")
            };
            beginBlinkTrigger.Actions.Add(beginningStoryboardRight);
            RightAudioAnimation.Triggers.Add(beginBlinkTrigger);
            DirectionRight.Children.Add(RightAudioAnimation);

            Image SpeakerIconRight = new Image
            {
                Source = new BitmapImage(new Uri(SpeakerGroupIconUri, UriKind.Relative)),
                Width = 45,
                Height = 45,
                Margin = new Thickness(0, 0, 0, 0),
                FlowDirection = FlowDirection.RightToLeft,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            RenderOptions.SetBitmapScalingMode(SpeakerIconRight, BitmapScalingMode.HighQuality);

            DirectionRight.Children.Add(SpeakerIconRight);
            AnimaContainer.Children.Add(DirectionRight);


            Grid DirectionLeft = new Grid()
            {
                Width = 70,
                Height = 100,
                Margin = new Thickness(30, 0, 0, 30),
                HorizontalAlignment = HorizontalAlignment.Left,
            };

            TextBlock DirectionName = new TextBlock
            {
                Style = TextBoxStyle,
                FontFamily = NormalFont,
                FontSize = FontDefaultSize,
                VerticalAlignment = VerticalAlignment.Top,
                Height = 15,
                Width = 70,
                Text = "Esquerda",
            };

            DirectionLeft.Children.Add(DirectionName);


            LeftAudioAnimation = new Image
            {
                Name = "LeftAnimation",
                Source = new BitmapImage(new Uri(SpeakerGroupActivatedIconUri, UriKind.Relative)),
                Width = 50,
                Height = 50,
                Margin = new Thickness(0, 0, 0, 0),

                Effect = new BlurEffect { Radius = 2 },
                Visibility = Visibility.Hidden,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            RenderOptions.SetBitmapScalingMode(LeftAudioAnimation, BitmapScalingMode.HighQuality);


            BeginStoryboard beginningStoryboardLeft = new()
            {
                Storyboard = (Storyboard)MainPage.FindResource("BlinkAnimation")
            };
            // The same trigger instance, now holding both BeginStoryboard actions, is also
            // attached to the left image.
            beginBlinkTrigger.Actions.Add(beginningStoryboardLeft);
            LeftAudioAnimation.Triggers.Add(beginBlinkTrigger);
            DirectionLeft.Children.Add(LeftAudioAnimation);

            Image SpeakerIconLeft = new Image
            {
                Source = new BitmapImage(new Uri(SpeakerGroupIconUri, UriKind.Relative)),
                Width = 45,
                Height = 45,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            RenderOptions.SetBitmapScalingMode(SpeakerIconLeft, BitmapScalingMode.HighQuality);

            DirectionLeft.Children.Add(SpeakerIconLeft);
            AnimaContainer.Children.Add(DirectionLeft);



            // Head icon sits between the two speaker groups; its 70 top margin pushes it below
            // their labels.
            Image PersonHead = new Image
            {
                Source = new BitmapImage(new Uri(PersonOutlineIconUri, UriKind.Relative)),
                Width = 60,
                Height = 60,
                Stretch = Stretch.Uniform,
                Margin = new Thickness(0, 70, 0, 10),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            RenderOptions.SetBitmapScalingMode(PersonHead, BitmapScalingMode.HighQuality);

            AnimaContainer.Children.Add(PersonHead);

            TextBlock OutputLevelText = new TextBlock
            {
                Style = TextBoxStyle,
                FontFamily = NormalFont,
                FontSize = FontDefaultSize,
                Text = "Nível de saída",
                Margin = new Thickness(0, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Center,
            };

            PlaceToSetAudioTest.Children.Add(OutputLevelText);

            // Starts at InitialVolume, for example 75 for a stored volume of 0.75;
            // SetAudioOutputLevel moves it later.
            AudioOutputProgressBar = new ProgressBar
            {
                Value = InitialVolume,
                Margin = new Thickness(0, 10, 0, 20),
                Width = 150,
                Height = 8,
                Foreground = (Brush)MainPage.FindResource("SolidColorMediumTurquoise"),
            };

            PlaceToSetAudioTest.Children.Add(AudioOutputProgressBar);

            BorderAbaixo.Child = PlaceToSetAudioTest;
            ContainerRight.Children.Add(PlaceToSetDeviceName);
            MainGrid.Children.Add(ContainerRight);

            // No column is set on this panel, so it lands in column 0 beside the diagram.
            StackPanel ContainerCheckBoxes = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(10, 10, 0, 10),
            };


            TextBlock OptionsNameText = new TextBlock
            {
                Style = TextBoxStyle,
                FontFamily = NormalFont,
                FontSize = FontDefaultSize,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Dissollelors a serem testados:",
            };


            Grid.SetColumn(OptionsNameText, 0);
            ContainerCheckBoxes.Children.Add(OptionsNameText);

            Border BorderSec = new Border()
            {
                Style = (Style)MainPage.FindResource("FullSectionModuleBorderStyle"),
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 5, 5, 10),
            };

            StackPanel CheckBoxCollection = new StackPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(10, 5, 10, 5),
            };

            // Fills the list and registers each check box; default devices are ticked during this
            // call.
            AddCheckBoxOptions(OutputDevices, CheckBoxCollection, "out");
            BorderSec.Child = CheckBoxCollection;

            ContainerCheckBoxes.Children.Add(BorderSec);
            MainGrid.Children.Add(ContainerCheckBoxes);

            AudioOutStack.Children.Add(MainGrid);

            // One collapsed result row per device is appended below the grid in list order; a
            // repeated DeviceName would make Dictionary.Add throw.
            foreach (var device in OutputDevices)
            {
                ResultBorder resultBorder = new ResultBorder(MainPage, device.DeviceName);
                AudioOutStack.Children.Add(resultBorder.GetBorder());
                ResultsAudio.Add(device.DeviceName, resultBorder);
            }

            return AudioOutStack;
        }


        /// <summary>
        /// With an empty list only a message is shown and no check box is registered; otherwise
        /// each device gets a check box whose content is a TextBlock holding the device name, which
        /// the Checked and Unchecked handlers read back.
        /// </summary>
        private void AddCheckBoxOptions(List<AudioDeviceInfo.DeviceProperties> devices, StackPanel audioOptionsSpot, string outIn)
        {
            if (devices.Count == 0)
            {
                TextBlock noDevicesText = new TextBlock
                {
                    Style = TextBoxStyle,
                    Text = "Não há devices disponíveis",
                    FontSize = FontDefaultSize,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    FontFamily = NormalFont,
                    Margin = new Thickness(10, 0, 10, 0),
                };
                audioOptionsSpot.Children.Add(noDevicesText);
            }
            else
            {
                foreach (var device in devices)
                {
                    // Width 210 with ellipsis trims long names, and the tooltip below carries the
                    // full name.
                    TextBlock deviceNameText = new TextBlock
                    {
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        TextWrapping = TextWrapping.NoWrap,
                        Text = device.DeviceName,
                        Width = 210
                    };

                    Style checkBoxStyle = (Style)MainPage.FindResource("DefaultCheckBoxStyle");

                    CheckBox newCheckBox = new CheckBox
                    {
                        Style = checkBoxStyle,
                        Content = deviceNameText,
                        FontSize = FontDefaultSize,
                        ToolTip = CreateToolTip(device.DeviceName),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        FontFamily = NormalFont,
                        Margin = new Thickness(10, 0, 10, 0),
                    };

                    //controlar o ToolTip
                    ToolTipService.SetShowOnDisabled(newCheckBox, true);

                    // Handlers are attached before IsChecked is set, so ticking a default device
                    // fires OutCheckBoxChecked and puts it into SelectedOutputDevices.
                    newCheckBox.Checked += OutCheckBoxChecked;
                    newCheckBox.Unchecked += OutCheckBoxUnchecked;

                    //adiciona o checkBox na lista de checkBoxes
                    CheckBoxes.Add(newCheckBox);

                    if (device.IsDefault)
                    {
                        newCheckBox.IsChecked = true;
                    }

                    audioOptionsSpot.Children.Add(newCheckBox);
                }
            }
        }

        /// <summary>
        /// Hides the base member of the same name and acts on the static list, so every check box
        /// from every instance is enabled.
        /// </summary>
        public new static void EnableControlCheckBoxes()
        {
            foreach (CheckBox checkBox in CheckBoxes)
            {
                checkBox.IsEnabled = true;
            }
        }

        /// <summary>
        /// Disables every registered check box; with ShowOnDisabled set, their tooltips still
        /// appear.
        /// </summary>
        public new static void DisableControlCheckBoxes()
        {
            foreach (CheckBox checkBox in CheckBoxes)
            {
                checkBox.IsEnabled = false;
            }
        }

        /// <summary>
        /// Shows progress as "CurrentStep/TotalSteps" and a percentage; for TotalSteps 4 and
        /// CurrentStep 2 the panel is expanded, the text reads "2/4" and the bar shows 50.
        /// </summary>
        public void SetAudioStatus(int TotalSteps, int CurrentStep)
        {
            // Keeps the panel open while steps remain; on the last step it is left as is here and
            // may be collapsed below.
            if (TotalSteps != CurrentStep)
            {
                CurrentUiObject.IsExpanded = true;
            }

            if (ProgressMarkTracking != null)
            {
                // This text and the zero bar value set below are both replaced further down in the
                // same call, so only the final ratio is left when the method returns.
                ProgressMarkTracking.Text = "0/" + TotalSteps.ToString();
            }

            if (ProgressBarTracking != null && ProgressBarAnimation != null)
            {
                ProgressBarAnimation.Visibility = Visibility.Visible;
                ProgressBarTracking.Visibility = Visibility.Visible;
                ProgressBarTracking.Value = 0 / TotalSteps * 100;
            }

            if (ProgressMarkTracking != null)
            {
                ProgressMarkTracking.Text = CurrentStep.ToString() + "/" + TotalSteps.ToString();
                // On the first call where CurrentStep equals TotalSteps, both this element and the
                // audio expander collapse; later calls with the same values leave them alone until
                // Reset.
                if (CurrentStep == TotalSteps && !CheckPerformed)
                {
                    GetThisElement().IsExpanded = false;
                    GetAudioExpanderElement().IsExpanded = false;
                    CheckPerformed = true;
                }
            }

            if (ProgressBarTracking != null)
            {
                // Float division gives the fraction; for 3 of 4 steps the bar becomes 75.
                ProgressBarTracking.Value = (float)CurrentStep / (float)TotalSteps * 100;
            }
        }

        /// <summary>
        /// Runs once per test cycle; if any of the three UI elements is null nothing is shown, yet
        /// the flag is still set, so later calls do nothing until Reset.
        /// </summary>
        public void SetFinalStatus()
        {
            if (!FinalStatusSet)
            {
                if (FinalExpanderStatus is not null && ProgressBarAnimation is not null && ProgressBarTracking is not null)
                {
                    // True when at least one device status is true; GetValueOrDefault turns a
                    // missing answer into false.
                    bool allPassed = AudioDataShare.OutputDevicesStatus.Any(p => p.Value.GetValueOrDefault() == true);
                    bool notSelected = AudioDataShare.SelectedOutputDevices.Count == 0;
                    bool deviceIsDisconnected = AudioDataShare.AudioDeviceDisconnected;
                    bool testInterrupted = AudioDataShare.AudioTestInterrupted;

                    // Icon order: any passing device gives the check icon; otherwise an
                    // interrupted run, no selection or a disconnected device gives the warning
                    // icon; anything else gives the negative icon.
                    BitmapImage image = GetImageSource(
                        allPassed ? CheckCircleIcon :
                        testInterrupted ? WarningIcon :
                        notSelected ? WarningIcon :
                        deviceIsDisconnected ? WarningIcon :
                        NegativeIcon
                    );

                    // Tooltip order differs from the icon order: disconnection is reported first,
                    // then no selection, then interruption; with none of these the tooltip is
                    // cleared.
                    if (deviceIsDisconnected)
                    {
                        FinalExpanderStatus.ToolTip = CreateToolTip("O dissollelor foi desconectado.");
                        ToolTipService.SetInitialShowDelay(FinalExpanderStatus, 10);
                    }
                    else if (notSelected)
                    {
                        FinalExpanderStatus.ToolTip = CreateToolTip("Nenhum dissollelor foi selecionado");
                        ToolTipService.SetInitialShowDelay(FinalExpanderStatus, 10);
                    }
                    else if (testInterrupted)
                    {
                        FinalExpanderStatus.ToolTip = CreateToolTip("O diagnóstico foi interrompido. Algumas verificações podem não ter sido concluídas.");
                        ToolTipService.SetInitialShowDelay(FinalExpanderStatus, 10);
                    }
                    else
                    {
                        FinalExpanderStatus.ToolTip = null;
                    }

                    FinalExpanderStatus.Source = image;
                    FinalExpanderStatus.Visibility = Visibility.Visible;
                    ProgressBarAnimation.Visibility = Visibility.Hidden;
                    ProgressBarTracking.Visibility = Visibility.Hidden;
                    // The icon fades in with a slide over 500 ms after the progress widgets are
                    // hidden.
                    Wpf.Ui.Animations.TransitionAnimationProvider.ApplyTransition(FinalExpanderStatus, Wpf.Ui.Animations.Transition.FadeInWithSlide, 500);
                }

                FinalStatusSet = true;
            }

        }

        /// <summary>
        /// Adds the name stored in the check box's TextBlock content to the shared selection.
        /// </summary>
        private void OutCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            TextBlock textBlock = (TextBlock)checkBox.Content;
            AudioDataShare.SelectedOutputDevices.Add(textBlock.Text);

        }

        /// <summary>
        /// Removes that same name from the shared selection when the box is unticked.
        /// </summary>
        private void OutCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            TextBlock textBlock = (TextBlock)checkBox.Content;
            AudioDataShare.SelectedOutputDevices.Remove(textBlock.Text);
        }


        /// <summary>
        /// Scales a 0-1 volume to the bar's 0-100 range, e.g. 0.42 becomes 42; null leaves the
        /// current value.
        /// </summary>
        private void SetInitialVolume(float? initialVolume)
        {
            if (initialVolume != null)
            {
                InitialVolume = initialVolume * 100 ?? 0.0;
            }
        }

        /// <summary>
        /// Scales and truncates toward zero, e.g. 0.456 becomes 45; nothing happens when level is
        /// null or the bar is not built yet.
        /// </summary>
        public void SetAudioOutputLevel(float? level)
        {
            if (level != null && AudioOutputProgressBar != null)
            {
                AudioOutputProgressBar.Value = (int)(level * 100);
            }
        }

        /// <summary>
        /// Shows the left blinking indicator; safe to call before the content exists because of the
        /// null check.
        /// </summary>
        public void TurnOnLeftAudioAnimation()
        {
            if (LeftAudioAnimation != null)
            {
                LeftAudioAnimation.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides the left indicator again.
        /// </summary>
        public void TurnOffLeftAudioAnimation()
        {
            if (LeftAudioAnimation != null)
            {
                LeftAudioAnimation.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows the right blinking indicator.
        /// </summary>
        public void TurnOnRightAudioAnimation()
        {
            if (RightAudioAnimation != null)
            {
                RightAudioAnimation.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides the right indicator again.
        /// </summary>
        public void TurnOffRightAudioAnimation()
        {
            if (RightAudioAnimation != null)
            {
                RightAudioAnimation.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when device has no result row. A row is filled only while it
        /// is collapsed, so the first result per device after build or Reset is shown and later
        /// ones are ignored until Reset.
        /// </summary>
        public void SetResult(string device, DiagnosticResult.ResultCodes result, List<string> resultMessage)
        {
            Border AudioBorder = ResultsAudio[device].GetBorder();
            if (AudioBorder.Visibility == Visibility.Collapsed)
            {
                // Dispatcher.Invoke runs the update on the page's UI thread and waits for it, so
                // this can be called from a worker thread.
                MainPage.Dispatcher.Invoke(() =>
                {
                    AudioBorder.Visibility = Visibility.Visible;
                    ResultsAudio[device].SetResult(result, resultMessage);
                    // Grows the row from 0 to 40 over half a second as it appears.
                    DoubleAnimation heightAnimation = new DoubleAnimation
                    {
                        From = 0,
                        To = 40,
                        Duration = new Duration(TimeSpan.FromSeconds(0.5))
                    };
                    AudioBorder.BeginAnimation(Border.HeightProperty, heightAnimation);

                });
            }
        }

        /// <summary>
        /// Collapsing every row re-arms SetResult, and clearing both flags re-arms the expander
        /// collapse and the final status for the next run; shared audio data is reset as well.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            foreach (var resultBorder in ResultsAudio.Values)
            {
                resultBorder.GetBorder().Visibility = Visibility.Collapsed;
            }

            CheckPerformed = false;
            FinalStatusSet = false;
            AudioDataShare.Reset();
        }

        /// <summary>
        /// Replaces the status line above the speaker diagram, which starts as "Pronto para
        /// testar!".
        /// </summary>
        public void SetMessageAudioSession(string name)
        {
            if (LabelOut is not null)
            {
                LabelOut.Text = name;
            }
        }


        /// <summary>
        /// Returns the Expander created with this object, which SetAudioStatus collapses on the
        /// last step.
        /// </summary>
        public Expander GetAudioExpanderElement()
        {
            return AudioExpander;
        }

        /// <summary>
        /// Shows the device under test in the upper box.
        /// </summary>
        public void SetOutCurrentDeviceLabel(string name)
        {
            CurrentDeviceLabelOut.Text = name;
        }

        /// <summary>
        /// Puts back the text the label had when the panel was built.
        /// </summary>
        public void ResetOutCurrentDeviceLabel()
        {
            CurrentDeviceLabelOut.Text = "Esperando dissollelor";
        }

        /// <summary>
        /// Only the first call after creation shows the dialog; the flag blocks repeats until the
        /// dialog is closed.
        /// </summary>
        public void ShowUserDialogAskResult()
        {
            if (!IsShowingAskResult)
            {
                UserDialogAskResult?.Show(true);
                IsShowingAskResult = true;
            }
        }

        /// <summary>
        /// Dismisses and drops the dialog, so a later show needs a new CreateUserDialogAskResult
        /// first.
        /// </summary>
        public void CloseUserDialogAskResult()
        {
            if (IsShowingAskResult)
            {
                UserDialogAskResult?.Dismiss(true);
                IsShowingAskResult = false;
                UserDialogAskResult = null; // Reset the dialog
            }
        }

        /// <summary>
        /// Any dialog still on screen is dismissed before the new one is built; the new dialog is
        /// only created here and appears when ShowUserDialogAskResult is called.
        /// </summary>
        public void CreateUserDialogAskResult(Page page, string deviceName)
        {
            if (IsShowingAskResult)
            {
                IsShowingAskResult = false; // Reset the flag to allow creating a new dialog
                UserDialogAskResult?.Dismiss(true);
                UserDialogAskResult = null; // Reset the dialog
            }

            // The buttons write true or false into OutputDevicesStatus under deviceName, which
            // SetFinalStatus later reads; Timeout is passed through to the dialog as 30.
            var options = new GenericSmartDialogBox.SmartDialogOptions
            {
                Title = "Confirme se ouviu o som",
                Message = $"O som do dissollelor {deviceName} foi reproduzido corretamente?",
                PrimaryButtonText = "Sim",
                SecondaryButtonText = "Não",
                PrimaryButtonAction = (s, e) =>
                {
                    AudioDataShare.OutputDevicesStatus[deviceName] = true;
                },
                SecondaryButtonAction = (s, e) =>
                {
                    AudioDataShare.OutputDevicesStatus[deviceName] = false;
                },
                Timeout = 30
            };

            UserDialogAskResult = new GenericSmartDialogBox(page, options);
        }

        /// <summary>
        /// Represents the border which will contain the final result for the audio tests
        /// </summary>
        private class ResultBorder
        {
            /// <summary>
            /// Represents the Main Border of the Result
            /// </summary>
            private readonly Border MainBorder;
            /// <summary>
            /// Represents the final result of the Border
            /// </summary>
            private readonly Image FinalResult;
            /// <summary>
            /// Represents the main page
            /// </summary>
            public Page MainPage { get; set; }
            /// <summary>
            /// Represents the normal font of the UI
            /// </summary>
            protected FontFamily NormalFont;
            /// <summary>
            /// Initializes the ResultBorder
            /// </summary>
            public ResultBorder(Page MainPage, string deviceName)
            {
                // Every style and the font are looked up on this page, so it must hold those
                // resources.
                this.MainPage = MainPage;
                MainBorder = new Border()
                {
                    Style = (Style)MainPage.FindResource("InternalSectionModuleBorderStyle"),
                };

                NormalFont = (FontFamily)MainPage.FindResource("Montserrat");

                // Three columns: the device name in an auto column, a star spacer, and an auto
                // column where the progress bar and result icon share the same cell.
                Grid mainGrid = new Grid();
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                TextBlock textBlock = new TextBlock
                {
                    Style = (Style)MainPage.FindResource("InternalSectionModuleTextStyle"),
                    FontFamily = new FontFamily("Montserrat"),
                    FontSize = 14,
                    FontWeight = FontWeights.Normal,
                    Foreground = Brushes.Black,
                    Text = deviceName
                };
                mainGrid.Children.Add(textBlock);

                ProgressBar audioTestResultProgressBar = new ProgressBar
                {
                    Name = "AudioProgressBar",
                    IsIndeterminate = true,
                    Style = (Style)MainPage.FindResource("InternalSectionModuleProgressBarStyle"),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };

                Grid.SetColumn(audioTestResultProgressBar, 2);
                mainGrid.Children.Add(audioTestResultProgressBar);

                // Starts visible with the check icon and sits in the same cell as the
                // indeterminate progress bar.
                FinalResult = new Image
                {
                    Name = "resultDoneIcon",
                    Source = new BitmapImage(new Uri("/ModuleDiagnostic;component/Views/ViewResources/Icons/check_circle.png", UriKind.Relative)),
                    Style = (Style)MainPage.FindResource("InternalSectionModuleIconStyle"),
                    Visibility = Visibility.Visible,
                };
                Grid.SetColumn(FinalResult, 2);
                mainGrid.Children.Add(FinalResult);

                MainBorder.Child = mainGrid;
                // Rows start collapsed; the outer SetResult shows each one when its result
                // arrives.
                MainBorder.Visibility = Visibility.Collapsed;
            }

            public Border GetBorder()
            {
                return MainBorder;
            }

            /// <summary>
            /// DIAG_OK shows the check icon with no tooltip, DIAG_WARNING and DIAG_ERROR show the
            /// warning or negative icon with the messages as a tooltip, and any other code leaves
            /// the icon and tooltip as they were.
            /// </summary>
            public void SetResult(DiagnosticResult.ResultCodes result, List<string> resultMessage)
            {
                string resultMessagestring = string.Join(
    Environment.NewLine,
    resultMessage
);

                if (result == DiagnosticResult.ResultCodes.DIAG_OK)
                {
                    FinalResult.Source = SetImageSource(CheckCircleIcon);
                    FinalResult.ToolTip = null;
                }

                if (result == DiagnosticResult.ResultCodes.DIAG_WARNING)
                {
                    SetTooltip(FinalResult, resultMessage, WarningIcon);
                }

                if (result == DiagnosticResult.ResultCodes.DIAG_ERROR)
                {
                    SetTooltip(FinalResult, resultMessage, NegativeIcon);
                }

                FinalResult.Visibility = Visibility.Visible;

            }

            /// <summary>
            /// Builds a bitmap from a relative or absolute URI string between BeginInit and
            /// EndInit.
            /// </summary>
            public static BitmapImage SetImageSource(string uri)
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(uri, UriKind.RelativeOrAbsolute);
                bitmapImage.EndInit();
                return bitmapImage;
            }

            /// <summary>
            /// Tooltip opens to the left of the icon, 3 units up, wrapping text at 400 wide.
            /// </summary>
            private ToolTip CreateToolTip(string name)
            {
                ToolTip toolTip = new ToolTip
                {
                    Style = (Style)MainPage.FindResource("ToolTipStyle"),
                    Placement = System.Windows.Controls.Primitives.PlacementMode.Left,
                    VerticalOffset = -3,
                    MaxWidth = 400
                };
                toolTip.Content = new TextBlock { Text = name, TextWrapping = TextWrapping.Wrap, FontFamily = NormalFont, FontSize = 13 };
                return toolTip;
            }

            /// <summary>
            /// Messages are joined one per line into a single tooltip, e.g. two messages give two
            /// lines.
            /// </summary>
            private void SetTooltip(Image finalResult, List<string> resultMessages, string sourceIcon)
            {
                string resultMessagestring = string.Join(
                    Environment.NewLine,
                    resultMessages
                );
                ToolTip toolTip = CreateToolTip(resultMessagestring);
                finalResult.Source = SetImageSource(sourceIcon);
                finalResult.ToolTip = toolTip;
                // Closes the tooltip as soon as the pointer leaves the icon; each call attaches
                // another such handler.
                finalResult.MouseLeave += (sender, e) => FinalResultMouseLeave(toolTip);
                // A 10 ms delay makes the tooltip appear almost at once on hover.
                ToolTipService.SetInitialShowDelay(finalResult, 10);
            }

            /// <summary>
            /// Forces the given tooltip shut.
            /// </summary>
            private void FinalResultMouseLeave(ToolTip toolTip)
            {
                toolTip.IsOpen = false;
            }
        }
    }
}
