namespace ModuleDiagnostic
{
    /// <summary>
    /// Which submodules run and whether the run is in background mode. The default runs every
    /// submodule in the foreground.
    /// </summary>
    public class CommandLineOptions
    {
        /// <summary>
        /// Names of the submodules to run; empty runs them all.
        /// </summary>
        public List<string> Submodules { get; set; } = [];

        public bool BackgroundMode { get; set; } = false;

        public bool CheckOption(List<string> submodules, GenericDiagnostic module)
        {
            return submodules.Count == 0 || submodules.Contains(module.GetName());
        }
    }
}
