/*
 * Abstract base for one well's results, holding segments keyed by ID, the well's channel IDs, the
 * current channel selection and a well-level aggregator. Selection changes connect or disconnect
 * each segment through abstract hooks and push the selection into every segment. Channel active
 * flags live on each segment's channel results and are combined across segments. segmentLock
 * guards the selection and the loops over segments. Read helpers parse the well ID, time range,
 * channel lists and selection from XML and apply them through the same setters used at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.Multiwell.Results
{
    public abstract class ResultsWell : BaseResults
    {
        /// <summary>
        /// Guards selectedChannels and the iteration over Segments in the selection and activity
        /// methods.
        /// </summary>
        private readonly object segmentLock = new object();

        private TimeRange doseTimeRange;
        private List<int> selectedChannels = new List<int>();

        public WellIdentifier ID { get; protected set; }

        public Dictionary<int, ResultsSegment> Segments { get; }

        public List<int> Channels { get; }

        /// <summary>
        /// Throws ArgumentException when HasDefaultSegment is false.
        /// </summary>
        public ResultsSegment DefaultSegment
        {
            get
            {
                if (HasDefaultSegment)
                    return Segments[ResultsSegment.DefaultSegmentID];
                else
                    throw new ArgumentException("There is no default segment!");
            }
        }

        public bool HasDefaultSegment { get; protected set; }

        /// <summary>
        /// Returns the internal list itself, so later selection changes show through it.
        /// </summary>
        public IReadOnlyList<int> SelectedChannelsIndex
        {
            get
            {
                lock (segmentLock)
                {
                    return selectedChannels;
                }
            }
        }

        public InfoWell WellInfo { get; set; }

        /// <summary>
        /// The setter also pushes the range into the default segment, keeping the two equal. In the
        /// constructor HasDefaultSegment is still false, so only the field is set there.
        /// </summary>
        public TimeRange DoseTimeRange
        {
            get
            {
                return doseTimeRange;
            }
            set 
            {
                doseTimeRange = value;
                if (HasDefaultSegment)
                    DefaultSegment.TimeRange = value;
            }
        }

        public bool IsActive { get; set; }

        public ResultsDose ParentDose { get; }
        public WellResultAggregator Aggregator { get; }

        protected int signalExponent = -12;

        /// <summary>
        /// parent must be non-null, since its Dose is read to build the aggregator's address.
        /// </summary>
        protected ResultsWell(WellIdentifier id, ResultsDose parent)
        {
            ID = id;
            DoseTimeRange = new TimeRange();
            ParentDose = parent;
            Aggregator = new WellResultAggregator(new WellResultAddress(parent.Dose, ID));
            Segments = new Dictionary<int, ResultsSegment>();
            Channels = new List<int>();
        }

        public abstract void AddDefaultSegment();

        public abstract void AddSegment(int segmentID, long trigger, TimeRange timeRange);

        protected abstract void ConnectSegment(int segmentID);

        protected abstract void DisconnectSegment(int segmentID);

        /// <summary>
        /// Stores a copy of the IDs. With no segments, the method stops after storing them. For an
        /// empty selection, each segment receives it before being disconnected. Otherwise each
        /// segment is connected first and then receives the selection.
        /// </summary>
        internal void SetSelectedChannels(List<int> newSelectedChannels)
        {
            lock (segmentLock)
            {
                selectedChannels.Clear();
                selectedChannels.AddRange(newSelectedChannels);

                if (Segments.Count == 0)
                {
                    return;
                }

                foreach (var segment in Segments.Values)
                {
                    if (newSelectedChannels.Count == 0)
                    {
                        segment.SetSelectedChannels(newSelectedChannels);
                        DisconnectSegment(segment.ID);
                    }
                    else
                    {
                        ConnectSegment(segment.ID);
                        segment.SetSelectedChannels(newSelectedChannels);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds segments through the abstract AddDefaultSegment or AddSegment and then copies
        /// each one's content. With a default segment, only that one is copied. The channel
        /// selection and IsActive are not copied here.
        /// </summary>
        internal virtual void Copy(ResultsWell source)
        {
            ID = source.ID;

            DoseTimeRange = new TimeRange(source.DoseTimeRange.From, source.DoseTimeRange.To);

            Segments.Clear();

            Channels.Clear();
            Channels.AddRange(source.Channels);

            HasDefaultSegment = source.HasDefaultSegment;
            if (HasDefaultSegment)
            {
                AddDefaultSegment();
                
                DefaultSegment.Copy(source.DefaultSegment);
            }
            else
            {
                foreach (KeyValuePair<int, ResultsSegment> segment in source.Segments)
                {
                    AddSegment(segment.Key, segment.Value.TriggerTime, segment.Value.TimeRange);
                    Segments[segment.Key].Copy(segment.Value);
                }
            }
        }

        public abstract void AddChannel(int channelID);

        /// <summary>
        /// For each segment, removes its entries from the well aggregator before clearing its
        /// selection. With no segments the method returns early, and the stored selection is left
        /// unchanged.
        /// </summary>
        private void ClearSelectedChannels()
        {
            if (Segments.Count == 0)
            {
                return;
            }

            lock (segmentLock)
            {
                foreach (var segment in Segments.Values)
                {
                    Aggregator.Remove(segment.GetResultAddress());
                    segment.ClearSelectedChannels();
                }
                selectedChannels.Clear();
            }
        }

        /// <summary>
        /// Segments that lack the channel are skipped.
        /// </summary>
        internal void SetChannelActive(int hwChID, bool active)
        {
            if (Segments.Count == 0)
            {
                return;
            }

            lock (segmentLock)
            {
                foreach (ResultsSegment segment in Segments.Values)
                {
                    if (segment.Channels.ContainsKey(hwChID))
                    {
                        segment.Channels[hwChID].IsActive = active;
                    }
                }
            }
        }

        /// <summary>
        /// True only if every segment holding the channel marks it active. A channel found in no
        /// segment counts as active.
        /// </summary>
        internal bool IsChannelActive(int hwChID)
        {
            bool active = true;

            lock (segmentLock)
            {
                foreach (ResultsSegment segment in Segments.Values)
                {
                    if (segment.Channels.ContainsKey(hwChID))
                    {
                        active &= segment.Channels[hwChID].IsActive;
                    }
                }
            }

            return active;
        }

        /// <summary>
        /// Candidate IDs come only from the first segment's channel keys. IsChannelActive re-enters
        /// segmentLock, which is allowed because the lock is reentrant.
        /// </summary>
        internal List<int> GetActiveChannelIDs()
        {
            List<int> activeIDs = new List<int>();

            if (Segments.Count == 0)
            {
                return activeIDs;
            }

            lock (segmentLock)
            {
                foreach (int chID in Segments.Values.First().Channels.Keys)
                {
                    if (IsChannelActive(chID))
                    {
                        activeIDs.Add(chID);
                    }
                }
            }

            return activeIDs;
        }

        /// <summary>
        /// Channels whose IDs are not in channelIDs are marked inactive in every segment.
        /// </summary>
        public void SetActiveChannelIDs(HashSet<int> channelIDs)
        {
            if (Segments.Count == 0)
            {
                return;
            }

            lock (segmentLock)
            {
                foreach (var segment in Segments.Values)
                {
                    foreach (var chRes in segment.Channels.Values)
                    {
                        chRes.IsActive = channelIDs.Contains(chRes.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the segment aggregator's current value for the changed parameter into the well
        /// aggregator, finding the segment by the ID in the event address.
        /// </summary>
        protected void OnAggregatorMeanChanged(object sender, SegmentResultAggregator.MeanChangedEventArgs e)
        {
            Aggregator.SetSegmentResult(e.Parameter, Segments[e.ResultAddress.SegmentID].Aggregator.Aggregated[e.Parameter]);
        }

        protected void SignalSegmentResultsChanged(ResultsChangedEventArgs evtArgs)
        {
            //set current well ID in args
            evtArgs.WellID = ID;
            SignalResultsChanged(evtArgs);
        }

        #region Read/Write

        public abstract HashSet<enResultsInput> Read(XmlReader reader);

        public abstract void Write(XmlWriter writer);

        /// <summary>
        /// Reads the next WellID and Guid elements in document order, then updates the aggregator's
        /// address to the new identifier.
        /// </summary>
        protected void ReadWellID(XmlReader reader)
        {
            reader.ReadToFollowing("WellID");
            int id = int.Parse(reader.ReadString());
            reader.ReadToFollowing("Guid");
            Guid guid = Guid.Parse(reader.ReadString());
            ID = new WellIdentifier(guid, id);
            Aggregator.Address.WellID = ID;
        }

        /// <summary>
        /// Setting DoseTimeRange also updates the default segment's range, if there is one.
        /// </summary>
        protected void ReadTimeRange(XmlReader reader)
        {
            reader.ReadToFollowing("From");
            long from = long.Parse(reader.ReadString());
            reader.ReadToFollowing("To");
            long to = long.Parse(reader.ReadString());
            DoseTimeRange = new TimeRange(from, to);
        }

        /// <summary>
        /// Handles a format holding one selected index, where -1 means no selection.
        /// </summary>
        protected void ReadSelectedChannel(XmlReader reader)
        {
            int index = int.Parse(reader.ReadString());
            //only one is selected
            if (index == -1)
            {
                ClearSelectedChannels();
            }
            else
            {
                SetSelectedChannels(new List<int>() { index });
            }
        }

        /// <summary>
        /// A Count of 0 clears the selection. Otherwise Count ChannelID elements are read in order
        /// and applied together.
        /// </summary>
        protected void ReadSelectedChannels(XmlReader reader)
        {
            int selectedCount = int.Parse(reader.GetAttribute("Count"));
            if (selectedCount == 0)
            {
                ClearSelectedChannels();
            }
            else
            {
                List<int> selectedIDs = new List<int>();
                for (int i = 0; i < selectedCount; i++)
                {
                    reader.ReadToFollowing("ChannelID");
                    int channelIndex = int.Parse(reader.ReadString());
                    selectedIDs.Add(channelIndex);
                }
                SetSelectedChannels(selectedIDs);
            }
        }

        /// <summary>
        /// Empties Channels and relies on the derived AddChannel to refill it from each ChannelID
        /// read.
        /// </summary>
        protected void ReadChannelsIDs(XmlReader reader)
        {
            Channels.Clear();
            int countChannel = int.Parse(reader.GetAttribute("Count"));
            for (int i = 0; i < countChannel; i++)
            {
                reader.ReadToFollowing("ChannelID");
                int id = int.Parse(reader.ReadString());
                AddChannel(id);
            }
        }
        #endregion//Read/Write

        /// <summary>
        /// Builds a new address from the parent dose and the current ID on each call.
        /// </summary>
        public WellResultAddress GetResultAddress()
        {
            return new WellResultAddress(ParentDose.Dose, ID);
        }

        public abstract void Clear();
    }
}
