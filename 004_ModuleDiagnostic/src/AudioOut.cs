namespace ModuleDiagnostic
{
    /// <summary>
    /// Speaker test: one AudioOutExec per playback device found by the scan. Only the devices the
    /// user selects (AudioDataShare.SelectedOutputDevices) run.
    /// </summary>
    public class AudioOut : Audio
    {
        public AudioOut(AudioDeviceInfo audioDeviceInfo) : base(audioDeviceInfo)
        {
            Name = "Saída de Áudio";
            Description = "Toca uma sequência de notas no canal esquerdo e depois no direito, perguntando se o som foi ouvido corretamente.";
            DisplayName = "Alto-falantes";
            // Name is set, so the log id is "saída de áudio"; AddModule hands this log on.
            LogFile = new DiagnosticLog(GetModuleId());

            foreach (AudioDeviceInfo.DeviceProperties device in audioDeviceInfo.OutputDevices)
                AddModule(new AudioOutExec(device, this));

            Progress.Steps = audioModules.Sum(module => module.GetProgress().Steps);
        }
    }
}
