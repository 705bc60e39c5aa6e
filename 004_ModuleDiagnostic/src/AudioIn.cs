namespace ModuleDiagnostic
{
    /// <summary>
    /// Microphone test: one AudioInExec per capture device found by the scan. Only the devices the
    /// user selects (AudioDataShare.SelectedInputDevices) run.
    /// </summary>
    public class AudioIn : Audio
    {
        public AudioIn(AudioDeviceInfo audioDeviceInfo) : base(audioDeviceInfo)
        {
            Name = "Entrada de Áudio";
            Description = "Grava alguns segundos com o microfone e os reproduz, perguntando se o som gravado foi ouvido corretamente.";
            DisplayName = "Microfones";
            // Name is set, so the log id is "entrada de áudio"; AddModule hands this log on.
            LogFile = new DiagnosticLog(GetModuleId());

            foreach (AudioDeviceInfo.DeviceProperties device in audioDeviceInfo.InputDevices)
                AddModule(new AudioInExec(device, this));

            Progress.Steps = audioModules.Sum(module => module.GetProgress().Steps);
        }
    }
}
