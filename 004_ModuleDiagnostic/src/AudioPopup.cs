/*
 * Shows a yes/no dialog asking whether a device's sound was heard, and stores the answer as a
 * boolean in AudioDataShare under the device name. The constructor finds the page's
 * DiagnosticsGrid and MainScroll, adds the dialog to the grid, blurs the scroll view and starts a
 * one-second countdown. Either button, or the countdown running out, calls UpdateDeviceStatus,
 * which records the result and closes the dialog. CloseDialog sets the shared Timeout to -1 so the
 * countdown cannot answer a second time.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Wpf.Ui.Animations;
using UIResourcesShared.Controls;

namespace ModuleDiagnostic
{
    public class AudioPopUp
    {
        private readonly string InOrOut;
        private readonly string DeviceName;
        private readonly Grid MainGrid;
        private readonly DormevanContentDialog Dialog;
        private readonly ScrollViewer MainScroll;
        /// <summary>
        /// Seconds left before the dialog answers "no" by itself; -1 once the dialog is closed.
        /// </summary>
        private int Timeout;

        public AudioPopUp(Page page, string device, string option1, string option2, int timeout, string inOrOut)
        {
            DeviceName = device;
            InOrOut = inOrOut;
            Timeout = timeout;
            MainGrid = (Grid)page.FindName("DiagnosticsGrid");
            MainScroll = (ScrollViewer)page.FindName("MainScroll");

            Dialog = new DormevanContentDialog
            {
                Name = "dialog",
                Message = $"O som do dissollelor {device} foi reproduzido corretamente?",
                Title = "O som foi ouvido corretamente?",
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

            // This is not awaited and runs synchronously up to its first await. A timeout of 0
            // therefore answers "no" before the constructor returns, and a negative timeout never
            // answers by itself.
            StartTimeoutCountdown();
        }

        private async void StartTimeoutCountdown()
        {
            // With timeout 3, the value ticks to 2, 1 and 0 over about three seconds, then the
            // dialog answers "no". If CloseDialog sets -1 during a delay, the decrement makes it
            // -2, so both the loop and the final check fail and a user's answer is kept.
            while (Timeout > 0)
            {
                await Task.Delay(1000);
                Timeout--;
                Dialog.Title = "O som foi ouvido corretamente?";
            }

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

        private void UpdateDeviceStatus(bool status)
        {
            // Only the exact string "Out" targets the output map. Any other value, including null,
            // writes to the input map.
            if (InOrOut == "Out")
            {
                AudioDataShare.OutputDevicesStatus[DeviceName] = status;
            }
            else
            {
                AudioDataShare.InputDevicesStatus[DeviceName] = status;
            }

            this.CloseDialog();
        }

        private void CloseDialog()
        {
            Dialog.Visibility = Visibility.Collapsed;
            MainGrid.Children.Remove(Dialog);
            MainScroll.Effect = null;
            // A negative value ends the countdown after its current delay without triggering the
            // timeout answer.
            Timeout = -1;
        }
    }
}
