/*
 * Configures the network burst detector. It edits a clone of the handler's NetworkBurstSettings
 * and registers templates for three properties. On Populate it passes the current well's settings,
 * a channel limit and the consensus map to a NetworkBurstRunnerSettingsViewModel. The limit is the
 * current well's recording electrode count, or the smallest count over every well of every
 * experiment when the change scope is All.
 */
namespace Branelor.Multiwell.GUI.ViewModels
{
    using System.Linq;

    using Branelor.Multiwell.Settings;
    using Branelor.Multiwell.Settings.Neuro;
    using Branelor.Multiwell.Utilities;

    internal class NetworkBurstRunnerConfigViewModel 
        : BaseRunnerConfigViewModel<NetworkBurstRunnerConfigList, NetworkBurstRunnerConfig>
    {
        public NetworkBurstRunnerConfigViewModel(
            AnalyzerSettingsCollection settings,
            NeuroAnalysisSettingsHandler settingsHandler,
            ExperimentIdentifier selectedExperiment,
            WellIdentifier selectedWell,
            BaseRunnerSettingsViewModel settingsVm)
            : base(enAnalysisInstrument.NetworkBurstDetector, settings, settingsHandler, selectedExperiment, selectedWell, settingsVm)
        {
            // Edits go to this clone, and ResetLocalSettings clones the handler's settings into it
            // again.
            localSettings = new NetworkBurstDetectorAnalysisSettingsCollection();
            ((NetworkBurstDetectorAnalysisSettingsCollection)localSettings).CloneFrom(settingsHandler.NetworkBurstSettings);

            RegisterCommandTemplates();
        }

        private void RegisterCommandTemplates()
        {
            RegisterCommandTemplate(new CommandTemplate("MinChannelsActive", "Min. Participating Channels",
                MakeSimpleTransferCommand<int>(),
                MakeSimpleApplyCommand<int>()));

            RegisterCommandTemplate(new CommandTemplate("MinSimultaneousChannels", "Min. Simultaneous Channels",
                MakeSimpleTransferCommand<int>(),
                MakeSimpleApplyCommand<int>()));

            RegisterCommandTemplate(new CommandTemplate("SpikeCountMode", "Spike Count Mode",
                MakeSimpleTransferCommand<string>(),
                MakeSimpleApplyCommand<string>()));
        }

        protected override void Populate(enAnalysisInstrument instrument)
        {

            if (settingsVm is NetworkBurstRunnerSettingsViewModel vm)
            {
                // Fallback used when the current well is not in the experiment's plate.
                var maxChannels = 12;

                if (settings[currentExperiment].Plate.Wells.ContainsKey(currentWell.ID))
                {
                    maxChannels = settings[currentExperiment].Plate.Wells[currentWell.ID].RecordingElectrodes.Count;
                }

                // For scope All the limit must fit every well, so the smallest electrode count
                // wins; for example, wells with 16, 12 and 16 electrodes give 12.
                // DefaultIfEmpty(0) makes the result 0 instead of Min throwing when there are no
                // wells.
                if (SettingChangeScope == enSettingChangeScope.All)
                {
                    maxChannels = 
                        settings.Values
                            .Select(x => x.Plate).SelectMany(x => x.Wells.Values)
                            .Select(x => x.RecordingElectrodes.Count)
                            .DefaultIfEmpty(0)
                            .Min();
                }

                vm.Populate(
                    (NetworkBurstDetectorAnalysisSettings)((NetworkBurstDetectorAnalysisSettingsCollection)localSettings).Get(currentExperiment, currentWell),
                        maxChannels,
                        GetConsensus());
            }
        }

        protected override void ResetLocalSettings()
        {
            // The as cast with ?. turns the reset into a no-op when localSettings is not this
            // collection type.
            var collection = localSettings as NetworkBurstDetectorAnalysisSettingsCollection;
            collection?.CloneFrom(((NeuroAnalysisSettingsHandler)settingsHandler).NetworkBurstSettings);
        }
    }
}
