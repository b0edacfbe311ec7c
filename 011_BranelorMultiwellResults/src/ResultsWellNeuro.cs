using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using Branelor.NeuroTools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.Results
{
    using System.Xml;

    /// <summary>
    /// Results of a single well (dose)
    /// </summary>
    public class ResultsWellNeuro : ResultsWell
    {
        #region members

        /// <summary>
        /// Current version used for save. 
        /// </summary>
        private const int writeVersion = 6;

        /// <summary>
        /// general name of ResultsWell for save. Also used to identify component in save file.
        /// </summary>
        private const string name = @"ResultsWellNeuro";

        /// <summary>
        /// synchronisation for thread save access.
        /// </summary>
        private System.Object syncLock = new System.Object();

        /// <summary>
        /// Sorted list of used peristimulus time histograms.
        /// </summary>
        private Dictionary<Int32, PSTH> psths;


        #endregion

        #region construction

        /// <summary>
        /// Create a new ResultsWell for a specific well with specific results.
        /// </summary>
        /// <param name="id">Identifies the well</param>
        /// <param name="exponent">Exponent for the correct unit for the voltage signal of this well.</param>
        /// <param name="parent">Dose results this well belongs to.</param>
        internal ResultsWellNeuro(WellIdentifier id, int exponent, ResultsDose parent)
            : base(id, parent)
        {
            signalExponent = exponent;
            psths = new Dictionary<Int32, PSTH>();
        }

        #endregion

        #region methods
        /// <summary>
        /// Create a default segment (0) and add it to the well.
        /// </summary>
        public override void AddDefaultSegment()
        {
            lock (syncLock)
            {
                // A call on a well that already has its default segment does nothing, so the
                // method can safely be called again, as Read and ReadPreV5 do.
                if (HasDefaultSegment && Segments.ContainsKey(ResultsSegment.DefaultSegmentID))
                {
                    // already specified
                    return;
                }
                // A default segment cannot be added next to explicit segments. Any existing
                // segment makes this call throw.
                if (Segments.Count > 0)
                {
                    throw new ArgumentException(@"Only a single default segment possible!");
                }
                HasDefaultSegment = true;
                // The default segment has ID 0, its trigger is the start of the dose range, and it
                // covers the whole dose range.
                var defaultSegment = new ResultsSegmentNeuro(ResultsSegment.DefaultSegmentID, signalExponent, DoseTimeRange.From, DoseTimeRange, this);
                Segments.Add(ResultsSegment.DefaultSegmentID, defaultSegment);
            }
            // Called outside the lock. ConnectSegment itself takes no lock.
            ConnectSegment(ResultsSegment.DefaultSegmentID);
        }

        /// <summary>
        /// Adds a new Segment with specified id if it does not exist, else overwrites time range.
        /// </summary>
        /// <param name="segmentID">Unique ID for this segment.</param>
        public override void AddSegment(int segmentID, long trigger, TimeRange timeRange)
        {
            // segment adding, update and aggregation is done here because doing this
            // from external is not safe and may cause undefined behaviour.
            lock (syncLock)
            {
                // An existing ID keeps its segment, trigger and handlers. Only the time range is
                // replaced, and the segment is not connected again.
                if (Segments.ContainsKey(segmentID))
                {
                    //overwrite time range
                    Segments[segmentID].TimeRange = timeRange;
                    return;
                }
                // Any explicit segment means the well no longer counts as having a default
                // segment.
                HasDefaultSegment = false;
                var newSegment = new ResultsSegmentNeuro(segmentID, signalExponent, trigger, timeRange, this);
                Segments.Add(segmentID, newSegment);
            }
            ConnectSegment(segmentID);
        }

        /// <summary>
        /// Adds a new Channel to all Segements.
        /// </summary>
        /// <param name="channelID"></param>
        public override void AddChannel(int channelID)
        {
            lock (syncLock)
            {
                foreach (var seg in Segments.Values)
                {
                    seg.AddChannel(channelID);
                }
                Channels.Add(channelID);
                // A null entry marks a channel that has no PSTH yet. Write skips null entries and
                // GetPSTH returns them as null.
                psths[channelID] = null;
            }
        }


        /// <summary>
        /// Connect to a segment and update it nad bubble information from it.
        /// </summary>
        /// <param name="segmentID"></param>
        protected override void ConnectSegment(int segmentID)
        {
            // Handlers are removed before they are added. Otherwise connecting the same segment
            // twice would register them twice and every event would be counted twice.
            ResultsSegmentNeuro segment = (ResultsSegmentNeuro)Segments[segmentID];
            // remove first to avoid multiple registrations on ID change etc.
            segment.EvtResultsChanged -= OnSegmentResultChanged;
            segment.Aggregator.EvtMeanChanged -= OnAggregatorMeanChanged;
            segment.EvtNewInterNetworkBurstInterval -= Aggregator.OnNewInterNetworkBurstInterval;
            segment.EvtNewNetworkBurst -= Aggregator.OnNewNetworkBurst;
            // register
            segment.EvtResultsChanged += OnSegmentResultChanged;
            segment.Aggregator.EvtMeanChanged += OnAggregatorMeanChanged;
            segment.EvtNewInterNetworkBurstInterval += Aggregator.OnNewInterNetworkBurstInterval;
            segment.EvtNewNetworkBurst += Aggregator.OnNewNetworkBurst;
            // update segment with new channels
            foreach (var id in Channels)
                segment.AddChannel(id);
            // copy network spikes and nib intervals to aggregator
            var firstChannelMeanSpikeCount = (Int32)segment.Aggregator.Aggregated[enParameter.SpikeCount].RawResults.Values.Sum(x => x.Mean);
            // Copies what the segment already holds into the well aggregator. The handlers
            // registered above only see bursts that arrive later.
            Aggregator.SetNetworkBursts(segment.ID, segment.GetNetworkBursts(), firstChannelMeanSpikeCount);
            Aggregator.SetInterNetworkBurstIntervals(segment.ID, segment.GetInterNetworkBurstIntervals());
        }



        /// <summary>
        /// Stop working on a segment. Prepare for removal. 
        /// </summary>
        /// <param name="segmentID"></param>
        protected override void DisconnectSegment(int segmentID)
        {
            ResultsSegmentNeuro segment = (ResultsSegmentNeuro)Segments[segmentID];
            // EvtResultsChanged stays subscribed here. Only the aggregator links are removed, and
            // the segment's results are taken out of the well aggregator.
            segment.Aggregator.EvtMeanChanged -= OnAggregatorMeanChanged;
            segment.EvtNewInterNetworkBurstInterval -= Aggregator.OnNewInterNetworkBurstInterval;
            segment.EvtNewNetworkBurst -= Aggregator.OnNewNetworkBurst;
            Aggregator.Remove(segment.GetResultAddress());
        }


        /// <summary>
        /// Clear all subordinate structures of result parameters
        /// </summary>
        public override void Clear()
        {
            lock (syncLock)
            {
                // Handlers are unsubscribed before the segments are dropped, so cleared segments
                // no longer reach this well.
                foreach (ResultsSegmentNeuro segment in Segments.Values)
                {
                    // remove first to avoid multiple registrations on ID change etc.
                    segment.EvtResultsChanged -= OnSegmentResultChanged;
                    segment.Aggregator.EvtMeanChanged -= OnAggregatorMeanChanged;
                    segment.EvtNewInterNetworkBurstInterval -= Aggregator.OnNewInterNetworkBurstInterval;
                    segment.EvtNewNetworkBurst -= Aggregator.OnNewNetworkBurst;
                    segment.Clear();
                }
                Segments.Clear();
                HasDefaultSegment = false;
                Channels.Clear();
                psths.Clear();
            }
            // The aggregator is cleared and the reset is signalled outside the lock, after all
            // collections are empty.
            Aggregator.Clear();
            SignalResultsReset();
        }


        /// <summary>
        /// Handler for change in channel results of segments
        /// Update the well results as well
        /// </summary>
        /// <param name="sender">Event source: Segement</param>
        /// <param name="e">Well and segment identifiers</param>
        private void OnSegmentResultChanged(object sender, Multiwell.Results.BaseResults.ResultsChangedEventArgs e)
        {
            // Only an ActiveChannels change recounts the active channels. An unknown segment, or
            // one with no channels, reports 0.
            if (e.Parameter == enResultsInput.ActiveChannels)
            {
                int activeChannels = 0;
                if (Segments.ContainsKey(e.SegmentID) && Segments[e.SegmentID].Channels.Count > 0)
                {
                    activeChannels = Segments[e.SegmentID].Channels.Values.Count(x => x.IsActive);
                }
                Aggregator.SetActiveChannelCountForSegment(e.SegmentID, activeChannels);
            }
            SignalSegmentResultsChanged(e);
        }

        /// <summary>
        /// Add a new spike burst results
        /// </summary>
        /// <param name="address">address of the result: segment and channel id</param>
        /// <param name="bursts"></param>
        internal void SetBursts(ChannelResultAddress address, List<Burst> bursts)
        {
            if (SelectedChannelsIndex.Contains(address.ChannelID))
            {
                // Zeroes this channel's spike-burst and interburst entries in the segment
                // aggregator before the channel gets its new bursts, so no values from an earlier
                // run stay in the aggregate. This only happens for selected channels.
                Segments[address.SegmentID].Aggregator.SetSpikeBursts(address.ChannelID, new List<Burst>());
                Segments[address.SegmentID].Aggregator.SetInterburstIntervals(address.ChannelID, new List<long>());
            }
            ((ResultsChannelNeuro)Segments[address.SegmentID].Channels[address.ChannelID]).SetBursts(bursts);
        }

        /// <summary>
        /// Add a new spike amplitudeus analysis results
        /// </summary>
        /// <param name="address">segment and channel id of the result</param>
        /// <param name="timeStamps">detected spike time stamps</param>
        internal void SetSpikeTimeStamps(ChannelResultAddress address, List<long> timeStamps)
        {
            if (SelectedChannelsIndex.Contains(address.ChannelID))
            {
                // Resets the aggregated spike count and rate of a selected channel to zero before
                // the new time stamps are set, so the aggregate does not keep a stale count. The
                // rate reset uses the segment duration.
                Segments[address.SegmentID].Aggregator.SetSpikeCount(address.ChannelID, 0);
                Segments[address.SegmentID].Aggregator.SetSpikeRate(address.ChannelID, 0, Segments[address.SegmentID].TimeRange.Duration);
            }
            ((ResultsChannelNeuro)Segments[address.SegmentID].Channels[address.ChannelID]).SetSpikeTimeStamps(timeStamps);
        }

        /// <summary>
        /// Add a new sets of burst results
        /// </summary>
        /// <param name="address">well ID</param>
        /// <param name="networkBursts">detected network bursts</param>
        internal void SetNetworkBursts(SegmentResultAddress address, List<NetworkBurst> networkBursts)
        {
            // to avoid old key with invalid durations to remain in aggregator in case of overlapping network bursts
            Aggregator.SetNetworkBursts(address.SegmentID, new List<NetworkBurst>(), 0);
            // Inter-network-burst intervals are cleared together with the bursts, so the two
            // aggregator entries for this segment always refer to the same run.
            Aggregator.SetInterNetworkBurstIntervals(address.SegmentID, new List<long>());
            ((ResultsSegmentNeuro)Segments[address.SegmentID]).SetNetworkBursts(networkBursts);
        }

        /// <summary>
        /// Get a list of sorted spike time stamps by a wer-closed-open interval
        /// </summary>
        /// <param name="chID">Channel to get stamps from</param>
        /// <param name="from">start of interval</param>
        /// <param name="to">outer limit of interval</param>
        /// <returns></returns>
        internal List<long> GetSpikeTimeStamps(int chID, long from, long to, bool toInclusive)
        {
            List<long> result = new List<long>();
            lock (syncLock)
            {
                foreach (var segment in Segments.Values)
                {
                    // A segment counts only if its channel exists and its range overlaps the open
                    // interval from..to. Segments that lie fully inside the request return all
                    // their stamps without filtering. Segments that only partly overlap are
                    // filtered by timestamp.
                    if (segment.Channels.ContainsKey(chID) && segment.TimeRange.From < to && segment.TimeRange.To > from)
                    {
                        if (segment.TimeRange.From >= from && segment.TimeRange.To <= to)
                            result.AddRange(((ResultsChannelNeuro)segment.Channels[chID]).GetSpikeTimeStamps());
                        else if (toInclusive)
                        {
                            // With toInclusive the upper bound is included. Otherwise the interval
                            // is [from, to).
                            result.AddRange(((ResultsChannelNeuro)segment.Channels[chID]).GetSpikeTimeStamps().Where(x => x >= from && x <= to));
                        }
                        else
                        {
                            // The results are in segment order and are not sorted again here.
                            result.AddRange(((ResultsChannelNeuro)segment.Channels[chID]).GetSpikeTimeStamps().Where(x => x >= from && x < to));
                        }

                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get a list of SpikeCutouts by a wer-closed-open interval
        /// </summary>
        /// <param name="chID">Channel to get stamps from</param>
        /// <param name="from">start of interval</param>
        /// <param name="to">outer limit of interval</param>
        /// <returns></returns>
        internal List<Spike> GetSpikeCutouts(int chID, long from, long to)
        {
            List<Spike> result = new List<Spike>();
            lock (syncLock)
            {
                foreach (var segment in Segments.Values)
                {
                    if (segment.Channels.ContainsKey(chID) && segment.TimeRange.From < to && segment.TimeRange.To > from)
                    {
                        if (segment.TimeRange.From >= from && segment.TimeRange.To <= to)
                            result.AddRange(((ResultsChannelNeuro)segment.Channels[chID]).GetSpikeCutouts());
                        else
                            result.AddRange(((ResultsChannelNeuro)segment.Channels[chID]).GetSpikeCutouts().Where(x => x.Timestamp >= from && x.Timestamp < to));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// get detected spike bursts for channel
        /// </summary>
        /// <param name="chID"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        internal List<Burst> GetSpikeBursts(int chID, long from, long to)
        {
            List<Burst> result = new List<Burst>();
            lock (syncLock)
            {
                foreach (var segment in Segments.Values)
                {
                    if (segment.Channels.ContainsKey(chID) && segment.TimeRange.From < to && segment.TimeRange.To > from)
                    {
                        if (segment.TimeRange.From >= from && segment.TimeRange.To <= to)
                            result.AddRange(((ResultsChannelNeuro)segment.Channels[chID]).GetBursts());
                        else
                            result.AddRange(((ResultsChannelNeuro)segment.Channels[chID]).GetBursts().Where(x => x.Timestamp + x.Duration >= from && x.Timestamp < to));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get network bursts for timerange
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        internal List<NetworkBurst> GetNetworkBursts(long from, long to)
        {
            List<NetworkBurst> result = new List<NetworkBurst>();
            lock (syncLock)
            {
                foreach (ResultsSegment segment in Segments.Values)
                {
                    if (segment.TimeRange.From < to && segment.TimeRange.To > from)
                    {
                        if (segment.TimeRange.From >= from && segment.TimeRange.To <= to)
                            result.AddRange(((ResultsSegmentNeuro)segment).GetNetworkBursts());
                        else
                            result.AddRange(((ResultsSegmentNeuro)segment).GetNetworkBursts().Where(x => x.Timestamp + x.Duration >= from && x.Timestamp < to));
                    }
                }
            }
            return result;
        }

        internal void SetPSTH(int chID, PSTH psth)
        {
            // Set under syncLock. The key is added or replaced, and listeners are notified after
            // the entry is stored.
            lock (syncLock)
            {
                psths[chID] = psth;
            }
            // A PSTH belongs to the channel, not to a segment. The event therefore carries the
            // invalid segment ID.
            Multiwell.Results.BaseResults.ResultsChangedEventArgs e = new Multiwell.Results.BaseResults.ResultsChangedEventArgs(new ChannelResultAddress(ParentDose.Dose, this.ID, SegmentResultAddress.InvalidSegmentID, chID));
            e.Parameter = enResultsInput.PSTH;
            SignalResultsChanged(e);
        }

        public PSTH GetPSTH(int chID)
        {
            // Unknown channels and channels without a computed PSTH both return null.
            if (!psths.ContainsKey(chID))
                return null;
            return psths[chID];
        }
        #endregion


        #region save

        /// <summary>
        /// write data for this well results to an xml rpresentation
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            lock (syncLock)
            {
                // Version 6 is written, and Read picks its parser from this attribute. The
                // sections are written in a fixed order: ID, Active, TimeRange, SelectedChannels,
                // Channels, PSTHs, HasDefaultSegment, Segments.
                writer.WriteStartElement(name);
                writer.WriteAttributeString(@"Version", writeVersion.ToString());
                // write header part: id, completion 
                writer.WriteStartElement(@"ID");
                writer.WriteElementString(@"WellID", ID.ID.ToString());
                writer.WriteElementString(@"Guid", ID.ExperimentGuid.ToString());
                writer.WriteEndElement();
                writer.WriteElementString(@"Active", IsActive.ToString());
                // times
                writer.WriteStartElement(@"TimeRange");
                writer.WriteElementString(@"From", DoseTimeRange.From.ToString());
                writer.WriteElementString(@"To", DoseTimeRange.To.ToString());
                writer.WriteEndElement();
                // Selected channels
                writer.WriteStartElement(@"SelectedChannels");
                writer.WriteAttributeString("Count", SelectedChannelsIndex.Count.ToString());
                foreach (var ch in SelectedChannelsIndex)
                {
                    writer.WriteElementString(@"ChannelID", ch.ToString());
                }
                writer.WriteEndElement();
                // Channels
                writer.WriteStartElement(@"Channels");
                writer.WriteAttributeString("Count", Channels.Count.ToString());
                foreach (var ch in Channels)
                {
                    writer.WriteElementString(@"ChannelID", ch.ToString());
                }
                writer.WriteEndElement();
                // PSTHs
                writer.WriteStartElement(@"PSTHs");
                // The Count attribute counts only the non-null PSTHs, so it matches the number of
                // ChannelPSTH elements that follow. ReadPSTHs depends on this.
                writer.WriteAttributeString("Count", psths.Count(x => x.Value != null).ToString());
                foreach (var entry in psths)
                {
                    if (entry.Value != null)
                    {
                        writer.WriteStartElement(@"ChannelPSTH");
                        writer.WriteAttributeString("Index", entry.Key.ToString());
                        entry.Value.Write(writer);
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
                // HasDefaultSegment is written before Segments because Read needs the flag when it
                // reaches the segment list.
                writer.WriteElementString(@"HasDefaultSegment", HasDefaultSegment.ToString());
                // Segments
                writer.WriteStartElement(@"Segments");
                writer.WriteAttributeString("Count", Segments.Count.ToString());
                foreach (var segment in Segments)
                {
                    segment.Value.Write(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// read results for this well done in any of the result tabs from XmlFile
        /// </summary>
        /// <param name="reader">Xml reader</param>
        /// <returns>Parameters missing from the file. Compatibility with older version supported.</returns>
        public override HashSet<enResultsInput> Read(XmlReader reader)
        {
            HashSet<enResultsInput> missing = new HashSet<enResultsInput>();
            lock (syncLock)
            {
                // Moves onto the root element. Any root name other than ResultsWellNeuro throws.
                reader.Read();
                reader.IsStartElement();
                Int32 version = 0;
                // try to read the correct version ofr this element.
                if (ResultsWellNeuro.name == reader.Name)
                {
                    version = int.Parse(reader.GetAttribute(@"Version"));
                    // Files older than version 4 have no network bursts, so the caller is told
                    // they are missing.
                    if (version < 4)
                    {
                        missing.Add(enResultsInput.NetworkBurst);
                    }
                }
                else
                {
                    throw new FieldAccessException(@"Cannot read Well results from results file.");
                }
                // Existing state is cleared before parsing, so loaded data never mixes with
                // earlier results.
                Clear();
                // Versions below 5 have no segments and use the flat layout.
                if (version < 5)
                {
                    ReadPreV5(reader, missing);
                }
                else
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                        {
                            break;
                        }
                        // Empty elements are skipped, so an empty Segments or PSTHs element leaves
                        // the collections as Clear left them.
                        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                        {
                            if (@"ID" == reader.Name)
                            {
                                ReadWellID(reader);
                            }
                            else if (@"Active" == reader.Name)
                            {
                                IsActive = bool.Parse(reader.ReadString());
                            }
                            else if (@"TimeRange" == reader.Name)
                            {
                                ReadTimeRange(reader);
                            }
                            else if (@"SelectedChannels" == reader.Name)
                            {
                                // must be before segment, because new segments come with an update for selected channels
                                ReadSelectedChannels(reader);
                            }
                            else if (@"HasDefaultSegment" == reader.Name)
                            {
                                HasDefaultSegment = bool.Parse(reader.ReadString());
                            }
                            else if (@"Segments" == reader.Name)
                            {
                                int count = int.Parse(reader.GetAttribute("Count"));
                                // When the flag is set and there is exactly one segment, it is
                                // rebuilt as the default segment with ID 0. Otherwise each segment
                                // reads its own ID.
                                if (HasDefaultSegment && count == 1)
                                {
                                    AddDefaultSegment();
                                    var results = DefaultSegment.Read(reader);
                                    missing.UnionWith(results);
                                }
                                else
                                {
                                    for (int s = 0; s < count; s++)
                                    {
                                        // Placeholder values are used here. Read fills in the ID
                                        // and the time range, and the segment is added to Segments
                                        // only after that.
                                        var segment = new ResultsSegmentNeuro(-1, -1, 0, new TimeRange(), this);
                                        var results = segment.Read(reader);
                                        missing.UnionWith(results);
                                        Segments.Add(segment.ID, segment);
                                        // Connected after it is added, because ConnectSegment
                                        // looks the segment up in Segments by ID.
                                        ConnectSegment(segment.ID);
                                    }
                                }
                            }
                            else if (@"Channels" == reader.Name)
                            {
                                ReadChannelsIDs(reader);
                            }
                            else if (@"PSTHs" == reader.Name)
                            {
                                ReadPSTHs(reader);
                            }
                        }
                    }
                }
            }
            // Signalled outside the lock, once the whole file has been read.
            SignalResultsReset();
            return missing;
        }

        /// <summary>
        /// Read data from file for compatibility with older saved results without segments and time ranges.
        /// </summary>
        /// <param name="reader">Xml Reader</param>
        /// <param name="missing">collect missing input results for warn user and re-run.</param>
        private void ReadPreV5(XmlReader reader, HashSet<enResultsInput> missing)
        {
            // Old files always map onto one default segment that is created before parsing.
            AddDefaultSegment();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (@"ID" == reader.Name)
                    {
                        ReadWellID(reader);
                    }
                    else if (@"Active" == reader.Name)
                    {
                        IsActive = bool.Parse(reader.ReadString());
                    }
                    else if (@"TimeRange" == reader.Name)
                    {
                        ReadTimeRange(reader);
                        // In old files the default segment takes the well's dose time range.
                        DefaultSegment.TimeRange = DoseTimeRange;
                    }
                    else if (@"SelectedChannel" == reader.Name)
                    {
                        ReadSelectedChannel(reader);
                    }
                    else if (@"SelectedChannels" == reader.Name)
                    {
                        ReadSelectedChannels(reader);
                    }
                    else if (@"Channels" == reader.Name)
                    {
                        var m = ((ResultsSegmentNeuro)DefaultSegment).ReadResultChannels(reader);
                        missing.UnionWith(m);
                        // synchronize channels
                        Channels.AddRange(DefaultSegment.Channels.Keys);
                    }
                    else if (@"NetworkBursts" == reader.Name)
                    {
                        ((ResultsSegmentNeuro)DefaultSegment).ReadNetworkBursts(reader);
                    }
                }
            }
        }


        /// <summary>
        /// Load a list of PSTHs for channels from file
        /// </summary>
        /// <param name="reader"></param>
        private void ReadPSTHs(XmlReader reader)
        {
            int entries = int.Parse(reader.GetAttribute("Count"));
            for (int i = 0; i < entries; i++)
            {
                // The Count attribute decides how many ChannelPSTH elements are read. Each one is
                // found by searching forward.
                reader.ReadToFollowing("ChannelPSTH");
                int chID = int.Parse(reader.GetAttribute("Index"));
                PSTH psth = PSTH.CreateFromXML(reader);
                psths[chID] = psth;
            }
        }
        #endregion

        #region copy

        /// <summary>
        ///  Copy subordinate information from source to this instance
        /// </summary>
        /// <remarks>must be called from within lock from external!</remarks>
        internal override void Copy(ResultsWell source)
        {
            base.Copy(source);
            var nResult = source as ResultsWellNeuro;
            if (nResult != null)
            {
                // The PSTH references are copied over, not cloned. Both wells then share the same
                // PSTH objects.
                psths.Clear();
                foreach (var psth in nResult.psths)
                {
                    psths.Add(psth.Key, psth.Value);
                }
            }
        }
        #endregion

    }
}
