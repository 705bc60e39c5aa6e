/*
 * Shows a warning dialog asking whether to start a long, battery-stressing test, using the same
 * overlay, blur and countdown pattern as the audio dialog. Both buttons, and the countdown running
 * out, lead to UpdateDeviceStatus, which closes the dialog either way. Timeout is shared with
 * CloseDialog, which sets it to -1 so a later tick cannot take the timeout path.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Wpf.Ui.Animations;
using UIResourcesShared.Controls;

namespace ModuleDiagnostic
{
    public class BatteryPopup
    {
        private readonly string InOrOut;
        private readonly string DeviceName;
        private readonly Grid MainGrid;
        private readonly DormevanContentDialog Dialog;
        private readonly ScrollViewer MainScroll;
        private int Timeout;

        public BatteryPopup(Page page, string device, string option1, string option2, int timeout, string inOrOut)
        {
            DeviceName = device;
            InOrOut = inOrOut;
            Timeout = timeout;
            MainGrid = (Grid)page.FindName("DiagnosticsGrid");
            MainScroll = (ScrollViewer)page.FindName("MainScroll");

            Dialog = new DormevanContentDialog
            {
                Name = "dialog",
                Message = "Este teste pode levar um grande tempo e estressar a bateria. Deseja continuar?",
                Title = "Atenção!",
                PrimaryButtonText = option1,
                SecondaryButtonText = option2,
                PrimaryButtonAction = FirstButtonPressed,
                SecondaryButtonAction = SecondButtonPressed,
                Width = 450,
                Height = 250
            };

            Dialog.Visibility = Visibility.Visible;
            Grid.SetRow(Dialog, 1);
            Panel.SetZIndex(Dialog, 2);
            TransitionAnimationProvider.ApplyTransition(Dialog, Transition.FadeInWithSlide, 500);
            MainScroll.Effect = new BlurEffect() { Radius = 10 };
            MainGrid.Children.Add(Dialog);

            // This runs synchronously up to its first await, so a timeout of 0 closes the dialog
            // before the constructor returns.
            StartTimeoutCountdown();
        }

        private async void StartTimeoutCountdown()
        {
            while (Timeout > 0)
            {
                await Task.Delay(1000);
                Timeout--;
                // After the first second the title changes from the initial warning text to this
                // prompt, and it is rewritten on each tick.
                Dialog.Title = "Deseja continuar?";
            }

            // The value is exactly 0 only when the countdown ran out. After CloseDialog it is
            // negative, so this step is skipped.
            if (Timeout == 0)
            {
                SecondButtonPressed(null, null);
            }
        }

        private void FirstButtonPressed(object sender, RoutedEventArgs e)
        {
            UpdateDeviceStatus(true);
        }

        private void SecondButtonPressed(object sender, RoutedEventArgs e)
        {
            UpdateDeviceStatus(false);
        }

        /// <summary>
        /// Both the true and false outcomes end here, and both just close the dialog.
        /// </summary>
        private void UpdateDeviceStatus(bool status)
        {
            this.CloseDialog();
        }

        private void CloseDialog()
        {
            Dialog.Visibility = Visibility.Collapsed;
            MainGrid.Children.Remove(Dialog);
            MainScroll.Effect = null;
            Timeout = -1;
        }
    }
}
