/*
 * Runs the cardio analysis for one dose of one experiment's wells by chaining instruments through
 * events. Electrode packets from the reader pass through the time segment selector and the
 * spectral filter, then go to the heartbeat averager, heartbeat detector and min/max detector;
 * detected beats are passed on to the averager, the min/max detector and the 2D analyzer. Every
 * result handler writes into the shared ResultsCompound, addressed by dose, well, segment and
 * channel. Start wires the events, runs a blocking threshold-estimation pass for the first dose if
 * it is needed, then configures and starts every instrument and starts the reader last. When the
 * averager or reader reports the end, one post-dose QT pass runs on the stored averages, after
 * which dose time ranges are stored, EvtFinished is raised and the instruments are torn down on a
 * background task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.DataStream;
using Branelor.Multiwell.Cardio;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
    internal partial class CardioDoseRunner : IRawDataDoseRunner, IDisposable
    {
        /// <summary>
        /// Shared result store; every event handler writes into it, and the post-dose and QT steps
        /// read averages and control results back from it.
        /// </summary>
        private ResultsCompound results;
        private AnalyzerSettings settings;
        /// <summary>
        /// Settings collections keyed by instrument; each use casts to the concrete collection
        /// type, so a missing key or wrong type throws at that point.
        /// </summary>
        private Dictionary<enAnalysisInstrument, IAnalysisSettingsCollection> analysisSettings;
        private readonly ExperimentIdentifier exp;
        private ExperimentWellSet wellSet;
        /// <summary>
        /// Position of this run's dose in each well's dilution series; 0 also enables threshold
        /// estimation and the all-extrema QT mode.
        /// </summary>
        private int doseIndex;
        /// <summary>
        /// Root of the analysis tree, searched only to decide whether a QT detector is part of the
        /// analysis.
        /// </summary>
        private readonly AnalysisInstrumentNode analysisRoot;

        /// <summary>
        /// These instruments are assigned inside the class (private setters); InitializeInstruments
        /// in the constructor is the only place shown that could create them.
        /// </summary>
        internal TimeSegmentSelector TimeSegmentSelector { get; private set; }
        internal SpectralFilter SpectralFilter { get; private set; }
        internal HBDetector HBDetector { get; private set; }
        internal HBAverager HBAverager { get; private set; }
        internal HB2D HB2DAnalyzer { get; private set; }
        internal QTDetector QTDetector { get; private set; }

        public event EventHandler EvtFinished;

        /// <summary>
        /// While true, filtered packets are diverted to threshold estimation and the QT-finished
        /// and reader-finished handlers do nothing.
        /// </summary>
        private bool thresholdEstimateInProgress;
        private bool disposed;
        /// <summary>
        /// Set by the first DoPostDoseAnalysis, so that the averager's end and the reader's end of
        /// the same dose start it once.
        /// </summary>
        private bool postDoseAnalysisStarted;
        /// <summary>
        /// Per channel ID, the filtered samples collected for threshold estimation; cleared and
        /// refilled with one empty list per channel for each estimation pass.
        /// </summary>
        private Dictionary<int, List<Double>> thresholdData = new Dictionary<int, List<Double>>();
        /// <summary>
        /// Per channel ID, whether that channel's threshold estimate is done; every channel starts
        /// at false when the pass is configured.
        /// </summary>
        private Dictionary<int, bool> thresholdEstimateFinished = new Dictionary<int, bool>();
        /// <summary>
        /// Start blocks on this during threshold estimation; it is reset before the estimation
        /// reader starts and released only when something sets it.
        /// </summary>
        private readonly ManualResetEvent waitForThresholds = new ManualResetEvent(false);
        /// <summary>
        /// Not readonly because threshold estimation replaces it with a fresh reader for the main
        /// pass.
        /// </summary>
        private RawDataDoseReaderInstrument reader;
        private Dictionary<int, long> thresholdEstimateStartTimestamp = new Dictionary<int, long>();
        // min max
        private AverageMinMaxDetector minMaxDetector;

        /// <summary>
        /// Per channel ID, which extremum type the QT selector should prefer; filled by
        /// SetQTGlobalExtremumType and read for each QT detection.
        /// </summary>
        private Dictionary<int, enGlobalExtremumType> globalExtremumType = new Dictionary<int, enGlobalExtremumType>();

        /// <summary>
        /// Only stores its arguments and creates the instruments; no events are wired and nothing
        /// is configured until Start.
        /// </summary>
        public CardioDoseRunner(
            ResultsCompound results,
            AnalyzerSettings globalSettings,
            Dictionary<enAnalysisInstrument, IAnalysisSettingsCollection> settings,
            ExperimentIdentifier exp,
            ExperimentWellSet wells,
            int doseIndex,
            AnalysisInstrumentNode analysisRoot
        )
        {
            this.results = results;
            this.settings = globalSettings;
            this.analysisSettings = settings;
            this.exp = exp;
            wellSet = wells;
            this.doseIndex = doseIndex;
            this.analysisRoot = analysisRoot;

            InitializeInstruments();
        }

        /// <summary>
        /// Gives every well in the experiment its own settings on each instrument, taken from the
        /// per-experiment, per-well collections, and then refreshes the reader so it sees the new
        /// configuration.
        /// </summary>
        internal void InitializeSettings()
        {
            var tsSettingsCollection = (TimeSegmentAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.TimeSegment];
            var sfSettingsCollection = (SpectralFilterAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.SpectralFilter];

            var hbSettingsCollection = (HBAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.HBDetector];
            var hb2dSettingsCollection = (HB2DAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.HB2D];
            var avgSettingsCollection = (AveragerAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.Averager];
            var qtSettingsCollection = (QTAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.QTDetector];

            var minMaxSettingsCollection = (AverageMinMaxAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.MinMaxDetector];

            // Every well in the set must have an entry in each collection for this experiment, or
            // the indexers fail.
            foreach (var well in wellSet[exp])
            {
                // The time segment settings are created with the collection's Tick and then
                // overwritten by a full copy from the collection.
                TimeSegmentSelector.Settings.Add(well, new TimeSegmentFilterAlgorithmSettings(
                    well.ID, tsSettingsCollection[exp][well].Tick));

                TimeSegmentSelector.Settings.AlgorithmSettings[well].Copy(
                    tsSettingsCollection[exp][well], true);

                // The dilution series always comes from the first compound of the experiment
                // settings.
                var series = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID);

                TimeSegmentSelector.Settings.AlgorithmSettings[well].DilutionSeries = series;

                // The copy runs in the opposite direction here, writing the values that exist only
                // after the series was assigned back into the shared collection.
                tsSettingsCollection[exp][well].Copy(TimeSegmentSelector.Settings.AlgorithmSettings[well], true); // IDS, time segments depend on start and end

                SpectralFilter.Settings.Add(well, new SpectralFilterAlgorithmSettings(
                    well.ID, sfSettingsCollection[exp][well].Tick));

                SpectralFilter.Settings.AlgorithmSettings[well].Copy(
                    sfSettingsCollection[exp][well], true);

                // Created with placeholder values; the signal exponent is set from the collection
                // and the rest is taken over by the following copy.
                HBDetector.Settings.Add(well,
                    new HBDetectorAlgorithmSettings(well.ID, 1, 0));
                HBDetector.Settings.AlgorithmSettings[well].SignalExponent =
                    hbSettingsCollection[exp][well].SignalExponent;
                HBDetector.Settings.AlgorithmSettings[well].Copy(hbSettingsCollection[exp][well], true);
                
                // The detector never runs in signal-defined mode itself: such wells are switched
                // to user-defined mode, and Start hands it the thresholds from
                // InternalUserDefinedThresholds.
                if (hbSettingsCollection[exp][well].HBDetectMode ==
                    CardioTools.enHBDetectMode.SignalDefinedThreshold) { 
                    HBDetector.Settings.AlgorithmSettings[well].HBDetectMode =
                        CardioTools.enHBDetectMode.UserDefinedThreshold;
                }

                // The 2D analyzer, averager, QT detector and min/max detector receive the
                // collection's settings objects directly rather than copies.
                HB2DAnalyzer.Settings.Add(well,
                    hb2dSettingsCollection[exp][well]);

                HBAverager.Settings.Add(well,
                    avgSettingsCollection[exp][well]);

                QTDetector.Settings.Add(well,
                    qtSettingsCollection[exp][well]
                    );

                // min max
                minMaxDetector.Settings.Add(well, minMaxSettingsCollection[exp][well]);
            }

            // Runs after all wells are configured, so the reader is refreshed once with the final
            // settings.
            reader.UpdateReader();
        }

        /// <summary>
        /// Adds one time segment filter, spectral filter, heartbeat detector, averager and QT
        /// detector per channel the reader reports for each well, but only one 2D detector and one
        /// min/max detector per well.
        /// </summary>
        private void AddAllInstruments()
        {
            foreach (var well in wellSet[exp])
            {
                foreach (var ch in reader.OutputStreamElectrodeData.Entities.GetIDs(well.ID))
                {
                    TimeSegmentSelector.AddSegmentFilter(ch);
                    SpectralFilter.AddSpectralFilter(ch);
                    HBDetector.AddDetector(ch);
                    HBAverager.AddAverager(ch);
                    QTDetector.AddDetector(ch);
                }
                
                HB2DAnalyzer.Add2DDetector(well);
                // min max
                minMaxDetector.AddDetector(well);
            }
        }

        /// <summary>
        /// Reverses AddAllInstruments for every instrument; called last in FinishInstruments, after
        /// events are disconnected.
        /// </summary>
        private void RemoveAllInstruments()
        {
            TimeSegmentSelector.RemoveAllSegmentFilters();
            SpectralFilter.RemoveAllSpectralFilters();
            HBDetector.RemoveAllDetectors();
            HBAverager.RemoveAllAveragers();
            QTDetector.RemoveAllDetectors();
            HB2DAnalyzer.RemoveAll2DDetectors();
            //min max
            minMaxDetector.RemoveAllDetectors();
        }

        /// <summary>
        /// Has to run before the reader starts, because threshold estimation and the main pass both
        /// depend on these handlers to move data along the chain.
        /// </summary>
        private void ConnectInstumentEvents()
        {
            reader.EvtElectrodeData += OnElectrodeData;
            reader.EvtFinished += OnReaderFinished;

            TimeSegmentSelector.EvtDataPacket += OnTimeSegmentDataPacket;
            SpectralFilter.EvtDataPacket += OnSpectralFilterDataPacket;

            HBDetector.EvtHBDetect += OnHBDetected;
            HBDetector.EvtNaPeak += OnNaPeak;

            HBAverager.EvtAverage += OnHbAveragerEvtAverage;
            HBAverager.EvtFinished += OnHbAveragerFinished;

            HB2DAnalyzer.EvtNaPeak2D += OnHB2DAnalyzerEvtNaPeak2D;

            QTDetector.EvtQTIntervalDetections += OnQTDetections;
            QTDetector.EvtAnalysisFinished += OnQTAnalysisFinished;

            //min max
            minMaxDetector.EvtMinMax += OnMinMaxDetectorMinMax;
        }

        /// <summary>
        /// Mirrors ConnectInstumentEvents handler for handler so that no handler stays attached
        /// after the instruments are finished.
        /// </summary>
        private void DisconnectInstumentEvents()
        {
            reader.EvtElectrodeData -= OnElectrodeData;
            reader.EvtFinished -= OnReaderFinished;

            TimeSegmentSelector.EvtDataPacket -= OnTimeSegmentDataPacket;
            SpectralFilter.EvtDataPacket -= OnSpectralFilterDataPacket;

            HBDetector.EvtHBDetect -= OnHBDetected;
            HBDetector.EvtNaPeak -= OnNaPeak;

            HBAverager.EvtAverage -= OnHbAveragerEvtAverage;
            HBAverager.EvtFinished -= OnHbAveragerFinished;

            HB2DAnalyzer.EvtNaPeak2D -= OnHB2DAnalyzerEvtNaPeak2D;

            QTDetector.EvtQTIntervalDetections -= OnQTDetections;
            QTDetector.EvtAnalysisFinished -= OnQTAnalysisFinished;

            //min max
            minMaxDetector.EvtMinMax -= OnMinMaxDetectorMinMax;
        }

        /// <summary>
        /// Entry of the chain: each raw packet from the reader goes first to the time segment
        /// selector.
        /// </summary>
        private void OnElectrodeData(object sender, RawDataDoseReaderInstrument.DataEventArgs e)
        {
            TimeSegmentSelector.Work(e.DataPacket);
        }

        /// <summary>
        /// Packets left after segment selection are band-filtered next.
        /// </summary>
        private void OnTimeSegmentDataPacket(object sender,
            TimeSegmentSelector.TimeSegmentFilterEventArgs e)
        {
            SpectralFilter.Work(e.DataPacket);
        }

        /// <summary>
        /// Last shared step of the chain; here data is either collected for threshold estimation or
        /// handed to the analysis instruments.
        /// </summary>
        private void OnSpectralFilterDataPacket(object sender,
            SpectralFilter.SpectralFilterEventArgs e)
        {
            // During estimation, nothing reaches the detectors, so no results are produced from
            // the estimation pass.
            if (thresholdEstimateInProgress)
            {
                AddDataForThresholdEstimation(e.DataPacket);
                return;
            }
            // The averager gets the packet before the detector, so it already holds the samples
            // when detected beat time stamps arrive through OnHBDetected.
            HBAverager.Work(e.DataPacket);
            HBDetector.Work(e.DataPacket);
            minMaxDetector.Work(e.DataPacket);
            
            // On the final packet the detector is flushed so that beats it still holds are
            // reported before the run ends.
            if (e.DataPacket.Last)
            {
                HBDetector.Flush(); // for cPostRecording
            }
        }

        /// <summary>
        /// One of the two ways into post-dose analysis; the guard in DoPostDoseAnalysis keeps the
        /// second one from running it again.
        /// </summary>
        private void OnHbAveragerFinished(object sender, EventArgs e)
        {
            DoPostDoseAnalysis();
        }

        /// <summary>
        /// Post-dose analysis starts here when the averager has already consumed the last packet;
        /// otherwise OnHbAveragerFinished starts it. The averager may have finished on that packet
        /// too (the time segment selector marks the packet that reaches the segments' end as last),
        /// so DoPostDoseAnalysis runs only once.
        /// </summary>
        private void OnReaderFinished(object sender,
            RawDataDoseReaderInstrument.ReaderFinishedEventArgs e)
        {
            // All three conditions must hold: not estimating thresholds, the averager has finished
            // its packet, and its current time stamp equals the last packet's end.
            if (!thresholdEstimateInProgress
                    && HBAverager.PacketIsFinished
                    && HBAverager.CurrentTimeStamp == e.LastPacketTo)
            {
                DoPostDoseAnalysis();
            }
        }

        /// <summary>
        /// Runs QT detection once per dose on the averaged waveforms already stored in the results,
        /// or ends the run right away if the analysis tree has no QT detector.
        /// </summary>
        private void DoPostDoseAnalysis()
        {
            // Both the averager and the reader can get here for the same dose; only the first call
            // does anything.
            if (postDoseAnalysisStarted)
            {
                return;
            }
            // The flag is never cleared, so a later call on this runner returns at once.
            postDoseAnalysisStarted = true;

            // Without QT analysis, FinishAnalysis is called here because OnQTAnalysisFinished will
            // never fire.
            if (!ShouldRunQTAnalysis())
            {
                FinishAnalysis();
                return;
            }

            // Groups the wells by result segment ID so that one packet per segment can hold the
            // channels of all its wells.
            var segments = GetSegments(wellSet[exp]);

            /*
             * BUILD DATA PACKETS FOR QT ANALYSIS:
             * electrode => dataPacket
             */
            var posthocAnalysisPackets = new Dictionary<int, RawDataPacket<int>>(); // segment, data packet
            // Example: segments {0: {A, B}, 1: {A}} give two packets; packet 0 holds the averages
            // of every channel of wells A and B in segment 0.
            foreach (var segment in segments)
            {
                var packetData = new Dictionary<int, DataChunk<int>>(); // resultChannel.ID, data chunk with 1 val
                // a "data packet" is only correct for 1 well and 1 segment
                // since we are now combining segments and wells, it's not possible to build a sensible RawDataPacket
                // but we can fake it now for the QTDetector
                long from = -1;
                // Both bounds start at -1 as "not set"; a segment whose wells add no channels
                // keeps -1 for both and an empty chunk set.
                long to = -1;
                // add to, from
                foreach (var well in segment.Value)
                {
                    // Wells without access info or without results for their dose contribute
                    // nothing to the segment's packet.
                    var accessInfo = GetResultsAccessInfo(well.ID);
                    if (accessInfo == null)
                    {
                        continue;
                    }
                    if (!results.Contains(accessInfo.Dose, well))
                    {
                        continue;
                    }

                    // Every channel stored under this well and segment needs a stored average,
                    // because its mean becomes the channel's chunk.
                    foreach (var channel in results.Doses[accessInfo.Dose].Wells[well].Segments[segment.Key].Channels.Values)
                    {
                        var avg = results.GetAverage(channel.GetResultAddress());
                        // The chunk starts at the average's From and carries its mean values, so
                        // the QT detector sees the averaged beat as ordinary data.
                        var newDataChunk = new DataChunk<int>(channel.ID, avg.From, false, avg.Mean);
                        packetData.Add(channel.ID, newDataChunk);
                        // Keeps the smallest From: averages starting at 500 and then 300 leave
                        // from at 300; the -1 check makes the first average set it.
                        from = from != -1 && from < avg.From ? from : avg.From;
                        // Keeps the largest To; -1 loses to any non-negative end, so the first
                        // average sets it.
                        to = to > avg.To ? to : avg.To;
                        // Old QT intervals for the channel are cleared before detection, so only
                        // intervals from this pass end up in the results.
                        results.ClearQTIntervals(channel.GetResultAddress());
                    }
                }

                // the RawDataPacket wants From and To for the whole segment.
                var dataPacket = new RawDataPacket<int>(from, to, packetData);

                // a data packet is give per segment.
                posthocAnalysisPackets.Add(segment.Key, dataPacket);
            }
            // Every segment's packet is handed over in one call; the results come back through
            // OnQTDetections and the end through OnQTAnalysisFinished.
            QTDetector.Work(posthocAnalysisPackets);
        }

        /// <summary>
        /// Each batch of detected beat time stamps is shared by the averager, the min/max detector
        /// (as heartbeat triggers) and, wrapped as a packet, the 2D analyzer.
        /// </summary>
        private void OnHBDetected(object sender, HBDetector.HBDetectEventArgs e)
        {
            HBAverager.AddTimeStamps(e.TimeStamps);
            minMaxDetector.AddTimeStamps(AverageMinMaxAlgorithmSettings.enTriggerSource.Heartbeat, e.TimeStamps);

            var dataPackets = WrapHBInRawDataPacket(e.WellID, e.TimeStamps);

            HB2DAnalyzer.Work(dataPackets);
        }

        /// <summary>
        /// Wraps time stamps in RawDataPackets so we can continue with our generic event-based 
        /// pipeline.
        /// </summary>
        /// <param name="wellID">Well identifier.</param>
        /// <param name="timeStamps">Dictionary of chID, data time stamp.</param>
        /// 
        /// <returns>Dictionary of well, RawDataPacket.</returns>
        private Dictionary<int, RawDataPacket<long>> WrapHBInRawDataPacket(
            WellIdentifier wellID,
            Dictionary<int, DataTimeStamp> timeStamps)
        {
            // The result always has exactly one entry, keyed by the well's ID, whose chunks are
            // keyed by channel ID.
            var packets = new Dictionary<int, RawDataPacket<long>>();
            var packetData = new Dictionary<int, DataChunk<long>>();

            // Sentinels for the running minimum and maximum; with no channels the packet keeps
            // From at long.MaxValue and To at long.MinValue.
            var min = long.MaxValue;
            var max = long.MinValue;

            // Example: channel 1 spanning 1000..5000 and channel 2 spanning 800..4000 give a
            // packet spanning 800..5000.
            foreach (var chID in timeStamps.Keys)
            {
                // Each chunk holds the time stamps for all tags, starting at the channel's From.
                var dataChunk = new DataChunk<long>(chID, timeStamps[chID].From, false,
                                    timeStamps[chID].GetTimeStampsForAllTags()
                                );
                packetData.Add(chID, dataChunk);

                if (min > timeStamps[chID].From)
                {
                    min = timeStamps[chID].From;
                }
                if (max < timeStamps[chID].To)
                {
                    max = timeStamps[chID].To;
                }
            }

            var packet = new RawDataPacket<long>(min, max, packetData);
            
            packets.Add(wellID.ID, packet);
            
            return packets;
        }

        /// <summary>
        /// Stores each sodium peak under the channel's result address for the segment that holds
        /// the peak's time stamp; it is dropped when the well has no access info, no results, or no
        /// matching segment.
        /// </summary>
        private void OnNaPeak(object sender, HBDetector.HBNaPeakEventArgs e)
        {
            // The channel ID is mapped to its well through the plate layout before the result
            // address can be built.
            var well = settings.Plate.GetWell(e.ChID).ID;
            var accessInfo = GetResultsAccessInfo(well);
            if (accessInfo == null)
            {
                return;
            }
            if (!results.Contains(accessInfo.Dose, accessInfo.Well))
            {
                return;
            }
            var segment = results.GetWellSegmentForTimestamp(new WellResultAddress(accessInfo.Dose, accessInfo.Well), e.TimeStamp);
            if (segment == null)
            {
                return;
            }
            var address = new ChannelResultAddress(accessInfo.Dose, accessInfo.Well, segment.ID, e.ChID);
            // The well's time stamp type is stored with the peak, so the results know which beat
            // reference point the peak belongs to.
            var timeStampType = HBDetector.Settings.AlgorithmSettings[accessInfo.Well].HBTimeStampType;
            // The peak's exponent is overwritten with -12 before storing, the same value given to
            // QT intervals.
            e.NaPeak.SignalExponent = -12;
            results.AddNaPeak(address, e.NaPeak, timeStampType, false /* no incremental updates, we are single-threaded */);
        }

        /// <summary>
        /// Turns each averaged beat from the averager into an Average stored for the channel in the
        /// segment holding the average's start.
        /// </summary>
        private void OnHbAveragerEvtAverage(object sender, HBAverager.HBAveragerEventArgs e)
        {
            var well = settings.Plate.GetWell(e.ChID).ID;

            var accessInfo = GetResultsAccessInfo(well);
            if (accessInfo == null)
            {
                return;
            }
            if (!results.Contains(accessInfo.Dose, accessInfo.Well))
            {
                return;
            }
            var segment = results.GetWellSegmentForTimestamp(new WellResultAddress(accessInfo.Dose, accessInfo.Well), e.From);
            if (segment == null)
            {
                return;
            }
            var chResultAddress = new ChannelResultAddress(accessInfo.Dose, accessInfo.Well, segment.ID, e.ChID);
            // The window is stored relative to the trigger: a PreInterval of 200 becomes an offset
            // of -200, with PostInterval kept as given.
            var avg = new Average(e.From, e.To, e.Average.Segments[e.ChID], e.StdDev.Segments[e.ChID],
                e.Samples, -HBAverager.Settings.AlgorithmSettings[accessInfo.Well].PreInterval,
                HBAverager.Settings.AlgorithmSettings[accessInfo.Well].PostInterval);

            results.SetAverage(chResultAddress, avg);
        }

        /// <summary>
        /// 2D sodium peaks are per well, so they are stored under the well segment's address, not a
        /// channel's.
        /// </summary>
        private void OnHB2DAnalyzerEvtNaPeak2D(object sender, HB2D.NaPeak2DDetectedEventArgs e)
        {
            // For these events the peak's ID is used as the well ID.
            var well = e.Peak.ID;

            var accessInfo = GetResultsAccessInfo(well);
            if (accessInfo == null)
            {
                return;
            }
            if (!results.Contains(accessInfo.Dose, accessInfo.Well))
            {
                return;
            }

            var segment = results.GetWellSegmentForTimestamp(new WellResultAddress(accessInfo.Dose, accessInfo.Well),
                e.Peak.TimeStamp);
            if (segment == null)
            {
                return;
            }

            var wellResultAddress = segment.GetResultAddress();
            results.AddNaPeak2D(wellResultAddress, e.Peak);
        }

        /// <summary>
        /// Stores every selection algorithm's QT candidate for the channel and marks as selected
        /// the one matching the well's TDetectionMode.
        /// </summary>
        private void OnQTDetections(object sender, QTDetector.QTIntervalEventArgs e)
        {
            // Only the settings for this experiment are read later, and the handler returns early
            // if there are none.
            var qtSettings = (QTAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.QTDetector]; // all wells are the same, so read settings once for all ch
            var well = settings.Plate.GetWell(e.ChID).ID;
            var accessInfo = GetResultsAccessInfo(well);
            if (!qtSettings.ContainsKey(exp))
            {
                return;
            }
            if (accessInfo == null)
            {
                return;
            }
            if (!results.Contains(accessInfo.Dose, accessInfo.Well))
            {
                return;
            }
            // The segment ID comes from the event, which matches the segment keys of the packets
            // built in DoPostDoseAnalysis.
            var address = new ChannelResultAddress(accessInfo.Dose, accessInfo.Well, e.SegmentID, e.ChID);
            var selectedDetection = qtSettings[exp][accessInfo.Well].TDetectionMode; // user selects this
            // The indexer requires that SetQTGlobalExtremumType filled this channel during Start;
            // a channel missing there would throw.
            var selections = QTSelectorAlgorithm.SelectQTInterval(e.QTIntervals, globalExtremumType[e.ChID]);

            foreach (var item in selections)
            {
                var translatedAlgo = TranslateQTSelectionEnum(item.Key);
                // A candidate may be null; it is still stored, and only non-null intervals get
                // their exponent set.
                if (item.Value != null)
                {
                    item.Value.SignalExponent = -12;
                }
                results.SetQTIntervalCandidateForSelection(address, translatedAlgo, item.Value);
                // At most the candidate whose translated target equals the user's mode becomes the
                // selected interval; when none matches, none is set here.
                if (translatedAlgo == selectedDetection)
                {
                    results.SetSelectedQTInterval(address, item.Value); // the selected QT interval, the user can change it in results browser
                }
            }
        }

        /// <summary>
        /// One-to-one mapping of the selector's six algorithms to detection targets; any other
        /// value throws ArgumentOutOfRangeException.
        /// </summary>
        private CardioTools.enTDetectionTarget TranslateQTSelectionEnum(enQTSelectionAlgorithm algo)
        {
            switch (algo)
            {
                case enQTSelectionAlgorithm.GlobalExtremum:
                    return CardioTools.enTDetectionTarget.GlobalExtremum;
                case enQTSelectionAlgorithm.GlobalMinimum:
                    return CardioTools.enTDetectionTarget.GlobalMin;
                case enQTSelectionAlgorithm.GlobalMaximum:
                    return CardioTools.enTDetectionTarget.GlobalMax;
                case enQTSelectionAlgorithm.LatestDetection:
                    return CardioTools.enTDetectionTarget.LatestDetection;
                case enQTSelectionAlgorithm.LatestMinimum:
                    return CardioTools.enTDetectionTarget.LatestMin;
                case enQTSelectionAlgorithm.LatestMaximum:
                    return CardioTools.enTDetectionTarget.LatestMax;
                default:
                    throw new ArgumentOutOfRangeException(nameof(algo), algo, null);
            }
        }

        /// <summary>
        /// The normal end of a run with QT analysis; ignored while thresholds are still being
        /// estimated.
        /// </summary>
        private void OnQTAnalysisFinished(object sender, EventArgs e)
        {
            if (thresholdEstimateInProgress)
            {
                return;
            }
            FinishAnalysis();
        }

        /// <summary>
        /// Time ranges are written before EvtFinished is raised, so listeners already see the final
        /// dose ranges.
        /// </summary>
        private void FinishAnalysis()
        {
            UpdateDoseTimeRanges();

            EvtFinished?.Invoke(this, EventArgs.Empty);

            // Teardown runs on a thread-pool task, so EvtFinished listeners may run while
            // instruments are being finished.
            Task.Run(() => FinishInstruments());
        }

        /// <summary>
        /// Stores the min/max result for the well segment holding the average's start, together
        /// with the average rescaled by the well's conversion factor.
        /// </summary>
        private void OnMinMaxDetectorMinMax(object sender, AverageMinMaxDetector.MinMaxEventArgs e)
        {
            var well = settings.Plate.GetWell(e.ChannelID).ID;
            var accessInfo = GetResultsAccessInfo(well);
            if (accessInfo == null)
            {
                return;
            }
            if (!results.Contains(accessInfo.Dose, accessInfo.Well))
            {
                return;
            }
            var segment = results.GetWellSegmentForTimestamp(new WellResultAddress(accessInfo.Dose, accessInfo.Well), e.Average.From);
            if (segment == null)
            {
                return;
            }

            var factor = minMaxDetector.Settings.AlgorithmSettings[accessInfo.Well].ConversionFactor;
            var preTrigger = minMaxDetector.Settings.AlgorithmSettings[accessInfo.Well].PreTriggerInterval;
            var postTrigger = minMaxDetector.Settings.AlgorithmSettings[accessInfo.Well].PostTriggerInterval;

            // Mean and standard deviation are divided by the factor and cast to int, truncating
            // the fraction: with a factor of 4, a mean of 1003 becomes 250.
            var avg = new Average(e.Average.From, e.Average.To,
                e.Average.Mean.Select((x) => (int)(x / factor)).ToArray(),
                e.Average.StdDev.Select((x) => (int)(x / factor)).ToArray(),
                e.Average.Samples, -preTrigger, postTrigger);

            // Stored at the segment level, since the min/max detector runs once per well.
            results.SetMinMax(segment.GetResultAddress(), e.MinMax, avg);
        }

        /// <summary>
        /// Finishes every instrument, then detaches the handlers and removes all per-channel and
        /// per-well instances, leaving nothing attached to this runner.
        /// </summary>
        private void FinishInstruments()
        {
            TimeSegmentSelector.Finish();
            SpectralFilter.Finish();
            HBDetector.Finish();
            
            HBAverager.Finish();
            HB2DAnalyzer.Finish();
            
            QTDetector.Finish();

            // min max
            minMaxDetector.Finish();
            DisconnectInstumentEvents();
            RemoveAllInstruments();
        }

        /// <summary>
        /// For each well, narrows the time segment selector's segmented range to the span of this
        /// run's dose and stores it as that dose's time range.
        /// </summary>
        private void UpdateDoseTimeRanges()
        {
            foreach (var wellRef in wellSet[exp])
            {
                var series = settings.ExperimentSettings.Compounds[0].WellSeries(wellRef.ID);
                // The dose at doseIndex in the well's series; its label is also the key under
                // which the range is written.
                var control = series.DoseAtIndex(doseIndex);

                var reduced = TimeSegmentSelector.Settings.AlgorithmSettings[wellRef]
                    .SegmentedTimeRange.GetTimeRangeWithin(control);

                results.Doses[control.Label].Wells[wellRef].DoseTimeRange =
                    new TimeRange(reduced.From, reduced.To);
            }
        }

        /// <summary>
        /// Returns without doing anything if cancellation is already requested; otherwise all steps
        /// run in order and the token goes on to the reader.
        /// </summary>
        public void Start(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            // Wired before estimation, because the estimation pass also depends on these handlers
            // to move data through the filters.
            ConnectInstumentEvents();

            // Blocks until estimation finishes, so the main configuration below never overlaps the
            // estimation pass.
            if (IsThresholdEstimationNeeded())
            {
                EstimateThresholds(token);
            }
            
            // continue with regular dose analysis
            // configure
            InitializeSettings();

            // Instruments are added only after settings exist for every well, since each instance
            // reads its well's settings.
            AddAllInstruments();

            ResetAllInstruments();

            // For wells in signal-defined mode, the thresholds held in
            // InternalUserDefinedThresholds are set on the detector, which InitializeSettings
            // switched to user-defined mode.
            var hbSettingsCollection = (HBAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.HBDetector];
            foreach (var wellRef in wellSet[exp])
            {
                if (hbSettingsCollection[exp][wellRef].HBDetectMode
                    == CardioTools.enHBDetectMode.SignalDefinedThreshold)
                {
                    foreach (var item in hbSettingsCollection[exp][wellRef].InternalUserDefinedThresholds.Keys)
                    {
                        HBDetector.SetUserDefinedThreshold(item,
                            hbSettingsCollection[exp][wellRef].InternalUserDefinedThresholds[item]);
                    }
                }
            }

            // Both steps have to come before the instruments start: the min/max detector needs its
            // channels and QT selection needs the extremum type per channel.
            SetSelectedChannelsForMinMax();

            SetQTGlobalExtremumType();

            StartAllInstruments(token);
        }

        /// <summary>
        /// Passes to the min/max detector only the selected channels of wells belonging to this
        /// experiment's well set.
        /// </summary>
        private void SetSelectedChannelsForMinMax()
        {
            var selected = results.SelectedChannels
                .Where((x) => wellSet[exp].Contains(x.Key))
                .ToDictionary((x) => x.Key, (x) => x.Value);
            minMaxDetector.SetSelectedChannelsPerWell(selected);
        }

        private void ResetAllInstruments()
        {
            HBDetector.Reset();
            HBAverager.Reset();
            HB2DAnalyzer.Reset();
            QTDetector.Reset();
            SpectralFilter.Reset();

            // min max
            minMaxDetector.Reset();
        }

        /// <summary>
        /// The reader is started last, so every consumer is already running when the first packet
        /// arrives.
        /// </summary>
        private void StartAllInstruments(CancellationToken token)
        {
            TimeSegmentSelector.Start();
            SpectralFilter.Start();

            HBDetector.Start();

            HB2DAnalyzer.Start();

            HBAverager.Start();
            // Each channel's averager window is started with its well's pre and post intervals.
            foreach (var wellRef in wellSet[exp])
            {
                foreach (var chID in reader.OutputStreamElectrodeData.Entities.GetIDs(wellRef.ID))
                {
                    var pre = HBAverager.Settings.AlgorithmSettings[wellRef].PreInterval;
                    var post = HBAverager.Settings.AlgorithmSettings[wellRef].PostInterval;
                    HBAverager.Start(chID, pre, post);
                }
            }
            
            QTDetector.Start();

            // min max
            minMaxDetector.Initialize();
            // Initialize is called before Start for the min/max detector, unlike the other
            // instruments.
            minMaxDetector.Start();
            
            reader.Start(token);
        }

        /// <summary>
        /// QT analysis runs only if the analysis tree contains a QT detector.
        /// </summary>
        /// <returns>bool.</returns>
        private bool ShouldRunQTAnalysis()
        {
            // Set to true by the traversal callback when any visited node is a QT detector.
            var analysisIncludesQTAnalysis = false;
            analysisRoot.Traverse((x) =>
            {
                if (((AnalysisInstrumentNode)x).IsInstrument(enAnalysisInstrument.QTDetector))
                {
                    analysisIncludesQTAnalysis = true;
                }
            }, false, true);
            return analysisIncludesQTAnalysis;
        }

        private bool IsThresholdEstimationNeeded()
        {
            // only estimate thresholds for the first dILUTION
            if (doseIndex == 0)
            {
                //detect is called before QT recording begins. we determine the thresholds
                //by recording the first xx seconds of data.
                return ((HBAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.HBDetector])[exp].Values
                    .Any((x) => x.HBDetectMode == CardioTools.enHBDetectMode.SignalDefinedThreshold);
            }
            // don't estimate thresholds for other doses
            return false;
        }

        /// <summary>
        /// Runs a separate pass that only feeds the filters and collects filtered data per channel,
        /// for the wells in signal-defined mode, and blocks until it is done.
        /// </summary>
        private void EstimateThresholds(CancellationToken token)
        {
            var setHB = ((HBAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.HBDetector])[exp];
            // Only wells in signal-defined mode take part; with none, the method changes nothing.
            var wellsNeedingThresholds = new HashSet<WellIdentifier>(
                wellSet[exp].Where((x) => setHB[x].HBDetectMode == CardioTools.enHBDetectMode.SignalDefinedThreshold));

            if (wellsNeedingThresholds.Count > 0)
            {
                // Set before the reader starts so that the very first filtered packet is diverted
                // to estimation.
                thresholdEstimateInProgress = true;

                // The per-channel stores are cleared because ConfigureThresholdEstimationWells
                // adds an entry per channel, and Dictionary.Add throws on a key that is already
                // present.
                thresholdData.Clear();
                thresholdEstimateFinished.Clear();

                waitForThresholds.Reset();

                ConfigureThresholdEstimationWells(wellsNeedingThresholds, setHB);

                thresholdEstimateStartTimestamp.Clear();

                // Only the selector and filter start; detectors, averager and QT detector stay
                // idle during estimation.
                TimeSegmentSelector.Start();
                SpectralFilter.Start();

                reader.Start(token);

                // Waits with no timeout; Start goes on only after waitForThresholds is set.
                waitForThresholds.WaitOne();

                // The used reader is detached and stopped, and a fresh reader with the same
                // handlers takes its place for the main pass.
                reader.EvtElectrodeData -= OnElectrodeData;
                reader.EvtFinished -= OnReaderFinished;
                reader.Stop();
                reader = new RawDataDoseReaderInstrument(settings, doseIndex, wellSet[exp], (TimeSegmentAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.TimeSegment]);
                reader.EvtElectrodeData += OnElectrodeData;
                reader.EvtFinished += OnReaderFinished;

                // Estimation-only filters are finished and removed so that AddAllInstruments can
                // add one per channel for all wells.
                TimeSegmentSelector.Finish();
                SpectralFilter.Finish();

                TimeSegmentSelector.RemoveAllSegmentFilters();
                SpectralFilter.RemoveAllSpectralFilters();

                // Cleared only after teardown, so late packets from the estimation pass are still
                // diverted.
                thresholdEstimateInProgress = false;
            }
        }

        /// <summary>
        /// Configures time segment filters and thresholds for threshold estimation
        /// Internal for unit test purposes
        /// </summary>
        internal void ConfigureThresholdEstimationWells(
            HashSet<WellIdentifier> wellsNeedingThresholds,
            Dictionary<WellIdentifier, HBDetectorAnalysisSettings> setHB)
        {
            // Configures just the wells that need thresholds, with the same time segment and
            // spectral settings as the main pass.
            var tsSettings = (TimeSegmentAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.TimeSegment];
            var sfSettings = (SpectralFilterAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.SpectralFilter];
            foreach (var well in wellsNeedingThresholds)
            {
                TimeSegmentSelector.Settings.Add(well, new TimeSegmentFilterAlgorithmSettings(
                    well.ID, tsSettings[exp][well].Tick));

                TimeSegmentSelector.Settings.AlgorithmSettings[well].Copy(
                    tsSettings[exp][well], true);

                var series = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID);

                TimeSegmentSelector.Settings.AlgorithmSettings[well].DilutionSeries = series;

                SpectralFilter.Settings.Add(well, new SpectralFilterAlgorithmSettings(
                    well.ID, sfSettings[exp][well].Tick));

                SpectralFilter.Settings.AlgorithmSettings[well].Copy(
                    sfSettings[exp][well], true);

                // Channels come from the plate's recording electrodes, not from the reader's
                // entities as in AddAllInstruments.
                var electrodeIDs = settings.Plate.Wells[well.ID].RecordingElectrodes
                    .Select((x) => x.ChannelID);
                foreach (var chID in electrodeIDs)
                {
                    TimeSegmentSelector.AddSegmentFilter(chID);

                    SpectralFilter.AddSpectralFilter(chID);

                    // A channel listed twice would make Dictionary.Add throw, so each channel must
                    // belong to one well only.
                    thresholdData.Add(chID, new List<double>());
                    thresholdEstimateFinished.Add(chID, false);
                }

                // May shorten the requested estimation duration so it fits within the well's
                // segments for this dose.
                CheckBaselineDuration(well, setHB[well]);
            } // no reuse of hb detect analysis settings (don't copy, because the thresholds would overwrite the user settings)
        }

        /// <summary>
        /// If the user gives us a small baseline, say at the end of the recording, we have
        /// to adjust the duration.
        /// </summary>
        /// <param name="well">Well identifier.</param>
        /// <param name="setHb">HBDetectorAnalysisSettings.</param>
        private void CheckBaselineDuration(
            WellIdentifier well,
            HBDetectorAnalysisSettings setHb)
        {
            // Wells in other modes are left alone.
            if (setHb.HBDetectMode != CardioTools.enHBDetectMode.SignalDefinedThreshold)
            {
                return;
            }

            var series = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID);
            var control = series.DoseAtIndex(doseIndex);
            var tr = TimeSegmentSelector.Settings.AlgorithmSettings[well]
                .SegmentedTimeRange.GetTimeRangeWithin(control);
            // The available time is the sum of the segment durations within the dose's range.
            var availableBaseline = tr.GetSegments().Sum((x) => x.Duration);

            // subtract 1e5 us, because we need some room to fade in/out
            availableBaseline -= 100000;

            // if necessary, adjust duration
            if (setHb.SignalDefinedThresholdDuration > availableBaseline)
            {
                // Example: segments of 2,000,000 and 1,000,000 leave 2,900,000 after the margin,
                // so a requested 5,000,000 becomes 2,900,000, while 1,000,000 is kept.
                setHb.SignalDefinedThresholdDuration = availableBaseline;
            }
        }

        /// <summary>
        /// Decides per channel which extremum the QT selector should prefer, based on the selected
        /// QT interval of the control dose.
        /// </summary>
        private void SetQTGlobalExtremumType()
        {
            // For the first dose there is no earlier result, so every channel compares all extrema.
            if (doseIndex == 0)
            {
                foreach (var wellRef in wellSet[exp])
                {
                    foreach (var chan in settings.Plate.Wells[wellRef.ID].RecordingElectrodes)
                    {
                        globalExtremumType[chan.ChannelID] = enGlobalExtremumType.All;
                    }
                }
            }
            else
            {
                // Collect all the various types of QT extremum in the control plate. (all segments!)
                foreach (var wellRef in wellSet[exp])
                {
                    // Every channel defaults to All first, so each one has an entry even when the
                    // control has no usable result.
                    foreach (var chan in settings.Plate.Wells[wellRef.ID].RecordingElectrodes)
                    {
                        // All is the default when no control result exists for the channel.
                        globalExtremumType[chan.ChannelID] = enGlobalExtremumType.All;
                        var accessInfo = GetResultsAccessInfo(wellRef.ID);
                        if (accessInfo == null)
                        {
                            continue;
                        }
                        if (!results.Contains(DilutionSeries.ControlLabel, accessInfo.Well))
                        {
                            continue;
                        }

                        // Every segment holding the channel reads the same segment-0 address, so
                        // the outcome depends only on whether any control segment holds the
                        // channel.
                        foreach (var resultsSegment in results.Doses[DilutionSeries.ControlLabel].Wells[accessInfo.Well].Segments.Values)
                        {
                            if (resultsSegment.Channels.ContainsKey(chan.ChannelID))
                            {
                                var address = new ChannelResultAddress(DilutionSeries.ControlLabel, accessInfo.Well, 0, chan.ChannelID); // always well label control and segment ID 0 (first 2s)
                                // A missing selected interval, or a detection type other than
                                // Maximum or Minimum, leaves the channel at All.
                                var selectedInterval = results.GetSelectedQTInterval(address);
                                if (selectedInterval != null)
                                {
                                    // A maximum in the control makes this channel prefer a
                                    // maximum, and a minimum makes it prefer a minimum.
                                    if (selectedInterval.DetectionType == CardioTools.enTDetectionType.Maximum)
                                    {
                                        globalExtremumType[chan.ChannelID] = enGlobalExtremumType.Maximum;
                                    }
                                    else if (selectedInterval.DetectionType == CardioTools.enTDetectionType.Minimum)
                                    {
                                        globalExtremumType[chan.ChannelID] = enGlobalExtremumType.Minimum;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A segment is identified by its left border. We can't use the
        /// <see cref="ResultsSegment"/> class, because the class is not
        /// well-aware (and shouldn't, because it might be in different wells).
        /// </summary>
        /// <param name="wells">well ids.</param>
        /// <returns>Dictionary of segment ID, wells.</returns>
        private Dictionary<int, HashSet<WellIdentifier>> GetSegments(HashSet<WellIdentifier> wells)
        {
            // Example: well A with segments {0, 1} and well B with {0} give {0: {A, B}, 1: {A}}.
            var segs = new Dictionary<int, HashSet<WellIdentifier>>(); // segment (ID), well
            foreach (var well in wells)
            {
                var series = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID);
                var control = series.DoseAtIndex(doseIndex);
                var dose = control.Label;
                // Segment IDs are read from the results for this run's dose, so the dose must
                // already be in the results for every well passed in.
                foreach (var resultSegmnet in results.Doses[dose].Wells[well].Segments.Keys)
                {
                    if (!segs.ContainsKey(resultSegmnet))
                    {
                        segs.Add(resultSegmnet, new HashSet<WellIdentifier>());
                    }
                    segs[resultSegmnet].Add(well);
                }
            }
            return segs;
        }

        /// <summary>
        /// Standard dispose pattern; a second call does nothing, and the wait handle is released
        /// only on an explicit Dispose.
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
            // Finalization is suppressed even though no finalizer is declared in the code shown.
            GC.SuppressFinalize(this);
        }
    }
}
