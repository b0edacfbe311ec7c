/*
 * Passes multi-well channel data through per-channel time segment filters and re-emits the kept
 * samples as packets. Settings events push each well's tick and segment range into the filter of
 * every channel in that well. AddSegmentFilter and RemoveSegmentFilter keep the filters, the well
 * settings and the output channel list in step. DoWork filters each well's channels, CreatePackets
 * regroups the pieces into time-aligned packets, and EvtDataPacket delivers them with an end flag.
 * SetExperimentGuid belongs before any removal, because well settings are removed by an identifier
 * built from that GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.DataStream;
using Branelor.InstrumentBase;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.RawData
{
    public class TimeSegmentSelector : Instrument<int>
    {
        public TimeSegmentFilterSettings Settings { get; }

        public event EventHandler<TimeSegmentFilterEventArgs> EvtDataPacket;

        /// <summary>
        /// Used to build the WellIdentifier when a well's settings are removed. Stays Guid.Empty
        /// until SetExperimentGuid is called.
        /// </summary>
        private Guid experimentGuid = Guid.Empty;
        
        /// <summary>
        /// Filters keyed by channel ID. Only channels present here are filtered, and CreatePackets
        /// reads their Tick to compute chunk end times.
        /// </summary>
        private Dictionary<int, TimeSegmentFilterAlgorithm> segmentFilters = new Dictionary<int, TimeSegmentFilterAlgorithm>();

        public TimeSegmentSelector(int id, string name, bool asynchron) : base(id, name, asynchron)
        {
            Settings = new TimeSegmentFilterSettings();

            // Full resets re-apply every well's settings, while per-well resets update only what
            // changed for that well.
            Settings.EvtReset += OnSettingsReset;
            Settings.EvtWellReset += OnDetectorSettingsChanged;
        }

        public override void DoWork(Dictionary<int, RawDataPacket<int>> packet)
        {
            foreach (KeyValuePair<int, RawDataPacket<int>> wellPacket in packet)
            {
                Dictionary<int, List<DataChunk<int>>> chunks = new Dictionary<int, List<DataChunk<int>>>();
                foreach (int chID in wellPacket.Value.Data.Keys)
                {
                    // Channels without a filter are dropped from the output, as are channels whose
                    // chunk lies wholly outside the segments.
                    if (segmentFilters.ContainsKey(chID))
                    {
                        List<DataChunk<int>> filteredChunk = segmentFilters[chID].FilterDataChunk(wellPacket.Value.Data[chID]);
                        if (filteredChunk.Count > 0)
                        {
                            chunks.Add(chID, filteredChunk);
                        }
                    }
                }

                List<RawDataPacket<int>> packets = CreatePackets(chunks);

                // With nothing inside the segments, an empty packet still carries the end flag.
                if (packets.Count == 0 && packet is FinishableDataPacket<int> finishedInput && finishedInput.Last)
                {
                    RawDataPacket<int> emptyPacket = new RawDataPacket<int>(wellPacket.Value.From, wellPacket.Value.To, new Dictionary<int, DataChunk<int>>());
                    EvtDataPacket?.Invoke(this, new TimeSegmentFilterEventArgs(emptyPacket, true));
                }

                foreach (RawDataPacket<int> channelPacket in packets)
                {
                    bool last = false;
                    // Only the final packet of a well can carry the end flag.
                    if (channelPacket == packets.Last())
                    {
                        if (packet is FinishableDataPacket<int> finishablePacket)
                            last = finishablePacket.Last;
                        // The flag is also set once every filter's segment range, across all
                        // wells, ends at or before this packet's end, since later samples would
                        // lie past every range.
                        last |= segmentFilters.All(x => x.Value.SegmentedTimeRange.To <= channelPacket.To);
                    }

                    EvtDataPacket?.Invoke(this, new TimeSegmentFilterEventArgs(channelPacket, last));
                }
            }
        }

        public override void Initialize()
        {
        }

        public void AddSegmentFilter(int chID)
        {
            // Unknown channel IDs are ignored, and adding a channel twice makes Dictionary.Add
            // throw.
            InfoChannel info = Settings.InputAnalogStream.Entities.GetItem(chID);
            if (info != null)
            {
                TimeSegmentFilterAlgorithm detector = new TimeSegmentFilterAlgorithm(chID)
                {
                    Tick = info.Tick
                };

                segmentFilters.Add(chID, detector);

                // The well's settings are created from the channel's group and tick only if
                // absent, then applied to the new filter. A well's later channels therefore take
                // its current segment range.
                WellIdentifier well = Settings.AddIfMissing(info.GroupID, new TimeSegmentFilterAlgorithmSettings(info.GroupID, info.Tick));

                UpdateDetectorSettings(chID, Settings.AlgorithmSettings[well]);

                // Mirrors the input channel into the output stream, copying its info only once.
                if (!Settings.OutputAnalogStream.Entities.Contains(chID))
                {
                    InfoChannel newInfo = new InfoChannel();
                    newInfo.Copy(info);
                    Settings.OutputAnalogStream.Entities.Add(newInfo);
                }
            }
        }

        public void RemoveSegmentFilter(int chID)
        {
            if (segmentFilters.ContainsKey(chID))
            {
                segmentFilters.Remove(chID);

                int group = Settings.InputAnalogStream.Entities.GetItem(chID).GroupID;
                // The well's settings are dropped only when no other filtered input channel shares
                // the group.
                bool found = false;
                foreach (InfoChannel info in Settings.InputAnalogStream.Entities.GetItems().Values)
                {
                    if (segmentFilters.ContainsKey(info.ID) && info.GroupID == group)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    WellIdentifier well = new WellIdentifier(experimentGuid, group);
                    Settings.Remove(well);
                }

                if (Settings.OutputAnalogStream.Entities.Contains(chID))
                {
                    Settings.OutputAnalogStream.Entities.Remove(Settings.OutputAnalogStream.Entities.GetItem(chID));
                }
            }
        }

        public void RemoveAllSegmentFilters()
        {
            segmentFilters.Clear();

            Settings.ClearSettings();

            Settings.OutputAnalogStream.Entities.Clear();
        }

        private void OnDetectorSettingsChanged(object sender, TimeSegmentFilterSettings.WellResetEventArgs e)
        {
            if (Settings.Contains(e.Well))
            {
                // With "All", both tick and range go to every filtered channel of the group.
                // Otherwise the plate well's recording electrodes are walked: "Tick" updates only
                // the tick, and any other value updates only the segment range.
                if (e.LastChanged == "All")
                {
                    UpdateDetectorSettings(e.Settings);
                }
                else
                {
                    var lastChanged = e.LastChanged;
                    foreach (InfoElectrode electrodeInfo in Settings.Plate.Wells[e.Settings.ID].RecordingElectrodes)
                    {
                        int chID = electrodeInfo.ChannelID;
                        if (segmentFilters.ContainsKey(chID))
                        {
                            if (lastChanged == "Tick")
                                segmentFilters[chID].Tick = e.Settings.Tick;
                            else
                                segmentFilters[chID].SegmentedTimeRange = e.Settings.SegmentedTimeRange;
                        }
                    }
                }
            }
        }

        private void UpdateDetectorSettings(TimeSegmentFilterAlgorithmSettings settings)
        {
            // Channels belong to the well when their GroupID equals the settings' ID.
            foreach (InfoChannel info in Settings.InputAnalogStream.Entities.GetItems().Values)
            {
                if (info.GroupID == settings.ID)
                {
                    UpdateDetectorSettings(info.ID, settings);
                }
            }
        }

        private void UpdateDetectorSettings(int chID, TimeSegmentFilterAlgorithmSettings settings)
        {
            // Channels without a filter are skipped.
            if (segmentFilters.ContainsKey(chID))
            {
                segmentFilters[chID].Tick = settings.Tick;
                segmentFilters[chID].SegmentedTimeRange = settings.SegmentedTimeRange;
            }
        }

        public List<int> GetDetectorIDs()
        {
            return segmentFilters.Keys.ToList();
        }

        private void OnSettingsReset(object sender, TimeSegmentFilterSettings.ResetEventArgs e)
        {
            foreach (var a in Settings.AlgorithmSettings.Get())
            {
                UpdateDetectorSettings(a.Value);
            }
        }

        /// <summary>
        /// Regroups per-channel piece lists into packets whose channels share a time window.
        /// Example with tick 10: channel 1 holds 0–100 and 300–400, and channel 2 holds 50–350. The
        /// cut falls at 300. Channel 1's first piece goes whole, and channel 2 splits after
        /// (300-50)/10 = 25 samples into 50–300 and 300–350. That packet spans 0 to 300, and the
        /// next round packs 300–400 together.
        /// </summary>
        private List<RawDataPacket<int>> CreatePackets(Dictionary<int, List<DataChunk<int>>> chunks)
        {
            List<RawDataPacket<int>> packets = new List<RawDataPacket<int>>();

            while (chunks.Count > 0)
            {
                // Once every channel has one piece left, they all go into one final packet
                // spanning the earliest start to the latest end.
                if (chunks.Values.All(x => x.Count == 1))
                {
                    Dictionary<int, DataChunk<int>> currentChunks = chunks.ToDictionary(x => x.Key, x => x.Value[0]);

                    long currentFrom = currentChunks.Min(x => x.Value.TimeStamp);
                    long currentTo = currentChunks.Max(x => x.Value.TimeStamp + x.Value.Data.Length * segmentFilters[x.Value.ID].Tick);
                    // create DataPacket
                    RawDataPacket<int> packet = new RawDataPacket<int>(currentFrom, currentTo, currentChunks);
                    packets.Add(packet);
                    // exit loop
                    return packets;
                }

                // Otherwise the cut point is the earliest start among the second pieces, and this
                // round's packet takes what lies before it.
                long minTimeStamp = chunks.Values.Where(x => x.Count > 1).Select(x => x[1]).Min(x => x.TimeStamp);

                Dictionary<int, DataChunk<int>> returnChunks = new Dictionary<int, DataChunk<int>>();

                // choose all datachunks with endtime smaller than minimum second timestamp and remove it from dictionary
                foreach (KeyValuePair<int, List<DataChunk<int>>> chunk in chunks.ToList())
                {
                    DataChunk<int> firstInList = chunk.Value[0];
                    // First pieces that start at or after the cut point wait for a later round.
                    if (firstInList.TimeStamp < minTimeStamp)
                    {
                        // datachunk ends before minimum start of all datachunks
                        if (firstInList.TimeStamp + firstInList.Data.Length * segmentFilters[chunk.Key].Tick <= minTimeStamp)
                        {
                            returnChunks.Add(chunk.Key, firstInList);
                            chunks[chunk.Key].RemoveAt(0);
                            if (chunks[chunk.Key].Count == 0)
                            {
                                chunks.Remove(chunk.Key);
                            }
                        }
                        else
                        {
                            // The tick is looked up by dictionary key here, while the end-time
                            // sums read it by the chunk's own ID.
                            int numSamplesBefore = (int) ((minTimeStamp - firstInList.TimeStamp) / segmentFilters[chunk.Key].Tick);

                            int[] dataBefore = new int[numSamplesBefore];
                            Array.Copy(firstInList.Data, 0, dataBefore, 0, numSamplesBefore);
                            // The front part never carries the end flag. The remainder keeps the
                            // original Last and replaces the head of the list.
                            DataChunk<int> before = new DataChunk<int>(firstInList.ID, firstInList.TimeStamp, false, dataBefore);
                            returnChunks.Add(chunk.Key, before);

                            int[] dataAfter = new int[firstInList.Data.Length - numSamplesBefore];
                            Array.Copy(firstInList.Data, numSamplesBefore, dataAfter, 0, firstInList.Data.Length - numSamplesBefore);
                            DataChunk<int> after = new DataChunk<int>(firstInList.ID, firstInList.TimeStamp + numSamplesBefore * segmentFilters[chunk.Key].Tick,
                                firstInList.Last, dataAfter);
                            chunks[chunk.Key][0] = after;
                        }
                    }
                }

                long from = returnChunks.Min(x => x.Value.TimeStamp);
                long to = returnChunks.Max(x => x.Value.TimeStamp + x.Value.Data.Length * segmentFilters[x.Value.ID].Tick);
                RawDataPacket<int> channelPacket = new RawDataPacket<int>(from, to, returnChunks);
                packets.Add(channelPacket);
            }
            return packets;
        }

        public void SetExperimentGuid(Guid experimentGuid)
        {
            this.experimentGuid = experimentGuid;
            Settings.SetExperimentGuid(experimentGuid);
        }

        public class TimeSegmentFilterEventArgs : EventArgs
        {
            public FinishableDataPacket<int> DataPacket { get; }

            public TimeSegmentFilterEventArgs(RawDataPacket<int> dataPacket, bool last = false)
            {
                // Wraps the packet under key 0 in a new FinishableDataPacket, so receivers read
                // the end flag from it.
                DataPacket = new FinishableDataPacket<int>();
                DataPacket.Add(0, dataPacket);
                DataPacket.Last = last;
            }
        }
    }
}
