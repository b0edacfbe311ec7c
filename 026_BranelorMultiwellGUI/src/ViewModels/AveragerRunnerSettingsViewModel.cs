/*
 * Holds the Cardio averager's settings and passes its pre- and post-interval edits and reads to
 * the shared long-value handling of the base view model. Each interval is keyed by its property
 * name on HBAveragerAlgorithmSettings.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;

namespace Branelor.Multiwell.GUI.ViewModels
{
    /// <summary>
    /// View model for the algorithm settings for the Cardio average algorithm.
    /// </summary>
    public class AveragerRunnerSettingsViewModel : BaseRunnerSettingsViewModel
    {
        public AveragerRunnerSettingsViewModel()
        {
            // Gives the view model a settings object before Populate replaces it with loaded ones.
            settings = new HBAveragerAlgorithmSettings(0, 1L, 0L);
        }
        
        public void Populate(HBAveragerAlgorithmSettings settings, GalmeNex.DataSourceSettings dataSourceSettings, System.Collections.Generic.Dictionary<string, bool> hasValue)
        {
            // userAction stays false while SignalPopulate pushes the loaded values, which marks
            // that refresh as not user-made, and is set back to true only after it returns.
            this.userAction = false;
            this.settings = settings;
            this.hasValue = hasValue;
            this.tick = dataSourceSettings.Tick;

            SignalPopulate(enAnalysisInstrument.Averager);
            
            this.userAction = true;
        }

        public void ProcessAveragerPreResult(long? newValue)
        {
            // nameof yields the property name, the same key GetPreInterval reads back with.
            this.ProcessLongResult(enAnalysisInstrument.Averager, newValue, nameof(HBAveragerAlgorithmSettings.PreInterval));
        }

        public void ProcessAveragerPostResult(long? newValue)
        {
            this.ProcessLongResult(enAnalysisInstrument.Averager, newValue, nameof(HBAveragerAlgorithmSettings.PostInterval));
        }

        public long? GetPreInterval()
        {
            return GetLongResult(nameof(HBAveragerAlgorithmSettings.PreInterval));
        }

        public long? GetPostInterval()
        {
            return GetLongResult(nameof(HBAveragerAlgorithmSettings.PostInterval));
        }
    }
}
