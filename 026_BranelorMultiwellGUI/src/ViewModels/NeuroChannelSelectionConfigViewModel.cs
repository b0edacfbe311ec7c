/*
 * Configures offline channel selection for one experiment and well. It keeps a local collection of
 * channel-selection settings, filled from the settings handler at construction and again on reset.
 * The constructor registers one command template per editable setting, each pairing a display
 * label with typed transfer and apply commands. Populate gathers, for the current experiment and
 * well, the dilution series, the signal exponent, a maximum active channel count and the consensus
 * flags, and hands them with the well's local settings to the settings view model.
 */
using System.Linq;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;

namespace Branelor.Multiwell.GUI.ViewModels
{
    class NeuroChannelSelectionConfigViewModel : BaseRunnerConfigViewModel<NeuroOfflineChannelSelectorRunnerConfigList, NeuroOfflineChannelSelectorRunnerConfig>
    {

        public NeuroChannelSelectionConfigViewModel(
            AnalyzerSettingsCollection settings,
            NeuroAnalysisSettingsHandler settingsHandler,
            Utilities.ExperimentIdentifier selectedExperiment,
            Utilities.WellIdentifier selectedWell,
            BaseRunnerSettingsViewModel settingsVm)
            : base(enAnalysisInstrument.ChannelSelector, settings, settingsHandler, selectedExperiment, selectedWell, settingsVm)
        {

            // localSettings is created and filled from the handler's ChannelSelectionSettings
            // before any command template is registered.
            localSettings = new NeuroOfflineChannelSelectionAnalysisSettingsCollection();
            ((NeuroOfflineChannelSelectionAnalysisSettingsCollection)localSettings).CloneFrom(settingsHandler.ChannelSelectionSettings);

            RegisterCommandTemplates();
        }

        private void RegisterCommandTemplates()
        {

            // Ten settings are registered, each with a generic argument giving its value kind:
            // bool for the five switches, int for the two counts, long for the minimum amplitude,
            // and string for the selection type and the dose selection.
            RegisterCommandTemplate(new CommandTemplate(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.UseMinSpikesPerMinute), "Use Min. Spikes per Minute",
                MakeSimpleTransferCommand<bool>(),
                MakeSimpleApplyCommand<bool>()));
            RegisterCommandTemplate(new CommandTemplate(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.MinSpikesPerMinute), "Min. Spikes per Minute",
                MakeSimpleTransferCommand<int>(),
                MakeSimpleApplyCommand<int>()));
            RegisterCommandTemplate(new CommandTemplate(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.UseMinSpikeAmplitude), "Use Min. Amplitude",
                MakeSimpleTransferCommand<bool>(),
                MakeSimpleApplyCommand<bool>()));
            RegisterCommandTemplate(new CommandTemplate(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.MinSpikeAmplitude), "Min. Amplitude",
                MakeSimpleTransferCommand<long>(),
                MakeSimpleApplyCommand<long>()));

            RegisterCommandTemplate(new CommandTemplate(
                nameof(NeuroOfflineChannelSelectionAlgorithmSettings.MinActiveChannelsPerWell), "Min. Active Channels",
                MakeSimpleTransferCommand<int>(),
                MakeSimpleApplyCommand<int>()));

            RegisterCommandTemplate(new CommandTemplate(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.ChannelSelectionType), "Selection Type",
                MakeSimpleTransferCommand<string>(),
                MakeSimpleApplyCommand<string>()));
            RegisterCommandTemplate(new CommandTemplate(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.SelectionForDose), "Selection for Dose",
                MakeSimpleTransferCommand<string>(),
                MakeSimpleApplyCommand<string>()));
            RegisterCommandTemplate(new CommandTemplate(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.IncludePreviousDoses), "Include Previous Doses",
                MakeSimpleTransferCommand<bool>(),
                MakeSimpleApplyCommand<bool>()));
            RegisterCommandTemplate(new CommandTemplate(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.OnlyActiveWells), "Only Active Wells",
                MakeSimpleTransferCommand<bool>(),
                MakeSimpleApplyCommand<bool>()));
            RegisterCommandTemplate(new CommandTemplate(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.AutoUpdateSelection), "Auto Update Selection",
                MakeSimpleTransferCommand<bool>(),
                MakeSimpleApplyCommand<bool>()));

        }

        protected override void Populate(enAnalysisInstrument instrument)
        {

            // Nothing is populated unless settingsVm is a NeuroChannelSelectionSettingsViewModel.
            if (settingsVm is NeuroChannelSelectionSettingsViewModel vm)
            {
                // The series comes from the first compound of the current experiment, looked up by
                // the current well ID.
                var series = settings[currentExperiment].ExperimentSettings.Compounds[0].WellSeries(currentWell.ID);
                // maxActive starts at 12 and is replaced by the current well's recording electrode
                // count when the plate lists that well.
                int maxActive = 12;
                int signalExponent = settings[currentExperiment].DataSourceSettings.SignalExponent;
                if (settings[currentExperiment].Plate.Wells.ContainsKey(currentWell.ID))
                {
                    maxActive = settings[currentExperiment].Plate.Wells[currentWell.ID].RecordingElectrodes.Count;
                }

                if (SettingChangeScope == enSettingChangeScope.All)
                {
                    // When the change applies to all, the limit becomes the smallest electrode
                    // count across every well of every experiment's plate, or 12 when there are no
                    // wells. For example, wells with 12, 12 and 8 electrodes give 8.
                    maxActive = settings.Values.Select(x => x.Plate).SelectMany(x => x.Wells.Values).Select(x => x.RecordingElectrodes.Count).DefaultIfEmpty(12).Min();
                }

                // The settings passed on are this well's entry in localSettings, not the
                // handler's, together with the consensus flags from GetConsensus.
                vm.Populate((NeuroOfflineChannelSelectionAlgorithmSettings)localSettings.Get(currentExperiment, currentWell), series, maxActive, signalExponent, GetConsensus());
            }
        }

        /// <summary>
        /// Discards local edits by refilling localSettings from the handler's current
        /// ChannelSelectionSettings, the same source the constructor uses.
        /// </summary>
        protected override void ResetLocalSettings()
        {
            ((NeuroOfflineChannelSelectionAnalysisSettingsCollection)localSettings).CloneFrom(((NeuroAnalysisSettingsHandler)settingsHandler).ChannelSelectionSettings);

        }
    }
}
