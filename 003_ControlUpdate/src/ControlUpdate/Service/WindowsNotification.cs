/*
 * Shows a Windows toast asking whether to update, with two background-activated buttons whose
 * arguments are the strings true and false. Clicks are not handled here; they arrive through
 * ToastNotificationManagerCompat.OnActivated, which Program subscribes before calling this.
 */
using Microsoft.Toolkit.Uwp.Notifications;

namespace ControlUpdate.Service
{
    internal static class WindowsNotification
    {
        //Desktop notification:
        private const string Title = "Atualização Control Center Sollelor";
        private const string Description = "Uma nova versão está disponível. Deseja realizar a atualização?";
        private const string PrimaryButtonText = "Sim";
        private const string SecondaryButtonText = "Não";
        private const int ExpirationTimeWindowsNotification = 10;

        public static Task<bool> SendWindowsNotification()
        {
            // Send notification:
            try
            {
                // Clears this app's earlier toasts so only the new prompt remains.
                ToastNotificationManagerCompat.History.Clear();

                new ToastContentBuilder()
                .AddHeader(Guid.NewGuid().ToString(), Title, "")
                .AddArgument("false")
                .SetToastDuration(ToastDuration.Long)
                .AddButton(PrimaryButtonText, ToastActivationType.Background, "true")
                .AddButton(SecondaryButtonText, ToastActivationType.Background, "false")
                .AddText(Description)
                .Schedule(DateTime.Now.AddMilliseconds(100), toast =>
                {
                    // Expiry is measured from when this callback runs during scheduling, so the
                    // toast disappears about ten seconds after it is built.
                    toast.ExpirationTime = DateTime.Now.AddSeconds(ExpirationTimeWindowsNotification);
                });

                // True only means scheduling succeeded, not that the user answered.
                return Task.FromResult(true);
            }
            catch (Exception)
            {                
                return Task.FromResult(false);
            }
        }
    }
}
