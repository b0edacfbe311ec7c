/*
 * Holds one segment's neuronal results: per-channel result objects, the network bursts found in
 * the segment, and the gaps between consecutive bursts. Bursts arrive singly through
 * AddNetworkBurst or as a whole list through SetNetworkBursts. Each addition computes the gap from
 * the previous burst's end and stores both under syncLock, then raises events outside the lock and
 * signals a parameter change. Channels are subscribed to the shared Aggregator on connect and
 * unsubscribed on disconnect or Clear. Read and Write move the segment, its bursts and its
 * channels to and from versioned XML, and Read empties the existing state before filling it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using Branelor.NeuroTools;

namespace Branelor.Multiwell.Results
{
    public class ResultsSegmentNeuro : ResultsSegment
    {
        /// <summary>
        /// Guards networkBursts, interNetworkBurstIntervals, and the Channels collection during
        /// Clear, Read and Write.
        /// </summary>
        private object syncLock = new object();

        /// <summary>
        /// Written as the Version attribute; Read treats versions below 2 as lacking a segment
        /// trigger time.
        /// </summary>
        private const int writeVersion = 2;
        private const string name = "ResultsSegmentNeuro";

        private List<NetworkBurst> networkBursts;
        /// <summary>
        /// AddNetworkBurst and SetNetworkBursts skip negative gaps, but ReadNetworkBursts keeps
        /// them, so this list need not line up by index with networkBursts.
        /// </summary>
        private List<long> interNetworkBurstIntervals;

        /// <summary>
        /// Builds a new list on every call by looking up each index of the parent well's selection
        /// in Channels. A missing key or a channel of another type throws.
        /// </summary>
        internal List<ResultsChannelNeuro> SelectedChannels
        {
            get
            {
                List<ResultsChannelNeuro> results = new List<ResultsChannelNeuro>();
                foreach (int index in ParentWell.SelectedChannelsIndex)
                {
                    results.Add((ResultsChannelNeuro)Channels[index]);
                }

                return results;
            }
        }

        public event EventHandler<NetworkBurstEventArgs> EvtNewNetworkBurst;
        public event EventHandler<InterNetworkBurstIntervalEventArgs> EvtNewInterNetworkBurstInterval;

        internal ResultsSegmentNeuro(int id, int exponent, long triggerTime, TimeRange timeRange, ResultsWell parent)
            : base(id, exponent, triggerTime, timeRange, parent)
        {
            this.networkBursts = new List<NetworkBurst>();
            this.interNetworkBurstIntervals = new List<long>();
        }

        /// <summary>
        /// Subscribes the aggregator to the channel's burst, interval and timestamp events, then
        /// seeds it with the channel's current totals so data recorded before subscribing is
        /// counted.
        /// </summary>
        protected override void ConnectChannel(int chID)
        {
            ResultsChannelNeuro resultsChannelNeuro = (ResultsChannelNeuro)Channels[chID];

            resultsChannelNeuro.EvtNewBurst += Aggregator.OnNewSpikeBurst;
            resultsChannelNeuro.EvtNewInterBurstInterval += Aggregator.OnNewInterBurstInterval;
            resultsChannelNeuro.EvtNewTimeStamps += Aggregator.OnNewSpikeTimeStamps;

            // The count is taken once and used for both the spike count and the spike rate over
            // this segment's duration.
            int totalSpikeCount = resultsChannelNeuro.GetSpikeTimeStamps().Count;

            Aggregator.SetSpikeCount(resultsChannelNeuro.ID, totalSpikeCount);
            Aggregator.SetSpikeBursts(resultsChannelNeuro.ID, resultsChannelNeuro.GetBursts());
            Aggregator.SetInterburstIntervals(resultsChannelNeuro.ID, resultsChannelNeuro.GetInterBurstsIntervals());
            Aggregator.SetSpikeRate(resultsChannelNeuro.ID, totalSpikeCount, TimeRange.Duration);
        }

        /// <summary>
        /// Removes the same three handlers, then drops the channel's entry from the aggregator by
        /// an address built from dose, well, segment and channel IDs.
        /// </summary>
        protected override void DisconnectChannel(int chID)
        {
            ResultsChannelNeuro resultsChannelNeuro = (ResultsChannelNeuro)Channels[chID];

            resultsChannelNeuro.EvtNewBurst -= Aggregator.OnNewSpikeBurst;
            resultsChannelNeuro.EvtNewInterBurstInterval -= Aggregator.OnNewInterBurstInterval;
            resultsChannelNeuro.EvtNewTimeStamps -= Aggregator.OnNewSpikeTimeStamps;

            Aggregator.Remove(new ChannelResultAddress(ParentWell.ParentDose.Dose, ParentWell.ID, ID, chID));
        }

        /// <summary>
        /// Replaces this segment's bursts and intervals with the source's entries. A source of
        /// another segment type leaves both lists untouched.
        /// </summary>
        protected override void CopyInternal(ResultsSegment source)
        {
            ResultsSegmentNeuro segmentNeuroSource = source as ResultsSegmentNeuro;
            if (segmentNeuroSource != null)
            {
                networkBursts.Clear();
                interNetworkBurstIntervals.Clear();

                networkBursts.AddRange(segmentNeuroSource.networkBursts);
                interNetworkBurstIntervals.AddRange(segmentNeuroSource.interNetworkBurstIntervals);
            }
        }

        /// <summary>
        /// A channel ID that is already present is ignored, so repeated calls add and subscribe it
        /// only once.
        /// </summary>
        internal override void AddChannel(int chID)
        {
            if (!Channels.ContainsKey(chID))
            {
                Channels.Add(chID, new ResultsChannelNeuro(this, chID, signalExponent));
                Channels[chID].EvtResultsChanged += OnChannelResultChanged;
            }
        }

        /// <summary>
        /// Under the lock, each channel's handlers are detached and the channel is cleared before
        /// the collections are emptied. The aggregator reset and the reset signal run after the
        /// lock is released.
        /// </summary>
        internal override void Clear()
        {
            lock (syncLock)
            {
                foreach (ResultsChannelNeuro resultsChannelMea in Channels.Values)
                {
                    resultsChannelMea.EvtResultsChanged -= OnChannelResultChanged;

                    resultsChannelMea.EvtNewBurst -= Aggregator.OnNewSpikeBurst;
                    resultsChannelMea.EvtNewInterBurstInterval -= Aggregator.OnNewInterBurstInterval;
                    resultsChannelMea.EvtNewTimeStamps -= Aggregator.OnNewSpikeTimeStamps;

                    resultsChannelMea.Clear();
                }

                Channels.Clear();
                networkBursts.Clear();
                interNetworkBurstIntervals.Clear();
            }

            Aggregator.Clear();
            SignalResultsReset();
        }

        /// <summary>
        /// The gap is the new start minus the previous end; for example, a previous Timestamp of
        /// 1000 with Duration 200 and a new Timestamp of 1500 give 300. An overlapping start of
        /// 1100 gives -100, which is neither stored nor announced. The value -1 stands for no gap
        /// when this is the first burst or the caller passes ignoreInterNetworkBurstInterval.
        /// </summary>
        internal void AddNetworkBurst(NetworkBurst networkBurst, bool ignoreInterNetworkBurstInterval)
        {
            long interNetworkBurstInterval = -1;
            lock (syncLock)
            {
                if (!ignoreInterNetworkBurstInterval && networkBursts.Count > 0)
                {
                    NetworkBurst lastNetworkBurst = networkBursts.Last();
                    interNetworkBurstInterval = (networkBurst.Timestamp - (lastNetworkBurst.Timestamp + lastNetworkBurst.Duration));
                }

                networkBursts.Add(networkBurst);
                if (interNetworkBurstInterval >= 0)
                {
                    interNetworkBurstIntervals.Add(interNetworkBurstInterval);
                }
            }

            // Events are raised outside the lock. The spike total is summed over every channel in
            // this segment, not only the selected ones.
            EvtNewNetworkBurst?.Invoke(this, new NetworkBurstEventArgs(GetResultAddress(), networkBurst, GetTotalWellSpikeCount()));
            if (interNetworkBurstInterval >= 0)
            {
                EvtNewInterNetworkBurstInterval?.Invoke(this, new InterNetworkBurstIntervalEventArgs(GetResultAddress(), interNetworkBurstInterval));
            }

            // Raised once per added burst.
            SignalParameterChanged(enResultsInput.NetworkBurst);
        }

        /// <summary>
        /// Counts the spike timestamps of each channel in Channels and sums them. Every channel
        /// must be a ResultsChannelNeuro or the cast throws.
        /// </summary>
        public int GetTotalWellSpikeCount()
        {
            return Channels.Values.Sum(x => ((ResultsChannelNeuro)x).GetSpikeTimeStamps().Count);
        }

        /// <summary>
        /// Empties both lists, then re-adds each burst with the same gap rule as AddNetworkBurst,
        /// without the option to skip the gap. Events are raised per burst, and
        /// SignalParameterChanged is called once at the end, even for an empty input list.
        /// </summary>
        internal void SetNetworkBursts(List<NetworkBurst> newNetworkBursts)
        {
            lock (syncLock)
            {
                networkBursts.Clear();
                interNetworkBurstIntervals.Clear();
            }

            foreach (var networkBurst in newNetworkBursts)
            {
                long interNetworkBurstInterval = -1;
                lock (syncLock)
                {
                    if (networkBursts.Count > 0)
                    {
                        NetworkBurst lastNetworkBurst = networkBursts.Last();
                        interNetworkBurstInterval = (networkBurst.Timestamp - (lastNetworkBurst.Timestamp + lastNetworkBurst.Duration));
                    }

                    networkBursts.Add(networkBurst);
                    if (interNetworkBurstInterval >= 0)
                    {
                        interNetworkBurstIntervals.Add(interNetworkBurstInterval);
                    }
                }

                EvtNewNetworkBurst?.Invoke(this, new NetworkBurstEventArgs(GetResultAddress(), networkBurst, GetTotalWellSpikeCount()));
                if (interNetworkBurstInterval >= 0)
                {
                    EvtNewInterNetworkBurstInterval?.Invoke(this, new InterNetworkBurstIntervalEventArgs(GetResultAddress(), interNetworkBurstInterval));
                }
            }

            SignalParameterChanged(enResultsInput.NetworkBurst);
        }

        /// <summary>
        /// Returns the internal list itself, so the caller sees later additions and clears. The
        /// lock covers only reading the reference.
        /// </summary>
        public List<NetworkBurst> GetNetworkBursts()
        {
            lock (syncLock)
            {
                return networkBursts;
            }
        }

        /// <summary>
        /// Scans backwards for the last burst that ends before from and returns every burst after
        /// it as a new list. For bursts ending at 100, 300 and 500 with from = 350, index 1 ends at
        /// 300 &lt; 350, so only the third burst is returned. A burst ending exactly at from is
        /// kept. If none ends earlier, all bursts are returned. The scan assumes bursts are stored
        /// in time order.
        /// </summary>
        public List<NetworkBurst> GetNetworkBursts(long from)
        {
            List<NetworkBurst> rangedNetworkBursts= new List<NetworkBurst>();

            lock (syncLock)
            {
                if (networkBursts.Count > 0)
                {
                    int fromIndex = 0;
                    for (int i = networkBursts.Count - 1; i >= 0; i--)
                    {
                        if (networkBursts[i].Timestamp + networkBursts[i].Duration < from)
                        {
                            fromIndex = i + 1;
                            break;
                        }
                    }

                    if (fromIndex < networkBursts.Count)
                    {
                        rangedNetworkBursts = networkBursts.GetRange(fromIndex, networkBursts.Count - fromIndex);
                    }
                }
            }

            return rangedNetworkBursts;
        }

        /// <summary>
        /// Returns the internal list itself rather than a copy, as GetNetworkBursts does.
        /// </summary>
        public List<long> GetInterNetworkBurstIntervals()
        {
            lock (syncLock)
            {
                return interNetworkBurstIntervals;
            }
        }

        private void OnChannelResultChanged(object sender, ResultsChangedEventArgs e)
        {
            SignalChannelResultsChanged(e);
        }

        /// <summary>
        /// Expects the next element to be the ResultsSegmentNeuro start tag and otherwise throws.
        /// It then clears all state and dispatches on child elements by name until the matching end
        /// tag. Elements are handled in any order, and empty elements are skipped. Returns the
        /// union of the inputs reported by the channels that were read.
        /// </summary>
        public override HashSet<enResultsInput> Read(XmlReader reader)
        {
            HashSet<enResultsInput> updatedInputs = new HashSet<enResultsInput>();
            lock (syncLock)
            {
                reader.Read();//<ResultsSegmentNeuro>
                reader.IsStartElement();

                int readVersion = -1;
                if (name == reader.Name)
                {
                    readVersion = int.Parse(reader.GetAttribute("Version"));
                }
                else
                {
                    throw new System.FieldAccessException("Cannot read Segment results from results file.");
                }

                // Clear takes syncLock again. C# locks are reentrant on the same thread, so this
                // does not block. Clear also resets the aggregator and signals a results reset.
                Clear();

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    {
                        break;
                    }

                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("ID" == reader.Name)
                        {
                            ID = int.Parse(reader.ReadString());
                            // Keeps the aggregator's address in step with the ID read from the
                            // file.
                            Aggregator.Address.SegmentID = ID;
                        }
                        else if ("TriggerTime" == reader.Name)
                            TriggerTime = long.Parse(reader.ReadString());
                        else if ("TimeRange" == reader.Name)
                        {
                            // For files with Version below 2, TriggerTime is then overwritten with
                            // the range start, even if a TriggerTime element was read earlier.
                            ReadTimeRange(reader);

                            //segment time range was added in v2.2
                            if (readVersion < 2)
                                TriggerTime = TimeRange.From;
                        }
                        else if ("Channels" == reader.Name)
                        {
                            HashSet<enResultsInput> temp = ReadResultChannels(reader);
                            updatedInputs.UnionWith(temp);
                        }
                        else if ("NetworkBursts" == reader.Name)
                            ReadNetworkBursts(reader);
                    }
                }
            }
            return updatedInputs;
        }

        /// <summary>
        /// Writes the segment with the Version attribute, then ID, trigger time, time range, bursts
        /// and channels. Read matches elements by name, so this order is not required when reading
        /// back.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            lock (syncLock)
            {
                writer.WriteStartElement(name);
                writer.WriteAttributeString("Version", writeVersion.ToString());
                writer.WriteElementString("ID", this.ID.ToString());
                writer.WriteElementString("TriggerTime", this.TriggerTime.ToString());
                writer.WriteStartElement("TimeRange");
                writer.WriteElementString("From", this.TimeRange.From.ToString());
                writer.WriteElementString("To", this.TimeRange.To.ToString());
                writer.WriteEndElement();

                // NetworkBursts
                writer.WriteStartElement("NetworkBursts");
                // ReadNetworkBursts relies on this Count to know how many bursts follow.
                writer.WriteAttributeString("Count", networkBursts.Count.ToString());

                foreach (NetworkBurst networkBurst in networkBursts)
                {
                    networkBurst.Write(writer);
                }
                writer.WriteEndElement();

                //Channels
                writer.WriteStartElement("Channels");
                // ReadResultChannels relies on this Count to know how many channels to read.
                writer.WriteAttributeString("Count", Channels.Count.ToString());
                foreach (KeyValuePair<int, ResultsChannel> channel in Channels)
                {
                    channel.Value.Write(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndElement(); //ResultsSegmentNeuro
            }
        }

        /// <summary>
        /// Creates Count channels with a placeholder ID of -1. Each channel is keyed by the ID it
        /// holds after its own Read, and Dictionary.Add throws on a duplicate ID. Only
        /// results-changed forwarding is attached here, not the aggregator handlers.
        /// </summary>
        internal HashSet<enResultsInput> ReadResultChannels(XmlReader reader)
        {
            HashSet<enResultsInput> updatedInputs = new HashSet<enResultsInput>();
            int channelCount = int.Parse(reader.GetAttribute("Count"));
            for (int i = 0; i < channelCount; i++)
            {
                ResultsChannelNeuro currentChannel = new ResultsChannelNeuro(this, -1, signalExponent);
                currentChannel.EvtResultsChanged += OnChannelResultChanged;

                HashSet<enResultsInput> temp = currentChannel.Read(reader);
                updatedInputs.UnionWith(temp);
                Channels.Add(currentChannel.ID, currentChannel);
            }

            return updatedInputs;
        }

        /// <summary>
        /// Each burst after the first adds a gap to the previous burst's end, negative ones
        /// included, and no events are raised. The method appends to the existing lists, which Read
        /// has already cleared.
        /// </summary>
        internal void ReadNetworkBursts(XmlReader reader)
        {
            int count = int.Parse(reader.GetAttribute("Count"));
            for (int i = 0; i < count; i++)
            {
                NetworkBurst networkBurst = new NetworkBurst();
                networkBurst.Read(reader);

                if (i > 0)
                {
                    NetworkBurst lastNetworkBurst = networkBursts.Last();
                    interNetworkBurstIntervals.Add(networkBurst.Timestamp - (lastNetworkBurst.Timestamp + lastNetworkBurst.Duration));
                }

                networkBursts.Add(networkBurst);
            }
        }

        #region EventArgs

        /// <summary>
        /// Carries the segment address, the new burst, and the segment's spike total at the moment
        /// it was raised.
        /// </summary>
        public class NetworkBurstEventArgs : NewResultEventArgs
        {
            public NetworkBurst NetworkBurst { get; }
            public int TotalWellSpikeCount { get; }

            public NetworkBurstEventArgs(SegmentResultAddress address, NetworkBurst networkBurst, int totalWellSpikeCount) : 
                base(address)
            {
                NetworkBurst = networkBurst;
                TotalWellSpikeCount = totalWellSpikeCount;
            }
        }

        /// <summary>
        /// Raised only for gaps of zero or more.
        /// </summary>
        public class InterNetworkBurstIntervalEventArgs : NewResultEventArgs
        {
            public long Interval { get; }

            public InterNetworkBurstIntervalEventArgs(SegmentResultAddress address, long interval) :
                base(address)
            {
                Interval = interval;
            }
        }

        #endregion
    }
}
