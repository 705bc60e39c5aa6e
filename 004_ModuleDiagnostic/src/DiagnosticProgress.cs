namespace ModuleDiagnostic
{
    /// <summary>
    /// Steps done out of the steps a diagnostic has; Steps is set by the constructors.
    /// </summary>
    public class DiagnosticProgress
    {
        public int Steps { get; set; }
        public int CurrentStep { get; set; }

        public void Reset()
        {
            CurrentStep = 0;
        }
    }
}
