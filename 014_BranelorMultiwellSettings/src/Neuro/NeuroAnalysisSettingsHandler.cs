/*
 * Keeps per-experiment, per-well working copies of the neuro analysis settings (spike, burst,
 * channel selection, network burst and spike analyzer) beside the saved settings held in the base
 * class. The constructor clones each collection from globalSettings and registers it by instrument
 * in settingsCollections. Configure writes runner-config values into these copies, and ResetConfig
 * copies saved values back, either for a whole instrument or for chosen wells. The Differ and
 * Modified helpers compare each copy with the saved settings well by well. The GetModifiedWells
 * overloads merge those results into experiment-well sets, and GetSettingsCollection bundles the
 * copies with the trigger source.
 */
using System;
using System.Linq;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;

using static Branelor.Multiwell.Settings.enAnalysisTriggerSource;

namespace Branelor.Multiwell.Settings.Neuro
{
    public class NeuroAnalysisSettingsHandler : BaseAnalysisSettingsHandler
    {
        public SpikeAnalysisSettingsCollection SpikeSettings { get; }
        public BurstAnalysisSettingsCollection BurstSettings { get; }
        public NeuroOfflineChannelSelectionAnalysisSettingsCollection ChannelSelectionSettings { get; }
        public NetworkBurstDetectorAnalysisSettingsCollection NetworkBurstSettings { get; }
        public SpikeAnalyzerAnalysisSettingsCollection SpikeAnalyzerSettings { get; }

        public enAnalysisTriggerSource TriggeredAnalysis { get; set; }

        public NeuroAnalysisSettingsHandler(AnalyzerSettingsCollection settings)
            : base(settings)
        {
            // The five collections follow the same three steps: create, clone from globalSettings,
            // then register under their instrument key. Time segment and spectral filter
            // collections are not built here, yet later methods use them.
            SpikeSettings = new SpikeAnalysisSettingsCollection();
            SpikeSettings.CloneFrom(globalSettings);
            settingsCollections.Add(enAnalysisInstrument.SpikeDetector, SpikeSettings);

            BurstSettings = new BurstAnalysisSettingsCollection();
            BurstSettings.CloneFrom(globalSettings);
            settingsCollections.Add(enAnalysisInstrument.BurstDetector, BurstSettings);

            ChannelSelectionSettings = new NeuroOfflineChannelSelectionAnalysisSettingsCollection();
            ChannelSelectionSettings.CloneFrom(globalSettings);
            settingsCollections.Add(enAnalysisInstrument.ChannelSelector, ChannelSelectionSettings);

            NetworkBurstSettings = new NetworkBurstDetectorAnalysisSettingsCollection();
            NetworkBurstSettings.CloneFrom(globalSettings);
            settingsCollections.Add(enAnalysisInstrument.NetworkBurstDetector, NetworkBurstSettings);

            SpikeAnalyzerSettings = new SpikeAnalyzerAnalysisSettingsCollection();
            SpikeAnalyzerSettings.CloneFrom(globalSettings);
            settingsCollections.Add(enAnalysisInstrument.SpikeAnalyzer, SpikeAnalyzerSettings);

            // If every experiment uses the same trigger source that value is kept; mixed sources,
            // and also an empty collection, fall back to Disabled.
            var triggeredAnalyses = settings.GetAll().Select(x => x.TriggeredAnalysis).Distinct().ToList();
            TriggeredAnalysis = (triggeredAnalyses.Count == 1) ? triggeredAnalyses[0] : Disabled;
        }

        /// <summary>
        /// Dispatches by instrument to the matching private Configure method; RawData, Results and
        /// any other value fall through and change nothing, whereas the Differ and ResetConfig
        /// switches throw for unknown values.
        /// </summary>
        public override void Configure(enAnalysisInstrument instrument, BaseRunnerConfigList configs)
        {
            switch (instrument)
            {
                case enAnalysisInstrument.SpikeDetector:
                    ConfigureSpikeDetector(configs);
                    break;
                case enAnalysisInstrument.BurstDetector:
                    ConfigureBurstDetector(configs);
                    break;
                case enAnalysisInstrument.SpectralFilter:
                    ConfigureSpectralFilter(configs);
                    break;
                case enAnalysisInstrument.TimeSegment:
                    ConfigureTimeSegmentFilter(configs);
                    break;
                case enAnalysisInstrument.ChannelSelector:
                    ConfigureChannelSelector(configs);
                    break;
                case enAnalysisInstrument.NetworkBurstDetector:
                    ConfigureNetworkBurstDetector(configs);
                    break;
                case enAnalysisInstrument.SpikeAnalyzer:
                    ConfigureSpikeAnalyzer(configs);
                    break;
            }
        }

