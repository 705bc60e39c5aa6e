/*
 * Shared base for per-device audio tests. Run looks the device up by name and snapshots its mute
 * state and volume. Subclasses then change those settings and play or record, and
 * RestoreVolumeSettings writes the snapshot back. IsRunning marks the span between a subclass's
 * device check and the end of its run, so Stop knows whether there is a snapshot to restore.
 * GetUserAudioResponse turns the user's answer, shared through AudioDataShare, into a result code.
 */
namespace ModuleDiagnostic
{
    /// <summary>
    /// Provides diagnostics functionality for testing audio devices.
    /// </summary>
    public class AudioDiagnostic : GenericDiagnostic
    {
        /// <summary>
        /// Held by reference; RestoreVolumeSettings and the subclasses write the device's current
        /// mute state and volume back into it.
        /// </summary>
        protected readonly AudioDeviceInfo.DeviceProperties DeviceProps;

        /// <summary>
        /// Subclasses set this true after their own device check. It goes false only when a run
        /// completes or Stop is called, so a run that returns early on cancellation leaves it true
        /// until Stop.
        /// </summary>
        protected bool IsRunning = false;
        /// <summary>
        /// Snapshot taken by Run; it stays at its default if the device was missing.
        /// </summary>
        protected bool CurrentMuteState = false;
        protected float CurrentVolumeLevel = 0f;


        /// <summary>
        /// Initializes a new instance of the <see cref="AudioDiagnostic"/> class.
        /// </summary>
        /// <param name="props">The properties of the device to test.</param>
        /// <param name="parentDiagnostic">The parent diagnostic instance.</param>
        protected AudioDiagnostic(AudioDeviceInfo.DeviceProperties props, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            DeviceProps = props;
        }

        public override void Run()
        {
            var device = Audio.GetDeviceFromName(DeviceProps.DeviceName);

            // A missing device raises the shared disconnected flag and skips the snapshot;
            // subclasses check again and report a warning.
            if (device == null)
            {
                AudioDataShare.AudioDeviceDisconnected = true;
                return;
            }

            CurrentMuteState = Audio.GetMute(DeviceProps.DeviceName);
            CurrentVolumeLevel = Audio.GetVolume(DeviceProps.DeviceName);
        }

        /// <summary>
        /// Restores the snapshot, because runs that return early on cancellation skip their own
        /// restore. Only a run past its device check took the snapshot, and only a device still
        /// present can be restored.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            AudioDataShare.AudioTestInterrupted = true;

            if (IsRunning && Audio.GetDeviceFromName(DeviceProps.DeviceName) != null)
                RestoreVolumeSettings();

            IsRunning = false;
        }

        public static DiagnosticResult.ResultCodes GetUserAudioResponse(AudioDeviceInfo.DeviceProperties DeviceProps, DiagnosticResult Result)
        {
            var response = DiagnosticResult.ResultCodes.DIAG_ERROR;
            // Blocks until the user answers for this device name or Audio.UserResponseTimeout (30
            // seconds) passes.
            var audioResponse = AudioDataShare.WaitForUserResponse(DeviceProps.DeviceName, Audio.UserResponseTimeout);

            // Only Yes yields DIAG_OK, and an interruption yields DIAG_WARNING; No, Timeout and
            // any other value give DIAG_ERROR with a fail log.
            switch (audioResponse)
            {
                case AudioDataShare.UserAudioResponse.Yes:
                    Result.AddMessage("User Audio Response: Yes");
                    response = DiagnosticResult.ResultCodes.DIAG_OK;
                    break;
                case AudioDataShare.UserAudioResponse.No:
                    Result.AddMessage("User Audio Response: No");
                    Result.SetFailLogs("Falha ao reproduzir som ao usuário.");
                    response = DiagnosticResult.ResultCodes.DIAG_ERROR;
                    break;
                case AudioDataShare.UserAudioResponse.Timeout:
                    Result.AddMessage("User Audio Response: Timeout");
                    Result.SetFailLogs("Sem resposta do usuário.");
                    response = DiagnosticResult.ResultCodes.DIAG_ERROR;
                    break;
                case AudioDataShare.UserAudioResponse.DiagnosticInterrupted:
                    Result.AddMessage("Diagnostics has been interrupted. Some checks may not have been completed.");
                    Result.SetWarningLogs("O diagnóstico foi interrompido. Algumas verificações podem não ter sido concluídas.");
                    response = DiagnosticResult.ResultCodes.DIAG_WARNING;
                    break;
                default:
                    Result.AddMessage("User Audio Response: Unknown");
                    Result.SetFailLogs("Não foi possível reproduzir som ao usuário.");
                    response = DiagnosticResult.ResultCodes.DIAG_ERROR;
                    break;
            }

            return response;
        }

        public bool GetIsRunning()
        {
            return IsRunning;
        }

        protected void RestoreVolumeSettings()
        {
            // Mute is restored before volume. Both calls throw InvalidOperationException if the
            // device is gone, which is why Stop checks that it is present first.
            Audio.SetMute(DeviceProps.DeviceName, CurrentMuteState);
            DeviceProps.IsMuted = CurrentMuteState;

            Audio.SetVolume(DeviceProps.DeviceName, CurrentVolumeLevel);
            DeviceProps.Volume = CurrentVolumeLevel;
        }
    }
}
