/*
 * Turns the burst detector's settings into editable commands for the selected experiment and well.
 * The constructor fills a local BurstAnalysisSettingsCollection from the handler's BurstSettings,
 * then registers one command template per burst parameter. Populate hands the settings for the
 * current experiment and well, plus GetConsensus(), to the paired BurstRunnerSettingsViewModel.
 * ResetLocalSettings refills the local collection from the handler the same way.
 */
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings.Neuro;

namespace Branelor.Multiwell.GUI.ViewModels
{
    class BurstRunnerConfigViewModel : BaseRunnerConfigViewModel<BurstRunnerConfigList, BurstRunnerConfig>
    {
        public BurstRunnerConfigViewModel(
            AnalyzerSettingsCollection settings,
            NeuroAnalysisSettingsHandler settingsHandler,
            ExperimentIdentifier selectedExperiment,
            WellIdentifier selectedWell,
            BaseRunnerSettingsViewModel settingsVm
            )
            : base(enAnalysisInstrument.BurstDetector, settings, settingsHandler, selectedExperiment, selectedWell, settingsVm)
        {
            // localSettings is set only after the base constructor has run, and before the
            // templates are registered.
            localSettings = new BurstAnalysisSettingsCollection();
            ((BurstAnalysisSettingsCollection)localSettings).CloneFrom(settingsHandler.BurstSettings);

            // Each template name must match the key string that BurstRunnerSettingsViewModel
            // passes to its Process and Get methods for the same parameter.
            RegisterCommandTemplates();
        }

        /// <summary>
        /// Four parameters use long and MinSpikeCount uses int, which lines up with
        /// ProcessIntResult and GetIntResult in the settings view model.
        /// </summary>
        private void RegisterCommandTemplates()
        {
            var maxIntervalStartTa = new CommandTemplate(
                "MaxIntervalStart",
                "Max. Interval to Start Burst",
                MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>());
            RegisterCommandTemplate(maxIntervalStartTa);

            var maxIntervalEndTa = new CommandTemplate(
                "MaxIntervalEnd",
                "Max. Interval to End Burst",
                MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>());
            RegisterCommandTemplate(maxIntervalEndTa);

            var minIntervalBetweenTa = new CommandTemplate(
                "MinIntervalBetween",
                "Min. Interval Between Bursts",
                MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>());
            RegisterCommandTemplate(minIntervalBetweenTa);

            var minDurationTa = new CommandTemplate(
                "MinDuration",
                "Min. Duration of Burst",
                MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>());
            RegisterCommandTemplate(minDurationTa);

            var minSpikeCountTa = new CommandTemplate(
                "MinSpikeCount",
                "Min. Spike Count in Burst",
                MakeSimpleTransferCommand<int>(), MakeSimpleApplyCommand<int>());
            RegisterCommandTemplate(minSpikeCountTa);
        }
    
        protected override void Populate(enAnalysisInstrument instrument)
        {
            // If settingsVm is null or of another type, Populate does nothing.
            var settingsViewModel = settingsVm as BurstRunnerSettingsViewModel;

            if (settingsViewModel != null)
            {
                // Both casts are hard casts: an entry of another type throws InvalidCastException
                // instead of being skipped.
                settingsViewModel.Populate(
                    (BurstDetectorAnalysisSettings)localSettings.Get(currentExperiment, currentWell),
                    GetConsensus());
            }
        }

        /// <summary>
        /// The constructor used its typed parameter, but here the base field is cast, so a handler
        /// that is not a NeuroAnalysisSettingsHandler throws.
        /// </summary>
        protected override void ResetLocalSettings()
        {
            ((BurstAnalysisSettingsCollection)localSettings).CloneFrom(((NeuroAnalysisSettingsHandler)settingsHandler).BurstSettings);
        }
    }
}
