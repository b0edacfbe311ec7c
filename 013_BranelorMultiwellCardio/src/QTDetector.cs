/*
 * Runs T-wave detection on incoming averaged segment data per channel and reports the results as
 * QT interval events. DoWork queues each segment packet, and ProcessNextItem handles one packet at
 * a time. It scales each channel's samples and hands them to that channel's TDetectorAve, either
 * in sequence or with Parallel.ForEach, depending on Settings.DistributedAnalysis. Detectors call
 * back through OnQTDetection and OnTDetections, which wrap detections into QTIntervalAve objects;
 * OnQTDetection also counts finished results, so CheckIfAnalysisFinished can start the next queued
 * packet or raise EvtAnalysisFinished. Detector parameters come from per-well algorithm settings
 * and are pushed into the detectors when a detector is added, when settings reset and when a
 * well's settings change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.CardioTools;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;

using System.Threading.Tasks;
using System.Threading;

namespace Branelor.Multiwell.Cardio
{
    /// <summary>
    ///     This class implements a simple QT-detector.
    /// </summary>
    /// <remarks>
    ///     This class is used to create components for the data analysis flow graph.
    /// </remarks>
    public class QTDetector : Instrument<int>
    {
        /// <summary>
        /// One detector per channel ID, filled by AddDetector; channels without an entry here are
        /// skipped during processing.
        /// </summary>
        private readonly Dictionary<int, TDetectorAve> qtDetectors;
        public QTDetectorSettings Settings { get; }
        /// <summary>
        /// Contructor of the class.
        /// All initialization, which does not need connection to the data source, should be done here.
        /// Initialization, which need connection to data source should be done in <see cref="Instrument{StreamIDType}.Initialize"/> and 
        /// in constructor added connection to <see cref="Instrument{StreamIDType}.EvtConnected"/>  event.
        /// </summary>
        /// <param name="id">Instrument's ID</param>
        /// <param name="name">Instrument's name</param>
        /// <param name="asynchron">Is the instrument asynchronous?</param>
        public QTDetector(int id, string name, bool asynchron) : base(id, name, asynchron)
        {
            // The settings events keep the detectors in step with the algorithm settings: a full
            // reset reapplies every well, and a well change reapplies one well or one property.
            Settings = new QTDetectorSettings();
            Settings.EvtReset += OnSettingsReset;
            Settings.EvtWellReset += OnDetectorSettingsChanged;
            // Starting as true lets EvtAnalysisFinished be raised unless a caller turns it off.
            SignalAnalysisFinished = true;
            qtDetectors = new Dictionary<int, TDetectorAve>();
        }

        /// <summary>
        /// Combined with a channel's group ID to form the WellIdentifier used to look up algorithm
        /// settings; set through SetExperimentGuid.
        /// </summary>
        private Guid experimentGuid = Guid.Empty;
        /// <summary>
        /// False while ProcessNextItem is still handing channels to detectors, so results that
        /// arrive during dispatch cannot be taken as the end of the packet.
        /// </summary>
        private bool dispatchFinished = true;
        /// <summary>
        /// Packets waiting to be processed, each tagged with its segment ID and taken one at a time
        /// in arrival order.
        /// </summary>
        private Queue<(int segmentID, RawDataPacket<int> rdp)> workQueue = new Queue<(int segmentID, RawDataPacket<int> rdp)>();
        /// <summary>
        /// Cancel replaces this source after each cancellation, so each ProcessNextItem call reads
        /// the token that is current when it starts.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Initializes the instrument. Overrides parent class method.
        /// </summary>
        public override void Initialize()
        {
            //nothing to do here
        }

        /// <summary>
        /// This method does main job (algorithm) of instrument. Overrides parent class method.
        /// </summary>
        /// <param name="packet">Input data</param>
        public override void DoWork(Dictionary<int, RawDataPacket<int>> packet)
        {
            // Each entry of the packet becomes its own queue item, keyed by its segment ID.
            foreach (var item in packet)
            {
                workQueue.Enqueue((item.Key, item.Value));
            }

            // Processing starts here only when idle; otherwise the running chain picks up queued
            // items through CheckIfAnalysisFinished.
            if (IsAnalysisFinished() && workQueue.Count > 0)
            {
                ProcessNextItem();
            }
        }

        /// <summary>
        /// Processes one queued packet: dispatch counts each channel handed to a detector in
        /// totalAveragesCount, and detection callbacks count finished results, so the packet
        /// completes when the two counts match after dispatch ends.
        /// </summary>
        private void ProcessNextItem()
        {
            // The counters belong to one packet, so they start from zero before any channel of the
            // new packet is counted.
            finishedResultsCount = 0;
            totalAveragesCount = 0;
            dispatchFinished = false;

            var cancellationToken = cts.Token;

            var item = workQueue.Dequeue();
            int segmentID = item.segmentID;
            var rdp = item.rdp;
            // Stored for the event handlers, which tag every QT result with the segment that
            // produced it.
            currentSegmentID = segmentID;
            if (!Settings.DistributedAnalysis)
            {
                foreach (int chID in rdp.Data.Keys)
                {
                    // A cancellation stops dispatch before the next channel; channels already
                    // handed off are not undone.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    if (qtDetectors.ContainsKey(chID) && rdp.Data[chID].Data != null)
                    {
                        // convert to µV
                        long conversionFactor = qtDetectors[chID].ConversionFactor;
                        // Each raw sample is multiplied by the detector's factor; for example, a
                        // sample of 3 with factor 100 becomes 300.
                        long[] mean = rdp.Data[chID].Data.Select(x => x * conversionFactor).ToArray();
                        ++totalAveragesCount;
                        QTDetect(chID, mean);
                    }
                }
            }
            else
            {
                // Channels run at the same time here, so the shared count is raised with
                // Interlocked and the token is passed through ParallelOptions.
                var po = new ParallelOptions();
                po.CancellationToken = cancellationToken;
                try
                {
                    Parallel.ForEach(rdp.Data.Keys, chID =>
                    {
                        if (qtDetectors.ContainsKey(chID) && rdp.Data[chID].Data != null)
                        {
                            // convert to µV
                            long conversionFactor = qtDetectors[chID].ConversionFactor;
                            long[] mean = rdp.Data[chID].Data.Select(x => x * conversionFactor).ToArray();

                            Interlocked.Increment(ref totalAveragesCount);
                            QTDetect(chID, mean);

                            // Checked after each channel, so a cancel request ends the loop with
                            // an OperationCanceledException, which is caught below.
                            po.CancellationToken.ThrowIfCancellationRequested();
                        }
                        return;
                    });
                }
                catch (OperationCanceledException e)
                {
                    // Cancellation is only written to the console; the method then finishes the
                    // packet as usual.
                    Console.WriteLine(e.Message);
                }
            }
            // Dispatch is marked done before the check, so if every detector has already reported,
            // or none was called, the next packet or the finished event follows at once.
            dispatchFinished = true;
            CheckIfAnalysisFinished();

            // After a cancel both counters are set back to zero, which makes them equal again.
            if (cancellationToken.IsCancellationRequested)
            {
                finishedResultsCount = 0;
                totalAveragesCount = 0;
            }
        }

        /// <summary>
        /// Runs one channel's detector with the pre-interval of that channel's segment; results
        /// reach this class only through the detector events wired in AddDetector.
        /// </summary>
        private void QTDetect(int chID, long[] mean)
        {
            if (qtDetectors.ContainsKey(chID))
            {
                long preInterval = Settings.InputSegmentStream.Entities.GetItem(chID).PreInterval;
                try
                {
                    qtDetectors[chID].Detect(mean, preInterval);
                }
                catch
                {
                    // A failed detection is taken out of the expected count, so the packet can
                    // still complete without a result from this channel.
                    Interlocked.Decrement(ref totalAveragesCount);
                    return;
                }
            }
        }

        /// <summary>
        /// Registers a detector for a channel: creates it from the channel's source info,
        /// subscribes to its events, makes sure the channel's well has algorithm settings and
        /// applies them, and adds a QT timestamp output entity for the channel if none exists.
        /// </summary>
        public void AddDetector(int chID)
        {
            InfoChannel info = Settings.InputSegmentStream.Entities.GetItem(chID).SourceChannels[chID];
            int groupID = info.GroupID;
            var detector = new TDetectorAve();

            detector.ChID = chID;
            detector.ConversionFactor = info.ConversionFactor;
            detector.Tick = info.Tick;
            detector.EvtTDetection += OnQTDetection;
            detector.EvtTDetections += OnTDetections;

            // Dictionary.Add throws if the channel already has a detector, so each channel can be
            // added only once until RemoveAllDetectors runs.
            qtDetectors.Add(chID, detector);

            // Existing well settings are kept; a new entry built from the channel's tick and
            // conversion factor is created only when the well has none.
            WellIdentifier wellID =
                Settings.AddIfMissing(groupID, new QTDetectorAlgorithmSettings(groupID, info.Tick, info.ConversionFactor));
            UpdateDetectorSettings(Settings.AlgorithmSettings[wellID]);

            if(!Settings.OutputTimeStampStream.Entities.Contains(chID))
            {
                InfoTimeStamp its = new InfoTimeStamp();
                its.GroupID = groupID;
                its.ID = chID;
                // For channel 7 the label is QT_7.
                its.Label = "QT_"+chID.ToString();
                its.SourceChannels = new Dictionary<int, InfoChannel>();
                its.SourceChannels.Add(chID,info);

                Settings.OutputTimeStampStream.Entities.Add(its);
            }
        }

        /// <summary>
        /// Unsubscribes from each detector before dropping it, then clears the well settings and
        /// the output timestamp entities that AddDetector created.
        /// </summary>
        public void RemoveAllDetectors()
        {
            foreach (var chID in qtDetectors.Keys)
            {
                qtDetectors[chID].EvtTDetection -= OnQTDetection;
                qtDetectors[chID].EvtTDetections -= OnTDetections;
            }
            qtDetectors.Clear();
            Settings.ClearSettings();
            Settings.OutputTimeStampStream.Entities.Clear();
        }

        /// <summary>
        /// OnQTDetection raises finishedResultsCount and dispatch raises totalAveragesCount; a
        /// packet counts as finished when they are equal and dispatch is done.
        /// </summary>
        private int finishedResultsCount;
        private int totalAveragesCount;
        private int currentSegmentID;

        /// <summary>
        /// Resets the instrument.
        /// </summary>
        public void Reset()
        {
            // Clears queued packets and per-packet counts and resets each detector; the detectors
            // and settings stay registered.
            finishedResultsCount = 0;
            totalAveragesCount = 0;
            dispatchFinished = true;
            workQueue.Clear();
            foreach (var chID in qtDetectors.Keys)
            {
                qtDetectors[chID].Reset();
            }
        }

        ////////////////////////////////////////////////////////////////////////////////
        #region Event and Event Delegate

        public event EventHandler<QTIntervalEventArgs> EvtQTIntervalSelection;
        /// <summary>
        /// EvtQTIntervalSelection carries one QT interval per channel; this event carries the full
        /// list of detections from a channel.
        /// </summary>
        public event EventHandler<QTIntervalEventArgs> EvtQTIntervalDetections;
        /// <summary>
        /// Raised only when no packet is queued and SignalAnalysisFinished is true.
        /// </summary>
        public event EventHandler EvtAnalysisFinished;

        /// <summary>
        /// Wraps the detector's selected T detection in a QTIntervalAve using the well's signal
        /// exponent, raises EvtQTIntervalSelection, then counts the result toward completion of the
        /// current packet.
        /// </summary>
        private void OnQTDetection(object sender, TDetectorAve.TDetectionEventArgs e)
        {
            // convert dict id to wellID
            int groupID = Settings.InputSegmentStream.Entities.GetItem(e.ChID).GroupID;
            WellIdentifier wellID = new WellIdentifier(experimentGuid, groupID);

            // create px and py for selected T-wave
            var qtInterval = new QTIntervalAve(Settings.AlgorithmSettings[wellID].SignalExponent);
            qtInterval.TTimeStamp = e.TDetection.TimeStamp;
            qtInterval.TAmplitude = e.TDetection.Amplitude;
            qtInterval.DetectionType = e.TDetection.Type;
            qtInterval.ManuallyChanged = false;

            // raise event
            EvtQTIntervalSelection?.Invoke(this, new QTIntervalEventArgs(e.ChID, currentSegmentID, qtInterval));
            // Interlocked, because in distributed mode detectors can report from several threads
            // at once.
            Interlocked.Increment(ref finishedResultsCount);
            CheckIfAnalysisFinished();
        }

        /// <summary>
        /// Converts every detection of a channel into a QTIntervalAve and raises them as one list;
        /// unlike OnQTDetection, it does not count toward packet completion.
        /// </summary>
        private void OnTDetections(object sender, TDetectorAve.TDetectionsEventArgs e)
        {
            // convert TDetections to QTIntervalAve
            List<QTIntervalAve> qtIntervals = new List<QTIntervalAve>();
            foreach (TDetection detection in e.TDetections)
            {
                // convert dict id to wellID
                int groupID = Settings.InputSegmentStream.Entities.GetItem(e.ChID).GroupID;
                WellIdentifier wellID = new WellIdentifier(experimentGuid, groupID);

                var qt = new QTIntervalAve(Settings.AlgorithmSettings[wellID].SignalExponent);
                qt.TTimeStamp = detection.TimeStamp;
                qt.TAmplitude = detection.Amplitude;
                qt.DetectionType = detection.Type;
                qt.ManuallyChanged = false;

                qtIntervals.Add(qt);
            }

            EvtQTIntervalDetections?.Invoke(this, new QTIntervalEventArgs(e.ChID, currentSegmentID, qtIntervals));
        }

        /// <summary>
        /// Either starts the next queued packet or, when the queue is empty, raises
        /// EvtAnalysisFinished. It is called after dispatch and after each result, so it must do
        /// nothing until the packet is complete.
        /// </summary>
        private void CheckIfAnalysisFinished()
        {
            if (!IsAnalysisFinished())
                return;
            if (workQueue.Count > 0)
            {
                ProcessNextItem();
                return;
            }
            if (SignalAnalysisFinished)
                EvtAnalysisFinished?.Invoke(this, new EventArgs());
        }

        private bool IsAnalysisFinished()
        {
            return dispatchFinished && (finishedResultsCount == totalAveragesCount);
        }

        /// <summary>
        /// Applies a changed well setting to the detectors of that well's recording electrodes;
        /// wells not on the plate are ignored.
        /// </summary>
        private void OnDetectorSettingsChanged(object sender,
            BaseInstrumentSettings<QTDetectorAlgorithmSettings>.WellResetEventArgs e)
        {
            if (Settings.Plate.Wells.ContainsKey(e.Settings.ID))
            {
                // All means every property is copied; OverwriteManualQT is skipped and reaches no
                // detector.
                if (e.LastChanged == "All")
                {
                    UpdateDetectorSettings(e.Settings);
                }
                else if (e.LastChanged != "OverwriteManualQT")
                {
                    string propertyName;
                    // The settings property NoiseSuppression feeds the detector property
                    // FirstDiffNeighbours, as in UpdateDetectorSettings; every other name is the
                    // same on both sides, so PeakFactor is copied to PeakFactor.
                    if (e.LastChanged != "NoiseSuppression")
                        propertyName = e.LastChanged;
                    else
                        propertyName = "FirstDiffNeighbours";
                    // The value is read from the settings object under the LastChanged name
                    // itself.
                    var propertyInfo = e.Settings.GetType().GetProperty(e.LastChanged);
                    foreach (var electrode in Settings.Plate.Wells[e.Settings.ID].RecordingElectrodes)
                    {
                        int chID = electrode.ChannelID;
                        if (qtDetectors.ContainsKey(chID))
                        {
                            var detectorPropertyInfo = qtDetectors[chID].GetType().GetProperty(propertyName);
                            // If either side lacks the property, an ArgumentException is thrown
                            // for that channel.
                            if ((detectorPropertyInfo != null) && (propertyInfo != null))
                            {
                                detectorPropertyInfo.SetValue(qtDetectors[chID], propertyInfo.GetValue(e.Settings), null);
                            }
                            else
                                throw new ArgumentException("Property " + propertyName + " does not exist for the QTDetector with ID " + chID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies every algorithm parameter of one well, including the search interval offsets, to
        /// the detectors of all channels in that well's group.
        /// </summary>
        private void UpdateDetectorSettings(QTDetectorAlgorithmSettings settings)
        {
            foreach (var segment in Settings.InputSegmentStream.Entities.GetItems(settings.ID))
            {
                foreach (var channel in segment.SourceChannels.Values)
                {
                    if (channel.GroupID == settings.ID && qtDetectors.ContainsKey(channel.ID))
                    {
                        qtDetectors[channel.ID].Tick = settings.Tick;
                        qtDetectors[channel.ID].ConversionFactor = settings.ConversionFactor;
                        qtDetectors[channel.ID].FirstDiffNeighbours = settings.NoiseSuppression;
                        qtDetectors[channel.ID].InterPeakNoiseTime = settings.InterPeakNoiseTime;
                        qtDetectors[channel.ID].MinPeakDuration = settings.MinPeakDuration;
                        qtDetectors[channel.ID].PeakFactor = settings.PeakFactor;
                        qtDetectors[channel.ID].TDetectionMode = settings.TDetectionMode;
                        qtDetectors[channel.ID].SetSearchInterval(settings.SearchIntervalStartOffset,
                                                                  settings.SearchIntervalStopOffset);
                    }
                }
            }
        }

        /// <summary>
        /// A full settings reset reapplies each well's settings to its detectors.
        /// </summary>
        private void OnSettingsReset(object sender, BaseInstrumentSettings<QTDetectorAlgorithmSettings>.ResetEventArgs e)
        {
            foreach (var setting in Settings.AlgorithmSettings.Get())
            {
                UpdateDetectorSettings(setting.Value);
            }
        }

        /// <summary>
        /// Cancels the token of the running packet and installs a fresh source, so later packets
        /// start uncancelled.
        /// </summary>
        public void Cancel()
        {
            cts.Cancel();
            cts.Dispose();
            cts = new CancellationTokenSource();
        }

        #endregion Event and Event Delegate

        #region Event Argument and Arg Delegate
        /// <summary>
        /// Event data for QT results: a channel, the segment it came from, and one or more
        /// intervals.
        /// </summary>
        public class QTIntervalEventArgs : EventArgs
        {
            public int ChID { private set; get; }
            public int SegmentID { set; get; }
            public List<QTIntervalAve> QTIntervals { get; private set; }

            /// <summary>
            /// The single-interval form wraps the interval in a new one-element list.
            /// </summary>
            public QTIntervalEventArgs(int id, int segment, QTIntervalAve qt)
            {
                ChID = id;
                SegmentID = segment;
                QTIntervals = new List<QTIntervalAve>() {qt};
            }

            public QTIntervalEventArgs(int id, int segment, List<QTIntervalAve> qtList)
            {
                ChID = id;
                SegmentID = segment;
                QTIntervals = qtList;
            }
        }

        #endregion Event Argument and Arg Delegate

        #region Export/Import
        /// <summary>
        /// Sets the same guid here and in Settings; the event handlers combine this field with a
        /// group ID to look up algorithm settings.
        /// </summary>
        public void SetExperimentGuid(Guid experimentGuid)
        {
            this.experimentGuid = experimentGuid;
            Settings.SetExperimentGuid(experimentGuid);
        }
        #endregion Export/Import

        /// <summary>
        /// When false, packets still complete and queued packets still run, but EvtAnalysisFinished
        /// is not raised.
        /// </summary>
        public bool SignalAnalysisFinished { get; set; }
    }

}
