using System.Collections.Generic;
using System.Management;
using NAudio.CoreAudioApi;


namespace ModuleDiagnostic
{
    /// <summary>
    /// Represents information about audio devices and their properties.
    /// </summary>
    public class AudioDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Gets or sets the properties of the output (playback) audio device.
        /// </summary>
        public List<DeviceProperties> OutputDevices { get; set; } = [];

        /// <summary>
        /// Gets or sets the properties of the input (recording) audio device.
        /// </summary>
        public List<DeviceProperties> InputDevices { get; set; } = [];

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioDeviceInfo"/> class.
        /// </summary>
        public AudioDeviceInfo()
        {

        }

        /// <summary>
        /// Represents the properties of an audio device.
        /// </summary>
        public class DeviceProperties
        {
            /// <summary>
            /// Gets or sets the name of the audio device.
            /// </summary>
            public string DeviceName { get; set; } = string.Empty;

            /// <summary>
            /// Gets or sets a value indicating whether the audio device is the system's default device.
            /// </summary>
            public bool IsDefault { get; set; } = false;

            /// <summary>
            /// Gets or sets the volume level of the audio device (0.0 to 1.0).
            /// </summary>
            public float Volume { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the audio device is muted.
            /// </summary>
            public bool IsMuted { get; set; }

            /// <summary>
            /// Gets or sets the current state of the audio device (Active, Disabled, etc.).
            /// </summary>
            public DeviceState State { get; set; }

            /// <summary>
            /// Gets or sets the number of audio channels supported by the device.
            /// </summary>
            public int Channels { get; set; }
        }
    }
}
