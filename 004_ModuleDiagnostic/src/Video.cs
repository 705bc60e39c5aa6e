
namespace ModuleDiagnostic
{
    /// <summary>
    /// Groups the graphics checks for one video device; its progress, logs and verdict are built
    /// only from the submodules selected in the options.
    /// </summary>
    public class Video : GenericDiagnostic
    {
        private readonly VideoDeviceInfo VideoInfo;
        private readonly List<GenericDiagnostic> videoModules = [];

        public Video(VideoDeviceInfo videoInfo)
        {
            Name = "Vídeo";
            Description = "Analisa a performance do sistema gráfico, incluindo testes de DirectX, memória de vídeo e renderização.";
            DisplayName = videoInfo.DisplayName;
            VideoInfo = videoInfo;
            // Name and VideoInfo must already be set, because GetModuleId builds the log id from
            // them. The log must also exist before AddModule, which hands this same instance to
            // every submodule.
            LogFile = new DiagnosticLog(this.GetModuleId());

            try
            {
                VideoInfo.SupportedFeatures = CpuFeatureDetection.GetCpuFeatures();
            }
            catch (PlatformNotSupportedException ex)
            {
                // SupportedFeatures stays unset after this failure, so the null check below ends
                // construction with an error result.
                VideoInfo.ErrorMessage = "An exception occurred while fetching the available integrated GPU features: " + ex.Message;
            }

            // Stop diagnostic in case of invalid object
            if (VideoInfo.SupportedFeatures == null)
            {
                // Returning here leaves no submodules and zero progress steps, so Run, GetProgress
                // and GetLogs have nothing to work on.
                Result.AddMessage("ERROR: No supported features found!");
                Result.SetFailLogs("Erro identificado ao iniciar o teste gráfico");
                Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            // Add video diagnostic modules
            this.AddModule(new DirectX(videoInfo, this));
            this.AddModule(new VideoMemory(videoInfo, this));
            this.AddModule(new Rendering(videoInfo, this));

            // The dictionary must hold the "isGenuineIntel" key, because the indexer throws
            // KeyNotFoundException for a missing key.
            if (VideoInfo.SupportedFeatures["isGenuineIntel"])
            {
                Description = "Analisa a performance do sistema gráfico, incluindo testes de DirectX, memória de vídeo, renderização e estresse da GPU.";
                this.AddModule(new GpuStress(videoInfo, this));
            }

            // Calculate total of progress steps
            foreach (GenericDiagnostic module in videoModules)
                Progress.Steps += module.GetProgress().Steps;
        }

        private void AddModule(GenericDiagnostic module)
        {
            // Submodules write to the parent's log instead of their own.
            module.LogFile = this.LogFile;
            videoModules.Add(module);
        }

        public override void Run()
        {
            // Each selected submodule gets the parent options before it runs. Results are merged
            // after every run, so an error from any one submodule stays in the final verdict.
            foreach (GenericDiagnostic subModule in videoModules.Where(subModule => Options.CheckOption(Options.Submodules, subModule)))
            {
                subModule.SetOptions(Options);
                subModule.Run();

                // Sets the final result based on all submodules
                GenericDiagnostic.SetFinalResult(subModule.GetResult(), Result);
            }
        }

        public override DiagnosticProgress GetProgress()
        {
            int progress = 0;
            int steps = 0;
            // Only selected submodules count toward the current step and the total, matching the
            // set that Run executes.
            foreach (GenericDiagnostic module in this.videoModules.Where(module => Options.CheckOption(Options.Submodules, module)))
            {
                progress += module.GetProgress().CurrentStep;
                steps += module.GetProgress().Steps;
            }
            Progress.CurrentStep = progress;
            Progress.Steps = steps;
            return Progress;
        }

        public override List<string> GetLogs()
        {
            List<string> logs = new List<string>();
            foreach (GenericDiagnostic module in this.videoModules.Where(module => Options.CheckOption(Options.Submodules, module)))
                logs.AddRange(module.GetLogs());

            return logs;
        }

        public override string GetModuleId()
        {
            // Example: Name "Vídeo" and card "GPU (A) 1" give "vídeo-gpu-a-1"; an empty card name
            // gives "vídeo-".
            string module = Name?.ToLower() ?? "unknown";
            string video = VideoInfo?.VideoCardName ?? string.Empty;
            video = video.ToLower();
            video = video.Replace(" ", "-").Replace("(", "").Replace(")", "");
            string moduleId = (module + "-" + video).ToLower();
            return moduleId;
        }

        public override List<GenericDiagnostic> GetSubModule()
        {
            // Returns the live list rather than a copy, so callers see and can change the same
            // collection.
            return videoModules;
        }

        public override void Reset()
        {
            // The shared log and this module's own state are reset first, and then each submodule
            // resets its own.
            base.Reset();
            foreach (GenericDiagnostic module in videoModules)
                module.Reset();
        }

        public override string GetIconPath()
        {
            return base.GetIconPath("tv");
        }
    }

    /// <summary>
    /// Represents the information of a video device, inheriting all attributes of the DeviceInfo class.
    /// This class contains detailed information about the system's video display device.
    /// </summary>
    public class VideoDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Gets or sets the video card name of the display devices. For more information, see the DisplayName remarks in DEVMODE_W topic.
        /// </summary>
        public string VideoCardName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the name of a display device instance. This is the name of an instance of a display device, not the device name of the device driver. A display adapter can have an unlimited number of device instances.
        /// </summary>
        public string VideoControllerInstanceName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the max amount of video memory the graphics card is able to use.
        /// </summary>
        public ulong VideoMemory { get; set; }

        /// <summary>
        /// Gets or sets the current horizontal resolution in pixels.
        /// </summary>
        public uint CurrentHorizontalResolution { get; set; }

        /// <summary>
        /// Gets or sets the current vertical resolution in pixels.
        /// </summary>
        public uint CurrentVerticalResolution { get; set; }

        /// <summary>
        /// Gets or sets the current refresh rate in hertz
        /// </summary>
        public uint CurrentRefreshRate { get; set; }

        /// <summary>
        /// Gets or sets a dictionary containing supported CPU features,
        /// where the key is the feature name and the value indicates whether it is supported.
        /// </summary>
        public Dictionary<string, bool>? SupportedFeatures { get; set; }

        /// <summary>
        /// Gets or sets the error message if an error happen while fetching the needed information
        /// </summary>
        public string ErrorMessage { get; set; } = string.Empty;

        public VideoDeviceInfo() { }
    }

}
