using ModuleDiagnostic.Views.ViewResources;
using ModuleDiagnostic.Views.ViewResources.UiElements.Expanders;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Wpf.Ui.Animations;
using TextBlock = System.Windows.Controls.TextBlock;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace ModuleDiagnostic.Views
{
    public abstract class GenericDiagnosticBox
    {
        public static readonly string CheckCircleIcon = "/ModuleDiagnostic;component/Views/ViewResources/Icons/check_circle.png";
        public static readonly string NegativeIcon = "/ModuleDiagnostic;component/Views/ViewResources/Icons/negative.png";
        public static readonly string WarningIcon = "/ModuleDiagnostic;component/Views/ViewResources/Icons/warning.png";
        public static readonly string DiagnosticInfoIcon = "/ModuleDiagnostic;component/Views/ViewResources/Icons/info.png";
        public static readonly string DiagnosticInfoIconSelected = "/ModuleDiagnostic;component/Views/ViewResources/Icons/info_green.png";
        public List<string> SubModulesNames = [];
        public Expander CurrentUiObject;
        protected List<Border> SubModuleCurrentUiObjectsList = [];

        // Private
        private readonly string StringTestMark = "TestMark";
        private readonly string StringProgressBar = "ProgressBar";
        private readonly string StringDoneIcon = "DoneIcon";
        private Button RunButton;
        private readonly Dictionary<string, ProgressBar> ProgressBarDict = [];
        private readonly Dictionary<string, Image> DoneIconDict = [];

        // Protected
        protected TextBlock ProgressMarkTracking;
        protected Image FinalExpanderStatus; // Used by all diagnostics with single result (Ex: Camera, I/O)        
        protected ProgressBar ProgressBarTracking; // Used by single result tests (Io, camera, etc)
        protected ProgressBar ProgressBarAnimation;
        protected int FontDefaultSize = 14;
        protected int HeaderFontSize = 16;
        /// <summary>
        /// Read once in InitializeComponent after SetExpanderContent, so SubModulesNames must
        /// already be filled when that override returns.
        /// </summary>
        protected int ModulesCount;

        // Fonts
        protected FontFamily NormalFont;
        protected FontFamily BoldFont;
        protected FontFamily LightFont;

        // Data source
        protected readonly Dictionary<string, string> SubModulesObjNames = [];

        // Public
        public string DiagnosticName { get; set; }
        public string DiagnosticDescription { get; set; }
        public string DisplayName { get; set; }
        public Page MainPage { get; set; }

        protected Style TextBoxStyle;
        protected Grid MainGrid;
        protected Image InfoBarIcon;

        public int TotalSteps { get; set; }
        public int CurrentStep { get; set; }
        public string IconPath { get; set; }
        public string DeviceName { get; set; }

        // Generic create method (no battery)
        public virtual void CreateComponent(Page page, StackPanel diagnosticContainer, string name, string displayName, string deviceName, string description, string icon)
        {
            MainPage = page;
            DiagnosticName = name;
            DisplayName = displayName;
            DiagnosticDescription = description;
            DeviceName = deviceName;
            IconPath = icon;

            // FindResource throws if the key is missing, so the page must supply these fonts and
            // every style key used below.
            NormalFont = (FontFamily)MainPage.FindResource("Montserrat");
            BoldFont = (FontFamily)MainPage.FindResource("MontserratExtraBold");
            LightFont = (FontFamily)MainPage.FindResource("MontserratExtraLight");

            TextBoxStyle = (Style)MainPage.FindResource("NormalTextBlockStyle");

            InitializeComponent(diagnosticContainer);
        }

        // Generic create method with subModules (no battery)(mainly used by pc diagnostic during initialization) 
        public virtual void CreateComponent(Page page, StackPanel diagnosticContainer, string name, string displayName, string deviceName, string description, List<string> subModules, string icon)
        {
        }

        // Audio create method
        public virtual void CreateComponent(Page page, StackPanel diagnosticContainer, string name, string displayName, string deviceName, string description, string icon, List<AudioDeviceInfo.DeviceProperties> Devices, float? initialVolume)
        {
        }

        // Battery create method
        public virtual void CreateComponent(Page page, StackPanel diagnosticContainer, string name, string displayName, string deviceName, string description, string icon, BatteryDeviceInfo battery)
        {
        }

        // Header and "Status + result progress bar" component
        protected void InitializeComponent(StackPanel DiagnosticContainer)
        {
            // Expander
            CurrentUiObject = new(); // Available in GenericDiagnosticBox and all child classes
            SetExpanderHeader(CurrentUiObject);      // 1) Create Header
            DiagnosticContainer.Children.Add(CurrentUiObject); // 2) Add Header

            SetExpanderContent(CurrentUiObject); // 3) Create + Add internal diagnostic layout to expander (virtual / default method does nothing = > Only inherited classes will override it)
            ModulesCount = SubModulesNames.Count;

        }

        // Both genericBox and derivated classes can use this method 
        public virtual void Reset()
        {
            // Progress mark
            CurrentStep = 0; // When started force current step to 0
            // Icons go back to the check image and are only hidden, so the next run's comparisons
            // in SetSubModuleResult start from a neutral source.
            foreach (Image doneIcon in DoneIconDict.Values)
            {
                doneIcon.Source = GetImageSource(CheckCircleIcon);
                // Hidden rather than Collapsed keeps the column width, so rows do not shift when
                // icons reappear.
                doneIcon.Visibility = Visibility.Hidden;
            }

            if (ProgressMarkTracking is not null)
            {
                // This only takes effect if the mark is visible. It is created Hidden.
                ProgressMarkTracking.Text = "0/0";
            }

            // Expander status
            if (FinalExpanderStatus is not null)
            {
                FinalExpanderStatus.Source = GetImageSource(CheckCircleIcon);
                FinalExpanderStatus.Visibility = Visibility.Hidden;
            }

            if (ProgressBarTracking is not null)
            {
                ProgressBarTracking.Visibility = Visibility.Hidden;
                ProgressBarTracking.Value = 0;
            }

            // A stopped run never reaches its last result, which hides this bar otherwise.
            if (ProgressBarAnimation is not null)
                ProgressBarAnimation.Visibility = Visibility.Hidden;

            // Audio In Diagonostic re-enable control checkboxes
            DiagnosticBoxAudioIn.EnableControlCheckBoxes();

            // AUDIO OUT-re-enable control checkboxes
            DiagnosticBoxAudioOut.EnableControlCheckBoxes();
        }

        // Sets Expander Header Layout
        protected virtual void SetExpanderHeader(Expander expander)
        {
            // Layout
            expander.Name = DiagnosticName + "Expander";
            expander.HorizontalAlignment = HorizontalAlignment.Stretch;
            expander.Margin = new Thickness(0, 10, 15, 5);
            // NaN is WPF's Auto, so the expander sizes to its container and content.
            expander.Width = double.NaN;
            expander.Height = double.NaN;

            // Expander Header - outer border
            Border headerOuterBorder = new();

            // Expander header - main grid 
            Grid expanderHeaderMainGrid = new()
            {
                Margin = new Thickness(0),
                Width = double.NaN
            };

            // The two rows share the height 7:6. Every child spans both rows.
            expanderHeaderMainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(7, GridUnitType.Star) });
            expanderHeaderMainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(6, GridUnitType.Star) });
            // Columns: 0 for the icon at 60, 1 for name and description taking the rest, 2 for the
            // mark or final icon at 40, then 3 and 4 sized to the bars, run button and info icon.
            expanderHeaderMainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60) });
            expanderHeaderMainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            expanderHeaderMainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40) });
            expanderHeaderMainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            expanderHeaderMainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            // Expander Header - 1) Header image
            if (IconPath is not null)
            {
                // No Grid.SetColumn call, so the icon stays in column 0.
                Image headerIcon = new()
                {
                    Source = new BitmapImage(new Uri(IconPath, UriKind.Relative)),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Height = 24,
                    Width = 24,
                    Margin = new Thickness(12, 7, 0, 0),
                    Style = (Style)MainPage.FindResource("ExpanderIconHeader")
                };

                // Layout: Row 0 and 1 | col 0   
                Grid.SetRowSpan(headerIcon, 2);
                expanderHeaderMainGrid.Children.Add(headerIcon);
            }
            else
            {
                Debug.WriteLine("IconPath is null");
            }

            // Expander Header - 2) Box name & description
            StackPanel textStackPanel = new()
            {
                HorizontalAlignment = HorizontalAlignment.Left
            };

            // Layout: Row 0 and 1 | Col 1 | HorizontalAlgment Left            
            Grid.SetColumn(textStackPanel, 1);
            Grid.SetRowSpan(textStackPanel, 2);

            // Text block: Header - Box name
            TextBlock header_textBlock = new()
            {
                Text = DisplayName,
                FontSize = HeaderFontSize,
                TextTrimming = TextTrimming.CharacterEllipsis,
                FontWeight = FontWeights.Medium,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 5),
                FontFamily = BoldFont,
                Style = TextBoxStyle
            };


            // description
            ToolTip description_toolTip = CreateToolTip(DeviceName ?? "-");

            // Text block: Header - Description - inside main grid
            TextBlock description_textBlock = new()
            {
                ToolTip = description_toolTip,
                Text = DeviceName,
                FontSize = FontDefaultSize,
                TextTrimming = TextTrimming.CharacterEllipsis,
                FontWeight = FontWeights.Normal,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 0),
                FontFamily = NormalFont,
                Style = TextBoxStyle
            };

            textStackPanel.Children.Add(header_textBlock);
            textStackPanel.Children.Add(description_textBlock);
            expanderHeaderMainGrid.Children.Add(textStackPanel);

            // Expander Header - 4) Progress mark text
            ProgressMarkTracking = new()
            {
                Name = DiagnosticName + StringTestMark,
                Text = "20/20",
                FontSize = FontDefaultSize,
                Visibility = Visibility.Hidden,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(00, 0, 0, 0),
                Style = TextBoxStyle,
            };

            // Layout: Row 0 (done during component creation) | Col 2
            Grid.SetColumn(ProgressMarkTracking, 2);
            Grid.SetRowSpan(ProgressMarkTracking, 2);
            expanderHeaderMainGrid.Children.Add(ProgressMarkTracking);

            // "Final" Done Icon: Used by tests with a single result such as camera and i/O
            FinalExpanderStatus = new()
            {
                Name = DiagnosticName + StringTestMark, // Set test mark name to make it easier to access its mark at run time
                Source = new BitmapImage(new Uri(CheckCircleIcon, UriKind.Relative)),
                Style = (Style)MainPage.FindResource("InternalSectionModuleIconStyle"),
                Visibility = Visibility.Collapsed,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };

            // Image configs
            RenderOptions.SetBitmapScalingMode(FinalExpanderStatus, BitmapScalingMode.HighQuality);

            // Layout: Row 0 (done during component creation) | Col 2            
            Grid.SetColumn(FinalExpanderStatus, 2);
            // The mark and final icon share column 2. The mark is for multi-step boxes and the
            // final icon for single-result ones.
            Grid.SetRowSpan(FinalExpanderStatus, 2);
            expanderHeaderMainGrid.Children.Add(FinalExpanderStatus);

            // Progress bar: Used by tests with a single result such as camera and I/O
            ProgressBarTracking = new()
            {
                Name = DiagnosticName + StringProgressBar,
                Visibility = Visibility.Collapsed,
                Style = (Style)MainPage.FindResource("MainProgressBarStyle"),
                IsIndeterminate = false,
                HorizontalAlignment = HorizontalAlignment.Right,
                Width = 80, // Does not matter since the expander width is 140 
                Height = 8,
                Margin = new Thickness(0, 0, 140, 0),
                VerticalAlignment = VerticalAlignment.Center
            };

            // Layout: Row n (done during component creation) | Col 3
            Grid.SetColumn(ProgressBarTracking, 3);
            Grid.SetRowSpan(ProgressBarTracking, 2);
            expanderHeaderMainGrid.Children.Add(ProgressBarTracking);

            // Progress bar: Used by tests with a single result such as camera and I/O
            ProgressBarAnimation = new()
            {
                Name = DiagnosticName + StringProgressBar,
                Opacity = 0.2,
                Visibility = Visibility.Collapsed,
                Style = (Style)MainPage.FindResource("MainProgressBarStyle"),
                IsIndeterminate = true,
                HorizontalAlignment = HorizontalAlignment.Right,
                Width = 80, // Does not matter since the expander width is 140 
                Height = 8,
                Margin = new Thickness(0, 0, 140, 0),
                VerticalAlignment = VerticalAlignment.Center
            };

            // Layout: Row n (done during component creation) | Col 3
            Panel.SetZIndex(ProgressBarAnimation, 2);
            Grid.SetColumn(ProgressBarAnimation, 3);
            Grid.SetRowSpan(ProgressBarAnimation, 2);
            expanderHeaderMainGrid.Children.Add(ProgressBarAnimation);

            // Button: Run diagnostic            
            RunButton = new()
            {
                Name = DiagnosticName + "RunSingleTestButton",
                Content = "Executar",
                IsEnabled = false,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Width = 80,
                Height = 28,
                Margin = new Thickness(0, 0, 45, 0),
                Style = (Style)MainPage.FindResource("ButtonDefault"),
                Focusable = false,
                FontFamily = NormalFont
            };

            Grid.SetColumn(RunButton, 3);
            Grid.SetColumnSpan(RunButton, 2);
            Grid.SetRowSpan(RunButton, 2);
            expanderHeaderMainGrid.Children.Add(RunButton);

            // Info icon in the top right
            InfoBarIcon = CreateInfoIcon();

            // Layout: Row 0 (done during component creation) | Col 3,4            
            Grid.SetColumn(InfoBarIcon, 3);
            Grid.SetColumnSpan(InfoBarIcon, 2);
            Grid.SetRowSpan(InfoBarIcon, 2);
            expanderHeaderMainGrid.Children.Add(InfoBarIcon);

            // Add Content
            headerOuterBorder.Child = expanderHeaderMainGrid;
            expander.Header = headerOuterBorder;
        }

        // Adds event to run button
        public void AddButtonHandler(RoutedEventHandler handler, object data)
        {
            // Each call subscribes one more handler, while Tag is overwritten, so the last data
            // passed is what handlers see. RunButton exists only after SetExpanderHeader has run.
            RunButton.Click += handler;
            RunButton.Tag = data;
        }

        // Disable run Button
        public void DisableRunButton()
        {
            RunButton.IsEnabled = false;
        }

        // Change run Button
        public void ChangeRunButton(bool IsRunning)
        {
            // Passing false switches to the red stop look with the text "Parar", and passing true
            // restores the default "Executar" look.
            if (!IsRunning)
            {
                RunButton.Style = (Style)MainPage.FindResource("RedButton"); // After test is executed change icon to stop and set red 
                RunButton.Content = "Parar";
                RunButton.Foreground = Brushes.White;
            }
            else
            {
                RunButton.Style = (Style)MainPage.FindResource("ButtonDefault");
                RunButton.Content = "Executar";
                RunButton.Foreground = Brushes.Black;
            }
        }

        // Enable run Button
        public void EnableRunButton()
        {
            RunButton.IsEnabled = true; // Make runbutton clickable and changes mouse over cursor to hand when hover
        }

        // Sets Expander Content Layout
        public virtual void SetExpanderContent(Expander expander)
        {
            // Can be overrided and automatically called by initialize component
        }

        // Sets Submodule Component Layout (can be created automatically inside InitializeComponent)
        protected Border CreateSubmoduleRow(string subModuleObjName, string subModuleDisplayName)
        {
            // border
            Border rowBorder = new()
            {
                // Set it by default
                Name = subModuleObjName + DiagnosticName,
                Style = (Style)MainPage.FindResource("InternalSectionModuleBorderStyle")
            };

            Grid moduleStatusGrid = new();
            moduleStatusGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // The second column is 140 wide and holds the progress bar and done icon on top of
            // each other, each shown in turn.
            moduleStatusGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(140) });

            // Submodule name tooltip
            ToolTip toolTip = CreateToolTip(subModuleDisplayName);

            // Submodule name
            TextBlock submoduleNameText = new()
            {
                Name = subModuleObjName + DiagnosticName + "SubModuleText",
                Style = (Style)MainPage.FindResource("InternalSectionModuleTextStyle"),
                Text = subModuleDisplayName,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.NoWrap,
                FontSize = FontDefaultSize,
                FontFamily = NormalFont,
                ToolTip = toolTip
            };

            moduleStatusGrid.Children.Add(submoduleNameText);

            // progress bar - submodules progress current step
            ProgressBar progressBarRunning = new()
            {
                Name = subModuleObjName + DiagnosticName + StringProgressBar,
                IsIndeterminate = true, // Run on start
                Style = (Style)MainPage.FindResource("InternalSectionModuleProgressBarStyle"),
                Height = 8,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Visibility = Visibility.Hidden
            };

            // Dictionary with all sub modules progress bar - in text box name it will be the key and the other parameter the progress bar itself
            ProgressBarDict.Add(subModuleDisplayName, progressBarRunning); // Use the same key from SubModulesNames list
            Grid.SetColumn(progressBarRunning, 1);
            moduleStatusGrid.Children.Add(progressBarRunning);

            // Submodule done icon
            Image doneIcon = new()
            {
                // Set same name as submodule to help finding it
                Name = subModuleObjName + DiagnosticName + StringDoneIcon,
                Source = new BitmapImage(new Uri(CheckCircleIcon, UriKind.Relative)),
                Style = (Style)MainPage.FindResource("InternalSectionModuleIconStyle"),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Dictionary with all sub modules done icon - in text box name it will be the key and the other parameter the progress bar itself
            DoneIconDict.Add(subModuleDisplayName, doneIcon); // Use the same key from SubModulesNames list
            // Same cell as the progress bar. Visibility decides which one is seen.
            Grid.SetColumn(doneIcon, 1);
            moduleStatusGrid.Children.Add(doneIcon);
            rowBorder.Child = moduleStatusGrid;
            return rowBorder;
        }

        protected ToolTip CreateToolTip(string name)
        {
            ToolTip toolTip = new()
            {
                Style = (Style)MainPage.FindResource("ToolTipStyle"),
                Placement = PlacementMode.Left,
                VerticalOffset = -3,
                Content = new TextBlock { Text = name, TextWrapping = TextWrapping.Wrap, FontFamily = NormalFont },
                MaxWidth = 400
            };

            return toolTip;
        }

        // Show or hide submodule progress bar
        private void SetProgressBarVisibility(string subModuleName, bool visible)
        {
            ProgressBar progressBar = ProgressBarDict[subModuleName];

            // The indexer above throws for an unknown name, so this branch never sees a missing
            // key.
            if (progressBar is not null)
            {
                if (visible)
                {
                    progressBar.Visibility = Visibility.Visible;
                }
                else
                {
                    progressBar.Visibility = Visibility.Hidden;
                }
            }
        }

        // Creates default info icon and tooltip (small box with description on mouse over)
        private Image CreateInfoIcon()
        {
            ToolTip toolTip = CreateToolTip(DiagnosticDescription);

            // top right small info icon
            Image infoIcon = new()
            {
                Name = DiagnosticName + "Info", // Set test mark name to make it easier to access its mark at run time
                Source = new BitmapImage(new Uri(DiagnosticInfoIcon, UriKind.Relative)),
                Style = (Style)MainPage.FindResource("ExpanderIconHeader"),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Height = 24,
                Width = 24,
                Margin = new Thickness(0, 7, 10, 0),
                Opacity = 0.4,
                ToolTip = toolTip
            };

            // The delay is in milliseconds, so the description shows almost on hover.
            ToolTipService.SetInitialShowDelay(infoIcon, 10); // tooltip should appear almost instantaneously when hovering over the image icon
            infoIcon.MouseEnter += InfoIconMouseEnter;
            // The lambda carries the tooltip into the handler so it can be closed when the pointer
            // leaves.
            infoIcon.MouseLeave += (sender, e) => InfoIconMouseLeave(sender, e, toolTip);

            return infoIcon;
        }

        private void InfoIconMouseEnter(object sender, MouseEventArgs e)
        {
            // e.Source is the Image because the handler is attached only to the info icon.
            Image icon = (Image)e.Source;
            icon.Source = new BitmapImage(new Uri(DiagnosticInfoIconSelected, UriKind.Relative));
            icon.Opacity = 1;
        }

        private void InfoIconMouseLeave(object sender, MouseEventArgs e, ToolTip toolTip)
        {
            Image icon = (Image)e.Source;
            icon.Source = new BitmapImage(new Uri(DiagnosticInfoIcon, UriKind.Relative));
            icon.Opacity = 0.4;
            // Closing explicitly hides a tooltip that is open with its 10 ms delay when the
            // pointer leaves.
            toolTip.IsOpen = false;
        }

        // Set status - Shows moving progress bar while executing automatio procedure
        // Turnoff progress bar on finish
        public void SetStatus(string subModuleName, bool isRunning, int subModuleCurrentStep, int subModuleTotalSteps, int backendModuleCurrentStep, int backendModuleTotalStep)
        {
            // Save current step and total step
            int current = SubModulesNames.IndexOf(subModuleName);

            // Both values are replaced on every call from the backend counters, so the header
            // always shows overall progress, not this submodule's.
            CurrentStep = backendModuleCurrentStep;
            TotalSteps = backendModuleTotalStep;

            // Running test
            if (isRunning)
            {
                // The first submodule in the list opens the box, resets the mark to "0/total" and
                // shows both header bars.
                if (current == 0)
                {
                    // Set component visibility
                    CurrentUiObject.IsExpanded = true;

                    // Zero progress steps mark
                    if (ProgressMarkTracking is not null)
                    {
                        ProgressMarkTracking.Text = "0/" + TotalSteps.ToString();
                    }

                    if (ProgressBarTracking is not null && ProgressBarAnimation is not null)
                    {
                        ProgressBarAnimation.Visibility = Visibility.Visible;
                        ProgressBarTracking.Visibility = Visibility.Visible;
                    }
                }

                // Both generic and derivated created circuit use this for updating current step among all submodules created
                if (ProgressBarTracking is not null)
                    ProgressBarTracking.Value = (float)CurrentStep / TotalSteps * 100;

                // Submodule specific
                ProgressBar ProgressBarSubModule = ProgressBarDict[subModuleName]; //Get submodule progress bar to update its progress
                if (ProgressBarSubModule is not null)
                {
                    // Example: step 1 of 4 gives 25. The cast to float keeps the fraction.
                    ProgressBarSubModule.Value = (float)subModuleCurrentStep / subModuleTotalSteps * 100;
                }

                // Show it
                SetProgressBarVisibility(subModuleName, true);

                // Draw current progress - Both generic and derivated created circuit use this for updating current step among all submodules created
                if (ProgressMarkTracking is not null)
                {
                    // The mark is 1-based while CurrentStep counts from 0. Step 3 of 12 shows
                    // "4/12".
                    ProgressMarkTracking.Text = (CurrentStep + 1).ToString() + "/" + TotalSteps.ToString();
                }

                if (ProgressBarTracking is not null)
                {
                    ProgressBarTracking.Value = (float)CurrentStep / TotalSteps * 100;
                }
            }
            // Finished
            else
            {
                // Finishing only hides this submodule's bar. The done icon is shown by
                // SetSubModuleResult.
                SetProgressBarVisibility(subModuleName, false);
            }
        }

        // Sets submodule result (circuits not created manually (ex: COM) use this method by default)
        public virtual void SetSubModuleResult(GenericDiagnostic module)
        {
            // Get data from diagnostic test
            string subModuleName = module.GetDisplayName();
            DiagnosticResult.ResultCodes result = module.GetResult().GetResultCode();

            int current = SubModulesNames.IndexOf(subModuleName);
            Debug.WriteLine("current index: " + current);

            // Get submodule's progress and icon
            Image DoneIcon = DoneIconDict[subModuleName];
            ProgressBar ProgressBarSubModule = ProgressBarDict[subModuleName];

            if (DoneIcon is not null && ProgressBarSubModule is not null)
            {
                // Ok
                if (result == DiagnosticResult.ResultCodes.DIAG_OK)
                {
                    // Clearing the tooltip drops failure text left over from an earlier run.
                    DoneIcon.Source = GetImageSource(CheckCircleIcon);
                    DoneIcon.ToolTip = null;
                }

                // Fail
                if (result == DiagnosticResult.ResultCodes.DIAG_ERROR)
                {
                    List<string> resultsMessages = module.GetResult().GetFailLogs();
                    SetTooltip(DoneIcon, resultsMessages, NegativeIcon);
                }

                // Warning
                if (result == DiagnosticResult.ResultCodes.DIAG_WARNING)
                {
                    List<string> resultsMessages = module.GetResult().GetWarningLogs();
                    SetTooltip(DoneIcon, resultsMessages, WarningIcon);
                }

                // Hide progress and show icon
                ProgressBarSubModule.Visibility = Visibility.Hidden;
                DoneIcon.Visibility = Visibility.Visible;

                // Animation
                TransitionAnimationProvider.ApplyTransition(DoneIcon, Transition.FadeInWithSlide, 500);

            }

            int lastSubmoduleIndex = ModulesCount - 1;

            // Only the submodule whose name sits at index ModulesCount - 1 in SubModulesNames
            // closes the box. With an empty list this index is -1, which is also what IndexOf
            // returns for a name that is not in the list.
            if (current == lastSubmoduleIndex)
            {

                // expander progress
                if (ProgressMarkTracking is not null)
                {
                    // The last result forces the mark to "total/total", whatever step the backend
                    // last reported.
                    ProgressMarkTracking.Text = TotalSteps.ToString() + "/" + TotalSteps.ToString();
                }

                // Both header bars are hidden together, and only if both exist, matching how the
                // first submodule shows them.
                if (ProgressBarTracking is not null && ProgressBarAnimation is not null)
                {
                    ProgressBarTracking.Value = 100;
                    ProgressBarTracking.Visibility = Visibility.Collapsed;
                    ProgressBarAnimation.Visibility = Visibility.Collapsed;
                }

                if (FinalExpanderStatus is not null)
                {
                    FinalExpanderStatus.ToolTip = null;

                    // loop through each SubmoduleCurrentUiObject to verify if the Done icon is red or not
                    foreach (Image submoduleDoneIcon in DoneIconDict.Values)
                    {
                        // Verify if any of the submodules are Red Icon, if it is, break the loop
                        // Verify if any of the submodules are Yellow icon
                        if (GetImageUri(submoduleDoneIcon) == NegativeIcon)
                        {
                            FinalExpanderStatus.Source = GetImageSource(NegativeIcon);
                            break;
                        }
                        else if (GetImageUri(submoduleDoneIcon) == WarningIcon)
                            if (GenericDiagnostic.CancelationTokenSource.IsCancellationRequested)
                                SetTooltip(FinalExpanderStatus, module.GetResult().GetWarningLogs(), WarningIcon);
                            else
                                FinalExpanderStatus.Source = GetImageSource(WarningIcon);

                    }

                    FinalExpanderStatus.Visibility = Visibility.Visible;

                    // Animation
                    TransitionAnimationProvider.ApplyTransition(FinalExpanderStatus, Transition.FadeInWithSlide, 500);
                }

                // Finilize - hide expander
                CurrentUiObject.IsExpanded = false;

            }
        }

        // Sets Tooltip to done icon 
        private void SetTooltip(Image doneIcon, List<string> resultMessages, string sourceIcon)
        {
            string tooltipMessage = string.Join(Environment.NewLine, resultMessages);
            ToolTip toolTip = CreateToolTip(tooltipMessage);

            // The icon source is set here too, so callers only pass which icon to use.
            doneIcon.Source = GetImageSource(sourceIcon);
            doneIcon.ToolTip = toolTip;
            // One handler per icon, whatever the number of runs: leaving the icon closes the
            // tooltip it holds then, even if it was opened by hover.
            doneIcon.MouseLeave -= DoneIconMouseLeave;
            doneIcon.MouseLeave += DoneIconMouseLeave;
            ToolTipService.SetInitialShowDelay(doneIcon, 10); // tooltip should appear almost instantaneously when hovering over the image icon
        }

        private static void DoneIconMouseLeave(object sender, MouseEventArgs e)
        {
            if (((Image)sender).ToolTip is ToolTip toolTip)
                toolTip.IsOpen = false;
        }

        // Get Image Uri - Returns image URI from image
        protected static string GetImageUri(Image image)
        {
            if (image.Source is BitmapImage bitmapImage)
            {
                // Returns null when the source is not a BitmapImage or has no UriSource. That null
                // never equals a path constant.
                return bitmapImage.UriSource?.ToString();
            }
            return null;
        }

        // Image source - Returns bitmap image for the given uri
        public static BitmapImage GetImageSource(string uri)
        {
            BitmapImage bitmap = new();
            // Setting UriSource after construction must sit between BeginInit and EndInit.
            // RelativeOrAbsolute accepts both the relative component paths and full URIs.
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(uri, UriKind.RelativeOrAbsolute);
            bitmap.EndInit();
            return bitmap;
        }

        // Returns current expander for updates and modification
        public Expander GetThisElement()
        {
            return CurrentUiObject;
        }

        // Creates random name for UI Objects
        public static string GenerateObjName(string name)
        {
            // Hyphens are not allowed in a WPF Name, so they are removed from the 36-character
            // GUID text, leaving 32 hex digits. The prefix starts the name with a letter.
            return "JALRERA" + Guid.NewGuid().ToString().Replace("-", "") + name;
        }
    }
}