        /// <summary>
        /// Each entry in the list must be a SpikeRunnerConfig, or the cast throws
        /// InvalidCastException; the target entry is found by the config's ExperimentID and WellID.
        /// </summary>
        private void ConfigureSpikeDetector(BaseRunnerConfigList config)
        {
            foreach (var baseConfig in config)
            {
                var spikeConfig = (SpikeRunnerConfig)baseConfig;

                SpikeSettings[baseConfig.ExperimentID][baseConfig.WellID].Copy(spikeConfig.AnalysisSettings, true);
                // SignalExponent and EstimateThresholds are assigned explicitly after Copy, so the
                // stored entry takes both from the runner config whatever Copy transfers.
                SpikeSettings[baseConfig.ExperimentID][baseConfig.WellID].SignalExponent = spikeConfig.AnalysisSettings.SignalExponent;
                SpikeSettings[baseConfig.ExperimentID][baseConfig.WellID].EstimateThresholds = spikeConfig.EstimateThresholds;
            }
        }

        /// <summary>
        /// Same pattern as the spike detector: cast every config to BurstRunnerConfig and copy its
        /// AnalysisSettings into the matching experiment and well entry.
        /// </summary>
        private void ConfigureBurstDetector(BaseRunnerConfigList config)
        {
            foreach (var baseConfig in config)
            {
                var burstConfig = (BurstRunnerConfig)baseConfig;
                BurstSettings[baseConfig.ExperimentID][baseConfig.WellID].Copy(burstConfig.AnalysisSettings, true);
            }
        }

        private void ConfigureChannelSelector(BaseRunnerConfigList config)
        {
            foreach (var baseConfig in config)
            {
                var channelSelectorRunnerConfig = (NeuroOfflineChannelSelectorRunnerConfig)baseConfig;
                ChannelSelectionSettings[baseConfig.ExperimentID][baseConfig.WellID].Copy(channelSelectorRunnerConfig.AnalysisSettings, true);
            }
        }

        private void ConfigureNetworkBurstDetector(BaseRunnerConfigList config)
        {
            foreach (var baseConfig in config)
            {
                var networkDetectorConfig = (NetworkBurstRunnerConfig)baseConfig;
                NetworkBurstSettings[baseConfig.ExperimentID][baseConfig.WellID].Copy(networkDetectorConfig.AnalysisSettings, true);
            }
        }

        private void ConfigureSpikeAnalyzer(BaseRunnerConfigList config)
        {
            foreach (var baseConfig in config)
            {
                var spikeAnalyzerRunnerConfig = (SpikeAnalyzerRunnerConfig)baseConfig;
                SpikeAnalyzerSettings[baseConfig.ExperimentID][baseConfig.WellID].Copy(spikeAnalyzerRunnerConfig.AnalysisSettings, true);
            }
        }

        /// <summary>
        /// Answers whether any local copy for the instrument differs from the saved settings;
        /// RawData and Results have no local copy here and report false, and any other unlisted
        /// value throws ArgumentOutOfRangeException.
        /// </summary>
        protected override bool DifferLocalAndGlobalSettings(enAnalysisInstrument instrument)
        {
            switch (instrument)
            {
                case enAnalysisInstrument.SpikeDetector:
                    return DifferSpikeSettings();
                case enAnalysisInstrument.BurstDetector:
                    return DifferBurstSettings();
                case enAnalysisInstrument.TimeSegment:
                    return DifferTimeSegmentSettings();
                case enAnalysisInstrument.SpectralFilter:
                    return DifferSpectralFilterSettings();
                case enAnalysisInstrument.ChannelSelector:
                    return DifferChannelSelectorSettings();
                case enAnalysisInstrument.NetworkBurstDetector:
                    return DifferNetworkBurstDetectorSettings();
                case enAnalysisInstrument.SpikeAnalyzer:
                    return DifferSpikeAnalyzerSettings();
                case enAnalysisInstrument.RawData:
                case enAnalysisInstrument.Results:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException(nameof(instrument), instrument, null);
            }
        }

