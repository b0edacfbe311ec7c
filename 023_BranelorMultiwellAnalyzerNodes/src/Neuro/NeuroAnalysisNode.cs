/*
 * Builds per-well runner configurations for the neuro analysis instruments and passes them to the
 * instruments through Configure. The inputs are either the stored settings held by a
 * NeuroAnalysisSettingsHandler or a template. A manual threshold edit for one channel goes through
 * SetThresholdAndStart, which saves the channel's previous thresholds and raises a flag.
 * PrepareAndStartAnalysis turns that flag into resetThresholdWhenCancel, so that a cancelled run
 * makes ResetAfterCancel configure the spike detector again with the saved values. The spike
 * analyzer is switched between triggered and continuous mode either for all wells or, after an
 * import, for the imported experiments' wells. ApplyTemplate rebuilds the configuration of every
 * instrument for every well.
 */
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using Branelor.Tools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
    /// <summary>
    /// Every cast of settingsHandler to NeuroAnalysisSettingsHandler in this class depends on the
    /// constructor having assigned that concrete type.
    /// </summary>
    public class NeuroAnalysisNode : BaseApplicationAnalysisNode
    {
        /// <summary>
        /// Set to true only by SetThresholdAndStart, just before it starts analysis.
        /// PrepareAndStartAnalysis copies it and clears it again, so it stays true only for the
        /// span of that one start call.
        /// </summary>
        private bool isManualThreshold;
        /// <summary>
        /// Read by ResetAfterCancel. It is true only when the latest start came from a manual
        /// threshold edit.
        /// </summary>
        private bool resetThresholdWhenCancel;
        /// <summary>
        /// Holds the experiment, well, channel and pre-edit thresholds of the last manual edit. It
        /// is set back to null by any start that did not come from a manual edit.
        /// </summary>
        private ThresholdResetInfo resetInfo;

        /// <summary>
        /// The configurator gets the same handler instances that the node keeps, cast to their
        /// neuro types. Initialize is called only after all three have been assigned.
        /// </summary>
        public NeuroAnalysisNode(ResultsCompound results,
                                 AnalyzerSettingsCollection settings,
                                 IRunnerConfigProvider provider) :
            base()
        {
            settingsHandler = new NeuroAnalysisSettingsHandler(settings);
            treeStateHandler = new NeuroTreeStateHandler();
            analysisConfigurator = new NeuroAnalysisConfigurator(results,
                                                                 settings,
                                                                 (NeuroAnalysisSettingsHandler)settingsHandler,
                                                                 (NeuroTreeStateHandler)treeStateHandler);
            Initialize(settings, provider);
        }

        /// <summary>
        /// Asks the handler for the state of each of nine instruments and keys the results by
        /// instrument. An instrument that has no entry here is absent from the returned dictionary.
        /// </summary>
        protected override InstrumentStateDict GetSettingsStates()
        {
            return new InstrumentStateDict
            {
                [enAnalysisInstrument.BurstDetector] = settingsHandler.GetInstrumentState(enAnalysisInstrument.BurstDetector),
                [enAnalysisInstrument.SpectralFilter] = settingsHandler.GetInstrumentState(enAnalysisInstrument.SpectralFilter),
                [enAnalysisInstrument.SpikeDetector] = settingsHandler.GetInstrumentState(enAnalysisInstrument.SpikeDetector),
                [enAnalysisInstrument.TimeSegment] = settingsHandler.GetInstrumentState(enAnalysisInstrument.TimeSegment),
                [enAnalysisInstrument.RawData] = settingsHandler.GetInstrumentState(enAnalysisInstrument.RawData),
                [enAnalysisInstrument.Results] = settingsHandler.GetInstrumentState(enAnalysisInstrument.Results),
                [enAnalysisInstrument.ChannelSelector] = settingsHandler.GetInstrumentState(enAnalysisInstrument.ChannelSelector),
                [enAnalysisInstrument.NetworkBurstDetector] = settingsHandler.GetInstrumentState(enAnalysisInstrument.NetworkBurstDetector),
                [enAnalysisInstrument.SpikeAnalyzer] = settingsHandler.GetInstrumentState(enAnalysisInstrument.SpikeAnalyzer),
            };
        }

        /// <summary>
        /// Returns null unless all of these hold: settings exist for the experiment and well,
        /// detection is Manual, and both the rising and the falling value dictionaries contain the
        /// channel. When they hold, the enabled flags come from the well-level settings and the two
        /// values come from this channel's entries.
        /// </summary>
        public ThresholdConfig GetLocalThreshold(ExperimentIdentifier exp, WellIdentifier well, int channel)
        {
            SpikeAnalysisSettingsCollection spikeSettings = ((NeuroAnalysisSettingsHandler)settingsHandler).SpikeSettings;

            if (spikeSettings.ContainsKey(exp) && spikeSettings[exp].ContainsKey(well) &&
                 spikeSettings[exp][well].DetectionType == SpikeDetectorAlgorithm.enDetectionType.Manual &&
                 spikeSettings[exp][well].RisingThresholdValues.ContainsKey(channel) &&
                 spikeSettings[exp][well].FallingThresholdValues.ContainsKey(channel))
            {
                return new ThresholdConfig(spikeSettings[exp][well].RisingThreshold,
                                           spikeSettings[exp][well].RisingThresholdValues[channel],
                                           spikeSettings[exp][well].FallingThreshold,
                                           spikeSettings[exp][well].FallingThresholdValues[channel]);
            }
            return null;
        }

        /// <summary>
        /// Expects the stored spike settings to contain the experiment, the well and entries for
        /// the channel in both threshold dictionaries, because the indexers below do no existence
        /// check. The edit is applied to a newly built SpikeDetectorAnalysisSettings filled by Copy
        /// from the stored well settings.
        /// </summary>
        public void SetThresholdAndStart(ExperimentIdentifier exp, WellIdentifier well, int channel, ThresholdConfig config)
        {
            var oldThresholds = new ThresholdConfig();
            var allEvents = new SpikeRunnerConfigList();
            var parameters = new SpikeRunnerConfig();
            parameters.ExperimentID = exp;
            parameters.WellID = well;

            parameters.AnalysisSettings = new SpikeDetectorAnalysisSettings(well.ID, 1L, 0L);
            parameters.AnalysisSettings.Copy(((NeuroAnalysisSettingsHandler)settingsHandler).SpikeSettings[exp][well], true);

            // The snapshot is taken from the copied settings before any value is overwritten, so
            // ResetAfterCancel can put back exactly what was there.
            oldThresholds.FallingThreshold = parameters.AnalysisSettings.FallingThreshold;
            oldThresholds.FallingThresholdValue = parameters.AnalysisSettings.FallingThresholdValues[channel];
            oldThresholds.RisingThreshold = parameters.AnalysisSettings.RisingThreshold;
            oldThresholds.RisingThresholdValue = parameters.AnalysisSettings.RisingThresholdValues[channel];
            // Only the sides whose flag is set in config are changed. For example, rising true
            // with value 40 and falling false sets RisingThresholdValues[channel] to 40 and leaves
            // the falling value as copied.
            if (config.FallingThreshold)
            {
                parameters.AnalysisSettings.FallingThresholdValues[channel] = config.FallingThresholdValue;
            }
            if (config.RisingThreshold)
            {
                parameters.AnalysisSettings.RisingThresholdValues[channel] = config.RisingThresholdValue;
            }
            // ApplyTemplate sets this to true, but here it is false, so the detector gets the
            // edited values instead of being asked to estimate them.
            parameters.EstimateThresholds = false;
            allEvents.Add(parameters);
            Configure(enAnalysisInstrument.SpikeDetector, allEvents);

            // The run is limited to this single experiment and well, and onlyModifiedWells is
            // passed as true.
            var set = new ExperimentWellSet();
            set.Add(exp, new HashSet<WellIdentifier>());
            set[exp].Add(well);

            // Both values are set after Configure and right before the start, so that
            // PrepareAndStartAnalysis sees the flag and keeps resetInfo.
            isManualThreshold = true;
            resetInfo = new ThresholdResetInfo(exp, well, channel, oldThresholds);

            PrepareAndStartAnalysis(enAnalysisInstrument.SpikeDetector, set, onlyModifiedWells: true);
        }

        /// <summary>
        /// For each requested well, adds a channel-selector config when channel-selection settings
        /// exist for it and the experiment is missing ActiveChannels results. It adds a
        /// network-burst config when NetworkBurst results are missing.
        /// </summary>
        protected override enAnalysisInstrument ConfigureInitialAnalysis(ExperimentWellSet wells, Dictionary<ExperimentIdentifier, BaseImportNode.ImportAnalysisInfos> experiments)
        {
            NeuroOfflineChannelSelectorRunnerConfigList allChannels = new NeuroOfflineChannelSelectorRunnerConfigList();
            NetworkBurstRunnerConfigList allNetworkBursts = new NetworkBurstRunnerConfigList();

            foreach (ExperimentIdentifier exp in wells.Keys)
            {
                foreach (WellIdentifier well in wells[exp])
                {
                    NeuroOfflineChannelSelectionAnalysisSettingsCollection channelSelection = ((NeuroAnalysisSettingsHandler)settingsHandler).ChannelSelectionSettings;
                    NetworkBurstDetectorAnalysisSettingsCollection networkBurst = ((NeuroAnalysisSettingsHandler)settingsHandler).NetworkBurstSettings;

                    // Every experiment in wells must be a key of experiments, because this indexer
                    // on a Dictionary throws KeyNotFoundException otherwise. The network-burst
                    // branch below checks ContainsKey first.
                    if (channelSelection.ContainsKey(exp) && channelSelection[exp].ContainsKey(well) &&
                        experiments[exp].MissingAnalysis.Contains(Results.Results.enResultsInput.ActiveChannels))
                    {
                        NeuroOfflineChannelSelectorRunnerConfig selector = new NeuroOfflineChannelSelectorRunnerConfig();
                        selector.ExperimentID = exp;
                        selector.WellID = well;

                        selector.AnalysisSettings = new NeuroOfflineChannelSelectionAnalysisSettings(well.ID);
                        selector.AnalysisSettings.Copy(channelSelection[exp][well], true);
                        selector.AnalysisSettings.RunOnlyActiveChannelUpdate = true; // workaround to avoid write access to same files - Analyzer does it
                        allChannels.Add(selector);
                    }

                    if (experiments.ContainsKey(exp) && experiments[exp].MissingAnalysis.Contains(Results.Results.enResultsInput.NetworkBurst))
                    {
                        NetworkBurstRunnerConfig networkBurstConfig = new NetworkBurstRunnerConfig();
                        networkBurstConfig.ExperimentID = exp;
                        networkBurstConfig.WellID = well;

                        networkBurstConfig.AnalysisSettings = new NetworkBurstDetectorAnalysisSettings(well.ID);
                        // Expects stored network-burst settings for this experiment and well,
                        // since the indexer is not guarded.
                        networkBurstConfig.AnalysisSettings.Copy(networkBurst[exp][well], true);
                        allNetworkBursts.Add(networkBurstConfig);
                    }
                }
            }

            // The channel selector is always configured, even with an empty list, while the
            // network-burst detector is configured only when some well needs it. For example, two
            // wells that both lack NetworkBurst results make this return NetworkBurstDetector; if
            // no well lacks them it returns ChannelSelector.
            settingsHandler.Configure(enAnalysisInstrument.ChannelSelector, allChannels);

            if (allNetworkBursts.Count > 0)
            {
                settingsHandler.Configure(enAnalysisInstrument.NetworkBurstDetector, allNetworkBursts);
                return enAnalysisInstrument.NetworkBurstDetector;
            }

            return enAnalysisInstrument.ChannelSelector;
        }

        /// <summary>
        /// The base start runs first, and only then is the manual-threshold flag latched. After
        /// SetThresholdAndStart, resetThresholdWhenCancel becomes true and resetInfo is kept. A
        /// later ordinary start makes resetThresholdWhenCancel false and sets resetInfo to null. In
        /// both cases isManualThreshold ends up false.
        /// </summary>
        public override void PrepareAndStartAnalysis(enAnalysisInstrument instrument, ExperimentWellSet wells, bool onlyModifiedWells)
        {
            base.PrepareAndStartAnalysis(instrument, wells, onlyModifiedWells);
            resetThresholdWhenCancel = isManualThreshold;
            if (!isManualThreshold)
            {
                resetInfo = null;
            }
            isManualThreshold = false;
        }

        /// <summary>
        /// Does nothing unless the last start was a manual threshold edit, and in that case
        /// resetInfo is non-null because PrepareAndStartAnalysis keeps it alongside the flag. The
        /// spike-detector config is rebuilt from the stored well settings with the saved values
        /// written back for the recorded channel, and nothing is started here.
        /// </summary>
        protected override void ResetAfterCancel()
        {
            if (resetThresholdWhenCancel)
            {
                var allEvents = new SpikeRunnerConfigList();
                var parameters = new SpikeRunnerConfig();
                parameters.ExperimentID = resetInfo.Experiment;
                parameters.WellID = resetInfo.Well;

                parameters.AnalysisSettings = new SpikeDetectorAnalysisSettings(resetInfo.Well.ID, 1L, 0L);
                parameters.AnalysisSettings.Copy(((NeuroAnalysisSettingsHandler)settingsHandler).SpikeSettings[resetInfo.Experiment][resetInfo.Well], true);
                // Only the sides whose well-level flag was true when the snapshot was taken are
                // restored; the other side keeps the value from the stored settings.
                if (resetInfo.Thresholds.FallingThreshold)
                {
                    parameters.AnalysisSettings.FallingThresholdValues[resetInfo.Channel] = resetInfo.Thresholds.FallingThresholdValue;
                }
                if (resetInfo.Thresholds.RisingThreshold)
                {
                    parameters.AnalysisSettings.RisingThresholdValues[resetInfo.Channel] = resetInfo.Thresholds.RisingThresholdValue;
                }
                parameters.EstimateThresholds = false;
                allEvents.Add(parameters);
                Configure(enAnalysisInstrument.SpikeDetector, allEvents);
            }
        }

        /// <summary>
        /// Applies the trigger source to every well the handler reports.
        /// </summary>
        public void SetTriggeredAnalysis(enAnalysisTriggerSource triggerSource)
        {
            SetTriggeredAnalysis(triggerSource, settingsHandler.GetAllWells());
        }

        /// <summary>
        /// Records the trigger source on the handler, then builds one spike-analyzer config per
        /// well from the stored analyzer settings, overriding TriggerSource. There is no Contains
        /// check here, so each well passed in must have analyzer settings.
        /// </summary>
        private void SetTriggeredAnalysis(enAnalysisTriggerSource triggerSource, ExperimentWellSet wells)
        {
            ((NeuroAnalysisSettingsHandler)settingsHandler).TriggeredAnalysis = triggerSource;

            var all = new SpikeAnalyzerRunnerConfigList();
            foreach (ExperimentIdentifier exp in wells.Keys)
            {
                foreach (WellIdentifier well in wells[exp])
                {
                    var analyzer = new SpikeAnalyzerRunnerConfig();
                    analyzer.ExperimentID = exp;
                    analyzer.WellID = well;
                    analyzer.AnalysisSettings = new SpikeAnalyzerAnalysisSettings(well.ID, 1L);

                    analyzer.AnalysisSettings.Copy(((NeuroAnalysisSettingsHandler)settingsHandler).SpikeAnalyzerSettings[exp][well], true);
                    analyzer.AnalysisSettings.TriggerSource = triggerSource;
                    all.Add(analyzer);
                }
            }

            Configure(enAnalysisInstrument.SpikeAnalyzer, all);
        }

        /// <summary>
        /// Switches every well the handler reports to continuous analysis.
        /// </summary>
        public void SetContinuousAnalysis()
        {
            SetContinuousAnalysis(settingsHandler.GetAllWells());
        }

        /// <summary>
        /// Works like the triggered version but uses Disabled as the trigger source. Wells that
        /// have no stored analyzer settings are skipped rather than looked up, so the configured
        /// list may hold fewer wells than the set.
        /// </summary>
        private void SetContinuousAnalysis(ExperimentWellSet wells)
        {
            ((NeuroAnalysisSettingsHandler)settingsHandler).TriggeredAnalysis = enAnalysisTriggerSource.Disabled;

            var all = new SpikeAnalyzerRunnerConfigList();
            foreach (ExperimentIdentifier exp in wells.Keys)
            {
                foreach (WellIdentifier well in wells[exp])
                {
                    SpikeAnalyzerAnalysisSettingsCollection analyzerSettings = ((NeuroAnalysisSettingsHandler)settingsHandler).SpikeAnalyzerSettings;

                    if (analyzerSettings.Contains(exp, well))
                    {
                        var analyzer = new SpikeAnalyzerRunnerConfig();
                        analyzer.ExperimentID = exp;
                        analyzer.WellID = well;
                        analyzer.AnalysisSettings = new SpikeAnalyzerAnalysisSettings(well.ID, 1L);

                        analyzer.AnalysisSettings.Copy(analyzerSettings[exp][well], true);
                        analyzer.AnalysisSettings.TriggerSource = enAnalysisTriggerSource.Disabled;
                        all.Add(analyzer);
                    }
                }
            }

            Configure(enAnalysisInstrument.SpikeAnalyzer, all);
        }

        /// <summary>
        /// An empty dictionary leaves everything unchanged. Otherwise the trigger source of the
        /// first experiment in enumeration order is applied to all of them, across every well that
        /// globalSettings lists for each imported experiment.
        /// </summary>
        internal override void CheckForTriggeredReanalysis(Dictionary<ExperimentIdentifier, BaseImportNode.ImportAnalysisInfos> experiments)
        {
            if (experiments.Count == 0)
            {
                return;
            }

            enAnalysisTriggerSource triggerSource = experiments.Values.First().TargetTriggerSource;
            var wells = new ExperimentWellSet();
            foreach (KeyValuePair<ExperimentIdentifier, BaseImportNode.ImportAnalysisInfos> exp in experiments)
            {
                wells.Add(exp.Key, new HashSet<WellIdentifier>(globalSettings[exp.Key].Wells));
            }

            if (settingsHandler is NeuroAnalysisSettingsHandler neuroSettings)
            {
                neuroSettings.TriggeredAnalysis = triggerSource;
            }

            // Disabled selects continuous analysis; any other source selects triggered analysis
            // with that source.
            if (triggerSource == enAnalysisTriggerSource.Disabled)
            {
                SetContinuousAnalysis(wells);
            }
            else
            {
                SetTriggeredAnalysis(triggerSource, wells);
            }
        }

        /// <summary>
        /// Builds configs for every well of every experiment in globalSettings, taking each
        /// instrument's values from the first entry of the template's algorithm settings. Any
        /// exception becomes a fail tuple carrying its message, and this includes the
        /// InvalidOperationException that First() throws on an empty template entry. A failure
        /// while the lists are built happens before any Configure call below has run.
        /// </summary>
        public ResultTuple ApplyTemplate(NeuroAnalyzerSettings template, RawDataSettings templateRaw, DilutionSeries series)
        {
            try
            {
                TimeSegmentRunnerConfigList timeSegments = ApplyAndCheckTimeSegmentTemplate(templateRaw, series);
                var filterEvents = new SpectralFilterRunnerConfigList();
                var allEvents = new SpikeRunnerConfigList();
                var allBursts = new BurstRunnerConfigList();
                var allNetworkBursts = new NetworkBurstRunnerConfigList();
                var allActivityMaps = new SpikeAnalyzerRunnerConfigList();
                var allChannels = new NeuroOfflineChannelSelectorRunnerConfigList();

                foreach (ExperimentIdentifier exp in globalSettings.Keys)
                {
                    // The tick and conversion factor are read per experiment and passed to the
                    // constructors of that experiment's well settings.
                    long ticks = globalSettings[exp].DataSourceSettings.Tick;
                    long conversionFactor = globalSettings[exp].DataSourceSettings.ConversionFactor;
                    foreach (WellIdentifier well in globalSettings[exp].Wells)
                    {
                        var filter = new SpectralFilterRunnerConfig(); // filter always has to be executed
                        filter.ExperimentID = exp;
                        filter.WellID = well;
                        filter.AnalysisSettings = new SpectralFilterAnalysisSettings(well.ID, ticks);
                        filter.AnalysisSettings.Copy(templateRaw.SpectralFilterSettings.AlgorithmSettings.Get().Values.First(), false);
                        filter.AnalysisSettings.CopyDataSourceSettings(globalSettings[exp].DataSourceSettings);
                        filterEvents.Add(filter);

                        var detector = new SpikeRunnerConfig();
                        detector.ExperimentID = exp;
                        detector.WellID = well;
                        detector.AnalysisSettings = new SpikeDetectorAnalysisSettings(well.ID, ticks, conversionFactor);
                        detector.AnalysisSettings.Copy(template.SpikeDetectorSettings.AlgorithmSettings.Get().Values.First(), false);

                        // The electrode list is used only when the well has no previous
                        // thresholds.
                        var channels = globalSettings[exp].Plate.Wells[well.ID].RecordingElectrodes;

                        // copy thresholds in case they already exist - if not set them to 0
                        detector.AnalysisSettings.RisingThresholdValues.Clear();
                        detector.AnalysisSettings.FallingThresholdValues.Clear();
                        // Previous thresholds come from the experiment's current analyzer
                        // settings, not from the template. The dictionaries are cleared first so
                        // that template values never survive. For example, a well with electrodes
                        // 3 and 7 and no stored entry ends up with {3: 0, 7: 0} on both sides.
                        IReadOnlyDictionary<WellIdentifier, SpikeDetectorAlgorithmSettings> oldThresholds = ((NeuroSettings)globalSettings[exp].ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings.AlgorithmSettings.Get();
                        if (oldThresholds.ContainsKey(well))
                        {
                            SpikeDetectorAlgorithmSettings oldThreshold = oldThresholds[well];
                            foreach (KeyValuePair<int, long> threshold in oldThreshold.RisingThresholdValues)
                            {
                                detector.AnalysisSettings.RisingThresholdValues.Add(threshold.Key, threshold.Value);
                            }
                            foreach (KeyValuePair<int, long> threshold in oldThreshold.FallingThresholdValues)
                            {
                                detector.AnalysisSettings.FallingThresholdValues.Add(threshold.Key, threshold.Value);
                            }
                        }
                        else
                        {
                            foreach (InfoElectrode channel in channels)
                            {
                                detector.AnalysisSettings.RisingThresholdValues.Add(channel.ChannelID, 0);
                                detector.AnalysisSettings.FallingThresholdValues.Add(channel.ChannelID, 0);
                            }
                        }

                        detector.AnalysisSettings.CopyDataSourceSettings(globalSettings[exp].DataSourceSettings);
                        // Estimation is turned on because the threshold values may be zeros or
                        // values carried over from before.
                        detector.EstimateThresholds = true;
                        allEvents.Add(detector);

                        var burst = new BurstRunnerConfig();
                        burst.ExperimentID = exp;
                        burst.WellID = well;
                        burst.AnalysisSettings = new BurstDetectorAnalysisSettings(well.ID);
                        burst.AnalysisSettings.Copy(template.BurstDetectorSettings.AlgorithmSettings.Get().Values.First(), false);
                        burst.AnalysisSettings.CopyDataSourceSettings(globalSettings[exp].DataSourceSettings);
                        allBursts.Add(burst);

                        var networkBurst = new NetworkBurstRunnerConfig();
                        networkBurst.ExperimentID = exp;
                        networkBurst.WellID = well;
                        networkBurst.AnalysisSettings = new NetworkBurstDetectorAnalysisSettings(well.ID);
                        networkBurst.AnalysisSettings.Copy(template.NetworkBurstDetectorSettings.AlgorithmSettings.Get().Values.First(), false);
                        networkBurst.AnalysisSettings.CopyDataSourceSettings(globalSettings[exp].DataSourceSettings);
                        // The channel limit is the well's recording-electrode count. The decision
                        // delay is derived from the burst settings built just above for the same
                        // well, so the burst config has to be filled before this line.
                        networkBurst.AnalysisSettings.SetMaxNumberChannels(globalSettings[exp].Plate.Wells[well.ID].RecordingElectrodes.Count);
                        networkBurst.AnalysisSettings.MaxSpikeBurstDecisionDelay = NetworkBurstDetectorAlgorithmSettings.GetMaxSpikeBurstDecisionDelay(burst.AnalysisSettings);
                        allNetworkBursts.Add(networkBurst);

                        var analyzer = new SpikeAnalyzerRunnerConfig();
                        analyzer.ExperimentID = exp;
                        analyzer.WellID = well;
                        analyzer.AnalysisSettings = new SpikeAnalyzerAnalysisSettings(well.ID, ticks);
                        analyzer.AnalysisSettings.Copy(template.SpikeAnalyzerSettings.AlgorithmSettings.Get().Values.First(), false);
                        analyzer.AnalysisSettings.CopyDataSourceSettings(globalSettings[exp].DataSourceSettings);
                        allActivityMaps.Add(analyzer);

                        var selector = new NeuroOfflineChannelSelectorRunnerConfig();
                        selector.ExperimentID = exp;
                        selector.WellID = well;
                        selector.AnalysisSettings = new NeuroOfflineChannelSelectionAnalysisSettings(well.ID);
                        selector.AnalysisSettings.Copy(template.ChannelSelectionSettings.AlgorithmSettings.Get().Values.First(), false);
                        selector.AnalysisSettings.CopyDataSourceSettings(globalSettings[exp].DataSourceSettings);
                        allChannels.Add(selector);
                    }
                }

                // The instruments are configured in a fixed order once all lists are complete. An
                // exception in a later call leaves the earlier instruments already configured.
                Configure(enAnalysisInstrument.TimeSegment, timeSegments);
                Configure(enAnalysisInstrument.SpectralFilter, filterEvents);
                Configure(enAnalysisInstrument.SpikeDetector, allEvents);
                Configure(enAnalysisInstrument.SpikeAnalyzer, allActivityMaps);
                Configure(enAnalysisInstrument.BurstDetector, allBursts);
                Configure(enAnalysisInstrument.NetworkBurstDetector, allNetworkBursts);
                Configure(enAnalysisInstrument.ChannelSelector, allChannels);
                return ResultTuple.CreateOkTuple();
            }
            catch (Exception e)
            {
                return ResultTuple.CreateFailTuple(e.Message);
            }
        }

        /// <summary>
        /// A snapshot that cannot be changed after construction; it records what ResetAfterCancel
        /// restores for one channel.
        /// </summary>
        private class ThresholdResetInfo
        {
            public ThresholdResetInfo(ExperimentIdentifier experiment, WellIdentifier well, int channel, ThresholdConfig thresholds)
            {
                Experiment = experiment;
                Well = well;
                Channel = channel;
                Thresholds = thresholds;
            }

            public ExperimentIdentifier Experiment { get; }
            public WellIdentifier Well { get; }
            public int Channel { get; }
            public ThresholdConfig Thresholds { get; }
        }

        /// <summary>
        /// The two flags say whether each side applies. SetThresholdAndStart and ResetAfterCancel
        /// write a value only when its flag is true. The parameterless constructor leaves both
        /// flags false and both values 0 until the setters fill them.
        /// </summary>
        public class ThresholdConfig
        {
            public ThresholdConfig()
            {
            }

            public ThresholdConfig(bool risingThreshold,
                                   long risingThresholdValue,
                                   bool fallingThreshold,
                                   long fallingThresholdValue)
            {
                RisingThreshold = risingThreshold;
                RisingThresholdValue = risingThresholdValue;
                FallingThreshold = fallingThreshold;
                FallingThresholdValue = fallingThresholdValue;
            }

            public bool RisingThreshold { get; set; }
            public long RisingThresholdValue { get; set; }

            public bool FallingThreshold { get; set; }
            public long FallingThresholdValue { get; set; }
        }
    }
}
