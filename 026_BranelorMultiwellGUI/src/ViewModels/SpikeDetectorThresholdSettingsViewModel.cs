using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using System;
using System.Collections.Generic;

namespace Branelor.Multiwell.GUI.ViewModels
{
    /// <summary>
    /// Encapsulates view model for spike detector settings.
    /// </summary>
    public class SpikeDetectorThresholdSettingsViewModel : BaseRunnerSettingsViewModel
    {
        #region Constructor

        /// <summary>
        /// Constructor of SpikeDetectorThresholdSettingsViewModel class.
        /// </summary>
        public SpikeDetectorThresholdSettingsViewModel()
            : base()
        {
            // Placeholder settings so the getters work before the first Populate call.
            this.settings = new SpikeDetectorAlgorithmSettings(0, 1L, 0L);
        }
        #endregion

        #region SpikeDetectorThreshold editing
        /// <summary>
        /// Populates dialog with new settings, after first disabling auto-processing when data changes.
        /// </summary>
        /// <param name="newSettings">New spike detector settings to use in display</param>
        public void Populate(SpikeDetectorAlgorithmSettings newSettings, long tick, Dictionary<string, bool> hasValue)
        {
            // Suppresses user-edit handling during repopulation. It must be reset to true
            // afterwards.
            this.userAction = false;

            // Every field must be assigned before SignalPopulate, because listeners read the new
            // values through the getters.
            this.wellID = newSettings.ID;
            this.tick = tick;
            this.settings = newSettings;
            this.hasValue = hasValue;

            // Uses the same MinimumPeakDuration instrument key as the slope detector, so edits
            // from either screen go to the same instrument.
            SignalPopulate(enAnalysisInstrument.SpikeDetector);

            this.userAction = true;
        }
        /// <summary>
        /// Signal that we should estimate the baseline/threshold values based on the noise frequency.
        /// </summary>
        public void SignalEstimateWell(bool estimateAll)
        {
            // The estimate itself happens in the handler. With no subscriber, this call does
            // nothing.
            this.EvtEstimateThreshold?.Invoke(this, new EstimateWellEventArgs(estimateAll));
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
        /// Process  result to change in duration of noise measurement, sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessBaselineDurationResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.SpikeDetector, newValue, "MeasureTime");
        }
        /// <summary>
        /// Process user changing the "Use rising edge" control.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessUseRisingEdge(bool? newValue)
        {
            // The rising and falling edges are separate booleans, so both can be on at once or
            // both off.
            ProcessBoolResult(enAnalysisInstrument.SpikeDetector, newValue, "RisingThreshold");
        }
        /// <summary>
        /// Process user changing the "Use falling edge" control.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessUseFallingEdge(bool? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.SpikeDetector, newValue, "FallingThreshold");
        }
        /// <summary>
        /// Process result to change RisingStdDevFactor, sending the result back.
        /// </summary>  
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessRisingEdgeResult(decimal? newValue)
        {
            // The rising and falling factors are decimals, stored under their own names
            // independently of whether each edge is enabled.
            ProcessDecimalResult(enAnalysisInstrument.SpikeDetector, newValue, "RisingStdDevFactor");
        }
        /// <summary>
        /// Process result to change FallingStdDevFactor, sending the result back.
        /// </summary>  
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessFallingEdgeResult(decimal? newValue)
        {
            ProcessDecimalResult(enAnalysisInstrument.SpikeDetector, newValue, "FallingStdDevFactor");
        }
        /// <summary>
        /// Process result to change BaselineRepetitions, sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessNumberSegmentsResults(int? newValue)
        {
            // Stored as "BaselineRepetitions", an int, even though the method name speaks of
            // segments.
            ProcessIntResult(enAnalysisInstrument.SpikeDetector, newValue, "BaselineRepetitions");
        }
        #endregion
        #region Getting values from algorithm settings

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
        /// Gets the DeadTime value from the settings.
        /// </summary>
        public long? GetDeadTime()
        {
            return GetLongResult("DeadTime");
        }
        /// <summary>
        /// Gets the MeasureTime value from the settings.
        /// </summary>
        public long? GetMeasureTime()
        {
            return GetLongResult("MeasureTime");
        }
        /// <summary>
        /// Gets the RisingThreshold value from the settings.
        /// </summary>
        public bool? GetUseRisingEdge()
        {
            return GetBoolResult("RisingThreshold");
        }
        /// <summary>
        /// Gets the FallingThreshold value from the settings.
        /// </summary>
        public bool? GetUseFallingEdge()
        {
            return GetBoolResult("FallingThreshold");
        }
        /// <summary>
        /// Gets the RisingStdDevFactor presentation value from the settings.
        /// Returns the Presentation thresh (double) scaled to a decimal.
        /// </summary>
        public decimal? GetRisingStdDevFactor()
        {
            // Null when the selected wells disagree on this factor.
            return GetDecimalResult("RisingStdDevFactor");
        }
        /// <summary>
        /// Gets the FallingStdDevFactor presentation value from the settings.
        /// Returns the Presentation thresh (double) scaled to a decimal.
        /// </summary>
        public decimal? GetFallingStdDevFactor()
        {
            return GetDecimalResult("FallingStdDevFactor");
        }
        /// <summary>
        /// Gets the BaselineRepetitions value from the settings.
        /// </summary>
        public int? GetBaselineRepetitions()
        {
            return GetIntResult("BaselineRepetitions");
        }
        #endregion
        #region Event handlers

        /// <summary>
        /// Event handler estimating threshold and noise out of the control.
        /// </summary>
        public event EventHandler<EstimateWellEventArgs> EvtEstimateThreshold;

        /// <summary>
        /// Event arguments for estimating the threshold and noise quantity.
        /// </summary>
        public class EstimateWellEventArgs : EventArgs
        {
            /// <summary>
            /// Initializes a new instance of the EstimateWellEventArgs class.
            /// </summary>
            /// <param name="estimateAll">is it for all channels or only current channel</param>
            public EstimateWellEventArgs(bool estimateAll)
            {
                // True asks for an estimate over the whole well; false asks for the current
                // channel only.
                this.EstimateAll = estimateAll;
            }
            /// <summary>
            /// Gets True if this estimate is for the entire well, false if is just for the current channel.
            /// </summary>
            public bool EstimateAll { get; }
        }
        #endregion
    }
}
