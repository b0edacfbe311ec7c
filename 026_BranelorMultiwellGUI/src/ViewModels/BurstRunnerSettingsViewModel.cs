/*
 * Holds the burst detector settings and the per-parameter hasValue flags that
 * BurstRunnerConfigViewModel supplies. It exposes typed Process and Get pairs for each burst
 * parameter. Each pair forwards to the base class's long or int helpers under a fixed key, tagged
 * with enAnalysisInstrument.BurstDetector.
 */
using System.Collections.Generic;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;

namespace Branelor.Multiwell.GUI.ViewModels
{
    class BurstRunnerSettingsViewModel : BaseRunnerSettingsViewModel
    {
        public BurstRunnerSettingsViewModel()
        {
            // Gives settings a non-null value before the first Populate call replaces it.
            settings = new BurstDetectorAlgorithmSettings(0);
        }

        public void Populate(BurstDetectorAlgorithmSettings settings, Dictionary<string, bool> hasValue)
        {
            // userAction stays false only while SignalPopulate runs, so code that checks it can
            // tell a refresh apart from user input. It is not reset if SignalPopulate throws.
            userAction = false;
            this.settings = settings;
            this.hasValue = hasValue;
            this.SignalPopulate(enAnalysisInstrument.BurstDetector);
            userAction = true;
        }

        /// <summary>
        /// A null newValue is passed through unchanged to ProcessLongResult.
        /// </summary>
        public void ProcessMaxIntervalEndResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.BurstDetector, newValue, "MaxIntervalEnd");
        }

        public void ProcessMaxIntervalStartResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.BurstDetector, newValue, "MaxIntervalStart");
        }

        public void ProcessMinDurationResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.BurstDetector, newValue, "MinDuration");
        }

        public void ProcessMinIntervalBetweenResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.BurstDetector, newValue, "MinIntervalBetween");
        }

        public void ProcessMinSpikeCountResult(int? newValue)
        {
            // MinSpikeCount is the only int parameter, so it goes through ProcessIntResult instead
            // of ProcessLongResult.
            ProcessIntResult(enAnalysisInstrument.BurstDetector, newValue, "MinSpikeCount");
        }

        /// <summary>
        /// Reads through GetLongResult with the same key that ProcessMaxIntervalStartResult writes.
        /// </summary>
        public long? GetMaxIntervalStart()
        {
            return GetLongResult("MaxIntervalStart");
        }

        public long? GetMaxIntervalEnd()
        {
            return GetLongResult("MaxIntervalEnd");
        }

        public long? GetMinDuration()
        {
            return GetLongResult("MinDuration");
        }

        public long? GetMinIntervalBetween()
        {
            return GetLongResult("MinIntervalBetween");
        }

        public int? GetMinSpikeCount()
        {
            return GetIntResult("MinSpikeCount");
        }
    }
}
