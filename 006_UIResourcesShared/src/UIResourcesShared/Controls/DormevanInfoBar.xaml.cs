/*
 * Shows a dismissable status bar whose title, message and severity are stored in dependency
 * properties; each setter also pushes its value straight into named XAML elements. Setting
 * Severity picks a badge image and a background brush from application resources through
 * SetImageIcon. A DispatcherTimer created in the constructor hides the panel on each tick, and the
 * close button hides it the same way; neither path shows it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using UIResourcesShared.Model;

namespace UIResourcesShared.Controls
{
    /// <summary>
    /// Interaction logic for DormevanInfoBar.xaml
    /// </summary>
    public partial class DormevanInfoBar : UserControl
    {
        #region External

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set
            {
                SetValue(MessageProperty, value);
                // The display is updated here in the CLR setter, not through a property-changed
                // callback on the registration.
                MessageTextBlock.Text = value;
            }
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                SetValue(TitleProperty, value);
                TitleTextBlock.Text = value;
            }
        }

        public EnumDormevanInfoBar Severity
        {
            get => (EnumDormevanInfoBar)GetValue(SeverityProperty);
            set
            {
                SetValue(SeverityProperty, value);
                // Icon and background change only when this setter runs. Until then they are
                // whatever the XAML declares, even though the property's default is Informational.
                SetImageIcon(value);
            }
        }
        #endregion External


        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("MessageProperty",
                typeof(string), typeof(DormevanInfoBar), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("TitleProperty",
                typeof(string), typeof(DormevanInfoBar), new PropertyMetadata(null));

        /// <summary>
        /// default(EnumDormevanInfoBar) is Informational, the first member.
        /// </summary>
        public static readonly DependencyProperty SeverityProperty =
            DependencyProperty.Register("SeverityProperty",
                typeof(EnumDormevanInfoBar), typeof(DormevanInfoBar), new PropertyMetadata(default(EnumDormevanInfoBar)));

        public DormevanInfoBar()
        {
            InitializeComponent();
            // Makes the control its own binding source, so XAML bindings inside it resolve against
            // these properties.
            DataContext = this;
            // The ten seconds count from construction, not from when the bar is first shown. The
            // timer keeps firing every ten seconds while the bar is in a window; it is stopped
            // while the bar is out of one, so that it does not keep the bar alive.
            var timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(10)// hide after 10 seconds of being displayed
            };
            timer.Tick += Timer_Tick;

            timer.Start();
            Unloaded += (_, _) => timer.Stop();
            Loaded += (_, _) => timer.Start();
        }

        private void SetImageIcon(EnumDormevanInfoBar value)
        {
            switch (value)
            {
                case EnumDormevanInfoBar.Informational:
                    // FindResource searches the element tree and the application resources and
                    // throws if the key is absent, so each brush key must exist when this runs.
                    var bgColorInformation = (SolidColorBrush)FindResource("SolidColorSkyBlue");
                    // Pack URI to an image compiled into the UIResourcesShared assembly. A new
                    // BitmapImage is built on every Severity assignment.
                    var informationImage =
                        new BitmapImage(
                            new Uri(
                                "pack://application:,,,/UIResourcesShared;Component/Assets/InfoBarIcons/Information.png"));

                    Badge.Source = informationImage;
                    MainDockPanel.Background = bgColorInformation;
                    break;

                case EnumDormevanInfoBar.Attention:
                    var bgColorAttention = (SolidColorBrush)FindResource("SolidColorPeachOrange");
                    var attentionImage =
                        new BitmapImage(
                            new Uri(
                                "pack://application:,,,/UIResourcesShared;Component/Assets/InfoBarIcons/Attention.png"));
                    Badge.Source = attentionImage;
                    MainDockPanel.Background = bgColorAttention;
                    break;

                case EnumDormevanInfoBar.Error:
                    var bgColorError = (SolidColorBrush)FindResource("SolidColorPaleRoseRed");
                    var errorImage =
                        new BitmapImage(
                            new Uri("pack://application:,,,/UIResourcesShared;Component/Assets/InfoBarIcons/Error.png"));
                    Badge.Source = errorImage;
                    MainDockPanel.Background = bgColorError;
                    break;

                // Covers Success and any value outside the named members, such as
                // (EnumDormevanInfoBar)7; all of these get the success icon and colour.
                default:
                    var bgColorDefault = (SolidColorBrush)FindResource("SolidColorLightAquamarine");
                    var image =
                        new BitmapImage(
                            new Uri(
                                "pack://application:,,,/UIResourcesShared;Component/Assets/InfoBarIcons/Success.png"));
                    Badge.Source = image;
                    MainDockPanel.Background = bgColorDefault;
                    break;
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Hidden keeps the bar's layout space reserved, unlike Collapsed. The timer is not
            // stopped, so later ticks repeat the same assignment.
            PanelDormevanInfoBar.Visibility = Visibility.Hidden;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Dismisses early with the same Hidden state the timer uses, while the timer keeps
            // running.
            PanelDormevanInfoBar.Visibility = Visibility.Hidden;
        }
    }
}
