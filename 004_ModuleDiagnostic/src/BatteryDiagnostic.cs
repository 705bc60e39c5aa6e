/*
 * Run scans once and ends with a warning when no capacity is known. Otherwise it records the start
 * capacity, restarts the test timer and takes one sample per interval, keeping a running median of
 * discharge rates on the BatteryDeviceInfo it was given. The running state moves from Idle to
 * Running in Run, to Finished through Finish or Stop, and back to Idle through Reset.
 */
namespace ModuleDiagnostic
{
    /// <summary>
    /// Battery stress test: watches the battery for a fixed time, sampling its discharge rate. The
    /// charge the gauge reports at the end is compared with the charge expected from the start
    /// capacity and the median discharge rate (BatteryDeviceInfo.GetExpectedCapacityByDischargeInPercentage);
    /// a battery that ends well below it fails. The running state lets the battery box follow the
    /// test, and BatteryDataShare.BatteryStressTestProgress its progress.
    /// </summary>
    public class BatteryDiagnostic : GenericDiagnostic
    {
        /// <summary>
        /// 30 samples 10 s apart: a five-minute test.
        /// </summary>
        private const int Samples = 30;
        private const int SampleIntervalMilliseconds = 10_000;

        /// <summary>
        /// Percentage points the real charge may fall below the expected charge.
        /// </summary>
        private const double AllowedChargeShortfall = 5;

        /// <summary>
        /// Handed in by the caller. Run writes the start capacity, the median rate and the timer
        /// into it.
        /// </summary>
        private readonly BatteryDeviceInfo batteryInfo;
        private DiagnosticRunningState runningState = DiagnosticRunningState.Idle;

        public BatteryDiagnostic(BatteryDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            Name = "BatteryStressTest";
            DisplayName = "Teste de Stress de Bateria";
            Description = "Compares the battery's charge after a period of use with the charge expected from its discharge rate.";
            // One progress step per sample, so the shared progress grows by 100/30 ≈ 3.33 points
            // each sample.
            Progress.Steps = Samples;
            // Without a parent, the display name is also used as the parent name in the JSON
            // entry.
            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.BatteryProperties.BatteryName);
            batteryInfo = info;
        }

        public DiagnosticRunningState GetRunningState() => runningState;

        public void SetRunningState(DiagnosticRunningState state) => runningState = state;

        public override void Run()
        {
            Result.Start(LogFile);
            SetRunningState(DiagnosticRunningState.Running);
            BatteryDataShare.BatteryStressTestProgress = 0;
            Result.AddMessage("Starting Battery Stress Test");

            // A fresh scan before reading, so the start capacity is current rather than left over
            // from the last scan.
            BatteryDataShare.ScanBatteryInfo();
            BatteryDeviceInfo.BatteryDeviceProperties properties = batteryInfo.BatteryProperties;
            Result.AddMessage($"Battery: {properties.BatteryName} ({properties.ManufactureName}, {properties.SerialNumber})");
            // These are the same limits ScanBatteryInfo needs to update the charge percentage;
            // without them the final comparison would use a value that was never derived.
            if (properties.FullChargedCapacity <= 0 || properties.RemainingCapacity < 0)
            {
                Result.AddMessage("No battery capacity reported.");
                Result.SetWarningLogs("Nenhuma bateria encontrada.");
                // Marks progress complete so the box shows the test as done.
                Progress.CurrentStep = Progress.Steps;
                Finish(DiagnosticResult.ResultCodes.DIAG_WARNING);
                return;
            }

            batteryInfo.CapacityRemainingAtTestStart = properties.RemainingCapacity;
            Result.AddMessage($"Remaining capacity at start: {properties.RemainingCapacity} mWh of {properties.FullChargedCapacity} mWh");
            batteryInfo.BatteryTestTimer.Restart();

            List<int> dischargeRates = [];
            for (int sample = 0; sample < Samples; sample++)
            {
                // Waits on the shared token, so a stop ends the wait at once.
                (CancelationTokenSource?.Token ?? CancellationToken.None).WaitHandle.WaitOne(SampleIntervalMilliseconds);
                // Cancellation returns without calling Finish; Stop sets the Finished state
                // itself.
                if (IsCancelationRequested()) return;

                BatteryDataShare.ScanBatteryInfo();
                dischargeRates.Add(properties.DischargeRate);
                // Recomputed after every sample so the median is current while the test runs.
                batteryInfo.DischargeRateMedian = Median(dischargeRates);
                Result.AddMessage($"Discharge rate: {properties.DischargeRate} mW, remaining capacity: {properties.RemainingCapacity} mWh");

                Progress.CurrentStep++;
                BatteryDataShare.BatteryStressTestProgress = 100.0 * Progress.CurrentStep / Progress.Steps;
            }
            batteryInfo.BatteryTestTimer.Stop();

            double expected = batteryInfo.GetExpectedCapacityByDischargeInPercentage();
            double actual = properties.CurrentCapacityInPercentageValue;
            Result.AddMessage($"Median discharge rate: {batteryInfo.DischargeRateMedian} mW");
            Result.AddMessage($"Expected charge: {expected:F2}%, real charge: {actual:F2}%");

            // E.g. an expected 80% and a real 74.5% is 5.5 points short and fails, while 75% is
            // exactly 5 points short and passes.
            if (actual < expected - AllowedChargeShortfall)
            {
                Result.SetFailLogs("A bateria descarregou mais rápido do que o esperado.");
                Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }
            else
            {
                Finish(DiagnosticResult.ResultCodes.DIAG_OK);
            }
        }

        public override void Stop()
        {
            base.Stop();
            batteryInfo.BatteryTestTimer.Stop();
            SetRunningState(DiagnosticRunningState.Finished);
        }

        public override void Reset()
        {
            base.Reset();
            BatteryDataShare.BatteryStressTestProgress = 0;
            SetRunningState(DiagnosticRunningState.Idle);
        }

        /// <summary>
        /// Each path that completes ends here so that the result and the running state agree.
        /// </summary>
        private void Finish(DiagnosticResult.ResultCodes resultCode)
        {
            Result.Finish(resultCode);
            SetRunningState(DiagnosticRunningState.Finished);
        }

        private static int Median(List<int> values)
        {
            List<int> sorted = values.Order().ToList();
            int middle = sorted.Count / 2;
            // An odd count takes the middle value. An even count averages the two middle values
            // with integer division, e.g. [8000, 9000, 10000, 11001] gives (9000 + 10000) / 2 =
            // 9500.
            return sorted.Count % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2;
        }
    }
}
