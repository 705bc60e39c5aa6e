/*
 * Tests one playback device by ear. After a start delay it unmutes the device at half volume and
 * plays an ascending eight-note scale on the left channel, then on the right. It then restores the
 * mute and volume snapshot taken by the base Run and asks the user whether both sides were heard.
 * Each stage catches its own errors, logs a failure and carries on, and each completed stage
 * advances progress toward the four steps set in the constructor. Cancellation is checked between
 * stages and before every note; an early return leaves IsRunning set so that Stop performs the
 * restore.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Executes an audio output diagnostic test for a specific device.
    /// </summary>
    public class AudioOutExec : AudioDiagnostic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AudioOutExec"/> class.
        /// </summary>
        /// <param name="info">Device properties used for the diagnostic.</param>
        /// <param name="parentDiagnostic">The parent diagnostic context.</param>
        public AudioOutExec(AudioDeviceInfo.DeviceProperties info, GenericDiagnostic parentDiagnostic) : base(info, parentDiagnostic)
        {
            // The device name doubles as the module name, which Audio.Run matches against the
            // user's selected devices.
            Name = info.DeviceName;
            DisplayName = "Audio Output Device Diagnostic";
            Description = "Checks the functionality of audio output devices.";
            Progress.Steps = 4;
            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DeviceName);
        }

        /// <summary>
        /// Executes the diagnostic steps for the audio output device.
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
            Result.AddMessage("Starting Audio Output Diagnostic");

            if (IsCancelationRequested()) return;

            // Each tuple holds frequency in Hz, duration in ms and volume, in the order the loops
            // below deconstruct them.
            var toneSequence = new List<(double, int, double)>
            {
                (261.63, 100, 0.8), // C4
                (293.66, 100, 0.8), // D4
                (329.63, 100, 0.8), // E4
                (349.23, 100, 0.8), // F4
                (392.00, 100, 0.8), // G4
                (440.00, 100, 0.8), // A4
                (493.88, 100, 0.8), // B4
                (523.25, 100, 0.8)  // C5
            };

            Thread.Sleep(Audio.TimeBeforeStarting);

            if (IsCancelationRequested()) return;

            try
            {
                Result.AddMessage($"Audio Output Device: {DeviceProps.DeviceName}");
                // Unmuting and setting half volume makes the test independent of the user's
                // settings. A failure here is logged, and the notes are still attempted.
                Audio.SetMute(DeviceProps.DeviceName, false);
                DeviceProps.IsMuted = false;
                Audio.SetVolume(DeviceProps.DeviceName, 0.5f);
                DeviceProps.Volume = 0.5f;
            }
            catch (Exception ex)
            {

                Result.AddMessage($"Error during 'AudioOut Diagnostic' execution: {ex.Message}");
                Result.SetFailLogs("Erro identificado ao testar o som do sistema.");
            }

            if (IsCancelationRequested()) return;
            Progress.CurrentStep++;
            Result.AddMessage("Playing left channel...");

            try
            {
                foreach (var (frequency, duration, volume) in toneSequence)
                {
                    if (IsCancelationRequested()) return;
                    // With a 100 ms fade, PlayTone blocks for 100 + 2 × 100 = 300 ms, so each
                    // channel's eight notes take about 2.4 seconds.
                    Audio.PlayTone(frequency, volume, duration, Audio.AudioChannel.Left, DeviceProps.DeviceName, 100);
                }
            }
            catch (Exception ex)
            {
                Result.AddMessage($"Error during 'AudioOut Diagnostic': Step 1 {ex.Message}");
                Result.SetFailLogs("Erro identificado ao testar o som do sistema.");
            }

            if (IsCancelationRequested()) return;
            Progress.CurrentStep++;
            Result.AddMessage("Playing right channel...");

            try
            {
                foreach (var (frequency, duration, volume) in toneSequence)
                {
                    if (IsCancelationRequested()) return;
                    Audio.PlayTone(frequency, volume, duration, Audio.AudioChannel.Right, DeviceProps.DeviceName, 100);
                }
            }
            catch (Exception ex)
            {
                Result.AddMessage($"Error during 'AudioOut Diagnostic': Step 2: {ex.Message}");
                Result.SetFailLogs("Erro identificado ao testar o som do sistema.");
            }

            // Restores the snapshot even when a channel step failed, and does so before waiting
            // for the user. The try keeps a vanished device from ending the run.
            try
            {
                RestoreVolumeSettings();
            }
            catch (Exception ex)
            {
                Result.AddMessage($"Error during 'AudioOut Diagnostic' execution: {ex.Message}");
                Result.SetFailLogs("Erro identificado ao testar o som do sistema.");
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
