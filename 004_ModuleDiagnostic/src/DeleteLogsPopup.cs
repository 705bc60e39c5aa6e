/*
 * Asks for confirmation before deleting all diagnostic logs, shown as an overlay on the page's
 * DiagnosticsGrid with the scroll view blurred. Confirming deletes the log folder through
 * LogContext, resets the diagnostic settings registry, closes the dialog, disables the delete and
 * export buttons and hides the report container. Declining, or letting the countdown run out,
 * closes the dialog and re-enables only the delete button. CloseDialog sets the shared Timeout to
 * -1 so an answered dialog is not also cancelled by the countdown.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Wpf.Ui.Animations;
using UIResourcesShared.Controls;

namespace ModuleDiagnostic
{
    public class DeleteLogsPopUp
    {
        private readonly Grid MainGrid;
        private readonly DormevanContentDialog Dialog;
        private readonly ScrollViewer MainScroll;
        private readonly Button DeleteLogButton;
        private readonly Button ExportLogButton;
        private readonly Grid DiagnosticsReportContainer;
        private int Timeout;

        public DeleteLogsPopUp(Page page, string option1, string option2, int timeout)
        {
            Timeout = timeout;
            MainGrid = (Grid)page.FindName("DiagnosticsGrid");
            MainScroll = (ScrollViewer)page.FindName("MainScroll");
            DeleteLogButton = (Button)page.FindName("DeleteLogs");
            ExportLogButton = (Button)page.FindName("ExportLogs");
            // The buttons and the report container are kept so the handlers can change their state
            // when the dialog is answered.
            DiagnosticsReportContainer = (Grid)page.FindName("DiagnosticsReportContainer");


            Dialog = new DormevanContentDialog
            {
                Name = "dialog",
                Message = "Deseja excluir todos os logs?",
                Title = "Confirmação",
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

            StartTimeoutCountdown();
        }

        private async void StartTimeoutCountdown()
        {
            while (Timeout > 0)
            {
                await Task.Delay(1000);
                Timeout--;
                Dialog.Title = "Confirmação";
            }

            // When the countdown runs out, it counts as a cancel, not a deletion.
            if (Timeout == 0)
            {
                SecondButtonPressed(null, null);
            }
        }

        private void FirstButtonPressed(object sender, RoutedEventArgs e)
        {
            // The deletion and the registry reset run before the dialog closes. If either throws,
            // CloseDialog is not reached and the dialog stays open.
            LogContext.Instance.deleteLogFolder();
            new DiagnosticSettingsController().ResetRegistry();
            CloseDialog();
            // With the logs gone, export and delete stay disabled and the report area is hidden.
            DeleteLogButton.IsEnabled = false;
            ExportLogButton.IsEnabled = false;
            DiagnosticsReportContainer.Visibility = Visibility.Collapsed;

        }

        private void SecondButtonPressed(object sender, RoutedEventArgs e)
        {
            CloseDialog();
            // Only the delete button is re-enabled here; ExportLogButton keeps whatever state it
            // already had.
            DeleteLogButton.IsEnabled = true;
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
