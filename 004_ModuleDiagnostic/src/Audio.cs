using System.Management;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Parent diagnostic for audio devices, with static helpers for tones, recording, playback,
    /// volume and mute that the per-device sub-modules call.
    /// </summary>
    public class Audio(AudioDeviceInfo audioDeviceInfo) : GenericDiagnostic
    {
        protected readonly AudioDeviceInfo AudioInfo = audioDeviceInfo;

        public enum AudioChannel
        {
            Left,
            Right,
            Both
        }

        public enum AudioDeviceType
        {
            Input,  // Microphones (recording devices)
            Output  // Speakers (playback devices)
        }


        public const double MinimumVolume = 0.5;
        public const int UserResponseTimeout = 30;         // Seconds
        public const int TimeBeforeStarting = 3000;         // Milliseconds

        protected readonly List<GenericDiagnostic> audioModules = [];

        public override void Run()
        {
            // Only sub-modules enabled in the options run, and only if their name is in the
            // selected input or output device list; each result is merged into this one.
            foreach (var subModule in audioModules.Where(subModule => Options.CheckOption(Options.Submodules, subModule)))
            {
                if (AudioDataShare.SelectedInputDevices.Contains(subModule.GetName()) || AudioDataShare.SelectedOutputDevices.Contains(subModule.GetName()))
                {
                    subModule.Run();
                    SetFinalResult(subModule.GetResult(), Result);
                }
            }
        }

        public override DiagnosticProgress GetProgress()
        {
            int currentStep = 0;

            // Sums the current step of enabled sub-modules only, so progress reflects just the
            // selected tests.
            foreach (var module in audioModules.Where(module => Options.CheckOption(Options.Submodules, module)))
            {
                currentStep += module.GetProgress().CurrentStep;
            }

            Progress.CurrentStep = currentStep;

            return Progress;
        }
        public override List<string> GetLogs()
        {
            List<string> logs = [];

            foreach (var module in audioModules.Where(m => Options.CheckOption(Options.Submodules, m)))
            {
                logs.AddRange(module.GetLogs());
            }

            return logs;
        }

        public override string GetModuleId()
        {
            var moduleId = Name?.ToLower() ?? "unknown";
            return moduleId;
        }

        public override List<GenericDiagnostic> GetSubModule()
        {
            return audioModules;
        }

        public AudioDeviceInfo GetAudioInfo()
        {
            return AudioInfo;
        }

        /// <summary>
        /// Blocks the calling thread for the duration plus two fade lengths. For example, a 100 ms
        /// tone with a 100 ms fade waits 300 ms. A frequency of 0 passes validation.
        /// </summary>
        public static void PlayTone(
           double frequency,             // Frequency in Hz
           double volume,                // Volume in range [0, 1]
           int duration,                 // Duration in milliseconds
           AudioChannel channel,         // Channel (Left, Right, or Both)
           string deviceName,            // Device name
           int? fadeDuration = null      // Optional: Fade-in/out duration in milliseconds
            )
        {
            if (frequency < 0) throw new ArgumentException("Frequency must be positive.", nameof(frequency));
            if (volume < 0 || volume > 1) throw new ArgumentException("Volume must be between 0 and 1.", nameof(volume));
            if (duration < 0) throw new ArgumentException("Duration must be positive.", nameof(duration));

            int sampleRate = 44100; // Standard sample rate
            // PanningSampleProvider needs a mono source, so the generator is built with one
            // channel and turned into stereo afterwards.
            var signalGenerator = new SignalGenerator(sampleRate, 1) // Mono signal
            {
                Frequency = frequency,
                Gain = volume,
                Type = SignalGeneratorType.Sin
            };

            ISampleProvider sampleProvider = channel switch
            {
                AudioChannel.Left => new PanningSampleProvider(signalGenerator) { Pan = -1f }, // Pan fully left
                AudioChannel.Right => new PanningSampleProvider(signalGenerator) { Pan = 1f },  // Pan fully right
                AudioChannel.Both => signalGenerator.ToStereo(1f, 1f), // Equal volume for both channels
                _ => throw new NotSupportedException($"Channel {channel} is not supported.")
            };

            // Add fade-in/out if specified
            if (fadeDuration.HasValue && fadeDuration.Value > 0)
            {
                var fadeSampleProvider = new FadeInOutSampleProvider(sampleProvider, true);
                sampleProvider = fadeSampleProvider;

                // Fade in at the start
                fadeSampleProvider.BeginFadeIn(fadeDuration.Value);
            }

            // Get the device by name
            var device = GetDeviceFromName(deviceName);

            // An unknown device name plays nothing and returns without an exception;
            // PlayRecordedAudio throws in the same case.
            if (device != null)
            {
                // Play the signal
                using var wasapiOut = new WasapiOut(device, AudioClientShareMode.Shared, true, 200); // 200ms latency
                wasapiOut.Init(sampleProvider);
                wasapiOut.Play();
                // A null fade counts as 0, so the wait equals the duration.
                int totalDuration = duration + fadeDuration.GetValueOrDefault() * 2;
                Task.Delay(TimeSpan.FromMilliseconds(totalDuration)).Wait();
                wasapiOut.Stop();
            }
        }

        /// <summary>
        /// Returns raw PCM bytes with no header, captured while the thread sleeps. For example,
        /// 5000 ms at 44100 Hz, 16-bit mono is about 88,200 bytes/s × 5 = 441,000 bytes. The exact
        /// length depends on which buffers arrived before the stop.
        /// </summary>
        public static byte[] RecordAudio(
            int duration,             // Duration in milliseconds
            int sampleRate = 44100,           // Sample rate (default 44.1kHz)
            int channels = 1,                 // Number of channels (default mono)
            int bitsPerSample = 16            // Bits per sample (default 16-bit)
        )
        {
            if (duration <= 0)
                throw new ArgumentException("Duration must be positive.", nameof(duration));
            if (sampleRate <= 0)
                throw new ArgumentException("Sample rate must be positive.", nameof(sampleRate));
            if (channels <= 0)
                throw new ArgumentException("Channels must be positive.", nameof(channels));
            if (bitsPerSample != 8 && bitsPerSample != 16)
                throw new ArgumentException("Bits per sample must be 8 or 16.", nameof(bitsPerSample));

            // Configure the audio format
            var waveFormat = new WaveFormat(sampleRate, bitsPerSample, channels);

            using var waveInEvent = new WaveInEvent
            {
                WaveFormat = waveFormat,
                BufferMilliseconds = 100  // Lower latency
            };

            // Prepare a memory stream to store audio data
            using var memoryStream = new MemoryStream();

            waveInEvent.DataAvailable += (s, audioInput) =>
            {
                try
                {
                    // Write the captured audio buffer directly to the memory stream
                    memoryStream.Write(audioInput.Buffer, 0, audioInput.BytesRecorded);
                }
                catch (Exception ex)
                {
                    // Wrap errors during data capture
                    throw new InvalidOperationException("An error occurred during recording.", ex);
                }
            };

            // The capture thread may still deliver a buffer after StopRecording; the stream is read
            // only once it has stopped.
            using var recordingStopped = new ManualResetEventSlim();
            waveInEvent.RecordingStopped += (s, e) => recordingStopped.Set();

            waveInEvent.StartRecording();
            Thread.Sleep(duration);
            waveInEvent.StopRecording();
            recordingStopped.Wait();

            // The bytes are copied out before the stream is disposed at the end of the method.
            var audioData = memoryStream.ToArray();
            return audioData;
        }


        /// <summary>
        /// Plays recorded audio using the specified audio device.
        /// </summary>
        /// <param name="recordedAudio">Byte array containing the recorded audio data.</param>
        /// <param name="duration">Duration to play the audio in milliseconds.</param>
        /// <param name="deviceName">The name of the audio output device.</param>
        /// <exception cref="ArgumentException">Thrown when audio data is invalid or the device is not found.</exception>
        public static void PlayRecordedAudio(byte[] recordedAudio, int duration, string deviceName)
        {
            if (recordedAudio == null || recordedAudio.Length == 0)
            {
                throw new ArgumentException("Recorded audio data cannot be null or empty.", nameof(recordedAudio));
            }

            var device = GetDeviceFromName(deviceName);

            if (device != null)
            {
                using var wasapiOut = new WasapiOut(device, AudioClientShareMode.Shared, true, 200); // 200ms latency
                // Create a raw stream from the recorded audio bytes
                var waveFormat = new WaveFormat(44100, 1);
                var rawStream = new RawSourceWaveStream(recordedAudio, 0, recordedAudio.Length, waveFormat);

                // Initialize the WasapiOut device with the raw stream
                wasapiOut.Init(rawStream);
                wasapiOut.Play();
                // Playback lasts for the given duration, not the data length. Shorter data leaves
                // silence and longer data is cut off.
                Task.Delay(TimeSpan.FromMilliseconds(duration)).Wait();
                wasapiOut.Stop();
            }
            else
            {
                throw new ArgumentException($"Audio device '{deviceName}' not found.", nameof(deviceName));
            }
        }

        /// <summary>
        /// Gets the default audio device for the specified type.
        /// </summary>
        /// <param name="deviceType">The type of audio device (Input or Output).</param>
        /// <returns>The default MMDevice for the specified type.</returns>
        /// <exception cref="ArgumentException">Thrown when the device type is invalid.</exception>
        public static MMDevice GetDefaultDevice(AudioDeviceType deviceType)
        {
            DataFlow dataFlow = deviceType switch
            {
                AudioDeviceType.Input => DataFlow.Capture,
                AudioDeviceType.Output => DataFlow.Render,
                _ => throw new ArgumentException("Invalid device type.", nameof(deviceType))
            };

            using var deviceEnumerator = new MMDeviceEnumerator();
            // Uses the Multimedia role's default endpoint for the chosen direction.
            return deviceEnumerator.GetDefaultAudioEndpoint(dataFlow, Role.Multimedia);
        }


        /// <summary>
        /// Searches active playback endpoints first and then recording endpoints. The first
        /// case-insensitive name match wins, so a speaker and a microphone with the same name
        /// resolve to the speaker. Returns null when nothing matches and throws on a blank name.
        /// </summary>
        public static MMDevice? GetDeviceFromName(string deviceName)
        {
            // Validate input
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                throw new ArgumentException("Device name cannot be null or empty.", nameof(deviceName));
            }

            // Enumerate through devices to find match
            using var deviceEnumerator = new MMDeviceEnumerator();

            // Get all output and input devices
            var devices = deviceEnumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active) // Playback
                .Concat(deviceEnumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active)); // Recording

            var matchedDevice = devices.FirstOrDefault(d => d.FriendlyName.Equals(deviceName, StringComparison.OrdinalIgnoreCase));
            return matchedDevice;
        }

        public static float GetVolume(string deviceName)
        {
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                throw new ArgumentException("Device name cannot be null or empty.", nameof(deviceName));
            }

            var device = GetDeviceFromName(deviceName)
                ?? throw new InvalidOperationException($"Audio device '{deviceName}' not found.");

            // Scalar volume in the range 0 to 1.
            return device.AudioEndpointVolume.MasterVolumeLevelScalar;
        }

        public static void SetVolume(string deviceName, float newVolume)
        {

            // Validate input
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                throw new ArgumentException("Device name cannot be null or empty.", nameof(deviceName));
            }
            if (newVolume < 0.0f || newVolume > 1.0f)
            {
                throw new ArgumentOutOfRangeException(nameof(newVolume), "Volume must be between 0 and 1 (0% to 100%).");
            }

            var device = GetDeviceFromName(deviceName)
                ?? throw new InvalidOperationException($"Audio device '{deviceName}' not found.");

            device.AudioEndpointVolume.MasterVolumeLevelScalar = newVolume;
        }

        public static void SetMute(string deviceName, bool mute)
        {
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                throw new ArgumentException("Device name cannot be null or empty.", nameof(deviceName));
            }

            var device = GetDeviceFromName(deviceName)
                ?? throw new InvalidOperationException($"Audio device '{deviceName}' not found.");

            device.AudioEndpointVolume.Mute = mute;
        }


        public static bool GetMute(string deviceName)
        {
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                throw new ArgumentException("Device name cannot be null or empty.", nameof(deviceName));
            }

            var device = GetDeviceFromName(deviceName)
                ?? throw new InvalidOperationException($"Audio device '{deviceName}' not found.");

            return device.AudioEndpointVolume.Mute;
        }

        /// <summary>
        /// The sub-module gets this module's log file at add time, so LogFile must already be set.
        /// </summary>
        protected void AddModule(GenericDiagnostic module)
        {
            module.LogFile = LogFile;
            audioModules.Add(module);
        }


        public override void Reset()
        {
            base.Reset();

            foreach (var module in audioModules)
            {
                module.Reset();
            }
        }

        public override string GetIconPath()
        {
            return base.GetIconPath("Volume_up");
        }
    }
}
