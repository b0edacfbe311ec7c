using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.GUI.ViewModels
{
    /// <summary>
    /// Encapsulates view model for bin spikes per channel/well settings.
    /// </summary>
    public class SpikeAnalyzerSettingsViewModel : BaseRunnerSettingsViewModel
    {
        #region Constructor

        /// <summary>
        /// Constructor of SpikeAnalyzerSettingsViewModel class.
        /// </summary>
        public SpikeAnalyzerSettingsViewModel()
            : base()
        {
            // Placeholder settings with ID -1, so the getters have an object to read before the
            // first Populate call.
            this.settings = new SpikeAnalyzerAlgorithmSettings(-1, 1L);
        }
        #endregion

        #region SpikeAnalyzer editing
        /// <summary>
        /// Populates dialog with new settings, after first disabling auto-processing when data changes.
        /// </summary>
        /// <param name="newSettings">New spike analyzer settings to use in display</param>
        public void Populate(SpikeAnalyzerAlgorithmSettings newSettings, long tick, Dictionary<string, bool> hasValue)
        {
            // Suppresses user-edit handling while the controls are refilled. It is restored only
            // after SignalPopulate returns.
            this.userAction = false;

            // WellID, tick, settings and hasValue must all be set before SignalPopulate, since
            // listeners read the values back through the getters.
            this.wellID = newSettings.ID;
            this.tick = tick;
            this.settings = newSettings;
            this.hasValue = hasValue;

            SignalPopulate(enAnalysisInstrument.SpikeAnalyzer);

            this.userAction = true;
        }
        /// <summary>
        /// Process result to change in BinWidth, sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessBinWidthResults(long? newValue)
        {
            // BinWidth, PreTriggerDuration and PostTriggerDuration are long values sent to the
            // SpikeAnalyzer instrument under these exact property names.
            ProcessLongResult(enAnalysisInstrument.SpikeAnalyzer, newValue, "BinWidth");
        }
        /// <summary>
        /// Process result to change in  PreTriggerDuration, sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessPreTriggerResults(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.SpikeAnalyzer, newValue, "PreTriggerDuration");
        }
        /// <summary>
        /// Process result to change in  PostTriggerDuration, sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessPostTriggerResults(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.SpikeAnalyzer, newValue, "PostTriggerDuration");
        }
        /// <summary>
        /// Signal that something changed with the pre/post trigger increments.
        /// </summary>
        public void SignalPrePostTriggerIncrement()
        {
            // Does nothing when no handler is attached.
            EvtUpdatePrePostTriggerIncrement?.Invoke(this, EventArgs.Empty);
        }
        #endregion
        #region Getting values from algorithm settings
        /// <summary>
        /// BinWidth
        /// </summary>
        public long? GetBinWidth()
        {
            return GetLongResult("BinWidth");
        }

        /// <summary>
        /// PreTrigger
        /// </summary>
        public long? GetPreTrigger()
        {
            return GetLongResult("PreTriggerDuration");
        }

        /// <summary>
        /// PostTrigger
        /// </summary>
        public long? GetPostTrigger()
        {
            return GetLongResult("PostTriggerDuration");
        }
        #endregion
        #region Validity checks


        /// <summary>
        /// Is value a valid pre trigger interval amount.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool? IsValidPreTriggerInterval(long value)
        {
            // Null when the post-trigger value is mixed across wells, because no single comparison
            // can be made.
            long? post = GetPostTrigger();
            if (post == null)
                return null;
            // The pre value is valid when its negation is below the post value, so the window is
            // never empty. With post = 100, pre = -99 passes, but pre = -100 fails.
            return (((-value) < post.Value));
        }

        /// <summary>
        /// Is value a valid post trigger interval amount.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool? IsValidPostTriggerInterval(long value)
        {
            // Null when the pre-trigger value is mixed across the selection.
            long? pre = GetPreTrigger();
            if (pre == null)
                return null;
            // The mirror rule: the post value must exceed the negated pre value. With pre = -20,
            // post = 21 passes and post = 20 fails.
            return (((-pre.Value) < value));
        }
        #endregion
        #region Event handlers

        /// <summary>
        /// Event handler to update pre/post increment values on control.
        /// </summary>
        public event EventHandler EvtUpdatePrePostTriggerIncrement;
        #endregion
    }
}