        /// <summary>
        /// Passes the local collection and the per-well check to DifferSettings, which decides how
        /// the wells are visited.
        /// </summary>
        private bool DifferSpikeSettings()
        {
            return DifferSettings(SpikeSettings, CheckSpikeDifference);
        }

        /// <summary>
        /// Gives GetModifiedWells the same collection and check as DifferSpikeSettings, so the two
        /// agree on which wells count as changed.
        /// </summary>
        private ExperimentWellSet ModifiedSpikeWells()
        {
            return GetModifiedWells(SpikeSettings, CheckSpikeDifference);
        }

        /// <summary>
        /// The saved value comes from the experiment's ApplicationSettings, which must be a
        /// NeuroSettings or the cast throws. Returns true when the local entry is not Equal to the
        /// saved algorithm settings for that well.
        /// </summary>
        private bool CheckSpikeDifference(ExperimentIdentifier exp, WellIdentifier well)
        {
            var localAnalyzerUnsavedSetings = SpikeSettings[exp][well];
            var globalAnalyzerSavedSetings = ((NeuroSettings)globalSettings[exp].ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings.AlgorithmSettings[well];
            return (localAnalyzerUnsavedSetings.Equals(globalAnalyzerSavedSetings) == false);
        }

        private bool DifferBurstSettings()
        {
            return DifferSettings(BurstSettings, CheckBurstDifference);
        }

        private ExperimentWellSet ModifiedBurstWells()
        {
            return GetModifiedWells(BurstSettings, CheckBurstDifference);
        }

        /// <summary>
        /// Same comparison as the spike check, against the saved burst detector algorithm settings
        /// for the well.
        /// </summary>
        private bool CheckBurstDifference(ExperimentIdentifier exp, WellIdentifier well)
        {
            var localAnalyzerUnsavedSetings = BurstSettings[exp][well];
            var globalAnalyzerSavedSetings = ((NeuroSettings)globalSettings[exp].ApplicationSettings).AnalyzerSettings.BurstDetectorSettings.AlgorithmSettings[well];
            return (localAnalyzerUnsavedSetings.Equals(globalAnalyzerSavedSetings) == false);
        }

        private bool DifferChannelSelectorSettings()
        {
            return DifferSettings(ChannelSelectionSettings, CheckChannelSelectorDifference);
        }

        private ExperimentWellSet ModifiedChannelSelectorWells()
        {
            return GetModifiedWells(ChannelSelectionSettings, CheckChannelSelectorDifference);
        }

        /// <summary>
        /// Compares the local channel selection entry with the saved channel selection algorithm
        /// settings for the well; true means modified.
        /// </summary>
        private bool CheckChannelSelectorDifference(ExperimentIdentifier exp, WellIdentifier well)
        {
            var localAnalyzerUnsavedSetings = ChannelSelectionSettings[exp][well];
            var globalAnalyzerSavedSetings = ((NeuroSettings)globalSettings[exp].ApplicationSettings).AnalyzerSettings.ChannelSelectionSettings.AlgorithmSettings[well];
            return (localAnalyzerUnsavedSetings.Equals(globalAnalyzerSavedSetings) == false);
        }

        private bool DifferNetworkBurstDetectorSettings()
        {
            return DifferSettings(NetworkBurstSettings, CheckNetworkBurstDetectorDifference);
        }

        private ExperimentWellSet ModifiedNetworkBurstDetectorWells()
        {
            return GetModifiedWells(NetworkBurstSettings, CheckNetworkBurstDetectorDifference);
        }

        /// <summary>
        /// Compares the local network burst entry with the saved network burst detector settings
        /// for the well.
        /// </summary>
        private bool CheckNetworkBurstDetectorDifference(ExperimentIdentifier exp, WellIdentifier well)
        {
            var localAnalyzerUnsavedSetings = NetworkBurstSettings[exp][well];
            var globalAnalyzerSavedSetings = ((NeuroSettings)globalSettings[exp].ApplicationSettings).AnalyzerSettings.NetworkBurstDetectorSettings.AlgorithmSettings[well];
            return (localAnalyzerUnsavedSetings.Equals(globalAnalyzerSavedSetings) == false);
        }

        /// <summary>
        /// The well list passed here is SpikeSettings, while the per-well check reads
        /// SpikeAnalyzerSettings.
        /// </summary>
        private bool DifferSpikeAnalyzerSettings()
        {
            return DifferSettings(SpikeSettings, CheckSpikeAnalyzerDifference);
        }

        private ExperimentWellSet ModifiedSpikeAnalyzerWells()
        {
            return GetModifiedWells(SpikeSettings, CheckSpikeAnalyzerDifference);
        }

        /// <summary>
        /// Compares the local spike analyzer entry with the saved spike analyzer algorithm settings
        /// for that well.
        /// </summary>
        private bool CheckSpikeAnalyzerDifference(ExperimentIdentifier exp, WellIdentifier well)
        {
            var localAnalyzerUnsavedSetings = SpikeAnalyzerSettings[exp][well];
            var globalAnalyzerSavedSetings = ((NeuroSettings)globalSettings[exp].ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings.AlgorithmSettings[well];
            return (localAnalyzerUnsavedSetings.Equals(globalAnalyzerSavedSetings) == false);
        }

        /// <summary>
        /// Replaces one instrument's whole local collection with a fresh clone of globalSettings,
        /// dropping all unsaved edits for it; RawData and Results do nothing, and other values
        /// throw.
        /// </summary>
        public override void ResetConfig(enAnalysisInstrument instrument)
        {
            switch (instrument)
            {
                case enAnalysisInstrument.SpikeDetector:
                    SpikeSettings.CloneFrom(globalSettings);
                    break;
                case enAnalysisInstrument.BurstDetector:
                    BurstSettings.CloneFrom(globalSettings);
                    break;
                case enAnalysisInstrument.TimeSegment:
                    TimeSegmentSettings.CloneFrom(globalSettings);
                    break;
                case enAnalysisInstrument.SpectralFilter:
                    SpectralFilterSettings.CloneFrom(globalSettings);
                    break;
                case enAnalysisInstrument.ChannelSelector:
                    ChannelSelectionSettings.CloneFrom(globalSettings);
                    break;
                case enAnalysisInstrument.NetworkBurstDetector:
                    NetworkBurstSettings.CloneFrom(globalSettings);
                    break;
                case enAnalysisInstrument.SpikeAnalyzer:
                    SpikeAnalyzerSettings.CloneFrom(globalSettings);
                    break;
                case enAnalysisInstrument.RawData:
                case enAnalysisInstrument.Results:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(instrument), instrument, null);
            }
        }

        /// <summary>
        /// Restores saved values only for the given wells. For each experiment key and each well
        /// under it, the saved settings are read before the switch picks the one to copy.
        /// </summary>
        public override void ResetConfig(enAnalysisInstrument instrument, ExperimentWellSet wells)
        {
            foreach (var exp in wells.Keys)
            {
                foreach (var well in wells[exp])
                {
                    // Holds the experiment's ApplicationSettings cast to NeuroSettings; the cast
                    // throws if the experiment holds another settings type.
                    var channelSelectionSettings = ((NeuroSettings)globalSettings[exp].ApplicationSettings);

                    // All seven saved entries are looked up for every well, though the switch uses
                    // only one of them.
                    var spikeDetectorAlgorithmSettings = channelSelectionSettings.AnalyzerSettings.SpikeDetectorSettings.AlgorithmSettings[well];
                    var burstDetectorAlgorithmSettings = channelSelectionSettings.AnalyzerSettings.BurstDetectorSettings.AlgorithmSettings[well];
                    var timeSegmentFilterAlgorithmSettings = globalSettings[exp].RawDataSettings.TimeSegmentFilterSettings.AlgorithmSettings[well];
                    var spectralFilterAlgorithmSettings = globalSettings[exp].RawDataSettings.SpectralFilterSettings.AlgorithmSettings[well];
                    var channelSelectorAlgorithmSettings = channelSelectionSettings.AnalyzerSettings.ChannelSelectionSettings.AlgorithmSettings[well];
                    var networkBurstDetectorAlgorithmSettings = channelSelectionSettings.AnalyzerSettings.NetworkBurstDetectorSettings.AlgorithmSettings[well];
                    var spikeAnalyzerAlgorithmSettings = channelSelectionSettings.AnalyzerSettings.SpikeAnalyzerSettings.AlgorithmSettings[well];

                    // RawData and Results use return, not break, so the whole method ends at the
                    // first well visited.
                    switch (instrument)
                    {
                        case enAnalysisInstrument.SpikeDetector:
                            SpikeSettings[exp][well].Copy(spikeDetectorAlgorithmSettings, true);
                            break;
                        case enAnalysisInstrument.BurstDetector:
                            BurstSettings[exp][well].Copy(burstDetectorAlgorithmSettings, true);
                            break;
                        case enAnalysisInstrument.TimeSegment:
                            TimeSegmentSettings[exp][well].Copy(timeSegmentFilterAlgorithmSettings, true);
                            break;
                        case enAnalysisInstrument.SpectralFilter:
                            SpectralFilterSettings[exp][well].Copy(spectralFilterAlgorithmSettings, true);
                            break;
                        case enAnalysisInstrument.ChannelSelector:
                            ((BaseAlgorithmSettings)ChannelSelectionSettings[exp][well]).Copy(channelSelectorAlgorithmSettings, true);
                            break;
                        case enAnalysisInstrument.NetworkBurstDetector:
                            NetworkBurstSettings[exp][well].Copy(networkBurstDetectorAlgorithmSettings, true);
                            break;
                        case enAnalysisInstrument.SpikeAnalyzer:
                            SpikeAnalyzerSettings[exp][well].Copy(spikeAnalyzerAlgorithmSettings, true);
                            break;
                        case enAnalysisInstrument.RawData:
                        case enAnalysisInstrument.Results:
                            return;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(instrument), instrument, null);
                    }
                }
            }

        }

