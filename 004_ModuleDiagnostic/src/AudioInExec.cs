/*
 * Tests one microphone by a round trip through the default playback device. After a start delay it
 * beeps there, records five seconds through RecordAudio, plays the recording back on that same
 * playback device and asks the user whether they heard it. Each stage catches its own errors, logs
 * a failure and lets the run continue, and each completed stage advances progress toward the four
 * steps set in the constructor. A cancellation check before every stage can end the run early,
 * which leaves IsRunning set so that Stop restores the snapshot taken by the base Run.
 */
using System;
using System.Threading;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Executes an audio input diagnostic test for a specific device.
    /// </summary>
    public class AudioInExec : AudioDiagnostic
    {
        private const int RecordingTime = 5000; // Duration in milliseconds
        private const double BeepFrequency = 1000;
        private const int BeepDuration = 250;

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioInExec"/> class.
        /// </summary>
        /// <param name="info">Device properties used for the diagnostic.</param>
        /// <param name="parentDiagnostic">The parent diagnostic context.</param>
        public AudioInExec(AudioDeviceInfo.DeviceProperties info, GenericDiagnostic parentDiagnostic) : base(info, parentDiagnostic)
        {
            // The device name doubles as the module name, which Audio.Run matches against the
            // user's selected devices.
            Name = info.DeviceName;
            DisplayName = "Audio Input Device Diagnostic";
            Description = "Checks the functionality of audio input devices.";
            Progress.Steps = 4;
            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DeviceName);
        }

        /// <summary>
        /// Executes the diagnostic steps for the audio input device.
        /// </summary>
        public override void Run()
        {
            base.Run();

            // A missing device ends the run with a warning before IsRunning is set, so Stop will
            // not try to restore it.
            if (Audio.GetDeviceFromName(DeviceProps.DeviceName) == null)
            {
                Result.AddMessage("Device Disconnected.");
                Result.SetWarningLogs("O dissollelor foi desconectado.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
                return;
            }

            IsRunning = true;

            Result.Start(LogFile);

            if (IsCancelationRequested()) return;

            var isRecorded = false;
            byte[] recordedAudio = [];
            string defaultDeviceName = "";

            Result.AddMessage("Starting Audio Input Diagnostic");
            Thread.Sleep(Audio.TimeBeforeStarting);

            Result.AddMessage($"Audio Input Device: {DeviceProps.DeviceName}");

            try
            {
                if (IsCancelationRequested()) return;
                // Play test tone on the output to help the user
                defaultDeviceName = Audio.GetDefaultDevice(Audio.AudioDeviceType.Output).FriendlyName;
                Audio.SetMute(defaultDeviceName, false);
                DeviceProps.IsMuted = false;
                Audio.SetVolume(defaultDeviceName, 0.5f);
                DeviceProps.Volume = 0.5f;
                Audio.PlayTone(BeepFrequency, 0.5, BeepDuration, Audio.AudioChannel.Both, defaultDeviceName);

            }
            catch (Exception ex)
            {
                Result.AddMessage($"Error during 'AudioIn Diagnostic' step 0: {ex.Message}");
                Result.SetFailLogs("Erro identificado ao testar o microfone do sistema.");
            }

            if (IsCancelationRequested()) return;
            Progress.CurrentStep++;
            Result.AddMessage("Recording audio...");

            try
            {
                // Record audio for the test
                recordedAudio = Audio.RecordAudio(RecordingTime, 44100, 1, 16);
                isRecorded = true;
            }
            catch (Exception ex)
            {
                Result.AddMessage($"Error during 'AudioIn Diagnostic' step 1: {ex.Message}");
                Result.SetFailLogs("Erro identificado ao testar o microfone do sistema.");
            }

            if (IsCancelationRequested()) return;
            Progress.CurrentStep++;
            Result.AddMessage("Playing recorded audio...");

            // Play back the recorded audio on the output device
            try
            {
                // If recording failed, both the playback and the restore are skipped.
                if (isRecorded)
                {
                    // Play the recorded audio
                    Audio.PlayRecordedAudio(recordedAudio, RecordingTime, defaultDeviceName);
                    RestoreVolumeSettings();
                }
            }
            catch (Exception ex)
            {
                Result.AddMessage($"Error during 'AudioIn Diagnostic' step 2: {ex.Message}");
                Result.SetFailLogs("Erro identificado ao testar o microfone do sistema.");
            }

            if (IsCancelationRequested()) return;
            Progress.CurrentStep++;
            Result.AddMessage("Waiting for user response...");

            // The user's answer supplies the code passed to Finish.
            var testResult = GetUserAudioResponse(DeviceProps, Result);

            Result.Finish(testResult);
            Progress.CurrentStep++;

            IsRunning = false;
        }
    }
}
