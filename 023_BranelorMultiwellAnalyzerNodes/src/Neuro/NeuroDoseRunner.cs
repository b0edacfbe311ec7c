/*
 * Runs the neuro analysis of one dose: per-well settings are copied into a chain of instruments,
 * and electrode data from the reader passes through time segment selection, spectral filtering,
 * trigger segment selection and spike detection, with spike timestamps then fed to burst detection
 * and the spike analyzer. Results such as spike timestamps, cutouts, bursts, PSTHs and network
 * bursts are written into the shared ResultsCompound, each into the segment that contains its
 * timestamp. For dose index 0, Start first runs a threshold estimation pass with
 * thresholdEstimateInProgress set, so the result handlers drop their output; it then replaces the
 * reader and removes every detector so the real run can build them again. After the reader or
 * spike detector reports the end, DoPostDoseAnalysis runs once under syncLock: it closes dose
 * ranges, flushes bursts, detects network bursts per segment, raises EvtFinished and finishes the
 * instruments on a background task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.DataStream;
using Branelor.Multiwell.Neuro;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using GalmeNex;
using Branelor.Tools;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
    internal partial class NeuroDoseRunner : IRawDataDoseRunner, IDisposable
    {
        /// <summary>
        /// Shared results store; the event handlers below add data to it only for dose and well
        /// entries it already contains.
        /// </summary>
        private ResultsCompound results;
        /// <summary>
        /// Global analyzer settings (plate, experiment compounds, trigger timestamps); note that
        /// the constructor stores its globalSettings parameter here and its settings parameter in
        /// analysisSettings.
        /// </summary>
        private AnalyzerSettings settings;
        private LocalAnalysisSettingsCollection analysisSettings;
        private readonly ExperimentIdentifier exp;
        private ExperimentWellSet wellSet;
        /// <summary>
        /// Selects this runner's dose via DoseAtIndex on the first compound's well series,
        /// everywhere a dose range or label is needed.
        /// </summary>
        private int doseIndex;

        internal TimeSegmentSelector TimeSegmentSelector { get; private set; }
        /// <summary>
        /// Second segment selector after the spectral filter; it keeps only the trigger windows in
        /// triggered analysis and passes the whole dose otherwise.
        /// </summary>
        internal TimeSegmentSelector TriggerSegmentSelector { get; private set; }
        internal SpectralFilter SpectralFilter { get; private set; }
        internal SpikeDetector SpikeDetector { get; private set; }
        internal BurstDetector BurstDetector { get; private set; }
        internal NetworkBurstDetector NetworkBurstDetector { get; private set; }
        internal SpikeAnalyzer SpikeAnalyzer { get; private set; }

        /// <summary>
        /// Raised by DoPostDoseAnalysis, whose isFinished guard lets it fire at most once per
        /// runner, before the instruments are finished.
        /// </summary>
        public event EventHandler EvtFinished;

        private bool disposed;
        /// <summary>
        /// Guards the check-and-set of isFinished so concurrent end signals start the post-dose
        /// analysis only once.
        /// </summary>
        private object syncLock = new object();
        private volatile bool isFinished;

        /// <summary>
        /// End timestamp of the last packet given to the spike detector; a following packet that
        /// starts later than this marks a gap and resets the detectors.
        /// </summary>
        private long lastPacketTo;
        private RawDataDoseReaderInstrument reader;
        /// <summary>
        /// Channels that need no threshold estimation; when it holds as many entries as there are
        /// spike detectors, the estimation run is skipped.
        /// </summary>
        private ConcurrentBag<int> channelsWithThresholdEstimateFinished;
        /// <summary>
        /// EstimateThresholds resets this and blocks on it after starting the reader.
        /// </summary>
        private ManualResetEvent waitForThresholds = new ManualResetEvent(false);
        /// <summary>
        /// While true, the result handlers return early and the reader-finished and
        /// spike-detector-finished handlers do not start the post-dose analysis.
        /// </summary>
        private bool thresholdEstimateInProgress;

        /// <summary>
        /// Only stores the arguments and builds the instruments; settings and detectors are added
        /// later by Start.
        /// </summary>
        public NeuroDoseRunner(ResultsCompound results, AnalyzerSettings globalSettings, LocalAnalysisSettingsCollection settings, ExperimentIdentifier exp, ExperimentWellSet wells, int doseIndex)
        {
            this.results = results;
            this.settings = globalSettings;
            this.analysisSettings = settings;
            this.exp = exp;
            this.wellSet = wells;
            this.doseIndex = doseIndex;

            InitializeInstruments();
        }

        /// <summary>
        /// For every well of the experiment, registers algorithm settings on each instrument and
        /// copies the values from the local analysis settings, then sets the dose series on both
        /// segment selectors. Start calls it twice for dose 0: once with estimateThreshold true
        /// inside EstimateThresholds and once with false, so the trigger windows are only built for
        /// the real run.
        /// </summary>
        internal void InitializeSettings(bool estimateThreshold = false)
        {
            var settingsSegmentSelector = (TimeSegmentAnalysisSettingsCollection) analysisSettings[enAnalysisInstrument.TimeSegment];
            var settingsSpectralFilter = (SpectralFilterAnalysisSettingsCollection) analysisSettings[enAnalysisInstrument.SpectralFilter];
            var settingsSpikeDetector = (SpikeAnalysisSettingsCollection) analysisSettings[enAnalysisInstrument.SpikeDetector];
            var settingsBurstDetector = (BurstAnalysisSettingsCollection) analysisSettings[enAnalysisInstrument.BurstDetector];
            var settingsNBD = (NetworkBurstDetectorAnalysisSettingsCollection) analysisSettings[enAnalysisInstrument.NetworkBurstDetector];
            var settingsSpikeAnalyzer = (SpikeAnalyzerAnalysisSettingsCollection) analysisSettings[enAnalysisInstrument.SpikeAnalyzer];

            foreach (var well in wellSet[exp])
            {
                TimeSegmentSelector.Settings.Add(well, new TimeSegmentFilterAlgorithmSettings(well.ID, settingsSegmentSelector[exp][well].Tick));
                TimeSegmentSelector.Settings.AlgorithmSettings[well].Copy(settingsSegmentSelector[exp][well]);
                // Dose series of the first compound for this well; both segment selectors get the
                // same one.
                var doseSeries = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID);
                TimeSegmentSelector.Settings.AlgorithmSettings[well].DilutionSeries = doseSeries;

                // Writes the selector settings, now including the dose series, back into the local
                // analysis settings, which GetAnalysisRangeForTriggeredAnalysis later reads.
                settingsSegmentSelector[exp][well].Copy(TimeSegmentSelector.Settings.AlgorithmSettings[well]);

                SpectralFilter.Settings.Add(well, new SpectralFilterAlgorithmSettings(well.ID, settingsSpectralFilter[exp][well].Tick));
                SpectralFilter.Settings.AlgorithmSettings[well].Copy(settingsSpectralFilter[exp][well]);

                // AddIfMissing keeps an entry that already exists for the well; the Copy on the
                // next line overwrites its values either way.
                SpikeDetector.Settings.AddIfMissing(well, new SpikeDetectorAlgorithmSettings(well.ID, settingsSpikeDetector[exp][well].Tick, settingsSpikeDetector[exp][well].ConversionFactor));
                SpikeDetector.Settings.AlgorithmSettings[well].Copy(settingsSpikeDetector[exp][well]);

                BurstDetector.Settings.Add(well, new BurstDetectorAlgorithmSettings(well.ID));
                BurstDetector.Settings.AlgorithmSettings[well].Copy(settingsBurstDetector[exp][well]);

                NetworkBurstDetector.Settings.Add(well, new NetworkBurstDetectorAlgorithmSettings(well.ID));
                NetworkBurstDetector.Settings.AlgorithmSettings[well].Copy(settingsNBD[exp][well]);
                // The network burst decision delay is derived from the burst detector settings of
                // the same well, not from the network burst settings.
                NetworkBurstDetector.Settings.AlgorithmSettings[well].MaxSpikeBurstDecisionDelay = NetworkBurstDetectorAlgorithmSettings.GetMaxSpikeBurstDecisionDelay(settingsBurstDetector[exp][well]);

                SpikeAnalyzer.Settings.Add(well, new SpikeAnalyzerAlgorithmSettings(well.ID, settingsSpikeAnalyzer[exp][well].Tick));
                SpikeAnalyzer.Settings.AlgorithmSettings[well].Copy(settingsSpikeAnalyzer[exp][well]);
                // CreateTriggerSegmentSelectorSettings and AddAllInstruments read the trigger
                // source from here.
                SpikeAnalyzer.Settings.AlgorithmSettings[well].TriggerSource = analysisSettings.TriggeredAnalysis;

                // The trigger selector gets fresh settings with no values copied in; its segment
                // mode and ranges are set by CreateTriggerSegmentSelectorSettings.
                TriggerSegmentSelector.Settings.Add(well, new TimeSegmentFilterAlgorithmSettings(well.ID, settingsSegmentSelector[exp][well].Tick));
                TriggerSegmentSelector.Settings.AlgorithmSettings[well].DilutionSeries = doseSeries;

                CreateTriggerSegmentSelectorSettings(well, SpikeAnalyzer.Settings.AlgorithmSettings[well], estimateThreshold);
            }
            // Called once, after every well's settings are in place.
            reader.UpdateReader();
        }

        /// <summary>
        /// Builds the trigger selector's range for one well; in triggered mode it leaves an empty
        /// custom range when the trigger source has no timestamps or the dose has no result
        /// segments for the well, which CanSkipDose then treats as nothing to analyze.
        /// </summary>
        private void CreateTriggerSegmentSelectorSettings(WellIdentifier well, SpikeAnalyzerAlgorithmSettings set, bool estimateThresholds)
        {
            // Triggered analysis excludes everything except the trigger windows. During
            // estimation, or without triggers, Full mode (the whole doses) is used instead.
            if (analysisSettings.TriggeredAnalysis != enAnalysisTriggerSource.Disabled && !estimateThresholds)
            {
                TriggerSegmentSelector.Settings.AlgorithmSettings[well].SegmentMode = TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment;
                TriggerSegmentSelector.Settings.AlgorithmSettings[well].SegmentedTimeRange.Clear();

                if (!settings.TriggerTimeStamps.ContainsKey(set.TriggerSource))
                {
                    return;
                }

                var triggerTimes = settings.TriggerTimeStamps[set.TriggerSource];

                var doseInfo = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID).DoseAtIndex(doseIndex);

                if(!results.Contains(doseInfo.Label, well) || results.Doses[doseInfo.Label].Wells[well].Segments.Count ==0)
                    return;

                var (from, to) = GetAnalysisRangeForTriggeredAnalysis(well);
                // Only triggers in [from, to) are used; since that range is already shrunk by the
                // pre and post durations, every window below lies inside the analysis range.
                var inRange = triggerTimes.Where(x => x >= from && x < to);

                foreach (var timeStamp in inRange)
                {
                    // Example: a trigger at 10,000,000 with pre 50,000 and post 200,000 gives the
                    // window 9,950,000 to 10,200,000; overlapping windows are all included into
                    // the same segmented range.
                    var range = new TimeRange(timeStamp - set.PreTriggerDuration, timeStamp + set.PostTriggerDuration);
                    TriggerSegmentSelector.Settings.AlgorithmSettings[well].SegmentedTimeRange.Include(range);
                }
            }
            else
            {
                TriggerSegmentSelector.Settings.AlgorithmSettings[well].SegmentMode = TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.Full;
            }
        }

        /// <summary>
        /// Creates the per-channel filters and detectors for every channel the reader outputs for
        /// each well, and one network burst detector per well. Must run after InitializeSettings,
        /// because thresholds and spike analyzer settings are read from the registered settings.
        /// </summary>
        internal void AddAllInstruments()
        {
            foreach (var well in wellSet[exp])
            {
                var setSpike = ((SpikeAnalysisSettingsCollection) analysisSettings[enAnalysisInstrument.SpikeDetector])[exp][well];
                foreach (var ch in reader.OutputStreamElectrodeData.Entities.GetIDs(well.ID))
                {
                    TimeSegmentSelector.AddSegmentFilter(ch);
                    SpectralFilter.AddSpectralFilter(ch);
                    TriggerSegmentSelector.AddSegmentFilter(ch);
                    SpikeDetector.AddDetector(ch);
                    // Rising and falling thresholds come from the local spike settings, indexed by
                    // channel ID.
                    SpikeDetector.SetRisingThreshold(ch, setSpike.RisingThresholdValues[ch]);
                    SpikeDetector.SetFallingThreshold(ch, setSpike.FallingThresholdValues[ch]);
                    BurstDetector.AddDetector(ch);

                    if (analysisSettings.TriggeredAnalysis != enAnalysisTriggerSource.Disabled)
                    {
                        // The spike analyzer gets channels only in triggered mode.
                        SpikeAnalyzer.AddAnalyzer(ch);

                        var stimulusOnsetTimeStamps = new List<long>();
                        var set = SpikeAnalyzer.Settings.AlgorithmSettings[well];
                        if(settings.TriggerTimeStamps.ContainsKey(set.TriggerSource))
                        {
                            var doseInfo = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID).DoseAtIndex(doseIndex);
                            var (from, to) = GetAnalysisRangeForTriggeredAnalysis(well);
                            // Uses the same conditions and [from, to) filter as
                            // CreateTriggerSegmentSelectorSettings, so stimulus onsets match the
                            // trigger windows; otherwise the list stays empty.
                            if(results.Contains(doseInfo.Label, well) && results.Doses[doseInfo.Label].Wells[well].Segments.Count > 0)
                                stimulusOnsetTimeStamps.AddRange(settings.TriggerTimeStamps[SpikeAnalyzer.Settings.AlgorithmSettings[well].TriggerSource].Where(x => x >= from && x < to));
                        }

                        SpikeAnalyzer.SetAnalysisMode(ch, stimulusOnsetTimeStamps, SpikeAnalyzerAlgorithm.enAnalysisMode.Triggered);
                    }
                }
                NetworkBurstDetector.AddDetector(well);
            }
        }

        /// <summary>
        /// Intersects the dose range with the well's active time segments and shrinks it by the
        /// pre-trigger duration at the start and the post-trigger duration at the end. Example:
        /// dose 0 to 60,000,000, segments 5,000,000 to 55,000,000, pre 100,000 and post 500,000
        /// give from 5,100,000 and to 54,500,000.
        /// </summary>
        private (long from, long to) GetAnalysisRangeForTriggeredAnalysis(WellIdentifier well)
        {
            var triggerSet = ((TimeSegmentAnalysisSettingsCollection) analysisSettings[enAnalysisInstrument.TimeSegment])[exp][well];
            var systemTriggeredSet = SpikeAnalyzer.Settings.AlgorithmSettings[well];
            var doseInfo = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID).DoseAtIndex(doseIndex);
            var activeSegments = triggerSet.SegmentedTimeRange.GetTimeRangeWithin(doseInfo);
            var from = Math.Max(doseInfo.From, activeSegments.From) + systemTriggeredSet.PreTriggerDuration;
            var to = Math.Min(doseInfo.To, activeSegments.To) - systemTriggeredSet.PostTriggerDuration;

            return (from, to);
        }

        /// <summary>
        /// Each of the next handlers forwards a packet to the next stage's Work, forming the chain
        /// reader, time segment selector, spectral filter, trigger segment selector, spike
        /// detector.
        /// </summary>
        private void OnElectrodeData(object sender, RawDataDoseReaderInstrument.DataEventArgs e)
        {
            TimeSegmentSelector.Work(e.DataPacket);
        }

        private void OnTimeSegmentDataPacket(object sender, TimeSegmentSelector.TimeSegmentFilterEventArgs e)
        {
            SpectralFilter.Work(e.DataPacket);
        }

        private void OnSpectralFilterDataPacket(object sender, SpectralFilter.SpectralFilterEventArgs e)
        {
            TriggerSegmentSelector.Work(e.DataPacket);
        }

        /// <summary>
        /// When the packet's element 0 starts after the previous packet's end there is a time gap
        /// (for example between trigger windows), so the spike buffer and the burst and network
        /// burst detectors are flushed and reset to keep state from spanning it. Example: previous
        /// end 2,000,000, next From 2,000,000 gives no reset, next From 3,000,000 resets. The reset
        /// is skipped during threshold estimation.
        /// </summary>
        private void OnTriggerSegmentDataPacket(object sender, TimeSegmentSelector.TimeSegmentFilterEventArgs e)
        {
            if (e.DataPacket[0].From > lastPacketTo && !thresholdEstimateInProgress)
            {
                SpikeDetector.ResetBuffer();
                BurstDetector.Flush();
                BurstDetector.Reset();
                NetworkBurstDetector.Flush();
                NetworkBurstDetector.Reset();
            }
            SpikeDetector.Work(e.DataPacket);
            lastPacketTo = e.DataPacket[0].To;
        }

        /// <summary>
        /// Starts the post-dose analysis only when the spike detector has finished its packet and
        /// reached the reader's last timestamp; otherwise OnSpikeDetectorFinished starts it later,
        /// and the isFinished guard absorbs a second call.
        /// </summary>
        private void OnReaderFinished(object sender, RawDataDoseReaderInstrument.ReaderFinishedEventArgs e)
        {
            if (!thresholdEstimateInProgress && SpikeDetector.PacketIsFinished && SpikeDetector.CurrentTimeStamp == e.LastPacketTo)
            {
                DoPostDoseAnalysis();
            }
        }

        /// <summary>
        /// Runs once per runner; it is reached from the reader, from the spike detector, or
        /// directly from Start when the dose is skipped.
        /// </summary>
        private void DoPostDoseAnalysis()
        {
            lock (syncLock)
            {
                if (isFinished) return;
                isFinished = true;
            }

            //findet alle bursts zwischen t_start, t_end
            UpdateDoseTimeRanges();
            // Flushing after UpdateDoseTimeRanges lets the final bursts reach
            // OnBurstDetectorBurstEnd before AnalyzeNetworkBursts reads bursts back from the
            // results.
            BurstDetector.Flush();

            AnalyzeNetworkBursts();

            EvtFinished?.Invoke(this, EventArgs.Empty);

            // Instruments are finished on a background task, so EvtFinished subscribers are
            // notified before the instruments shut down.
            Task.Run(() =>
            {
                FinishAllInstruments();
            });
        }

        private void OnSpikeDetectorFinished(object sender, EventArgs e)
        {
            if (thresholdEstimateInProgress)
            {
                return;
            }

            DoPostDoseAnalysis();
        }

        /// <summary>
        /// Finishes the instruments in pipeline order, from the first segment selector to the spike
        /// analyzer.
        /// </summary>
        private void FinishAllInstruments()
        {
            TimeSegmentSelector.Finish();
            SpectralFilter.Finish();
            TriggerSegmentSelector.Finish();
            SpikeDetector.Finish();
            BurstDetector.Finish();
            NetworkBurstDetector.Finish();
            SpikeAnalyzer.Finish();
        }

        /// <summary>
        /// Stores each well's dose time range as the part of its segmented range inside the dose,
        /// then sends the burst detector, for every recording electrode, an empty timestamp packet
        /// running from that range's end to 100000 past it, which advances the detector's time
        /// before the flush that follows.
        /// </summary>
        private void UpdateDoseTimeRanges()
        {
            foreach (var well in wellSet[exp])
            {
                var doseRange = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID).DoseAtIndex(doseIndex);
                var segmentedTimeRangeDoseRangeIntersection = TimeSegmentSelector.Settings.AlgorithmSettings[well].SegmentedTimeRange.GetTimeRangeWithin(doseRange);
                results.Doses[doseRange.Label].Wells[well].DoseTimeRange = new TimeRange(segmentedTimeRangeDoseRangeIntersection.From, segmentedTimeRangeDoseRangeIntersection.To);

                foreach (var ch in settings.Plate.Wells[well.ID].RecordingElectrodes.Select(x=>x.ChannelID))
                {
                    var rawDataPacket = WrapSpikeTimeStampsInRawDataPacket(ch, new List<long>(), segmentedTimeRangeDoseRangeIntersection.To,
                        segmentedTimeRangeDoseRangeIntersection.To + 100000);

                    BurstDetector.Work(rawDataPacket);
                }
            }
        }

        /// <summary>
        /// Maps the channel to its well and stores the burst in the result segment containing the
        /// burst timestamp; bursts outside every segment are dropped.
        /// </summary>
        private void OnBurstDetectorBurstEnd(object sender, BurstDetectorAlgorithm.BurstEventArgs e)
        {
            if (thresholdEstimateInProgress)
            {
                return;
            }

            var wellID = settings.Plate.GetWell(e.ChannelID).ID;
            var info = GetResultsAccessInfo(wellID);

            if (info != null)
            {
                if (results.Contains(info.Dose, info.Well))
                {
                    var segment = results.GetWellSegmentForTimestamp(new WellResultAddress(info.Dose, info.Well),
                        e.Burst.Timestamp);

                    if (segment != null)
                    {
                        results.AddSpikeBurst(segment.Channels[e.ChannelID].GetResultAddress(),
                            e.Burst); //doesn't add bursts which are not in a segment
                    }
                }
            }
        }

        /// <summary>
        /// All cutouts of one event go into the segment that holds the first spike's timestamp,
        /// even when later spikes fall outside it.
        /// </summary>
        private void OnSpikeDetectorCutout(object sender, SpikeDetectorAlgorithm.SpikeEventArgs e)
        {
            if (thresholdEstimateInProgress)
            {
                return;
            }

            if (e.Spikes.Count > 0)
            {
                var chID = e.ID;
                var wellID = settings.Plate.GetWell(chID).ID;
                var cutouts = e.Spikes;

                var info = GetResultsAccessInfo(wellID);

                if (info != null)
                {
                    if (results.Contains(info.Dose, info.Well))
                    {
                        var segment = results.GetWellSegmentForTimestamp(new WellResultAddress(info.Dose, info.Well),
                            e.Spikes[0].Timestamp);

                        if (segment != null)
                        {
                            results.AddSpikeCutouts(segment.Channels[chID].GetResultAddress(), cutouts);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores timestamps only for channels the reader outputs and only when there are any; the
        /// packet is still forwarded to the burst detector and spike analyzer when empty, so their
        /// time keeps advancing. During estimation nothing is forwarded.
        /// </summary>
        private void OnSpikeDetectorTimeStamps(object sender, SpikeDetectorAlgorithm.SpikeTimeStampsEventArgs e)
        {
            if (thresholdEstimateInProgress)
            {
                return;
            }

            var timeStamps = e.TimeStamps;
            var chID = e.ID;
            var wellID = settings.Plate.GetWell(chID).ID;

            if (timeStamps.Count > 0 && reader.OutputStreamElectrodeData.Entities.Contains(chID))
            {
                var info = GetResultsAccessInfo(wellID);

                if (info != null)
                {
                    if (results.Contains(info.Dose, info.Well))
                    {
                        results.AddSpikeTimeStampsToSegments(info.Dose, info.Well, chID, timeStamps);
                    }
                }
            }

            var data = WrapSpikeTimeStampsInRawDataPacket(chID, timeStamps, e.From, e.To);
            BurstDetector.Work(data);
            SpikeAnalyzer.Work(data);
        }

        /// <summary>
        /// Builds a one-channel packet dictionary keyed by chID, whose single data chunk starts at
        /// from and holds a copy of the timestamps as an array.
        /// </summary>
        private Dictionary<int, RawDataPacket<long>> WrapSpikeTimeStampsInRawDataPacket(int chID, List<long> timeStamps, long from, long to)
        {
            var rawDataPacket = new Dictionary<int, RawDataPacket<long>>();

            var dataChunks = new Dictionary<int, DataChunk<long>>
            {
                {chID, new DataChunk<long>(chID, from, false, timeStamps.ToArray())}
            };

            var packet = new RawDataPacket<long>(from, to, dataChunks);
            rawDataPacket.Add(chID, packet);
            return rawDataPacket;
        }

        /// <summary>
        /// Unlike the other result handlers, this one does not check thresholdEstimateInProgress.
        /// </summary>
        private void OnSpikeAnalyzerPSTH(object sender, SpikeAnalyzerAlgorithm.PSTHEventArgs e)
        {
            var chID = e.ID;
            var wellID = settings.Plate.GetWell(chID).ID;

            if (reader.OutputStreamElectrodeData.Entities.Contains(chID))
            {
                var info = GetResultsAccessInfo(wellID);

                if (info != null)
                {
                    if (results.Contains(info.Dose, info.Well))
                    {
                        results.SetPSTH(info.Dose, info.Well, chID, e.PSTH);
                    }
                }
            }
        }

        /* NEURO ANALYSIS */

        public void Start(CancellationToken token)
        {
            // A cancelled token returns before anything is set up, so EvtFinished is not raised.
            if(token.IsCancellationRequested)
                return;

            // Thresholds are estimated only for the first dose.
            if (doseIndex == 0)
            {
                EstimateThresholds(token);
            }
            // Runs with estimateThreshold false so the trigger windows are built before
            // CanSkipDose inspects them.
            InitializeSettings();

            if (!CanSkipDose())
            {
                AddAllInstruments();
                ResetAllInstruments();
                StartAllInstruments(token);
            }
            else
            {
                // A skipped dose still runs the post-dose analysis so dose ranges are stored and
                // EvtFinished is raised.
                DoPostDoseAnalysis();
            }
        }

        /// <summary>
        /// Runs the front part of the pipeline over the dose with threshold estimation enabled,
        /// then tears every instrument down so Start can set them up again.
        /// </summary>
        private void EstimateThresholds(CancellationToken token)
        {
            channelsWithThresholdEstimateFinished = new ConcurrentBag<int>();

            var setSpike = ((SpikeAnalysisSettingsCollection) analysisSettings[enAnalysisInstrument.SpikeDetector])[exp];
            foreach (var wellID in wellSet[exp])
            {
                // A well needs no estimation when it uses relative thresholds, has neither rising
                // nor falling threshold enabled, or has estimation turned off; all its recording
                // electrodes are marked as finished.
                if (setSpike[wellID].DetectionType == SpikeDetectorAlgorithm.enDetectionType.RelativeThreshold ||
                    ((!setSpike[wellID].RisingThreshold && !setSpike[wellID].FallingThreshold) || !setSpike[wellID].EstimateThresholds))
                {
                    foreach (var entity in settings.Plate.Wells[wellID.ID].RecordingElectrodes.Select(x=>x.ChannelID))
                    {
                        channelsWithThresholdEstimateFinished.Add(entity);
                    }
                }
            }

            InitializeSettings(true); // add detectors to list. Otherwise Codes like TSS[chID] throw KeyNotFoundException
            if (CanSkipDose()) // start() wasn't called yet
                return;

            AddAllInstruments();

            // Runs the estimation only when at least one detector still needs it. Example: two
            // wells of 12 electrodes with one well not estimating gives 12 entries against 24
            // detectors.
            if (channelsWithThresholdEstimateFinished.Count != SpikeDetector.GetDetectorIDs().Count)
            {
                thresholdEstimateInProgress = true;

                // The trigger windows must be excluded before ConfigureThresholdEstimationWells
                // measures the available baseline duration.
                ConfigureThresholdEstimationTimeSegment();
                ConfigureThresholdEstimationWells(setSpike);

                TimeSegmentSelector.Start();
                SpectralFilter.Start();
                TriggerSegmentSelector.Start();

                // Only the stages up to the spike detector are started; bursts, network bursts and
                // the spike analyzer stay idle during estimation.
                SpikeDetector.Reset();
                SpikeDetector.SetThresholdEstimationEnabled(true);
                SpikeDetector.EstimateAbsoluteThresholdsFromStatistics();

                SpikeDetector.Start();
                waitForThresholds.Reset();

                reader.Start(token);
                waitForThresholds.WaitOne(); // Reader is finished or spike detector has calculated its thresholds.

                //stop the "old" reader and restart a new one so that all buffered data isn't used for the analysis
                reader.EvtElectrodeData -= OnElectrodeData;
                reader.EvtFinished -= OnReaderFinished;
                reader.Stop();

                // The new reader is built for the same dose, wells and time segment settings as
                // the one it replaces.
                reader = new RawDataDoseReaderInstrument(settings, doseIndex,wellSet[exp],
                        (TimeSegmentAnalysisSettingsCollection) analysisSettings[enAnalysisInstrument.TimeSegment]);

                // Reconnect event handlers
                reader.EvtElectrodeData += OnElectrodeData;
                reader.EvtFinished += OnReaderFinished;
            }

            // Finish all instruments 
            TimeSegmentSelector.Finish();
            SpectralFilter.Finish();
            TriggerSegmentSelector.Finish();
            SpikeDetector.Finish();

            // Clean-up all instruments to restore original state
            TimeSegmentSelector.RemoveAllSegmentFilters();
            SpectralFilter.RemoveAllSpectralFilters();
            TriggerSegmentSelector.RemoveAllSegmentFilters();
            SpikeDetector.RemoveAllDetectors();
            BurstDetector.RemoveAllDetectors();
            NetworkBurstDetector.RemoveAllDetectors();
            SpikeAnalyzer.RemoveAllAnalyzers();
            // Cleared last, so the result handlers only resume once the teardown is done.
            thresholdEstimateInProgress = false;
        }

        /// <summary>
        /// Removes the whole filter chain for channels of wells that do not estimate, so only
        /// estimating channels are processed; for the other wells it adjusts baseline settings to
        /// the available data.
        /// </summary>
        internal void ConfigureThresholdEstimationWells(
            Dictionary<WellIdentifier, SpikeDetectorAnalysisSettings> setSpike)
        {
            foreach (var well in wellSet[exp])
            {
                if (!setSpike[well].EstimateThresholds) // skip a well if threshold estimation is not enabled for it
                {
                    foreach (var channel in settings.Plate.Wells[well.ID].RecordingElectrodes.Select(x=>x.ChannelID))
                    {
                        SpikeDetector.RemoveDetector(channel);
                        TriggerSegmentSelector.RemoveSegmentFilter(channel);
                        SpectralFilter.RemoveSpectralFilter(channel);
                        TimeSegmentSelector.RemoveSegmentFilter(channel);
                    }
                    continue;
                }
                CheckBaseLineDuration(well, setSpike[well]);
            }
        }

        /// <summary>
        /// In triggered analysis with trigger timestamps, turns each well's trigger selector into
        /// the dose's time segments minus every trigger window, so thresholds are estimated on data
        /// outside the stimulus responses. Otherwise the Full mode set by InitializeSettings(true)
        /// stays.
        /// </summary>
        internal void ConfigureThresholdEstimationTimeSegment()
        {
            if (!analysisSettings.IsTriggeredAnalysis ||
                !settings.TriggerTimeStamps.ContainsKey(analysisSettings.TriggeredAnalysis) ||
                settings.TriggerTimeStamps[analysisSettings.TriggeredAnalysis].Count == 0)
            {
                return;
            }

            // Only triggers from 0 up to the test phase recording duration of dose 0 are kept.
            var triggerTimes = settings.TriggerTimeStamps[analysisSettings.TriggeredAnalysis].Where(x => x >= 0 && x < settings.ExperimentSettings.GetPhaseTimingForDoseIndex(0).TestPhaseRecordingDuration).ToList();
            foreach (var well in wellSet[exp])
            {
                TriggerSegmentSelector.Settings.AlgorithmSettings[well].SegmentMode = TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment;
                var doseInfo = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID).DoseAtIndex(doseIndex);
                var timeSegments = TimeSegmentSelector.Settings.AlgorithmSettings[well].SegmentedTimeRange.GetTimeRangeWithin(doseInfo);

                TriggerSegmentSelector.Settings.AlgorithmSettings[well].SegmentedTimeRange.Clear();
                foreach (var range in timeSegments.GetSegments())
                {
                    TriggerSegmentSelector.Settings.AlgorithmSettings[well].SegmentedTimeRange.Include(range);
                }

                var systemTriggeredSet = ((SpikeAnalyzerAnalysisSettingsCollection) analysisSettings[enAnalysisInstrument.SpikeAnalyzer])[exp][well];
                
                foreach (var timeStamp in triggerTimes)
                {
                    TriggerSegmentSelector.Settings.AlgorithmSettings[well]
                        .SegmentedTimeRange.Exclude(new TimeRange(timeStamp - systemTriggeredSet.PreTriggerDuration,
                            timeStamp + systemTriggeredSet.PostTriggerDuration));
                }
            }
        }

        /// <summary>
        /// Shrinks the baseline estimation when MeasureTime times BaselineRepetitions exceeds the
        /// available duration, then copies the adjusted values into the spike detector settings.
        /// </summary>
        private void CheckBaseLineDuration(WellIdentifier well, SpikeDetectorAnalysisSettings setSpike)
        {
            var activeSegments = analysisSettings.IsTriggeredAnalysis
                ? TriggerSegmentSelector.Settings.AlgorithmSettings[well].SegmentedTimeRange
                : TimeSegmentSelector.Settings.AlgorithmSettings[well].SegmentedTimeRange;

            // get available segment duration
            var maxDuration = ComputeMaxBaselineDuration(well, activeSegments);

            var samples = setSpike.MeasureTime * setSpike.BaselineRepetitions;
            if (samples > maxDuration)
            {
                if (!analysisSettings.IsTriggeredAnalysis)
                {
                    ModifyBaselineEstimationSettings(setSpike, maxDuration);
                }
                else
                {
                    var doseInfo = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID).DoseAtIndex(doseIndex);
                    // In triggered mode, if the baseline outside the trigger windows is too short,
                    // the whole dose is included again and the limit is recomputed from the time
                    // segment selector's range.
                    TriggerSegmentSelector.Settings.AlgorithmSettings[well].SegmentedTimeRange.Include(doseInfo);

                    var maxDurationInclStimPhase = ComputeMaxBaselineDuration(well, TimeSegmentSelector.Settings.AlgorithmSettings[well].SegmentedTimeRange);
                    if (samples > maxDurationInclStimPhase)
                    {
                        ModifyBaselineEstimationSettings(setSpike, maxDurationInclStimPhase);
                    }
                }

                SpikeDetector.Settings.AlgorithmSettings[well].Copy(setSpike);
            }
        }

        /// <summary>
        /// Sums the durations of the segments inside the dose and subtracts 100000; returns 0 when
        /// nothing lies within the dose. Example: segments of 3,000,000 and 2,000,000 give
        /// 4,900,000.
        /// </summary>
        private long ComputeMaxBaselineDuration(WellIdentifier well, SegmentedTimeRange segment)
        {
            var doseInfo = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID).DoseAtIndex(doseIndex);
            var activeSegments = segment.GetTimeRangeWithin(doseInfo);

            if (activeSegments == null)
                return 0;

            return activeSegments.GetSegments().Sum(x => x.Duration) - 100000;
        }

        /// <summary>
        /// Keeps MeasureTime and lowers the repetitions to what fits; when not even one fits,
        /// MeasureTime becomes the whole duration. Example: MeasureTime 1,000,000 and 4,900,000
        /// available give 4 repetitions; 600,000 available gives MeasureTime 600,000 with 1
        /// repetition.
        /// </summary>
        private static void ModifyBaselineEstimationSettings(SpikeDetectorAnalysisSettings setSpike, long maxDuration)
        {
            var baselineReps = (int)(maxDuration / setSpike.MeasureTime);

            if (baselineReps > 0)
            {
                setSpike.BaselineRepetitions = baselineReps;
            }
            else
            {
                setSpike.MeasureTime = maxDuration;
                setSpike.BaselineRepetitions = 1;
            }
        }

        /// <summary>
        /// Gathers the stored bursts per segment, well and channel, and runs the network burst
        /// detector separately for each segment with a reset before and a flush after, so no
        /// network burst spans two segments.
        /// </summary>
        private void AnalyzeNetworkBursts()
        {
            // get spikes in burst for every channel and use channel ID to map it to the burst activity. Dict[segmentID][wellID][burstingChannelID]
            var dataToAnalyze = new Dictionary<int, Dictionary<WellIdentifier, Dictionary<int, List<Burst>>>>();

            foreach (var well in wellSet[exp])
            {
                foreach (var ch in settings.Plate.Wells[well.ID].RecordingElectrodes.Select(x=>x.ChannelID))
                {
                    var doseInfo = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID).DoseAtIndex(doseIndex);

                    foreach (var segment in results.Doses[doseInfo.Label].Wells[well].Segments.Values)
                    {
                        var channelResultAddress = new ChannelResultAddress(doseInfo.Label, well, segment.ID, ch);

                        if (!dataToAnalyze.ContainsKey(segment.ID))
                        {
                            dataToAnalyze.Add(segment.ID, new Dictionary<WellIdentifier, Dictionary<int, List<Burst>>>());
                        }

                        if (!dataToAnalyze[segment.ID].ContainsKey(well))
                        {
                            dataToAnalyze[segment.ID].Add(well,new Dictionary<int, List<Burst>>());
                        }

                        dataToAnalyze[segment.ID][well].Add(ch, results.GetSpikeBursts(channelResultAddress));
                    }
                }
            }

            foreach (var data in dataToAnalyze.Values)
            {
                NetworkBurstDetector.Reset();
                NetworkBurstDetector.Work(data);
                NetworkBurstDetector.Flush();
            }
        }

        /// <summary>
        /// e.ID is used as the well key of the plate; the network burst is stored in the segment
        /// containing its timestamp.
        /// </summary>
        private void OnNetworkBurstDetected(object sender, NetworkBurstDetectorAlgorithm.NetworkBurstEventArgs e)
        {
            var wellID = settings.Plate.Wells[e.ID].ID;
            var info = GetResultsAccessInfo(wellID);

            if (info != null)
            {
                if (results.Contains(info.Dose, info.Well))
                {
                    var segment = results.GetWellSegmentForTimestamp(new WellResultAddress(info.Dose, info.Well),
                        e.NetworkBurst.Timestamp);

                    if (segment != null)
                    {
                        results.AddNetworkBurst(segment.GetResultAddress(),
                            e.NetworkBurst); //doesn't add bursts which are not in a segment
                    }
                }
            }
        }

        /// <summary>
        /// Answers the detector's request by calling back with the spike count and the well's
        /// electrode count; NoCount returns without a callback and any other mode throws.
        /// </summary>
        private void OnNetworkBurstRequestSpikeCount(object sender, NetworkBurstDetectorAlgorithm.SpikeCountRequestEventArgs e)
        {
            var info = GetResultsAccessInfo(e.ID);
            var electrodeCount = settings.Plate.Wells[e.ID].RecordingElectrodes.Count;
            switch (e.SpikeCountMode)
            {
                case NetworkBurstDetectorAlgorithm.enSpikeCountMode.ParticipatingOnly:
                    var participating = GetSpikeCountInNetworkBurstParticipatingOnly(info, e.From, e.To, e.Participating);
                    e.SetSpikeCountCallback(participating, electrodeCount);
                    break;

                case NetworkBurstDetectorAlgorithm.enSpikeCountMode.TotalRange:
                    var total = GetSpikeCountInNetworkBurstTotalRange(info, e.From, e.To);
                    e.SetSpikeCountCallback(total, electrodeCount);
                    break;

                case NetworkBurstDetectorAlgorithm.enSpikeCountMode.NoCount:
                    return ;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Sums the spike timestamps of every recording electrode in the well between from and to.
        /// </summary>
        private int GetSpikeCountInNetworkBurstTotalRange(ResultsAccessInfo info, long from, long to)
        {
            var total = 0;
            foreach (var chID in settings.Plate.Wells[info.Well.ID].RecordingElectrodes.Select(x=>x.ChannelID))
            {
                total += results.GetSpikeTimeStamps(info.Dose, info.Well, chID, from, to, true).Count;
            }

            return total;
        }

        /// <summary>
        /// Treats activities as consecutive change points: for each pair, counts spikes of the
        /// channels bursting at the earlier point between its timestamp and the next one's.
        /// Example: activities at 100 (channels 1, 2), 150 (channel 1) and 200 count channels 1 and
        /// 2 in [100, 150) plus channel 1 in [150, 200). activities[0] is read unconditionally, so
        /// the list needs at least one entry.
        /// </summary>
        private int GetSpikeCountInNetworkBurstParticipatingOnly(ResultsAccessInfo info, long from, long to,
            List<ChannelBurstActivity> activities)
        {
            var spikesInChannel = new Dictionary<int, List<long>>();

            foreach (var ch in settings.Plate.Wells[info.Well.ID].RecordingElectrodes.Select(x=>x.ChannelID))
            {
                spikesInChannel.Add(ch, results.GetSpikeTimeStamps(info.Dose, info.Well, ch, from, to, true));
            }

            var burstSpikeCount = 0;
            var activityStart = activities[0];
            foreach (var activityEnd in activities.Skip(1))
            {
                foreach (var ch in activityStart.BurstingChannels)
                {
                    burstSpikeCount += spikesInChannel[ch].Count(x =>
                        x >= activityStart.Timestamp && x < activityEnd.Timestamp);
                }

                activityStart = activityEnd;
            }

            return burstSpikeCount;
        }

        /// <summary>
        /// Also turns off the threshold estimation left enabled by EstimateThresholds for dose 0.
        /// </summary>
        private void ResetAllInstruments()
        {
            SpikeDetector.Reset();
            SpikeDetector.SetThresholdEstimationEnabled(false);
            BurstDetector.Reset();
            SpectralFilter.Reset();

            NetworkBurstDetector.Reset();
        }

        /// <summary>
        /// All instruments are started before the reader, which is the source of their data.
        /// </summary>
        private void StartAllInstruments(CancellationToken token)
        {
            TimeSegmentSelector.Start();
            SpectralFilter.Start();
            TriggerSegmentSelector.Start();
            SpikeDetector.Start();
            BurstDetector.Start();

            NetworkBurstDetector.Start();
            SpikeAnalyzer.Start();

            // Reset so the first packet of the run, if it starts after 0, triggers the gap reset
            // in OnTriggerSegmentDataPacket.
            lastPacketTo = 0;

            reader.Start(token);
        }

        /// <summary>
        /// Outside triggered analysis a dose is never skipped; in triggered analysis it is skipped
        /// when no trigger window overlaps the time segments of any well.
        /// </summary>
        internal bool CanSkipDose()
        {
            if (analysisSettings.IsTriggeredAnalysis)
            {
                //if no triggers are defined, all segments are of 0 length. No need to check any further
                if (TriggerSegmentSelector.Settings.AlgorithmSettings.Get().Values.All(x => x.SegmentedTimeRange.GetSegments().Count == 0))
                    return true;

                foreach (var well in TriggerSegmentSelector.Settings.AlgorithmSettings.Get().Keys)
                {
                    var triggerSegment = TriggerSegmentSelector.Settings.AlgorithmSettings[well].SegmentedTimeRange;
                    var timeSegment = TimeSegmentSelector.Settings.AlgorithmSettings[well].SegmentedTimeRange;

                    if (triggerSegment.GetSegments().Any(x => timeSegment.ContainsPartial(x)))
                        return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the wait handle is released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    waitForThresholds.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
