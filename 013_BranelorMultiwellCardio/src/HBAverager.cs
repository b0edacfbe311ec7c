/*
 * Keeps one per-channel heartbeat averager for each added channel, feeds it raw data packets and
 * heartbeat time stamps, and republishes its averages as integer segments. AddAverager creates the
 * averager and its output segment description, Start arms it with pre and post intervals, DoWork
 * pushes raw data, and AddTimeStamps hands over the first time stamp of each channel. The
 * remaining time stamps are queued and released one at a time from OnAverageHBEvent whenever an
 * average completes. Settings changes come back through OnDetectorSettingsChanged and
 * OnSettingsReset, which update or restart running averagers. hbAveragers and
 * notYetProcessedTimeStamps are the shared state across these paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Branelor.CardioTools;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using GalmeNex;


namespace Branelor.Multiwell.Cardio
{
    public class HBAverager : Instrument<int>
    {
        /*Events*/
        public event EventHandler<HBAveragerEventArgs> EvtAverage;
        public event EventHandler EvtFinished;

        /*Private*/
        private readonly Dictionary<int, Branelor.CardioTools.HBAverager>        hbAveragers;
        /// <summary>
        /// Holds per-channel time stamps that wait until the averager has finished its current
        /// average; a channel's queue is only created once a call delivers more than one time
        /// stamp.
        /// </summary>
        private readonly Dictionary<int, Queue<long>>                       notYetProcessedTimeStamps;     /*Dictionary<chID, Queue<timestamp>>*/

        /*Public*/
        public HBAverager(int id, string name, bool asynchron) : base(id, name, asynchron)
        {
            this.Settings                   = new HBAveragerSettings();
            // Both settings events are wired here, so settings changes reach existing averagers
            // without any other call.
            this.Settings.EvtReset          += this.OnSettingsReset;
            this.Settings.EvtWellReset      += this.OnDetectorSettingsChanged;
            this.hbAveragers                = new Dictionary<int, Branelor.CardioTools.HBAverager>();
            this.notYetProcessedTimeStamps  = new Dictionary<int, Queue<long>>();
            // True means no packet is in progress; DoWork clears it while data is being handed to
            // the averagers.
            this.PacketIsFinished           = true;
        }


        public override void Initialize() { }


        public class HBAveragerEventArgs : EventArgs
        {
            public HBAveragerEventArgs(int chid, DataSegment<int> avg, DataSegment<int> std, int samples, long from, long to)
            {
                this.ChID       = chid;
                this.Average    = avg;
                this.StdDev     = std;
                this.Samples    = samples;
                this.From       = from;
                this.To         = to;
            }
            public int              ChID                { get; }
            public DataSegment<int> Average             { get; }
            public DataSegment<int> StdDev              { get; }
            public int              Samples             { get; }
            public long             From                { get; }
            public long             To                  { get; }
        }


        /// <summary>
        /// Records each packet's end time as CurrentTimeStamp and passes each channel's data to
        /// that channel's averager; channels with no averager are skipped.
        /// </summary>
        public override void DoWork(Dictionary<int, RawDataPacket<int>> packets)
        {
            this.PacketIsFinished = false;


            foreach (var packet in packets)
            {
                this.CurrentTimeStamp = packet.Value.To;

                if (!this.Settings.DistributedAnalysis)
                {
                    foreach (int chID in packet.Value.Data.Keys)
                    {
                        if (this.hbAveragers.ContainsKey(chID))
                            this.hbAveragers[chID].AddRawData(packet.Value.Data[chID]);
                    }
                }
                else
                {
                    // With DistributedAnalysis each channel is handled on its own task; inside the
                    // loop hbAveragers is only looked up, and each task writes to a different
                    // averager.
                    Parallel.ForEach(packet.Value.Data.Keys, (chID) =>
                    {
                        if (this.hbAveragers.ContainsKey(chID))
                            this.hbAveragers[chID].AddRawData(packet.Value.Data[chID]);
                    });
                }
            }

            this.PacketIsFinished = true;


            // EvtFinished is raised only when the passed dictionary is a FinishableDataPacket with
            // Last set.
            FinishableDataPacket<int> dataPacket = packets as FinishableDataPacket<int>;
            if (dataPacket != null && dataPacket.Last)
                this.EvtFinished?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// End time of the last packet processed; OnAverageHBEvent uses it to drop queued time
        /// stamps that are too old.
        /// </summary>
        public long CurrentTimeStamp            { get; private set; }
        public HBAveragerSettings Settings      { get; }
        public bool PacketIsFinished            { get; private set; }


        /// <summary>
        /// Reads the channel's Tick and ConversionFactor from the input stream, creates an averager
        /// with a buffer size of 100 and registers it. Adding the same channel twice makes
        /// Dictionary.Add throw.
        /// </summary>
        public void AddAverager(int chID)
        {
            InfoChannel channelInfo = this.Settings.InputAnalogStream.Entities.GetItem(chID);

            Branelor.CardioTools.HBAverager newHBAverager    = new Branelor.CardioTools.HBAverager(chID);
            newHBAverager.BufferSize                    = 100;
            newHBAverager.Tick                          = channelInfo.Tick;
            newHBAverager.ConversionFactor              = channelInfo.ConversionFactor;
            newHBAverager.EvtAverageHB                  += this.OnAverageHBEvent;
            this.hbAveragers.Add(chID, newHBAverager);

            // Well settings are created from the channel's group only if missing. The output
            // segment is described once per channel with the well's intervals, e.g. channel 7 gets
            // the label "Avg_7".
            WellIdentifier wellId   = this.Settings.AddIfMissing(channelInfo.GroupID, new HBAveragerAlgorithmSettings(channelInfo.GroupID, channelInfo.Tick, channelInfo.ConversionFactor));
            if (this.Settings.OutputSegmentStream.Entities.Contains(chID) == false)
            {
                InfoSegment resultSegmentInfo           = new InfoSegment();
                resultSegmentInfo.Label                 = "Avg_" + chID.ToString();
                resultSegmentInfo.ID                    = chID;
                resultSegmentInfo.GroupID               = channelInfo.GroupID;
                resultSegmentInfo.SourceChannels        = new Dictionary<int, InfoChannel>();
                resultSegmentInfo.SourceChannels.Add(chID, channelInfo);
                resultSegmentInfo.SegmentType           = enSegmentType.Event;
                resultSegmentInfo.PreInterval           = this.Settings.AlgorithmSettings[wellId].PreInterval;
                resultSegmentInfo.PostInterval          = this.Settings.AlgorithmSettings[wellId].PostInterval;
                this.Settings.OutputSegmentStream.Entities.Add(resultSegmentInfo);
            }
        }


        /// <summary>
        /// Unsubscribes before clearing so the discarded averagers no longer call back. Settings
        /// and output segment entities are cleared too, so AddAverager is needed again before any
        /// use.
        /// </summary>
        public void RemoveAllAveragers()
        {
            foreach (int hbID in this.hbAveragers.Keys)
            {
                this.hbAveragers[hbID].EvtAverageHB -= this.OnAverageHBEvent;
            }

            this.hbAveragers.Clear();
            this.notYetProcessedTimeStamps.Clear();
            this.Settings.ClearSettings();
            this.Settings.OutputSegmentStream.Entities.Clear();
        }


        public List<int> GetAveragerIDs()
        { 
            return hbAveragers.Keys.ToList();   
        }


        /// <summary>
        /// Unknown ids are ignored. The output segment intervals are set first, so OnAverageHBEvent
        /// shifts the published segment by the same pre-interval the averager uses.
        /// </summary>
        public void Start(int id, long preInterval, long postInterval)
        {
            if (this.hbAveragers.ContainsKey(id))
            {
                this.Settings.OutputSegmentStream.Entities.GetItem(id).PreInterval  = preInterval;
                this.Settings.OutputSegmentStream.Entities.GetItem(id).PostInterval = postInterval;
                this.hbAveragers[id].Start(preInterval, postInterval);
            }
        }


        /// <summary>
        /// Clears buffers, average state and start/stop time stamps of every averager and drops all
        /// queued time stamps; the averagers stay registered.
        /// </summary>
        public void Reset()
        {
            foreach (int id in this.hbAveragers.Keys)
            {
                this.hbAveragers[id].ResetBuffer();
                this.hbAveragers[id].Reset();
                this.hbAveragers[id].ResetStartStopTimeStamps();
            }
            this.notYetProcessedTimeStamps.Clear();
        }


        /// <summary>
        /// Throws KeyNotFoundException for a channel without an averager.
        /// </summary>
        public void Reset(int chID)
        {
            this.hbAveragers[chID].ResetBuffer();
            this.hbAveragers[chID].Reset();
            this.hbAveragers[chID].ResetStartStopTimeStamps();
            this.notYetProcessedTimeStamps.Remove(chID);
        }


        /// <summary>
        /// For example, [10, 20, 30] for a channel with an empty queue sends 10 straight to the
        /// averager and queues 20 and 30. If the queue already holds entries, 10 is appended behind
        /// them so the order is kept.
        /// </summary>
        public void AddTimeStamps(Dictionary<int, DataTimeStamp> timeStamps)
        {
            foreach (int id in timeStamps.Keys)
            {
                // Channels without an averager or without time stamps are skipped.
                if (this.hbAveragers.ContainsKey(id) && timeStamps[id].TimeStamps.Length > 0)
                {
                    List<long> tagsTimeStampsAllTags = timeStamps[id].GetTimeStampsForAllTags().ToList();

                    if (this.notYetProcessedTimeStamps.ContainsKey(id) && this.notYetProcessedTimeStamps[id].Count > 0)
                    {
                        this.notYetProcessedTimeStamps[id].Enqueue(tagsTimeStampsAllTags[0]);
                    }
                    else
                    {
                        this.hbAveragers[id].AddHBTimeStamp(tagsTimeStampsAllTags[0]);
                    }

                    if (tagsTimeStampsAllTags.Count > 1)
                    {
                        tagsTimeStampsAllTags.RemoveAt(0);
                        
                        // The queue is created on first use and extended afterwards.
                        if (this.notYetProcessedTimeStamps.ContainsKey(id))
                        {
                            foreach (long ts in tagsTimeStampsAllTags)
                            {
                                this.notYetProcessedTimeStamps[id].Enqueue(ts);
                            }
                        }
                        else
                        {
                            this.notYetProcessedTimeStamps.Add(id, new Queue<long>(tagsTimeStampsAllTags));
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Called by a per-channel averager when an average is ready. It publishes the mean and
        /// standard deviation, then feeds the next queued time stamp.
        /// </summary>
        private void OnAverageHBEvent(object sender, Branelor.CardioTools.HBAverager.AverageHBEventArgs e)
        {
            if (this.Settings.OutputSegmentStream.Entities.Contains(e.ChID))
            {
                long preInterval    = this.Settings.OutputSegmentStream.Entities.GetItem(e.ChID).PreInterval;
                long conversionFact = (sender as Branelor.CardioTools.HBAverager).ConversionFactor;

                // A factor of zero returns before anything is published and before queued time
                // stamps are released.
                if (conversionFact == 0)
                    return;

                Dictionary<int, int[]> averageSample = new Dictionary<int, int[]>();
                // Each value is divided by the conversion factor and cast to int, e.g. 2500 with
                // factor 10 gives 250.
                averageSample.Add(e.ChID, e.MeanHB.Select(x => (int)(x / conversionFact)).ToArray());

                // Starting the segment at minus preInterval puts sample index 0 at preInterval
                // before the beat.
                DataSegment<int> avgSample = new DataSegment<int>(e.ChID, -preInterval, false, averageSample);

                Dictionary<int, int[]> stdDevSample = new Dictionary<int, int[]>();
                stdDevSample.Add(e.ChID, e.StdDev.Select(x => (int)(x / conversionFact)).ToArray());

                DataSegment<int> stdSample = new DataSegment<int>(e.ChID, -preInterval, false, stdDevSample);

                this.EvtAverage?.Invoke(this, new HBAveragerEventArgs(e.ChID, avgSample, stdSample, e.Samples, e.From, e.To));

                if (this.notYetProcessedTimeStamps.ContainsKey(e.ChID) && this.notYetProcessedTimeStamps[e.ChID].Count > 0)
                {
                    long tmpTimeStamp = this.notYetProcessedTimeStamps[e.ChID].Dequeue();

                    bool timeStampValid = true;
                    // A stamp is discarded while stamp minus preInterval lies before
                    // CurrentTimeStamp minus BufferSize times 100000. With BufferSize 100, current
                    // 50,000,000 and preInterval 1,000,000, stamp 38,000,000 gives 37,000,000
                    // below 40,000,000 and is dropped, while 42,000,000 gives 41,000,000 and is
                    // kept. If every stamp is stale the queue ends empty and nothing is added.
                    while (tmpTimeStamp - preInterval < this.CurrentTimeStamp - (this.hbAveragers[e.ChID].BufferSize * 100000))
                    {
                        if (this.notYetProcessedTimeStamps[e.ChID].Count == 0)
                        {
                            timeStampValid = false;
                            break;
                        }
                        else
                            tmpTimeStamp = this.notYetProcessedTimeStamps[e.ChID].Dequeue();
                    }

                    if (timeStampValid)
                        this.hbAveragers[e.ChID].AddHBTimeStamp(tmpTimeStamp);
                }
            }
        }


        /// <summary>
        /// "All" applies the whole well via UpdateDetectorSettings; otherwise only the property
        /// named by LastChanged is applied to the channels of the well's recording electrodes.
        /// </summary>
        private void OnDetectorSettingsChanged(object sender, BaseInstrumentSettings<HBAveragerAlgorithmSettings>.WellResetEventArgs e)
        {
            if (this.Settings.Contains(e.Well))
            {
                if (e.LastChanged == "All")
                    this.UpdateDetectorSettings(e.Settings);
                else
                {
                    string lastChanged          = e.LastChanged;
                    PropertyInfo prop           = e.Settings.GetType().GetProperty(lastChanged);

                    foreach (InfoElectrode re in this.Settings.Plate.Wells[e.Settings.ID].RecordingElectrodes)
                    {
                        int chID                = re.ChannelID;
                        if (this.hbAveragers.ContainsKey(chID))
                        {
                            // Interval changes are copied to the output segments, and running
                            // averagers are restarted with Stop, Reset and Start so the new window
                            // takes effect.
                            if (lastChanged == "PreInterval" || lastChanged == "PostInterval")
                            {
                                if (this.Settings.OutputSegmentStream.Entities.Contains(chID))
                                {
                                    this.Settings.OutputSegmentStream.Entities.GetItem(chID).PreInterval    = this.Settings.AlgorithmSettings[e.Well].PreInterval;
                                    this.Settings.OutputSegmentStream.Entities.GetItem(chID).PostInterval   = this.Settings.AlgorithmSettings[e.Well].PostInterval;
                                    if (this.hbAveragers.ContainsKey(chID) && this.hbAveragers[chID].Running)
                                    {
                                        this.hbAveragers[chID].Stop();
                                        this.hbAveragers[chID].Reset();
                                        this.hbAveragers[chID].Start(this.Settings.AlgorithmSettings[e.Well].PreInterval, this.Settings.AlgorithmSettings[e.Well].PostInterval);
                                    }
                                }
                            }
                            else
                            {
                                // Other properties are copied by reflection to the averager
                                // property of the same name; if either side lacks it an
                                // ArgumentException is thrown.
                                PropertyInfo prop2 = this.hbAveragers[chID].GetType().GetProperty(lastChanged);
                                if (prop2 != null && prop != null)
                                    prop2.SetValue(this.hbAveragers[chID], prop.GetValue(e.Settings));
                                else
                                {
                                    throw new ArgumentException("Property " + lastChanged + " does not exist for the HBAverager with ID " + chID);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Reapplies the settings of every well to its channels.
        /// </summary>
        private void OnSettingsReset(object sender, BaseInstrumentSettings<HBAveragerAlgorithmSettings>.ResetEventArgs e)
        {
            foreach (KeyValuePair<Branelor.Multiwell.Utilities.WellIdentifier, HBAveragerAlgorithmSettings> item in this.Settings.AlgorithmSettings.Get())
                this.UpdateDetectorSettings(item.Value);                
        }


        /// <summary>
        /// Matches input channels to the well by GroupID. Running averagers are restarted with Stop
        /// and Start without Reset, and the output segment intervals are not touched here.
        /// </summary>
        private void UpdateDetectorSettings(HBAveragerAlgorithmSettings settings)
        {
            foreach (InfoChannel info in this.Settings.InputAnalogStream.Entities.GetItems().Values)
            {
                if (info.GroupID == settings.ID)
                {
                    if (this.hbAveragers.ContainsKey(info.ID))
                    {
                        this.hbAveragers[info.ID].Tick              = settings.Tick;
                        this.hbAveragers[info.ID].ConversionFactor  = settings.ConversionFactor;
                        if (this.hbAveragers[info.ID].Running)
                        {
                            this.hbAveragers[info.ID].Stop();
                            this.hbAveragers[info.ID].Start(settings.PreInterval, settings.PostInterval);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only forwards the experiment id to the settings.
        /// </summary>
        public void SetExperimentGuid(Guid experimentGuid)
        {
            Settings.SetExperimentGuid(experimentGuid);
        }
    }
}
