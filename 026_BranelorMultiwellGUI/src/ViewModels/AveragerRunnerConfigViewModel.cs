/*
 * Edits averager run settings per experiment and well by working on a local
 * AveragerAnalysisSettingsCollection cloned from the handler's AveragerSettings. It registers
 * transfer and apply templates for the pre and post durations with the base view model. Populate
 * hands the selected well's local settings, the experiment's data source settings and the
 * consensus to the settings view model. ResetLocalSettings re-clones from the handler to throw
 * away local edits.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using System;

namespace Branelor.Multiwell.GUI.ViewModels
{
    public class AveragerRunnerConfigViewModel : BaseRunnerConfigViewModel<AveragerRunnerConfigList, AveragerRunnerConfig>
    {
        public AveragerRunnerConfigViewModel(AnalyzerSettingsCollection settings, CardioAnalysisSettingsHandler settingsHandler, ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, BaseRunnerSettingsViewModel settingsVm)
            : base(enAnalysisInstrument.Averager, settings, settingsHandler, selectedExperiment, selectedWell, settingsVm)
        {
            // The local collection is built and cloned before the templates are registered, so the
            // base class has a filled copy to read from and write to.
            localSettings = new AveragerAnalysisSettingsCollection();
            ((AveragerAnalysisSettingsCollection)localSettings).CloneFrom(settingsHandler.AveragerSettings);

            RegisterCommandTemplates();
        }

        private void RegisterCommandTemplates()
        {
            // nameof ties each template to the averager settings field name; both values move between
            // wells as Int64.
            var tPreInterval = new CommandTemplate(nameof(HBAveragerAlgorithmSettings.PreInterval), "Duration Pre", MakeSimpleTransferCommand<Int64>(), MakeSimpleApplyCommand<Int64>());
            RegisterCommandTemplate(tPreInterval);

            var tPostInterval = new CommandTemplate(nameof(HBAveragerAlgorithmSettings.PostInterval), "Duration Post", MakeSimpleTransferCommand<Int64>(), MakeSimpleApplyCommand<Int64>());
            RegisterCommandTemplate(tPostInterval);
        }

        protected override void Populate(enAnalysisInstrument instrument)
        {
            // Only an AveragerRunnerSettingsViewModel is filled; any other settings view model
            // leaves Populate doing nothing, and the instrument argument is not read.
            if (settingsVm is AveragerRunnerSettingsViewModel)
                ((AveragerRunnerSettingsViewModel)settingsVm).Populate((AveragerAnalysisSettings)localSettings.Get(currentExperiment, currentWell), ((MultiwellSettings)settings[currentExperiment]).DataSourceSettings, GetConsensus());
        }

        /// <summary>
        /// Overwrites every local edit with the handler's current averager settings.
        /// </summary>
        protected override void ResetLocalSettings()
        {
            ((AveragerAnalysisSettingsCollection)localSettings).CloneFrom(((CardioAnalysisSettingsHandler)settingsHandler).AveragerSettings);
        }
    }
}
