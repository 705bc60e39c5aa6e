/*
 * Builds and drives the microphone section of a diagnostics page: an expander whose content holds
 * one check box per audio input device, a status panel with a blinking mic icon and an input-level
 * bar, and one hidden result row per device. Ticking or unticking a box edits
 * AudioDataShare.SelectedInputDevices, and the answer dialog writes into
 * AudioDataShare.InputDevicesStatus. SetFinalStatus later reads that shared state to pick the
 * summary icon and tooltip. The labels, bar and result rows exist only once SetExpanderContent has
 * built the content, so callers create the component before using the setters. Reset clears the
 * per-run flags, hides the result rows and resets AudioDataShare.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Wpf.Ui.Animations;

namespace ModuleDiagnostic.Views.ViewResources.UiElements.Expanders;

public class DiagnosticBoxAudioIn : GenericDiagnosticBox
{
    /// <summary>
    /// Devices given to CreateComponent; this one list produces both the check boxes and the result
    /// rows, in the same order.
    /// </summary>
    private List<AudioDeviceInfo.DeviceProperties> InputDevices = [];
    /// <summary>
    /// One result row per device, keyed by device name. Dictionary.Add throws on a repeated key, so
    /// names in InputDevices must be unique, and SetResult must be called with one of these names.
    /// </summary>
    private readonly Dictionary<string, ResultBorder> ResultsMic = [];

    // Icons
    private readonly string VoiceIconUri = "/ModuleDiagnostic;component/Views/ViewResources/Icons/keyboard_voice.png";
    private readonly string VoiceActivatedIconUri = "/ModuleDiagnostic;component/Views/ViewResources/Icons/keyboard_voice_activated.png";
    /// <summary>
    /// Static, so all instances share it: every check box any instance creates is added here, and
    /// the static Enable/Disable methods switch all of them together.
    /// </summary>
    private static List<CheckBox> CheckBoxes = [];

    // Elements
    private Image MicAnimation;
    /// <summary>
    /// Input-level bar; with the WPF default Maximum of 100 it takes levels scaled from the 0–1
    /// range to 0–100.
    /// </summary>
    private ProgressBar AudioOutputProgressBar;
    /// <summary>
    /// Status text under the mic icon, replaced by SetMessageMicSession.
    /// </summary>
    private TextBlock LabelIn;
    /// <summary>
    /// Shows the device under test; ResetInCurrentDeviceLabel puts the waiting text back.
    /// </summary>
    private TextBlock CurrentDeviceLabelIn;

    // Others
    private readonly Expander MicExpander = new Expander();
    /// <summary>
    /// Lets SetAudioStatus collapse the expanders only the first time the last step is reached in a
    /// run; Reset clears it.
    /// </summary>
    private bool CheckPerformed = false;
    /// <summary>
    /// Keeps NotifyUserMicPhoneTest and CloseMicNotification from showing or dismissing the
    /// notification twice in a row.
    /// </summary>
    private bool IsShowingInfoBar = false;
    /// <summary>
    /// Same guard for the answer dialog, used by ShowUserDialogAskResult, CloseUserDialogAskResult
    /// and CreateUserDialogAskResult.
    /// </summary>
    private bool IsShowingAskResult = false;
    /// <summary>
    /// Starting level already scaled to 0–100 by SetInitialVolume; it becomes the bar's first
    /// value.
    /// </summary>
    private double InitialVolume = 0;
    /// <summary>
    /// Makes SetFinalStatus act only once per run; Reset clears it.
    /// </summary>
    private bool FinalStatusSet = false;

    #region UserDialog
    /// <summary>
    /// Built once in CreateComponent and reused for every notification.
    /// </summary>
    private GenericSmartDialogBox UserDialogNotification;
    /// <summary>
    /// Rebuilt for each device by CreateUserDialogAskResult and set to null by
    /// CloseUserDialogAskResult, so a new one has to be created before the next show.
    /// </summary>
    private GenericSmartDialogBox UserDialogAskResult;
    #endregion

    /// <summary>
    /// Volume and device list are stored before the base call, because CreateMicrophoneTestContent
    /// reads InitialVolume and InputDevices when the expander content is built. The notification
    /// dialog is also made here, once per component.
    /// </summary>
    public override void CreateComponent(Page page, StackPanel diagnosticContainer, string name, string displayName, string deviceName, string description, string icon, List<AudioDeviceInfo.DeviceProperties> inputDevices, float? initialVolume)
    {
        SetInitialVolume(initialVolume);
        InputDevices = inputDevices;
        MainGrid = (Grid)page.FindName("DiagnosticsGrid");

        CreateUserDialogNotification(page);

        base.CreateComponent(page, diagnosticContainer, name, displayName, deviceName, description, icon);
    }

    /// <summary>
    /// Replaces any expander content with the microphone test layout.
    /// </summary>
    public override void SetExpanderContent(Expander expander)
    {
        expander.Content = CreateMicrophoneTestContent();
    }

    /// <summary>
    /// Gathers the values from the AudioIn diagnostic; the starting volume comes from its first
    /// submodule, so GetSubModule must return at least one entry or the index throws.
    /// </summary>
    public void CreateDiagnosticBox(Page page, StackPanel diagnosticContainer, AudioIn genericDiagnostic)
    {
        CreateComponent(page, diagnosticContainer, GenerateObjName(""),
            genericDiagnostic.GetName(),
            genericDiagnostic.GetDisplayName(),
            genericDiagnostic.GetDescription(),
            genericDiagnostic.GetIconPath(),
            genericDiagnostic.GetAudioInfo().InputDevices,
            Audio.GetVolume(genericDiagnostic.GetSubModule()[0].GetName()));
    }

    /// <summary>
    /// Builds the two-column test area (device list on the left, device label and status panel on
    /// the right) followed by one hidden result row per device. It also stores LabelIn,
    /// CurrentDeviceLabelIn, MicAnimation and AudioOutputProgressBar, which the public setters use
    /// later.
    /// </summary>
    private StackPanel CreateMicrophoneTestContent()
    {
        StackPanel _micTestContent = new StackPanel();

        Grid _micContentLayout = new Grid() { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(_micContentLayout, 1);

        Grid _ExpanderContent = new Grid();

        // Star widths 0.8 and 1.2 split the width 40% / 60% between the device list and the status
        // panels.
        _ExpanderContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
        _ExpanderContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });

        Border ExpanderInBorder = new Border()
        {
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEFEFE")),
            VerticalAlignment = VerticalAlignment.Center,
            BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E3E3E3")),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(2),
            Margin = new Thickness(20, 10, 5, 10)
        };

        StackPanel RightPanel = new StackPanel();

        // RightPanel goes in the wider second column.
        Grid.SetColumn(RightPanel, 1);

        Border ExpanderOutBorder = new Border()
        {
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEFEFE")),
            VerticalAlignment = VerticalAlignment.Center,
            BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E3E3E3")),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(2),
            Margin = new Thickness(20, 10, 5, 0)
        };

        CurrentDeviceLabelIn = new TextBlock()
        {
            Style = TextBoxStyle,
            FontFamily = BoldFont,
            FontSize = FontDefaultSize,
            Text = "Esperando dissollelor",
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0, 10, 0, 10),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Width = 360
        };

        ExpanderOutBorder.Child = CurrentDeviceLabelIn;

        RightPanel.Children.Add(ExpanderOutBorder);
        // Order matters: the current-device label sits above the status box.
        RightPanel.Children.Add(ExpanderInBorder);

        StackPanel statusSpot = new StackPanel();

        Grid microphoneArea = new Grid();

        statusSpot.Children.Add(microphoneArea);

        // Overlay shown only while recording; it starts Hidden and TurnOnMicAnimation /
        // TurnOffMicAnimation toggle it.
        Image MicAnimation = new Image
        {
            Source = new BitmapImage(new Uri(VoiceActivatedIconUri, UriKind.Relative)),
            Width = 55,
            Height = 55,
            Stretch = Stretch.Fill,
            Margin = new Thickness(0, 0, 0, 10),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Visibility = Visibility.Hidden
        };

        // The local shadows the field, so it is copied here; without this the toggle methods would
        // see null and do nothing.
        this.MicAnimation = MicAnimation;

        RenderOptions.SetBitmapScalingMode(MicAnimation, BitmapScalingMode.Fant);

        // Aplicando desfoque
        MicAnimation.Effect = new BlurEffect { Radius = 2 };

        // The BlinkAnimation storyboard from the page resources starts once the image loads and
        // keeps running while hidden, so Visibility alone decides whether the blink is seen.
        EventTrigger blinkTrigger = new EventTrigger(FrameworkElement.LoadedEvent);
        BeginStoryboard blinkStoryboard = new BeginStoryboard { Storyboard = (Storyboard)MainPage.FindResource("BlinkAnimation") };
        blinkTrigger.Actions.Add(blinkStoryboard);
        MicAnimation.Triggers.Add(blinkTrigger);

        // Added before MicIcon, so both share the grid cell and the 50 px icon is drawn over the
        // 55 px animation.
        microphoneArea.Children.Add(MicAnimation);

        Image MicIcon = new Image
        {
            Source = new BitmapImage(new Uri(VoiceIconUri, UriKind.Relative)),
            Width = 50,
            Height = 50,
            Stretch = Stretch.Fill,
            Margin = new Thickness(0, 10, 0, 20),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };

        RenderOptions.SetBitmapScalingMode(MicIcon, BitmapScalingMode.Fant);

        microphoneArea.Children.Add(MicIcon);

        LabelIn = new TextBlock()
        {
            Style = TextBoxStyle,
            FontFamily = BoldFont,
            FontSize = FontDefaultSize,
            Text = "Pronto para teste!",
            Margin = new Thickness(0, 0, 0, 25),
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center
        };

        statusSpot.Children.Add(LabelIn);

        TextBlock currentLevelLabel = new TextBlock()
        {
            Style = TextBoxStyle,
            FontFamily = NormalFont,
            FontSize = FontDefaultSize,
            Text = "Nível de entrada",
            Margin = new Thickness(0, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center
        };

        statusSpot.Children.Add(currentLevelLabel);

        // Starts at InitialVolume; an initial volume of 0.35 shows as 35 of 100.
        AudioOutputProgressBar = new ProgressBar
        {
            Margin = new Thickness(0, 10, 0, 20),
            Width = 150,
            Height = 8,
            Value = InitialVolume,
            Foreground = (Brush)MainPage.FindResource("SolidColorMediumTurquoise")
        };

        statusSpot.Children.Add(AudioOutputProgressBar);

        ExpanderInBorder.Child = statusSpot;

        // RightPanel and _micContentLayout were put in column 1; leftPanel, added below with no
        // column set, lands in column 0.
        _ExpanderContent.Children.Add(RightPanel);
        _ExpanderContent.Children.Add(_micContentLayout);

        StackPanel leftPanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(10, 10, 0, 10)
        };

        TextBlock pendingTestsLabel = new TextBlock
        {
            Style = TextBoxStyle,
            FontFamily = NormalFont,
            FontSize = FontDefaultSize,
            HorizontalAlignment = HorizontalAlignment.Left,
            Text = "Dissollelors a serem testados:",
            Margin = new Thickness(0, 0, 0, 0)
        };

        Grid.SetColumn(pendingTestsLabel, 0);

        leftPanel.Children.Add(pendingTestsLabel);

        Border SpotForAudioDevices = new Border()
        {
            Style = (Style)MainPage.FindResource("FullSectionModuleBorderStyle"),
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 5, 5, 10)
        };

        StackPanel audioOptionsSpot = new StackPanel()
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(10, 5, 10, 5)
        };

        // Fills the left box with one check box per device, or with a notice when the list is
        // empty.
        AddCheckBoxOptions(InputDevices, audioOptionsSpot);

        SpotForAudioDevices.Child = audioOptionsSpot;

        leftPanel.Children.Add(SpotForAudioDevices);

        _ExpanderContent.Children.Add(leftPanel);

        _micTestContent.Children.Add(_ExpanderContent);

        // Result rows follow the layout grid in device order; each stays collapsed until SetResult
        // shows it.
        foreach (var inputDevice in InputDevices)
        {
            var resultMic = new ResultBorder(MainPage, inputDevice.DeviceName);
            _micTestContent.Children.Add(resultMic.GetBorder());
            ResultsMic.Add(inputDevice.DeviceName, resultMic);
        }

        return _micTestContent;
    }


    /// <summary>
    /// Adds a check box per device to audioOptionsSpot and registers it in the shared CheckBoxes
    /// list. Devices marked IsDefault start ticked, which also puts them in SelectedInputDevices.
    /// </summary>
    private void AddCheckBoxOptions(List<AudioDeviceInfo.DeviceProperties> devices, StackPanel audioOptionsSpot)
    {
        // With no devices, only a text notice is added and no check box exists, so nothing gets
        // selected.
        if (devices.Count == 0)
        {
            TextBlock noDevicesTextBlock = new TextBlock
            {
                Style = TextBoxStyle,
                Text = "Não há devices disponíveis",
                FontSize = FontDefaultSize,
                HorizontalAlignment = HorizontalAlignment.Left,
                FontFamily = NormalFont,
                Margin = new Thickness(10, 0, 10, 0)
            };
            audioOptionsSpot.Children.Add(noDevicesTextBlock);
        }
        else
        {
            foreach (var device in devices)
            {
                // The name is cut to 210 px with an ellipsis and the full name goes in the
                // tooltip. The Checked/Unchecked handlers read this TextBlock's Text back as the
                // device name, so Content must stay this TextBlock.
                TextBlock DeviceNameBox = new TextBlock
                {
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    TextWrapping = TextWrapping.NoWrap,
                    Text = device.DeviceName,
                    Width = 210
                };

                Style checkBoxStyle = (Style)MainPage.FindResource("DefaultCheckBoxStyle");

                CheckBox checkBox = new CheckBox
                {
                    Style = checkBoxStyle,
                    Content = DeviceNameBox,
                    FontSize = FontDefaultSize,
                    ToolTip = CreateToolTip(device.DeviceName),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    FontFamily = NormalFont,
                    Margin = new Thickness(10, 0, 10, 0)
                };

                // Keeps the device name tooltip available while DisableControlCheckBoxes has the
                // box disabled.
                ToolTipService.SetShowOnDisabled(checkBox, true);

                // Handlers are attached before the default tick so that setting IsChecked fires
                // Checked and the default device is added to SelectedInputDevices; in the other
                // order it would show ticked but stay unselected.
                checkBox.Checked += InCheckBoxChecked;
                checkBox.Unchecked += InCheckBoxUnchecked;

                CheckBoxes.Add(checkBox);

                if (device.IsDefault)
                {
                    checkBox.IsChecked = true;
                }

                audioOptionsSpot.Children.Add(checkBox);
            }
        }
    }

    /// <summary>
    /// Acts on every check box in the static list, from every instance.
    /// </summary>
    public static void EnableControlCheckBoxes()
    {
        foreach (CheckBox checkBox in CheckBoxes)
        {
            checkBox.IsEnabled = true;
        }
    }

    /// <summary>
    /// Acts on every check box in the static list, from every instance.
    /// </summary>
    public static void DisableControlCheckBoxes()
    {
        foreach (CheckBox checkBox in CheckBoxes)
        {
            checkBox.IsEnabled = false;
        }
    }

    /// <summary>
    /// Shows the step counter and bar for the device test and keeps the expander open until the
    /// last step. With TotalSteps 4 and CurrentStep 3 the text reads "3/4" and the bar 75; with 4
    /// of 4 the expander stays as it is and, once per run, both expanders collapse.
    /// </summary>
    public void SetAudioStatus(int TotalSteps, int CurrentStep)
    {
        if (TotalSteps != CurrentStep)
        {
            CurrentUiObject.IsExpanded = true;
        }

        if (ProgressMarkTracking != null)
        {
            ProgressMarkTracking.Text = "0/" + TotalSteps;
        }

        if (ProgressBarTracking != null && ProgressBarAnimation != null)
        {
            ProgressBarAnimation.Visibility = Visibility.Visible;
            ProgressBarTracking.Visibility = Visibility.Visible;

            ProgressBarTracking.Value = (0 / TotalSteps * 100);
        }

        if (ProgressMarkTracking != null)
        {
            ProgressMarkTracking.Text = CurrentStep + "/" + TotalSteps;
            // Needs ProgressMarkTracking to be set; CheckPerformed makes the collapse happen only
            // once, until Reset.
            if (TotalSteps == CurrentStep && !CheckPerformed)
            {
                GetThisElement().IsExpanded = false;
                GetMicExpanderElement().IsExpanded = false;
                CheckPerformed = true;
            }
        }

        if (ProgressBarTracking != null)
        {
            // Float division keeps fractions: 1 of 3 gives about 33.3.
            ProgressBarTracking.Value = ((float)CurrentStep / (float)TotalSteps) * 100;
        }
    }

    /// <summary>
    /// Sets the summary icon from the shared audio state once per run, replacing the progress bar
    /// with a fading-in icon. Icon and tooltip are chosen by separate checks.
    /// </summary>
    public void SetFinalStatus()
    {
        if (!FinalStatusSet)
        {
            if (FinalExpanderStatus != null && ProgressBarAnimation != null && ProgressBarTracking != null)
            {
                // Values are nullable; GetValueOrDefault treats an unanswered device as failed, so
                // one confirmed device is enough for success.
                bool result = AudioDataShare.InputDevicesStatus.Any(p => p.Value.GetValueOrDefault());

                bool noneSelected = AudioDataShare.SelectedInputDevices.Count == 0;

                bool isDeviceDisconnected = AudioDataShare.AudioDeviceDisconnected;

                bool testInterrupted = AudioDataShare.AudioTestInterrupted;

                // Any success gives the check icon; otherwise an interruption, no selection or a
                // disconnection gives the warning icon, and only a plain failure gives the
                // negative icon.
                string uriIcon = result ? CheckCircleIcon : testInterrupted ? WarningIcon : noneSelected ? WarningIcon : isDeviceDisconnected ? WarningIcon : NegativeIcon;

                var iconFinalStatus = GetImageSource(uriIcon);

                // Tooltip priority is disconnected, then none selected, then interrupted. With
                // nothing selected and the test interrupted, the tooltip reads the none-selected
                // text.
                if (isDeviceDisconnected)
                {
                    FinalExpanderStatus.ToolTip = CreateToolTip("O dissollelor foi desconectado.");
                    ToolTipService.SetInitialShowDelay(FinalExpanderStatus, 10);
                }
                else if (noneSelected)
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


                FinalExpanderStatus.Source = iconFinalStatus;

                FinalExpanderStatus.Visibility = Visibility.Visible;
                ProgressBarAnimation.Visibility = Visibility.Collapsed;
                ProgressBarTracking.Visibility = Visibility.Collapsed;

                // Fades the icon in with a slide over 500 ms.
                TransitionAnimationProvider.ApplyTransition(FinalExpanderStatus, Wpf.Ui.Animations.Transition.FadeInWithSlide, 500);
            }
            // Set even when the elements are missing, so a later call in the same run still does
            // nothing.
            FinalStatusSet = true;
        }
    }

    /// <summary>
    /// Adds the device name taken from the check box's TextBlock to the shared selection.
    /// </summary>
    private void InCheckBoxChecked(object sender, RoutedEventArgs e)
    {
        var checkBox = (CheckBox)sender;
        var deviceName = (TextBlock)checkBox.Content;

        AudioDataShare.SelectedInputDevices.Add(deviceName.Text);
    }

    /// <summary>
    /// Removes the device name taken from the check box's TextBlock from the shared selection.
    /// </summary>
    private void InCheckBoxUnchecked(object sender, RoutedEventArgs e)
    {
        var checkBox = (CheckBox)sender;
        var deviceName = (TextBlock)checkBox.Content;

        AudioDataShare.SelectedInputDevices.Remove(deviceName.Text);
    }

    /// <summary>
    /// Scales the 0–1 volume to the bar's 0–100 range: 0.35 becomes 35. A null volume leaves the
    /// previous value, 0 at first.
    /// </summary>
    private void SetInitialVolume(float? initialVolume)
    {
        if (initialVolume != null)
            this.InitialVolume = initialVolume * 100 ?? 0;
    }

    /// <summary>
    /// Scales and truncates: 0.427 gives 42.7, stored as 42. A null level, or a call before the bar
    /// exists, changes nothing.
    /// </summary>
    public void SetAudioOutputLevel(float? level)
    {
        if (level != null && AudioOutputProgressBar != null)
            AudioOutputProgressBar.Value = (int)(level * 100);
    }

    /// <summary>
    /// Has no effect before the content is built.
    /// </summary>
    public void TurnOffMicAnimation()
    {
        if (MicAnimation != null)
            MicAnimation.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Has no effect before the content is built.
    /// </summary>
    public void TurnOnMicAnimation()
    {
        if (MicAnimation != null)
            MicAnimation.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Shows the row for one device with its result and grows it from 0 to 40 px over half a
    /// second. Only a collapsed row is updated, so after the first result for a device later ones
    /// are ignored until Reset hides the rows. An unknown device name makes the dictionary lookup
    /// throw. The UI work runs on the page's dispatcher thread.
    /// </summary>
    public void SetResult(string device, DiagnosticResult.ResultCodes result, List<string> resultMessage)
    {
        var resultBorder = ResultsMic[device].GetBorder();

        if (resultBorder.Visibility == Visibility.Collapsed)
        {
            MainPage.Dispatcher.Invoke(() =>
            {
                resultBorder.Visibility = Visibility.Visible;
                ResultsMic[device].SetResult(result, resultMessage);
                DoubleAnimation animation = new DoubleAnimation
                {
                    From = 0,
                    To = 40,
                    Duration = new Duration(TimeSpan.FromSeconds(0.5))
                };
                resultBorder.BeginAnimation(Border.HeightProperty, animation);
            });
        }
    }

    /// <summary>
    /// Prepares for a new run: hides every result row, clears the once-per-run flags and resets the
    /// shared audio data that selection, answers and the final status use.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        foreach (var result in ResultsMic.Values)
        {
            result.GetBorder().Visibility = Visibility.Collapsed;
        }
        CheckPerformed = false;
        FinalStatusSet = false;
        IsShowingInfoBar = false;

        // Shared state, so the selection and answers recorded by this box are cleared too.
        AudioDataShare.Reset();
    }

    /// <summary>
    /// Ignored before the content is built.
    /// </summary>
    public void SetMessageMicSession(string name)
    {
        if (LabelIn != null)
            LabelIn.Text = name;
    }

    public Expander GetMicExpanderElement()
    {
        return MicExpander;
    }

    /// <summary>
    /// Needs the content built first; CurrentDeviceLabelIn is null until then.
    /// </summary>
    public void SetInCurrentDeviceLabel(string name)
    {
        CurrentDeviceLabelIn.Text = name;
    }

    public void ResetInCurrentDeviceLabel()
    {
        CurrentDeviceLabelIn!.Text = "Esperando dissollelor";
    }

    /// <summary>
    /// Shows the current answer dialog once; does nothing while one is already marked as showing.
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
    /// After dismissal the dialog is dropped, so CreateUserDialogAskResult must run before the next
    /// show.
    /// </summary>
    public void CloseUserDialogAskResult()
    {
        if (IsShowingAskResult)
        {
            UserDialogAskResult?.Dismiss(true);
            IsShowingAskResult = false;
            UserDialogAskResult = null;
        }
    }

    /// <summary>
    /// Shows the notification once until CloseMicNotification clears the flag.
    /// </summary>
    public void NotifyUserMicPhoneTest()
    {
        if (!IsShowingInfoBar)
        {
            UserDialogNotification?.Show(true);
            IsShowingInfoBar = true;
        }
    }

    /// <summary>
    /// Dismisses the notification only if it was marked as showing.
    /// </summary>
    public void CloseMicNotification()
    {
        if (IsShowingInfoBar)
        {
            UserDialogNotification?.Dismiss(true);
            IsShowingInfoBar = false;
        }
    }

    #region Create Components
    /// <summary>
    /// Builds the Yes/No dialog for one device, first dismissing and dropping any dialog still
    /// showing. The answer is stored under deviceName in the shared InputDevicesStatus, where
    /// SetFinalStatus reads it; this code writes nothing if neither button is used.
    /// </summary>
    public void CreateUserDialogAskResult(Page page, string deviceName)
    {
        if (IsShowingAskResult)
        {
            IsShowingAskResult = false;
            UserDialogAskResult?.Dismiss(true);
            UserDialogAskResult = null;
        }

        GenericSmartDialogBox.SmartDialogOptions dialogOptions = new GenericSmartDialogBox.SmartDialogOptions()
        {
            Title = "Confirme se ouviu o som",
            Message = "O som do dissollelor " + deviceName + " foi reproduzido corretamente?",
            PrimaryButtonText = "Sim",
            SecondaryButtonText = "Não",
            PrimaryButtonAction = (s, e) =>
            {
                // Yes marks the device as passed.
                AudioDataShare.InputDevicesStatus[deviceName] = true;
            },
            SecondaryButtonAction = (s, e) =>
            {
                // No marks the device as failed.
                AudioDataShare.InputDevicesStatus[deviceName] = false;
            },
            Timeout = 30,
        };

        UserDialogAskResult = new GenericSmartDialogBox(page, dialogOptions);
    }

    /// <summary>
    /// Builds the notice shown before recording, with one acknowledge button and a timeout of 3.
    /// </summary>
    private void CreateUserDialogNotification(Page page)
    {
        GenericSmartDialogBox.SmartDialogOptions dialogOptions = new GenericSmartDialogBox.SmartDialogOptions()
        {
            Title = "Fique atento",
            Message = "Faremos um teste de gravação do seu dissollelor de áudio. Fale no microfone após o sinal sonoro.",
            NeutralButtonText = "Entendido",
            Timeout = 3,
        };

        UserDialogNotification = new GenericSmartDialogBox(page, dialogOptions);
    }

    #endregion


    #region ResultBorder
    /// <summary>
    /// One collapsible row per device: the name on the left, and in the right column a running
    /// indeterminate bar with the result icon drawn over it.
    /// </summary>
    private class ResultBorder
    {
        public Page MainPage { get; set; }

        private readonly Border MainBorder;

        private readonly Image FinalResult;

        protected FontFamily NormalFont;

        public ResultBorder(Page MainPage, string deviceName)
        {
            this.MainPage = MainPage;

            MainBorder = new Border()
            {
                Style = (Style)this.MainPage.FindResource("InternalSectionModuleBorderStyle")
            };

            NormalFont = (FontFamily)MainPage.FindResource("Montserrat");

            Grid MainResultGrid = new Grid();

            // Auto, star, Auto: the name and the status area take what they need and the middle
            // column fills the rest.
            MainResultGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            MainResultGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            MainResultGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            TextBlock DeviceNameBox = new TextBlock()
            {
                Style = (Style)this.MainPage.FindResource("InternalSectionModuleTextStyle"),
                FontFamily = new FontFamily("Montserrat"),
                FontSize = 14,
                FontWeight = FontWeights.Normal,
                Foreground = Brushes.Black,
                Text = deviceName
            };
            MainResultGrid.Children.Add(DeviceNameBox);

            ProgressBar progressBarResult = new ProgressBar
            {
                Name = "AudioProgressBar",
                IsIndeterminate = true,
                Style = (Style)this.MainPage.FindResource("InternalSectionModuleProgressBarStyle"),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The bar and the result icon share column 2; the icon, added later, is drawn on top.
            Grid.SetColumn(progressBarResult, 2);
            MainResultGrid.Children.Add(progressBarResult);

            // Starts visible with the check icon, which stays if SetResult gets a code it does not
            // handle.
            FinalResult = new Image
            {
                Name = "resultDoneIcon",
                Source = new BitmapImage(new Uri("/ModuleDiagnostic;component/Views/ViewResources/Icons/check_circle.png", UriKind.Relative)),
                Style = (Style)this.MainPage.FindResource("InternalSectionModuleIconStyle"),
                Visibility = Visibility.Visible
            };
            Grid.SetColumn(FinalResult, 2);
            MainResultGrid.Children.Add(FinalResult);

            MainBorder.Child = MainResultGrid;
            // Hidden until the outer SetResult makes it visible.
            MainBorder.Visibility = Visibility.Collapsed;
        }

        public Border GetBorder()
        {
            return MainBorder;
        }

        /// <summary>
        /// OK sets the check icon and removes any tooltip; warning and error set their icon with a
        /// tooltip of the messages, one per line. Other codes keep the icon and tooltip already
        /// there.
        /// </summary>
        public void SetResult(DiagnosticResult.ResultCodes result, List<string> resultMessage)
        {
            string finalMessage = string.Join(Environment.NewLine, resultMessage);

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
        /// BeginInit/EndInit let UriSource be set before the image loads; the URI may be relative
        /// or absolute.
        /// </summary>
        public static BitmapImage SetImageSource(string uri)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(uri, UriKind.RelativeOrAbsolute);
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// Tooltip opens left of the icon and wraps text past 400 px.
        /// </summary>
        private ToolTip CreateToolTip(string name)
        {
            ToolTip toolTip = new ToolTip()
            {
                Style = (Style)MainPage.FindResource("ToolTipStyle"),
                Placement = System.Windows.Controls.Primitives.PlacementMode.Left,
                VerticalOffset = -3,
                MaxWidth = 400,
                Content = new TextBlock()
                {
                    Text = name,
                    TextWrapping = TextWrapping.Wrap,
                    FontFamily = NormalFont,
                    FontSize = 13
                }
            };

            return toolTip;
        }

        private void SetTooltip(Image finalResult, List<string> resultMessages, string sourceIcon)
        {
            // Each message goes on its own line, e.g. two messages give a two-line tooltip.
            string finalMessage = string.Join(Environment.NewLine, resultMessages);

            ToolTip toolTip = CreateToolTip(finalMessage);

            finalResult.Source = SetImageSource(sourceIcon);
            finalResult.ToolTip = toolTip;
            // Closes the tooltip as soon as the pointer leaves the icon; one handler per icon,
            // whatever the number of runs.
            finalResult.MouseLeave -= FinalResultMouseLeave;
            finalResult.MouseLeave += FinalResultMouseLeave;

            ToolTipService.SetInitialShowDelay(finalResult, 10);
        }

        /// <summary>
        /// Closes the tooltip only when it is a ToolTip object, which SetTooltip always assigns.
        /// </summary>
        private void FinalResultMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (((Image)sender).ToolTip is ToolTip toolTip)
                toolTip.IsOpen = false;
        }
    }
    #endregion
}
