/*
 * Shows an informational bar with a title, a message and a clickable link; each is stored in a
 * dependency property and copied by its setter into a named text block. The look is fixed: the
 * constructor applies the information icon and the sky-blue brush once. A ten-second
 * DispatcherTimer and the close button both hide the panel. Clicking the link opens the displayed
 * text through the shell.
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


namespace UIResourcesShared.Controls
{
    /// <summary>
    /// Interaction logic for InfoBarHyperlink.xaml
    /// </summary>
    public partial class InfoBarHyperlink : UserControl
    {
        #region External

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set
            {
                SetValue(MessageProperty, value);
                MessageTextBlock.Text = value;
            }
        }

        public string Hyperlink
        {
            get => (string)GetValue(HyperlinkProperty);
            set
            {
                SetValue(HyperlinkProperty, value);
                HyperlinkTextBlock.Text = value;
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
        #endregion External

        /// <summary>
        /// The registered names carry an InfoBarHyperlink prefix, but the wrappers reach the values
        /// through these fields, not by name.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("InfoBarHyperlinkMessageProperty",
                typeof(string), typeof(InfoBarHyperlink), new PropertyMetadata(null));
        public static readonly DependencyProperty HyperlinkProperty =
            DependencyProperty.Register("InfoBarHyperlinkHyperlinkProperty",
                typeof(string), typeof(InfoBarHyperlink), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("InfoBarHyperlinkTitleProperty",
                typeof(string), typeof(InfoBarHyperlink), new PropertyMetadata(null));

        public InfoBarHyperlink()
        {
            InitializeComponent();
            DataContext = this;
            // Called after InitializeComponent, because it writes to the Badge and MainDockPanel
            // elements that this call creates.
            SetImageIcon();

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

        private void SetImageIcon()
        {
            var background = (SolidColorBrush)FindResource("SolidColorSkyBlue");
            var informationImage = new BitmapImage(new Uri("pack://application:,,,/UIResourcesShared;Component/Assets/InfoBarIcons/Information.png"));

            Badge.Source = informationImage;
            MainDockPanel.Background = background;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            PanelInfoBarHyperlink.Visibility = Visibility.Hidden;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            PanelInfoBarHyperlink.Visibility = Visibility.Hidden;
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Parses the text block's content rather than the Hyperlink property. Text that is
                // empty or has no scheme, such as a bare host name, throws and lands in the catch.
                var uri = new Uri(HyperlinkTextBlock.Text);
                // UseShellExecute is needed for the operating system to open a URL with its
                // default handler; Process.Start throws if no handler exists.
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
                // The click is marked handled only on success, so a failed launch lets the event
                // keep routing.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                // Failures are reported only to the console, and the bar stays as it is.
                System.Console.Write($@"Error: {ex.Message}");
            }
        }
    }
}
