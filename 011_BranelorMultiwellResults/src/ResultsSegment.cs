/*
 * Provides the shared state and plumbing for one segment's results within a well: its ID, trigger
 * time, time range, channel results keyed by channel ID, and an aggregator. Subclasses supply
 * channel creation, clearing, XML reading and writing, and the connect and disconnect steps that
 * SetSelectedChannels and ClearSelectedChannels drive. Copy takes the base fields first, rebuilds
 * the channels through AddChannel and each channel's Copy, and finally hands over to CopyInternal
 * for subclass data.
 */
using Branelor.NeuroTools;
using Branelor.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.Multiwell.Results
{
    public abstract class ResultsSegment : BaseResults
    {
        public const int DefaultSegmentID = 0;

        #region Members and Properties

        public int ID { get; protected set; }

        public ResultsWell ParentWell { get; }

        public TimeRange TimeRange { get; set; }
        public long TriggerTime { get; set; }

        public Dictionary<int, ResultsChannel> Channels { get; }
        private readonly object channelsLock = new object();

        public SegmentResultAggregator Aggregator { get; }
        #endregion Members and Properties

        /// <summary>
        /// The constructor always overwrites this initializer with its exponent argument;
        /// ResultsSegmentCardio passes the value on to each channel it creates.
        /// </summary>
        protected readonly int signalExponent = -12;

        /// <summary>
        /// ParentWell must be assigned, with its ParentDose reachable, before the Aggregator line,
        /// because GetResultAddress reads both. The address is taken only once, so later ID changes
        /// have to be copied into Aggregator.Address separately.
        /// </summary>
        protected ResultsSegment(int id, int exponent, long triggerTime, TimeRange timeRange, ResultsWell parent)
        {
            ID = id;
            this.signalExponent = exponent;
            TriggerTime = triggerTime;
            TimeRange = timeRange;
            ParentWell = parent;
            Channels = new Dictionary<int, ResultsChannel>();
            Aggregator = new SegmentResultAggregator(GetResultAddress());
        }

        /// <summary>
        /// First every channel is deselected and disconnected, then only IDs present in Channels
        /// are selected and connected. Unknown IDs are ignored, and an empty list leaves all
        /// channels disconnected.
        /// </summary>
        internal void SetSelectedChannels(List<int> newSelectedChannels)
        {
            lock(channelsLock)
            {
                foreach(var ch in Channels.Values)
                {
                    ch.IsSelected = false;
                    DisconnectChannel(ch.ID);
                }
                foreach(int id in newSelectedChannels.Where(ch => Channels.ContainsKey(ch)))
                {
                    Channels[id].IsSelected = true;
                    ConnectChannel(id);
                }
            }
        }

        internal void Copy(ResultsSegment source)
        {
            ID = source.ID;
            TriggerTime = source.TriggerTime;
            // A new TimeRange, so the copy does not share the source's range object.
            TimeRange = new TimeRange(source.TimeRange.From, source.TimeRange.To);

            Channels.Clear();
            foreach(var ch in source.Channels)
            {
                // AddChannel creates the subclass's channel type before that channel's Copy pulls
                // in the source channel's data.
                AddChannel(ch.Key);
                Channels[ch.Key].Copy(ch.Value);
            }
            
            CopyInternal(source);
        }

        internal void ClearSelectedChannels()
        {
            lock(channelsLock)
            {
                foreach(var ch in Channels.Values)
                {
                    ch.IsSelected = false;
                    DisconnectChannel(ch.ID);
                }
            }
        }

        #region Read/Write

        public SegmentResultAddress GetResultAddress()
        {
            return new SegmentResultAddress()
            {
                SegmentID = ID,
                WellID = ParentWell.ID,
                Dose = ParentWell.ParentDose.Dose
            };
        }

        #endregion Read/Write

        #region Internal use

        /// <summary>
        /// Stamps this segment's ID onto a channel's change before raising it as this segment's
        /// change.
        /// </summary>
        protected void SignalChannelResultsChanged(ResultsChangedEventArgs evtArgs)
        {
            evtArgs.SegmentID = ID;
            SignalResultsChanged(evtArgs);
        }

        protected void SignalParameterChanged(enResultsInput parameter)
        {
            ResultsChangedEventArgs evtArgs = new ResultsChangedEventArgs(GetResultAddress());
            evtArgs.Parameter = parameter;
            SignalResultsChanged(evtArgs);
        }

        #endregion Internal use

        #region Read/Write

        /// <summary>
        /// Reads the first From element and then the first To element after the current position,
        /// so From must come before To.
        /// </summary>
        protected void ReadTimeRange(XmlReader reader)
        {
            reader.ReadToFollowing("From");
            long start = long.Parse(reader.ReadString());
            reader.ReadToFollowing("To");
            long end = long.Parse(reader.ReadString());
            TimeRange = new TimeRange(start, end);
        }

        #endregion Write

        #region Abstract Methods
        protected abstract void ConnectChannel(int chID);
        protected abstract void DisconnectChannel(int chID);

        protected abstract void CopyInternal(ResultsSegment source);
        #endregion Abstract methods

        #region Internal, existing methods

        internal abstract void AddChannel(int channelID);
        internal abstract void Clear();

        #endregion Internal, existing methods

        #region Write/Read

        public abstract HashSet<enResultsInput> Read(XmlReader reader);
        public abstract void Write(XmlWriter writer);

        #endregion Write/Read

    }
}
