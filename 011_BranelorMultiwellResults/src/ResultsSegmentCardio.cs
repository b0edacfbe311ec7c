/*
 * Keeps one cardio segment's results: a list of 2D Na peaks with velocity, a min/max with its
 * average, and cardio channel results. Selecting a channel subscribes the shared Aggregator to
 * that channel's Na peak, QT and RR events and seeds it with the channel's current values.
 * Deselecting unsubscribes the aggregator and removes the channel's data from it. Setters change
 * state under syncLock and raise their events afterwards. Write emits versioned XML that includes
 * the channels, and Read clears everything before rebuilding the segment and its channels from
 * that XML.
 */
using Branelor.CardioTools;
using Branelor.Multiwell.Cardio;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.Multiwell.Results
{
    public class ResultsSegmentCardio : ResultsSegment
    {
        #region Nested types

        /// <summary>
        /// Carries one new 2D Na peak; SetNaPeaks2D raises one per peak.
        /// </summary>
        public class NaPeak2DEventArgs : BaseResults.NewResultEventArgs
        {
            public NaPeak2DWithVelocity NaPeak2D { get; }
            
            public NaPeak2DEventArgs(SegmentResultAddress address, NaPeak2DWithVelocity naPeak2D)
                : base(address)
            {
                NaPeak2D = naPeak2D;
            }
        }

        /// <summary>
        /// Carries the min/max and its average as just stored by SetMinMax.
        /// </summary>
        public class MinMaxEventArgs : BaseResults.NewResultEventArgs
        {
            public MinMax MinMax { get; }
            public Average MinMaxAverage { get; }

            public MinMaxEventArgs(SegmentResultAddress address, MinMax minMax, Average minMaxAverage)
                : base(address)
            {
                MinMax = minMax;
                MinMaxAverage = minMaxAverage;
            }
        }
        #endregion Nested types

        #region Static members
        /// <summary>
        /// Read handles files below this version by taking the trigger time from the start of the
        /// time range.
        /// </summary>
        private const int writeVersion = 2;
        private const string name = "ResultsSegmentCardio";
        #endregion Static members

        #region Members

        private List<NaPeak2DWithVelocity> naPeaks2D;
        /// <summary>
        /// Guards naPeaks2D, minMax, minMaxAverage and the additions in AddChannel. It is separate
        /// from the base class's channelsLock, which guards channel selection.
        /// </summary>
        private object syncLock = new object();
        private MinMax minMax;
        private Average minMaxAverage;

        #endregion Members

        #region Properties

        /// <summary>
        /// Built fresh on each call from the well's selected channel IDs, in that order. An ID
        /// missing from Channels throws KeyNotFoundException.
        /// </summary>
        internal List<ResultsChannelCardio> SelectedChannels
        {
            get
            {
                List<ResultsChannelCardio> retVal = new List<ResultsChannelCardio>();
                foreach(int id in ParentWell.SelectedChannelsIndex)
                {
                    retVal.Add((ResultsChannelCardio)Channels[id]);
                }
                return retVal;
            }
        }

        #endregion Properties

        #region events

        public event EventHandler<NaPeak2DEventArgs> EvtNewNaPeak2D;

        public event EventHandler<MinMaxEventArgs> EvtNewMinMax;

        #endregion events

        #region Constructor
        
        internal ResultsSegmentCardio(int id, int exponent, long triggerTime, TimeRange timeRange, ResultsWellCardio parent) : 
            base(id, exponent, triggerTime, timeRange, parent)
        {
            naPeaks2D = new List<NaPeak2DWithVelocity>();
        }

        #endregion Constructor

        #region Abstract Method Impl.

        /// <summary>
        /// Subscribes the aggregator to future channel events, then seeds it with the peaks and RR
        /// intervals the channel already holds. The selected QT interval is seeded only when
        /// AnalyzeQT is set.
        /// </summary>
        protected override void ConnectChannel(int chID)
        {
            ResultsChannelCardio resCh = (ResultsChannelCardio)Channels[chID];
            resCh.EvtNewNaPeak += Aggregator.OnNewNaPeak;
            resCh.EvtNewQTInterval += Aggregator.OnNewQTInterval;
            resCh.EvtNewRRInterval += Aggregator.OnNewRRInterval;

            Aggregator.SetNaPeaks(chID, resCh.GetNaPeaks());
            if (resCh.AnalyzeQT)
            {
                Aggregator.SetQTInterval(chID, resCh.GetSelectedQTInterval());
            }
            Aggregator.SetRRIntervals(chID, resCh.GetRRIntervals());
        }
        /// <summary>
        /// Removing a handler that was never added has no effect, so disconnecting an unconnected
        /// channel only removes what the aggregator holds under that channel's address.
        /// </summary>
        protected override void DisconnectChannel(int chID)
        {
            ResultsChannelCardio resCh = (ResultsChannelCardio)Channels[chID];
            resCh.EvtNewNaPeak -= Aggregator.OnNewNaPeak;
            resCh.EvtNewQTInterval -= Aggregator.OnNewQTInterval;
            resCh.EvtNewRRInterval -= Aggregator.OnNewRRInterval;

            Aggregator.Remove(
                new ChannelResultAddress(ParentWell.ParentDose.Dose, ParentWell.ID, this.ID, chID));

        }

        #endregion Abstract Method Impl.

        #region Internal Methods

        /// <summary>
        /// Copies the peak list contents and the min/max values from another cardio segment; a
        /// source of any other segment type leaves them unchanged.
        /// </summary>
        protected override void CopyInternal(ResultsSegment source)
        {
            ResultsSegmentCardio c = source as ResultsSegmentCardio;

            if(c != null)
            {
                naPeaks2D.Clear();
                naPeaks2D.AddRange(c.naPeaks2D);

                minMax = c.minMax;
                minMaxAverage = c.minMaxAverage;
            }
        }

        /// <summary>
        /// Adding an existing ID does nothing. A new channel gets this segment's exponent, and its
        /// changes are forwarded with this segment's ID stamped on.
        /// </summary>
        internal override void AddChannel(int chID)
        {
            lock (syncLock)
            {
                if (!Channels.ContainsKey(chID))
                {
                    Channels.Add(chID, new ResultsChannelCardio(this, chID, this.signalExponent));
                    Channels[chID].EvtResultsChanged += OnChannelResultChanged;
                }
            }
        }
        private void OnChannelResultChanged(object sender, ResultsChangedEventArgs e)
        {
            SignalChannelResultsChanged(e);
        }

        internal void AddNaPeak2D(NaPeak2DWithVelocity peak)
        {
            lock (syncLock)
            {
                naPeaks2D.Add(peak);
            }

            EvtNewNaPeak2D?.Invoke(this, new NaPeak2DEventArgs(GetResultAddress(), peak));
            SignalParameterChanged(enResultsInput.NaPeaks2D);
        }

        /// <summary>
        /// Clears first, then adds peaks one at a time, raising EvtNewNaPeak2D for each peak
        /// outside the lock and one NaPeaks2D signal at the end. An empty list just clears and
        /// signals.
        /// </summary>
        internal void SetNaPeaks2D(List<NaPeak2DWithVelocity> peaks)
        {
            lock (syncLock)
            {
                naPeaks2D.Clear();
            }

            foreach (NaPeak2DWithVelocity peak in peaks)
            {
                lock (syncLock)
                {
                    naPeaks2D.Add(peak);
                }

                EvtNewNaPeak2D?.Invoke(this, new NaPeak2DEventArgs(GetResultAddress(), peak));
            }
            SignalParameterChanged(enResultsInput.NaPeaks2D);
        }

        /// <summary>
        /// Both values are stored together under the lock, so GetMinMax returns a matching pair.
        /// </summary>
        internal void SetMinMax(MinMax newMinMax, Average avg)
        {
            lock(syncLock)
            {
                minMax = newMinMax;
                minMaxAverage = avg;
            }
            EvtNewMinMax?.Invoke(this, new MinMaxEventArgs(GetResultAddress(), minMax, minMaxAverage));
            SignalParameterChanged(enResultsInput.MinMax);
        }

        /// <summary>
        /// Both items are null before the first SetMinMax and after Clear.
        /// </summary>
        public (MinMax, Average) GetMinMax()
        {
            lock(syncLock)
            {
                return (minMax, minMaxAverage);
            }
        }

        /// <summary>
        /// For each selected channel that analyzes QT, pushes its current selected QT interval back
        /// into the aggregator and raises a QTInterval change addressed to that channel.
        /// </summary>
        internal void ResetQTInterval()
        {
            foreach(var ch in SelectedChannels)
            {
                if (ch.AnalyzeQT)
                {
                    Aggregator.SetQTInterval(ch.ID, ch.GetSelectedQTInterval());
                    ResultsChangedEventArgs e = new ResultsChangedEventArgs(GetResultAddress());
                    e.ChannelID = ch.ID;
                    e.Parameter = enResultsInput.QTInterval;
                    SignalChannelResultsChanged(e);
                }
            }
        }

        /// <summary>
        /// Counterpart of ResetQTInterval: sets each such channel's QT interval in the aggregator
        /// to null and raises the same channel-addressed change.
        /// </summary>
        internal void RemoveQTIntervalFromAnalysis()
        {
            foreach (var ch in SelectedChannels)
            {
                if (ch.AnalyzeQT)
                {
                    Aggregator.SetQTInterval(ch.ID, null);
                    ResultsChangedEventArgs e = new ResultsChangedEventArgs(GetResultAddress());
                    e.ChannelID = ch.ID;
                    e.Parameter = enResultsInput.QTInterval;
                    SignalChannelResultsChanged(e);
                }
            }

        }

        #endregion Internal Methods

        #region Clear
        /// <summary>
        /// Detaches the segment and the aggregator from each channel before clearing it, so nothing
        /// the channel raises while clearing reaches them. The segment then raises a single reset
        /// after the aggregator is cleared. Channels are dropped entirely and must be created again
        /// by AddChannel or Read.
        /// </summary>
        internal override void Clear()
        {
            lock(syncLock)
            {
                foreach (ResultsChannelCardio ch in Channels.Values)
                {
                    ch.EvtResultsChanged -= OnChannelResultChanged;
                    ch.EvtNewNaPeak -= Aggregator.OnNewNaPeak;
                    ch.EvtNewQTInterval -= Aggregator.OnNewQTInterval;
                    ch.EvtNewRRInterval -= Aggregator.OnNewRRInterval;

                    ch.Clear();
                }

                Channels.Clear();
                naPeaks2D.Clear();
                minMax = null;
                minMaxAverage = null;
            }

            Aggregator.Clear();

            SignalResultsReset();
        }
        #endregion Clear

        #region Read / Write

        public List<NaPeak2DWithVelocity> GetNaPeak2Ds()
        {
            lock(syncLock)
            {
                // Returns a copy taken under the lock, so later use does not touch the internal list.
                return new List<NaPeak2DWithVelocity>(naPeaks2D);
            }
        }
        
        /// <summary>
        /// Writes the ID, trigger time, time range, peaks, the min/max only when one is set, and
        /// every channel in dictionary order; the average is not written.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            lock(syncLock)
            {
                writer.WriteStartElement(name);
                writer.WriteAttributeString("Version", writeVersion.ToString());
                writer.WriteElementString("ID", ID.ToString());
                writer.WriteElementString("TriggerTime", TriggerTime.ToString());
                writer.WriteStartElement("TimeRange");
                writer.WriteElementString("From", TimeRange.From.ToString());
                writer.WriteElementString("To", TimeRange.To.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("NaPeaks2D");
                writer.WriteAttributeString("Count", naPeaks2D.Count.ToString());
                foreach (NaPeak2DWithVelocity n in naPeaks2D)
                {
                    n.Write(writer);
                }
                writer.WriteEndElement();

                if(minMax != null)
                {
                    writer.WriteStartElement("AverageMinMax");
                    minMax.Write(writer);
                    writer.WriteEndElement();
                }

                writer.WriteStartElement("Channels");
                writer.WriteAttributeString("Count", Channels.Count.ToString());
                foreach (var channelEntry in Channels)
                {
                    channelEntry.Value.Write(writer);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The reader must sit just before this segment's element, and any other name throws
        /// FieldAccessException. Clear runs inside the lock, which works because C# locks are
        /// re-entrant, and it raises its reset before any data is loaded. Empty elements are
        /// skipped.
        /// </summary>
        public override HashSet<enResultsInput> Read(XmlReader reader)
        {
            HashSet<enResultsInput> changedParameters = new HashSet<enResultsInput>();
            lock(syncLock)
            {
                reader.Read();
                reader.IsStartElement();
                int ver = -1;
                if (name == reader.Name)
                {
                    ver = int.Parse(reader.GetAttribute("Version"));
                }
                else
                {
                    throw new System.FieldAccessException("Cannot read Segment results from results file.");
                }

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
                            // The aggregator's address was captured at construction, so the ID
                            // read here must be copied into it too.
                            Aggregator.Address.SegmentID = ID;
                        }
                        else if("TriggerTime" == reader.Name)
                        {
                            TriggerTime = long.Parse(reader.ReadString());
                        }
                        else if("TimeRange" == reader.Name)
                        {
                            ReadTimeRange(reader);
                            // Files below version 2 take the trigger time from the range start,
                            // replacing any TriggerTime read earlier.
                            if(ver < 2)
                            {
                                TriggerTime = TimeRange.From;
                            }
                        }
                        else if ("NaPeaks2D" == reader.Name)
                        {
                            // Passing 6 always takes the NaPeak2DWithVelocity branch of
                            // ReadNaPeaks2D.
                            ReadNaPeaks2D(reader, 6);
                        }
                        else if ("Channels" == reader.Name)
                        {
                            HashSet<enResultsInput> changeSet = ReadResultChannels(reader);
                            changedParameters.UnionWith(changeSet);
                        }
                        else if("AverageMinMax" == reader.Name)
                        {
                            ReadMinMax(reader);
                        }
                    }
                }
            }

            return changedParameters;
        }

        internal void ReadMinMax(XmlReader reader)
        {
            if (minMax == null)
            {
                minMax = new MinMax();
            }
            minMax.Read(reader);
        }

        /// <summary>
        /// Appends count peaks to the existing list. For versions below 5, each entry is read as a
        /// plain NaPeak2D and wrapped with a null velocity.
        /// </summary>
        internal void ReadNaPeaks2D(XmlReader reader, int version)
        {
            int count = int.Parse(reader.GetAttribute("Count"));
            for (int i = 0; i < count; ++i)
            {
                if (version < 5)
                {
                    NaPeak2D np = new NaPeak2D();
                    np.Read(reader);
                    naPeaks2D.Add(new NaPeak2DWithVelocity(np, null));
                }
                else
                {
                    NaPeak2DWithVelocity np = new NaPeak2DWithVelocity();
                    np.Read(reader);
                    naPeaks2D.Add(np);
                }
            }
        }

        /// <summary>
        /// Each channel starts with ID -1 and is added under whatever ch.ID holds after its own
        /// Read, so a repeated ID makes Dictionary.Add throw ArgumentException. The new channels
        /// forward their changes but are not connected to the aggregator.
        /// </summary>
        internal HashSet<enResultsInput> ReadResultChannels(XmlReader reader)
        {
            HashSet<enResultsInput> changedParameters = new HashSet<enResultsInput>();
            int count = int.Parse(reader.GetAttribute("Count"));
            for (int i = 0; i < count; ++i)
            {
                var ch = new ResultsChannelCardio(this, -1, signalExponent);
                ch.EvtResultsChanged += OnChannelResultChanged;
                var changedChParameter = ch.Read(reader);
                changedParameters.UnionWith(changedChParameter);
                Channels.Add(ch.ID, ch);
            }
            return changedParameters;
        }

        #endregion Read / Write
    }
}
