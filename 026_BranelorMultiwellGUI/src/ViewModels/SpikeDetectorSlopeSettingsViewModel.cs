using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.NeuroTools;
using System.Collections.Generic;

namespace Branelor.Multiwell.GUI.ViewModels
{
    /// <summary>
    /// Encapsulates view model for spike detector settings.
    /// </summary>
    public class SpikeDetectorSlopeSettingsViewModel : BaseRunnerSettingsViewModel
    {
        /// <summary>
        /// Gets the SignalExponent value in this.settings. This is stored here because it is
        /// used repeatedly. Convert the Ampl/StdDev values to a double using:
        ///     double = ((double)value) * Math.Pow(10, signalExponent)
        /// </summary>
        public int SignalExponent { get; private set; }
        #region Constructor

        /// <summary>
        /// Constructor of SpikeDetectorSlopeSettingsViewModel class.
        /// </summary>
        public SpikeDetectorSlopeSettingsViewModel()
            : base()
        {
            // Placeholder settings so the getters work before the first Populate call.
            this.settings = new SpikeDetectorAlgorithmSettings(0, 1L, 0L);
        }
        #endregion

        #region SpikeDetectorSlope editing
        /// <summary>
        /// Populates dialog with new settings, after first disabling auto-processing when data changes.
        /// </summary>
        /// <param name="newSettings">New spike detector settings to use in display</param>
        public void Populate(SpikeDetectorAlgorithmSettings newSettings, long tick, Dictionary<string, bool> hasValue)
        {
            // Suppresses user-edit handling while the controls are refilled.
            this.userAction = false;

            this.wellID = newSettings.ID;
            this.tick = tick;
            // SignalExponent is cached before SignalPopulate so listeners can scale the amplitude
            // values while refreshing. For example, a value of 5 with exponent -6 gives 5e-6.
            this.SignalExponent = newSettings.SignalExponent;
            this.settings = newSettings;
            this.hasValue = hasValue;

            // The slope and threshold detectors both report under the MinimumPeakDuration
            // instrument key.
            SignalPopulate(enAnalysisInstrument.SpikeDetector);

            // Restored only after the controls are filled. If SignalPopulate throws, user edits
            // stay disabled.
            this.userAction = true;
        }
        /// <summary>
        /// Process result to change in PostTrigger, sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessPostTriggerResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.SpikeDetector, newValue, "PostTrigger");
        }
        /// <summary>
        /// Process result to change in PreTrigger, sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessPreTriggerResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.SpikeDetector, newValue, "PreTrigger");
        }
        /// <summary>
        /// Process result to change in DeadTime, sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessDeadTimeResults(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.SpikeDetector, newValue, "DeadTime");
        }
        /// <summary>
        /// Process result to change in MinSlopeRiseTime, sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessMinRiseTimeResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.SpikeDetector, newValue, "MinSlopeRiseTime");
        }
        /// <summary>
        /// Process result to change in MaxSlopeRiseTime, sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessMaxRiseTimeResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.SpikeDetector, newValue, "MaxSlopeRiseTime");
        }
        /// <summary>
        /// Process result to change in MinSlopeAmpl, sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessThresholdResultAmplitude(long? newValue)
        {
            // The amplitude is a long in units of 10^SignalExponent, not a scaled double.
            ProcessLongResult(enAnalysisInstrument.SpikeDetector, newValue, "MinSlopeAmplitude");
        }
        /// <summary>
        /// Process result to change in MinSlopeStdDev, sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessThresholdResultStdDev(decimal? newValue)
        {
            // The standard-deviation factor is a decimal, unlike the long amplitude threshold.
            ProcessDecimalResult(enAnalysisInstrument.SpikeDetector, newValue, "MinSlopeStdDev");
        }
        /// <summary>
        /// Process  result to change in checkbox that enables/disables Slope Detection, 
        /// sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessThresholdModeResult(SpikeDetectorAlgorithm.enSlopeDetectionType? newValue)
        {
            // The slope detection mode is stored under the "SlopeDetection" property, whatever the
            // method name suggests.
            ProcessEnumResult(enAnalysisInstrument.SpikeDetector, newValue, "SlopeDetection");
        }
        /// <summary>
        /// Process  result to change in duration of noise measurement, sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessBaselineDurationResult(long? newValue)
        {
            // The baseline duration is stored as "MeasureTime". The threshold view model uses the
            // same key.
            ProcessLongResult(enAnalysisInstrument.SpikeDetector, newValue, "MeasureTime");
        }
        #endregion
        #region Getting values from algorithm settings
        /// <summary>
        /// Get the DeadTime value from the settings.
        /// </summary>
        public long? GetDeadTime()
        {
            return GetLongResult("DeadTime");
        }

        /// <summary>
        /// Get the MaxSlopeRiseTime value from the settings.
        /// </summary>
        public long? GetMaxSlopeRiseTime()
        {
            return GetLongResult("MaxSlopeRiseTime");
        }
        /// <summary>
        /// Get the MinSlopeRiseTime value from the settings.
        /// </summary>
        public long? GetMinSlopeRiseTime()
        {
            return GetLongResult("MinSlopeRiseTime");
        }
        /// <summary>
        /// Gets the PreTrigger value from the settings.
        /// </summary> 
        public long? GetPreTrigger()
        {
            return GetLongResult("PreTrigger");
        }
        /// <summary>
        /// Gets the PostTrigger value from the settings.
        /// </summary>
        public long? GetPostTrigger()
        {
            return GetLongResult("PostTrigger");
        }
        /// <summary>
        /// Gets the MeasureTime value from the settings.
        /// </summary>
        public long? GetMeasureTime()
        {
            return GetLongResult("MeasureTime");
        }
        /// <summary>
        /// Gets the SlopeDetection value from the settings.
        /// </summary>
        public SpikeDetectorAlgorithm.enSlopeDetectionType? GetSlopeDetection()
        {
            // A false entry means the selection is mixed, so null is returned. The key must exist,
            // or the Dictionary indexer throws.
            if (!hasValue["SlopeDetection"])
                return null;
            // Requires settings to be a SpikeDetectorAlgorithmSettings, which both the constructor
            // and Populate ensure.
            return ((SpikeDetectorAlgorithmSettings)settings).SlopeDetection;
        }
        /// <summary>
        /// Gets the MinSlopeAmpl value from the settings.
        /// </summary>
        public long? GetMinSlopeAmplitude()
        {
            return GetLongResult("MinSlopeAmplitude");
        }
        /// <summary>
        /// Gets the MinSlopeStdDev value from the settings.
        /// </summary>
        public decimal? GetMinSlopeStdDev()
        {
            return GetDecimalResult("MinSlopeStdDev");
        }
        #endregion
    }
}
