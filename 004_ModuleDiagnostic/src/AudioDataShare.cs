using System.Collections.Concurrent;

namespace ModuleDiagnostic
{
    /// <summary>
    /// State shared by the audio boxes (UI thread) and the audio tests (worker thread): the devices
    /// the user selected, the user's answer per device (null or absent until given) and the
    /// disconnection and interruption flags.
    /// </summary>
    public static class AudioDataShare
    {
        public enum UserAudioResponse
        {
            Yes,
            No,
            Timeout,
            DiagnosticInterrupted
        }

        public static List<string> SelectedInputDevices { get; } = [];
        public static List<string> SelectedOutputDevices { get; } = [];

        public static ConcurrentDictionary<string, bool?> InputDevicesStatus { get; } = new();
        public static ConcurrentDictionary<string, bool?> OutputDevicesStatus { get; } = new();

        public static bool AudioDeviceDisconnected { get; set; } = false;
        public static bool AudioTestInterrupted { get; set; } = false;

        /// <summary>
        /// Forgets the answers and flags of the last run; the selections stay.
        /// </summary>
        public static void Reset()
        {
            InputDevicesStatus.Clear();
            OutputDevicesStatus.Clear();
            AudioDeviceDisconnected = false;
            AudioTestInterrupted = false;
        }

        /// <summary>
        /// Waits for the user's answer about the device, looked up in both answer lists, checking
        /// every 100 ms. A cancelled run gives DiagnosticInterrupted; no answer within the timeout
        /// gives Timeout.
        /// </summary>
        public static UserAudioResponse WaitForUserResponse(string deviceName, int timeoutSeconds)
        {
            DateTime deadline = DateTime.Now.AddSeconds(timeoutSeconds);
            while (true)
            {
                if (GenericDiagnostic.CancelationTokenSource?.IsCancellationRequested == true)
                    return UserAudioResponse.DiagnosticInterrupted;

                if ((InputDevicesStatus.TryGetValue(deviceName, out bool? answer) && answer.HasValue) ||
                    (OutputDevicesStatus.TryGetValue(deviceName, out answer) && answer.HasValue))
                    return answer.Value ? UserAudioResponse.Yes : UserAudioResponse.No;

                if (DateTime.Now >= deadline)
                    return UserAudioResponse.Timeout;

                Thread.Sleep(100);
            }
        }
    }
}
