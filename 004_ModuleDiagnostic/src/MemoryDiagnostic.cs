/*
 * Base for the memory pattern tests, with two progress steps: Run starts the result, logs a header
 * and counts step one, and FinishResults records the code, finishes the result and counts step
 * two.
 */
using System.Collections.Generic;

namespace ModuleDiagnostic
{
    public class MemoryDiagnostic : GenericDiagnostic
    {
        protected readonly MemoryDeviceInfo memoryInfo;
        protected readonly string stepDetail;

        public MemoryDiagnostic(MemoryDeviceInfo info, string name, string displayName, string description, string stepDetailId, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
            Progress.Steps = 2;
            // Labels the result with the parent's name, or with its own display label when there
            // is no parent, plus the device's display name.
            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DisplayName);
            memoryInfo = info;
            stepDetail = stepDetailId;
        }

        public override void Run()
        {
            InitResults();
            
            Result.AddMessage(stepDetail, "-----------------------------");
            Result.AddMessage(stepDetail, "Name: " + Name);
            Result.AddMessage(stepDetail, "Description: " + Description);
            Result.AddMessage(stepDetail, "-----------------------------");

            Progress.CurrentStep++;
        }

        protected void InitResults()
        {
            Result.Start(LogFile);
        }
        
        protected void FinishResults(DiagnosticResult.ResultCodes resCode)
        {
            // Increments the step before the code is set, so a finished test reports CurrentStep 2
            // of 2.
            Progress.CurrentStep++;
            Result.SetResultCode(resCode);
            Result.Finish();
        }

        public override DiagnosticProgress GetProgress() => Progress;
        
        public override DiagnosticResult GetResult() => Result;
        
        public override List<string> GetLogs() => Result.GetLogs();
    }
}
