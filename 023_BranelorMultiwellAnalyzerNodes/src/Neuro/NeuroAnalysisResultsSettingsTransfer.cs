/*
 * Builds a working copy of neuro analysis results for the wells named in the analyzer settings,
 * and later writes edited settings and results for a single experiment and well back into the
 * global objects. MakeLocalResultsStructure creates the local compound. It gives each well its
 * segments and channels through CreateLocalSegmentStructure and copies the requested result kinds
 * into it. TransferSettings and TransferResults then push local state back to the global objects.
 * The localResults field is the state these methods share: it is null until
 * MakeLocalResultsStructure runs, so TransferResults must only be called after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using static Branelor.Multiwell.Settings.AnalyzerSettingsCollection; 
using static Branelor.Multiwell.Settings.LocalAnalysisSettingsCollection; 

namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
    public class NeuroAnalysisResultsSettingsTransfer : IAnalysisResultsSettingsTransfer
    {
        private readonly ResultsCompound globalResults;
        /// <summary>
        /// Not readonly because every MakeLocalResultsStructure call replaces it with a new
        /// compound, dropping any earlier local copy.
        /// </summary>
        private ResultsCompound localResults;
        private readonly AnalyzerSettingsCollection globalSettings;
        private readonly LocalAnalysisSettingsCollection localSettings;

        public NeuroAnalysisResultsSettingsTransfer(
            ResultsCompound results, 
            AnalyzerSettingsCollection globalSettings,
            LocalAnalysisSettingsCollection settings)
        {
            this.globalResults = results;
            this.globalSettings = globalSettings;
            this.localSettings = settings;
        }

        /// <summary>
        /// Builds the local compound with the global CompoundID and SignalExponent. It adds every
        /// global dose, even one that ends up holding no wells. A well is copied only when some
        /// settings entry lists it. Each copied well gets its dose time range, its segment
        /// structure and its channel selection, and the result kinds named in resultsToTransfer are
        /// copied for every channel of every segment.
        /// </summary>
        public ResultsCompound MakeLocalResultsStructure(HashSet<Results.Results.enResultsInput> resultsToTransfer)
        {
            this.localResults = new ResultsCompound(this.globalResults.CompoundID, this.globalResults.SignalExponent);
            foreach (var dose in this.globalResults.Doses.Keys)
            {
                this.localResults.AddDose(dose);
                foreach (var well in this.globalResults.Doses[dose].Wells)
                {
                    // Checks every experiment's settings, so a well absent from all of them is
                    // skipped and its dose stays empty in the local compound.
                    if (this.globalSettings.Values.Any(x => x.Wells.Contains(well.Key)))
                    {
                        this.localResults.Doses[dose].AddNeuroWell(well.Key.ExperimentGuid, well.Key.ID, well.Value.WellInfo);
                        // A new TimeRange is built from the global bounds instead of assigning the
                        // global well's value.
                        this.localResults.Doses[dose].Wells[well.Key].DoseTimeRange = new TimeRange(well.Value.DoseTimeRange.From, well.Value.DoseTimeRange.To);
                        // Must run before the segment loop below, because the segments and
                        // channels that loop visits exist only once this call has created them.
                        this.CreateLocalSegmentStructure(this.localResults.Doses[dose].Wells[well.Key]);

                        foreach (var segment in this.localResults.Doses[dose].Wells[well.Key].Segments)
                        {
                            foreach (var ch in segment.Value.Channels)
                            {
                                // The well pair comes from the global dose while the channel pair
                                // comes from the new local segment; only the dose, the well key
                                // and the channel key are used from them.
                                this.FillLocalResultsWithDetections(resultsToTransfer, dose, well, ch);
                            }
                        }

                        // The global channel selection for this well is copied as-is, whatever
                        // segment layout the local well received.
                        this.localResults.SetResultChannelsForWell(well.Key, this.globalResults.SelectedChannels[well.Key]);
                    }
                }
            }

            return this.localResults;
        }

        /// <summary>
        /// Uses the address of the local channel to read from the global compound and write to the
        /// local one, one result kind at a time. SpikeCount is served by copying spike time stamps.
        /// ActiveChannels is addressed by dose, well and channel key, and PSTH by the address's
        /// dose, well and channel IDs, so these two ignore the segment.
        /// </summary>
        private void FillLocalResultsWithDetections(HashSet<Results.Results.enResultsInput> resultsToTransfer, string dose, KeyValuePair<WellIdentifier, ResultsWell> well, KeyValuePair<int, ResultsChannel> ch)
        {
            ChannelResultAddress resultAddress = ch.Value.GetResultAddress();
            // If either compound lacks this address, nothing at all is copied for the channel,
            // including the kinds that are not addressed by segment.
            if (!this.globalResults.Contains(resultAddress) || !this.localResults.Contains(resultAddress))
            {
                return;
            }

            if (resultsToTransfer.Contains(Results.Results.enResultsInput.SpikeCutouts))
            {
                var spikeCutouts = this.globalResults.GetSpikeCutouts(resultAddress);
                this.localResults.SetSpikeCutouts(resultAddress, spikeCutouts);
            }

            if (resultsToTransfer.Contains(Results.Results.enResultsInput.SpikeCount))
            {
                var spikeTimeStamps = this.globalResults.GetSpikeTimeStamps(resultAddress);
                this.localResults.SetSpikeTimeStamps(resultAddress, spikeTimeStamps);
            }

            if (resultsToTransfer.Contains(Results.Results.enResultsInput.ActiveChannels))
            {
                this.localResults.SetChannelActive(dose, well.Key, ch.Key, this.globalResults.IsChannelActive(dose, well.Key, ch.Key));
            }

            if (resultsToTransfer.Contains(Results.Results.enResultsInput.Burst))
            {
                var bursts = this.globalResults.GetSpikeBursts(resultAddress);
                this.localResults.SetSpikeBursts(resultAddress, bursts);
            }

            if (resultsToTransfer.Contains(Results.Results.enResultsInput.NetworkBurst))
            {
                var bursts = this.globalResults.GetNetworkBursts(resultAddress);
                this.localResults.SetNetworkBursts(resultAddress, bursts);
            }

            if (resultsToTransfer.Contains(Results.Results.enResultsInput.PSTH))
            {
                var spikeAnalyzerResult = this.globalResults.GetPSTH(resultAddress.Dose, resultAddress.WellID, resultAddress.ChannelID);
                this.localResults.SetPSTH(resultAddress.Dose, resultAddress.WellID, resultAddress.ChannelID, spikeAnalyzerResult);
            }
        }

        /// <summary>
        /// For each instrument present in the local settings, fetches that instrument's settings
        /// for exp and well, casts them to the concrete type and copies them into the matching
        /// per-well algorithm settings of the global experiment. The neuro instruments require the
        /// experiment's ApplicationSettings to be NeuroSettings. An instrument not covered by the
        /// switch throws, and any instruments handled earlier in the loop stay copied.
        /// </summary>
        public void TransferSettings(ExperimentIdentifier exp, WellIdentifier well)
        {
            foreach (var analysisInstrument in this.localSettings.Keys)
            {
                switch (analysisInstrument)
                {
                    case enAnalysisInstrument.SpikeDetector:
                        var spikeDetectorSettings = (SpikeDetectorAnalysisSettings)this.localSettings[analysisInstrument].Get(exp, well);
                        ((NeuroSettings)this.globalSettings[exp].ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings.AlgorithmSettings[well].SignalExponent = spikeDetectorSettings.SignalExponent;
                        ((NeuroSettings)this.globalSettings[exp].ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings.AlgorithmSettings[well].Copy(spikeDetectorSettings, false);
                        break;
                    case enAnalysisInstrument.BurstDetector:
                        var burstDetectorSettings = (BurstDetectorAnalysisSettings)this.localSettings[analysisInstrument].Get(exp, well);
                        ((NeuroSettings)this.globalSettings[exp].ApplicationSettings).AnalyzerSettings.BurstDetectorSettings.AlgorithmSettings[well].Copy(burstDetectorSettings, false);
                        break;
                    case enAnalysisInstrument.TimeSegment:
                        var timeSegmentApplyFilterSettings = (TimeSegmentAnalysisSettings)this.localSettings[analysisInstrument].Get(exp, well);
                        this.globalSettings[exp].RawDataSettings.TimeSegmentFilterSettings.AlgorithmSettings[well].Copy(timeSegmentApplyFilterSettings, false);
                        break;
                    case enAnalysisInstrument.SpectralFilter:
                        var spectralFilterSettings = (SpectralFilterAnalysisSettings)this.localSettings[analysisInstrument].Get(exp, well);
                        this.globalSettings[exp].RawDataSettings.SpectralFilterSettings.AlgorithmSettings[well].Copy(spectralFilterSettings, false);
                        break;
                    case enAnalysisInstrument.ChannelSelector:
                        var offlineChannelSelectionSettings = (NeuroOfflineChannelSelectionAnalysisSettings)this.localSettings[analysisInstrument].Get(exp, well);
                        // The flag is cleared on the object returned by Get before Copy runs, so
                        // the copied settings carry false.
                        offlineChannelSelectionSettings.RunOnlyActiveChannelUpdate = false;
                        ((NeuroOfflineChannelSelectionAlgorithmSettings)((NeuroSettings)this.globalSettings[exp].ApplicationSettings).AnalyzerSettings.ChannelSelectionSettings.AlgorithmSettings[well]).SignalExponent = offlineChannelSelectionSettings.SignalExponent;
                        ((NeuroSettings)this.globalSettings[exp].ApplicationSettings).AnalyzerSettings.ChannelSelectionSettings.AlgorithmSettings[well].Copy(offlineChannelSelectionSettings, false);
                        break;
                    case enAnalysisInstrument.NetworkBurstDetector:
                        var networkBurstDetectorSettings = (NetworkBurstDetectorAnalysisSettings)this.localSettings[enAnalysisInstrument.NetworkBurstDetector].Get(exp, well);
                        ((NeuroSettings)this.globalSettings[exp].ApplicationSettings).AnalyzerSettings.NetworkBurstDetectorSettings.AlgorithmSettings[well].Copy(networkBurstDetectorSettings, false);
                        break;
                    case enAnalysisInstrument.SpikeAnalyzer:
                        var spikeAnalyzerSettings = (SpikeAnalyzerAnalysisSettings)this.localSettings[enAnalysisInstrument.SpikeAnalyzer].Get(exp, well);
                        ((NeuroSettings)this.globalSettings[exp].ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings.AlgorithmSettings[well].Copy(spikeAnalyzerSettings, false);
                        break;    
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // Runs once after the loop, so the trigger mode is copied even when the local settings
            // hold no instruments.
            this.globalSettings[exp].TriggeredAnalysis = this.localSettings.TriggeredAnalysis;
        }

        /// <summary>
        /// Writes the local results of one well back to the global compound, dose by dose. If the
        /// segment layouts differ, it first rebuilds the global layout from the local one. It then
        /// copies, for each segment and each recording electrode, the result kinds produced by the
        /// instruments in the local settings. After the segments it copies PSTH and channel
        /// activity. MakeLocalResultsStructure must have run first.
        /// </summary>
        public void TransferResults(ExperimentIdentifier exp, WellIdentifier well)
        {
            // Despite the name, this holds every recording electrode of the well in the plate.
            // Each ID is used to index localSegment.Channels, which works because
            // CreateLocalSegmentStructure added exactly these channels from the same plate.
            List<int> activeChannelIDs = this.globalSettings[exp].Plate.Wells[well.ID].RecordingElectrodes.Select(x => x.ChannelID).ToList();
            // Becomes true only if at least one segment was visited in some dose; it gates the
            // channel selection copy at the end.
            bool transferringResults = false;
            foreach (var dose in this.localResults.Doses.Keys)
            {
                if (this.localResults.Contains(dose, well))
                {
                    bool localActive = this.localResults.IsWellActive(dose, well);
                    this.globalResults.SetWellActive(dose, well, localActive);

                    // Indexes the global well directly, so the global compound must already
                    // contain this dose and well.
                    if (!this.IsSegmentStructureEqual(this.globalResults.Doses[dose].Wells[well], this.localResults.Doses[dose].Wells[well]))
                    {
                        this.TransferLocalSegmentStructureToGlobal(this.globalResults.Doses[dose].Wells[well], this.localResults.Doses[dose].Wells[well]);
                        // With zero local segments the global structure is cleared and rebuilt
                        // empty, but its channel selection is left unchanged.
                        if (this.localResults.Doses[dose].Wells[well].Segments.Count > 0)
                        {
                            this.globalResults.SetResultChannelsForWell(well, this.localResults.Doses[dose].Wells[well].SelectedChannelsIndex);
                        }
                    }
                    var segments = this.localResults.Doses[dose].Wells[well].Segments.Values.ToList();

                    for (int j = 0; j < segments.Count; ++j)
                    {
                        transferringResults = true;
                        ResultsSegment localSegment = segments[j];
                        // Only the writes of the last segment run with the flag set. For three
                        // segments the values are false, false, true.
                        this.globalResults.NotifyResultChanged = j == segments.Count - 1;

                        // Every electrode is crossed with every local instrument. Each instrument
                        // copies its own result kind for this segment's channel address.
                        foreach (int id in activeChannelIDs)
                        {
                            ChannelResultAddress channelResultAddress = localSegment.Channels[id].GetResultAddress();

                            foreach (var analysisInstrument in this.localSettings.Keys)
                            {
                                switch (analysisInstrument)
                                {
                                    case enAnalysisInstrument.SpikeDetector:
                                        var spikeTimeStamps = this.localResults.GetSpikeTimeStamps(channelResultAddress);
                                        this.globalResults.SetSpikeTimeStamps(channelResultAddress, spikeTimeStamps);

                                        var spikeCutouts = this.localResults.GetSpikeCutouts(channelResultAddress);
                                        this.globalResults.SetSpikeCutouts(channelResultAddress, spikeCutouts);
                                        break;
                                    case enAnalysisInstrument.BurstDetector:
                                        var spikeBursts = this.localResults.GetSpikeBursts(channelResultAddress);
                                        this.globalResults.SetSpikeBursts(channelResultAddress, spikeBursts);
                                        break;
                                    // This writes a well-level value, so it repeats the same
                                    // assignment for every channel and segment. The guard skips it
                                    // when the global compound lacks the dose or well.
                                    case enAnalysisInstrument.TimeSegment:
                                        if (this.globalResults.Contains(dose, well))
                                        {
                                            this.globalResults.Doses[dose].Wells[well].DoseTimeRange = new TimeRange(this.localResults.Doses[dose].Wells[well].DoseTimeRange.From, this.localResults.Doses[dose].Wells[well].DoseTimeRange.To);
                                        }
                                        break;
                                    case enAnalysisInstrument.NetworkBurstDetector:
                                        var networkBursts = this.localResults.GetNetworkBursts(channelResultAddress);
                                        this.globalResults.SetNetworkBursts(channelResultAddress, networkBursts);
                                        break;
                                    // These instruments write nothing per segment; PSTH and
                                    // channel selection are copied after the segment loop instead.
                                    case enAnalysisInstrument.SpectralFilter:
                                        break;
                                    case enAnalysisInstrument.ChannelSelector:
                                        break;
                                    case enAnalysisInstrument.SpikeAnalyzer:
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                        }
                    }

                    // Runs once per dose after all segments. PSTH is copied only when
                    // SpikeAnalyzer settings exist, while channel activity is always copied.
                    foreach (int id in activeChannelIDs)
                    {
                        if (this.localSettings.ContainsKey(enAnalysisInstrument.SpikeAnalyzer))
                        {
                            var psth = this.localResults.GetPSTH(dose, well, id);
                            this.globalResults.SetPSTH(dose, well, id, psth);
                        }

                        var isActive = this.localResults.IsChannelActive(dose, well, id);
                        this.globalResults.SetChannelActive(dose, well, id, isActive);
                    }

                    // Resets the flag so later writes run with it set. The writes just above run
                    // with whatever the last segment left, or the previous value when there were
                    // no segments.
                    this.globalResults.NotifyResultChanged = true;
                }
            }

            // Copied once per call, and only if segments were transferred and ChannelSelector
            // settings exist.
            if (transferringResults && this.localSettings.ContainsKey(enAnalysisInstrument.ChannelSelector))
            {
                var selectedChannels = this.localResults.SelectedChannels[well];
                this.globalResults.SetResultChannelsForWell(well, selectedChannels);
            }
        }

        /// <summary>
        /// Two wells count as equal when they have the same segment count, the same default-segment
        /// flag and, for each global segment key, a local segment with identical From and To.
        /// Trigger times and channels are not compared: two wells with segments 0 and 1 and
        /// matching ranges are equal even if their trigger times differ.
        /// </summary>
        private bool IsSegmentStructureEqual(ResultsWell global, ResultsWell local)
        {
            // mostly this means that the local wasn't written indo, e.g. no triggered analysis was carried out
            if (global.Segments.Count != local.Segments.Count)
            {
                return false;
            }

            if (local.HasDefaultSegment != global.HasDefaultSegment)
            {
                return false;
            }

            foreach (var segment in global.Segments)
            {
                if (!local.Segments.ContainsKey(segment.Key))
                {
                    return false;
                }

                if (segment.Value.TimeRange.From != local.Segments[segment.Key].TimeRange.From || 
                    segment.Value.TimeRange.To != local.Segments[segment.Key].TimeRange.To)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Calls Clear on the global well before anything is added. It then adds either the default
        /// segment or every local segment with its ID, trigger time and time range, and finally the
        /// local channels.
        /// </summary>
        private void TransferLocalSegmentStructureToGlobal(ResultsWell global, ResultsWell local)
        {
            global.Clear();
            if (local.HasDefaultSegment)
            {
                global.AddDefaultSegment();
            }
            else
            {
                foreach (var segment in local.Segments.Values)
                {
                    global.AddSegment(segment.ID, segment.TriggerTime, segment.TimeRange);
                }
            }

            foreach (var ch in local.Channels)
            {
                global.AddChannel(ch);
            }
        }

        /// <summary>
        /// Fills an empty local well with segments and channels. If SpikeAnalyzer settings exist
        /// for this experiment and well, the layout comes from the trigger settings. Otherwise it
        /// mirrors the global well's segments.
        /// </summary>
        private void CreateLocalSegmentStructure(ResultsWell local)
        {
            var wellSettings = this.globalSettings.GetSettingsForWell(local.ID);
            ExperimentIdentifier exp = wellSettings.ExperimentID;
            var plate = this.globalSettings[exp].Plate;
            var chans = plate.Wells[local.ID.ID].RecordingElectrodes.Select(x => x.ChannelID).ToList(); 
            
            if (this.localSettings.ContainsKey(enAnalysisInstrument.SpikeAnalyzer) && this.localSettings[enAnalysisInstrument.SpikeAnalyzer].Contains(exp, local.ID))
            {
                if (this.localSettings.TriggeredAnalysis == enAnalysisTriggerSource.Disabled)
                {
                    // The global TriggeredAnalysis mode decides this branch, while the per-well
                    // TriggerSource below decides whether the well counts as stimulated.
                    CreateDefaultSegmentLocally(chans, local);
                }
                else
                {
                    var triggered = (SpikeAnalyzerAnalysisSettings)this.localSettings[enAnalysisInstrument.SpikeAnalyzer].Get(exp, local.ID);

                    // An unstimulated well gets no segments and no channels. Nothing is then
                    // filled in for it locally, and in TransferResults a global well that has
                    // segments will differ and be rebuilt empty.
                    if (this.IsWellStimulated(exp, local.ID, triggered.TriggerSource))
                    {
                        // Assumes the local settings also hold a TimeSegment entry for this
                        // experiment and well.
                        var timeSegments = (TimeSegmentAnalysisSettings)this.localSettings[enAnalysisInstrument.TimeSegment].Get(exp, local.ID);

                        // Narrows the segmented time range to the time range of this well's dose
                        // in the dilution series; only the first resulting segment is used below.
                        var segmentsInDose = timeSegments.SegmentedTimeRange.GetTimeRangeWithin(timeSegments.DilutionSeries[local.ParentDose.Dose]).GetSegments();
                        var allTriggers = wellSettings.TriggerTimeStamps[this.localSettings.TriggeredAnalysis];
                        // Keeps triggers whose whole window fits inside that segment. For a
                        // segment from 0 to 100 with pre 1 and post 2, triggers t with 1 <= t < 98
                        // are kept, so 98 is dropped.
                        var triggersInTimeRange = allTriggers.Where(x => x >= segmentsInDose[0].From + triggered.PreTriggerDuration && x < segmentsInDose[0].To - triggered.PostTriggerDuration).ToList();

                        // Segment IDs are positions in the filtered list, not in allTriggers. A
                        // trigger at 10 with pre 1 and post 2 gives the range 9 to 12.
                        for (int i = 0; i < triggersInTimeRange.Count; ++i)
                        {
                            local.AddSegment(i, triggersInTimeRange[i], new TimeRange(
                                                                                        triggersInTimeRange[i] - triggered.PreTriggerDuration, 
                                                                                        triggersInTimeRange[i] + triggered.PostTriggerDuration
                                                                                      ));
                        }
                        foreach (int ch in chans)
                        {
                            local.AddChannel(ch);
                        }
                    }
                }
            }
            else
            {
                // With no SpikeAnalyzer settings, the global well's layout is copied. Each segment
                // keeps its ID and trigger time and gets a new TimeRange with the same bounds.
                if (!this.globalResults.Doses[local.ParentDose.Dose].Wells[local.ID].HasDefaultSegment)
                {
                    foreach (ResultsSegment segment in this.globalResults.Doses[local.ParentDose.Dose].Wells[local.ID].Segments.Values)
                    {
                        local.AddSegment(segment.ID, segment.TriggerTime, new TimeRange(segment.TimeRange.From, segment.TimeRange.To ));
                    }
                    foreach (int ch in chans)
                    {
                        local.AddChannel(ch);
                    }
                }
                else
                {
                    CreateDefaultSegmentLocally(chans, local);
                }
            }
        }

        /// <summary>
        /// Adds the single default segment, then one channel per recording electrode.
        /// </summary>
        private static void CreateDefaultSegmentLocally(List<int> chans, ResultsWell local)
        {
            local.AddDefaultSegment();
            foreach (int ch in chans)
            {
                local.AddChannel(ch);
            }
        }

        /// <summary>
        /// Maps the trigger source to a stimulation check. Led0, Led1 and Led2 check LED indexes 0,
        /// 1 and 2. Disabled counts as not stimulated, and an unlisted value throws with the source
        /// name and value.
        /// </summary>
        private bool IsWellStimulated(ExperimentIdentifier exp, WellIdentifier well, enAnalysisTriggerSource source)
        {
            switch (source)
            {
                case enAnalysisTriggerSource.ElectricalStimulation:
                    return this.WellHasStimulation(exp, well);
                case enAnalysisTriggerSource.LedStimulation:
                    return this.WellHasLedStimulation(exp, well);
                case enAnalysisTriggerSource.Led0:
                    return this.WellHasLedStimulation(exp, well, 0);
                case enAnalysisTriggerSource.Led1:
                    return this.WellHasLedStimulation(exp, well, 1);
                case enAnalysisTriggerSource.Led2:
                    return this.WellHasLedStimulation(exp, well, 2);
                case enAnalysisTriggerSource.Disabled:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }

        /// <summary>
        /// Returns false for an unknown experiment. Otherwise it gathers electrode IDs from the
        /// defined and the inverted stimulation patterns and returns true at the first one whose
        /// plate well has this well's ID.
        /// </summary>
        private bool WellHasStimulation(ExperimentIdentifier exp, WellIdentifier well)
        {
            if (!this.globalSettings.ContainsKey(exp))
            {
                return false;
            }

            List<int> stimulationWellIds = new List<int>();
            stimulationWellIds.AddRange(this.globalSettings[exp].ApplicationSettings.StimulatorSettings.StimulationElectrodeIDsDefinedPattern);
            stimulationWellIds.AddRange(this.globalSettings[exp].ApplicationSettings.StimulatorSettings.StimulationElectrodeIDsInvertedPattern);
            foreach (int id in stimulationWellIds)
            {
                // GetWell may yield null, making wellId null, and a null int? never equals
                // well.ID, so such electrodes are ignored.
                int? wellId = this.globalSettings[exp].Plate.GetWell(id)?.ID;
                if (wellId == well.ID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the LED stimulus definition whether any LED stimulus is active for this well's ID.
        /// Unlike the electrical check, it does not first test whether the experiment exists.
        /// </summary>
        private bool WellHasLedStimulation(ExperimentIdentifier exp, WellIdentifier well)
        {
            return this.globalSettings[exp].ApplicationSettings.LedStimulatorSettings.StimulusDefinition.IsWellActive(well.ID);
        }

        /// <summary>
        /// Same as above, but only for the LED with index ledID.
        /// </summary>
        private bool WellHasLedStimulation(ExperimentIdentifier exp, WellIdentifier well, int ledID)
        {
            return this.globalSettings[exp].ApplicationSettings.LedStimulatorSettings.StimulusDefinition.IsLedActiveForWell(well.ID, ledID);
        }
    }
}
