/*
 * Configures the average min/max detector. It edits a local clone of the handler's MinMaxSettings
 * and registers command templates for seven settings properties. On Populate it feeds the current
 * well's settings, the experiment's data source settings and plate, and the consensus map into a
 * MinMaxRunnerSettingsViewModel.
 */
namespace Branelor.Multiwell.GUI.ViewModels
{
    using Branelor.Multiwell.Settings;
    using Branelor.Multiwell.Settings.Cardio;
    using Branelor.Multiwell.Utilities;

    internal class MinMaxRunnerConfigViewModel 
        : BaseRunnerConfigViewModel<MinMaxDetectorRunnerConfigList, MinMaxDetectorRunnerConfig>
    {
        public MinMaxRunnerConfigViewModel(
            AnalyzerSettingsCollection settings, 
            CardioAnalysisSettingsHandler settingsHandler, 
            ExperimentIdentifier selectedExperiment, 
            WellIdentifier selectedWell,
            BaseRunnerSettingsViewModel settingsVm)
            : base(enAnalysisInstrument.MinMaxDetector, settings, settingsHandler, selectedExperiment, selectedWell, settingsVm)
        {
            // The view model works on this clone, so edits don't reach
            // settingsHandler.MinMaxSettings directly; ResetLocalSettings clones again to discard
            // them.
            localSettings = new AverageMinMaxAnalysisSettingsCollection();
            ((AverageMinMaxAnalysisSettingsCollection)localSettings).CloneFrom(settingsHandler.MinMaxSettings);

            RegisterCommandTemplates();
        }

        /// <summary>
        /// Each template's first string matches a property name read by
        /// MinMaxRunnerSettingsViewModel, and the second is the label; each pair of commands is
        /// built with the type argument given here, which is string for TriggerSourceType.
        /// </summary>
        private void RegisterCommandTemplates()
        {
            RegisterCommandTemplate(new CommandTemplate("Enabled", "Enabled",
                MakeSimpleTransferCommand<bool>(),
                MakeSimpleApplyCommand<bool>()));

            RegisterCommandTemplate(new CommandTemplate("RawDataSourceChannelLabel", "Raw Data Channel Label",
                MakeSimpleTransferCommand<string>(),
                MakeSimpleApplyCommand<string>()));

            RegisterCommandTemplate(new CommandTemplate("TriggerSourceType", "Trigger Type",
                 MakeSimpleTransferCommand<string>(),
                 MakeSimpleApplyCommand<string>()));

            RegisterCommandTemplate(new CommandTemplate("TriggerChannelAuto", "Trigger Channel Auto",
                MakeSimpleTransferCommand<bool>(),
                MakeSimpleApplyCommand<bool>()));

            RegisterCommandTemplate(new CommandTemplate("TriggerSourceChannelLabel", "Trigger Channel",
                MakeSimpleTransferCommand<string>(),
                MakeSimpleApplyCommand<string>()));

            // PreTriggerInterval and PostTriggerInterval are labelled as the start and stop of
            // averaging.
            RegisterCommandTemplate(new CommandTemplate("PreTriggerInterval", "Averaging Start",
                MakeSimpleTransferCommand<long>(),
                MakeSimpleApplyCommand<long>()));

            RegisterCommandTemplate(new CommandTemplate("PostTriggerInterval", "Averaging Stop",
                 MakeSimpleTransferCommand<long>(),
                 MakeSimpleApplyCommand<long>()));
        }

        protected override void Populate(enAnalysisInstrument instrument)
        {
            // Acts only when settingsVm is a MinMaxRunnerSettingsViewModel. The well's settings
            // come from the local clone, and GetConsensus supplies the hasValue map.
            if (settingsVm is MinMaxRunnerSettingsViewModel vm)
            {
                vm.Populate((AverageMinMaxAnalysisSettings)((AverageMinMaxAnalysisSettingsCollection)localSettings).Get(currentExperiment, currentWell), 
                    settings[currentExperiment].DataSourceSettings,
                    settings[currentExperiment].Plate,
                    GetConsensus());
            }
        }

        /// <summary>
        /// Discards local edits by cloning the handler's MinMaxSettings again into the same
        /// collection instance.
        /// </summary>
        protected override void ResetLocalSettings()
        {
            ((AverageMinMaxAnalysisSettingsCollection)localSettings).CloneFrom(((CardioAnalysisSettingsHandler)settingsHandler).MinMaxSettings);
        }
    }
}