        /// <summary>
        /// The nested unions combine all seven modified-well sets (spike, burst, time segment,
        /// spectral filter, channel selector, network burst, spike analyzer) into one
        /// experiment-well set.
        /// </summary>
        public override ExperimentWellSet GetModifiedWells()
        {
            return ExperimentWellSet.Union(ExperimentWellSet.Union(ExperimentWellSet.Union(ExperimentWellSet.Union(ExperimentWellSet.Union(ExperimentWellSet.Union(ModifiedSpikeWells(), ModifiedBurstWells()), ModifiedTimeSegmentWells()), ModifiedSpectralFilterWells()), ModifiedChannelSelectorWells()), ModifiedNetworkBurstDetectorWells()), ModifiedSpikeAnalyzerWells());
        }

        /// <summary>
        /// Adds the handler's seven collections under their instrument keys and carries over
        /// TriggeredAnalysis, giving callers one object holding every local setting.
        /// </summary>
        public override LocalAnalysisSettingsCollection GetSettingsCollection()
        {
            var coll = new LocalAnalysisSettingsCollection();

            coll.Add(enAnalysisInstrument.SpikeDetector, SpikeSettings);
            coll.Add(enAnalysisInstrument.BurstDetector, BurstSettings);
            coll.Add(enAnalysisInstrument.TimeSegment, TimeSegmentSettings);
            coll.Add(enAnalysisInstrument.SpectralFilter, SpectralFilterSettings);
            coll.Add(enAnalysisInstrument.ChannelSelector, ChannelSelectionSettings);
            coll.Add(enAnalysisInstrument.NetworkBurstDetector, NetworkBurstSettings);
            coll.Add(enAnalysisInstrument.SpikeAnalyzer, SpikeAnalyzerSettings);

            coll.TriggeredAnalysis = TriggeredAnalysis;
            return coll;
        }

        /// <summary>
        /// Only four instruments count here: time segment, spectral filter, spike analyzer and
        /// spike detector. Burst, channel selector and network burst changes are left out.
        /// </summary>
        public override ExperimentWellSet GetModifiedWellsThatNeedRawData()
        {
            return ExperimentWellSet.Union(ExperimentWellSet.Union(ExperimentWellSet.Union(ModifiedTimeSegmentWells(), ModifiedSpectralFilterWells()), ModifiedSpikeAnalyzerWells()), ModifiedSpikeWells());
        }

        /// <summary>
        /// Builds the same four-instrument union in a different order and keeps only the wells also
        /// in wellSubset. For example, modified wells {E1:A1, E1:B2} with subset {E1:B2} give
        /// {E1:B2}.
        /// </summary>
        public override ExperimentWellSet GetModifiedWellsThatNeedRawData(ExperimentWellSet wellSubset)
        {
            return ExperimentWellSet.Intersect(ExperimentWellSet.Union(ExperimentWellSet.Union(ExperimentWellSet.Union(ModifiedSpikeWells(), ModifiedTimeSegmentWells()), ModifiedSpectralFilterWells()), ModifiedSpikeAnalyzerWells()), wellSubset);
        }
    }
}
