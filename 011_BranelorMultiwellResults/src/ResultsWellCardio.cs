/*
 * Keeps cardio results for one well: at most one ResultsSegmentCardio plus the well's channel
 * list, with segment data mirrored into the well-level Aggregator. Segments come from
 * AddDefaultSegment, AddSegment or Read, and each is then passed to ConnectSegment. ConnectSegment
 * subscribes the well to the segment's events, copies in the well's known channels and seeds the
 * Aggregator with the segment's current min/max and NaPeak2D values. Changes to Segments and
 * Channels happen under syncLock, while reset signalling happens after the lock is released. Write
 * and Read persist the well as XML, and Read returns the result inputs that older file versions
 * did not store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Branelor.Multiwell.Utilities;
using Branelor.Tools;

using Branelor.CardioTools;


namespace Branelor.Multiwell.Results
{
    #region ResultsWell

    public class ResultsWellCardio : ResultsWell
    {
        /// <summary>
        /// Version written by Write; Read treats files below 6 as the legacy layout, below 5 as
        /// lacking NaPeaks2D and below 4 as lacking MinMax.
        /// </summary>
        private const int writeVersion = 6;
        private const string name = "ResultsWellCardio";

        /// <summary>
        /// Guards Segments, Channels and HasDefaultSegment during segment and channel changes,
        /// Write and Read; Read's nested calls to Clear and AddDefaultSegment re-enter it, which a
        /// C# lock permits on the same thread.
        /// </summary>
        private object syncLock = new object();

        public bool AnalyzeMinMax { get; set; }


        /*===============================================================*/
        // CTor
        
        internal ResultsWellCardio(WellIdentifier id, int exponent, ResultsDose parent)
         : base(id, parent)
        {
            // The exponent is kept and handed to every ResultsSegmentCardio this well creates.
            signalExponent = exponent;
            AnalyzeMinMax = true;
        }



        /*=====================================================================================*/

        void OnSegmentResultChanged(object sender, ResultsChangedEventArgs e)
        {
            // Every segment change is relayed, but an ActiveChannels change also refreshes the
            // Aggregator's active-channel count for that segment, which falls back to 0 when the
            // segment is unknown or has no channels.
            if (e.Parameter == enResultsInput.ActiveChannels)
            {
                int count = 0;
                if (Segments.ContainsKey(e.SegmentID) && Segments[e.SegmentID].Channels.Count > 0)
                {
                    count = Segments[e.SegmentID].Channels.Values.Count(x => x.IsActive);
                }
                Aggregator.SetActiveChannelCountForSegment(e.SegmentID, count);
            }
            SignalSegmentResultsChanged(e);
        }

        public override void AddDefaultSegment()
        {
            lock (syncLock)
            {
                // A second call returns once the default segment exists; any other existing
                // segment makes it throw instead.
                if (HasDefaultSegment && Segments.ContainsKey(ResultsSegment.DefaultSegmentID)) return;
                if (Segments.Count > 0) throw new ArgumentException("Only a single default segment possible!");
                HasDefaultSegment = true;
                // The default segment's trigger is the dose start and its range is the whole dose
                // range.
                var seg = new ResultsSegmentCardio(ResultsSegment.DefaultSegmentID, signalExponent, DoseTimeRange.From, DoseTimeRange, this);
                Segments.Add(ResultsSegment.DefaultSegmentID, seg);
            }
            ConnectSegment(ResultsSegment.DefaultSegmentID);
        }

        public override void AddSegment(int segmentID, long trigger, TimeRange timeRange)
        {
            lock (syncLock)
            {
                // Any existing segment, including a default one, makes this throw, so the well
                // never holds more than one segment.
                if (Segments.Count > 0) throw new ArgumentException("Cardio Mode supports only a single Segment!");
                if (Segments.ContainsKey(segmentID))
                {
                    Segments[segmentID].TimeRange = timeRange;
                    return;
                }
                // Clearing the flag makes Write record an explicit segment, so Read later
                // recreates it by its ID instead of through AddDefaultSegment.
                HasDefaultSegment = false;
                var seg = new ResultsSegmentCardio(segmentID, signalExponent, trigger, timeRange, this);
                Segments.Add(segmentID, seg);
            }
            ConnectSegment(segmentID);
        }

        public override void AddChannel(int channelID)
        {
            lock (syncLock)
            {
                // Existing segments receive the channel now; segments added later get the whole
                // Channels list in ConnectSegment.
                foreach (var seg in Segments.Values)
                {
                    seg.AddChannel(channelID);
                }
                Channels.Add(channelID);
            }
        }

        protected override void ConnectSegment(int segmentID)
        {
            // The cast requires the stored segment to be a ResultsSegmentCardio.
            var segment = (ResultsSegmentCardio)Segments[segmentID];
            // Removing each handler before adding it keeps one subscription per event when
            // ConnectSegment runs again for the same segment.
            segment.EvtResultsChanged -= OnSegmentResultChanged;
            segment.Aggregator.EvtMeanChanged -= OnAggregatorMeanChanged; // Multiple binds would loose events!
            segment.EvtNewMinMax -= Aggregator.OnNewMinMax;
            segment.EvtNewNaPeak2D -= Aggregator.OnNewNaPeak2D;

            segment.EvtResultsChanged += OnSegmentResultChanged;
            segment.Aggregator.EvtMeanChanged += OnAggregatorMeanChanged;
            segment.EvtNewMinMax += Aggregator.OnNewMinMax;
            segment.EvtNewNaPeak2D += Aggregator.OnNewNaPeak2D;

            foreach (var ch in Channels)
            {
                segment.AddChannel(ch);
            }

            // Seeds the Aggregator with the segment's state at connect time, passing only the
            // first item of GetMinMax; later changes arrive through EvtNewMinMax and
            // EvtNewNaPeak2D.
            Aggregator.SetMinMax(segment.ID, segment.GetMinMax().Item1);
            Aggregator.SetNaPeaks2D(segment.ID, segment.GetNaPeak2Ds());
        }

        protected override void DisconnectSegment(int segmentID)
        {
            // Detaches the segment's mean, min/max and NaPeak2D feeds and drops its entries from
            // the well Aggregator; the segment itself stays in Segments.
            var segment = (ResultsSegmentCardio)Segments[segmentID];

            segment.Aggregator.EvtMeanChanged -= OnAggregatorMeanChanged;
            segment.EvtNewMinMax -= Aggregator.OnNewMinMax;
            segment.EvtNewNaPeak2D -= Aggregator.OnNewNaPeak2D;

            Aggregator.Remove(segment.GetResultAddress());
        }

        public override void Clear()
        {
            lock (syncLock)
            {
                // Each segment is detached, cleared and removed from the Aggregator before the
                // dictionary is emptied, so a discarded segment no longer feeds this well.
                foreach (var segment in Segments.Values)
                {
                    var cardioSegment = (ResultsSegmentCardio)segment;
                    cardioSegment.EvtResultsChanged -= OnSegmentResultChanged;
                    cardioSegment.Aggregator.EvtMeanChanged -= OnAggregatorMeanChanged;
                    cardioSegment.EvtNewMinMax -= Aggregator.OnNewMinMax;
                    cardioSegment.EvtNewNaPeak2D -= Aggregator.OnNewNaPeak2D;

                    cardioSegment.Clear();

                    Aggregator.Remove(segment.GetResultAddress());
                }

                Segments.Clear();

                HasDefaultSegment = false;
                Channels.Clear();
            }
            // The Aggregator is fully reset and listeners are told of the reset after the lock is
            // released.
            Aggregator.Clear();
            SignalResultsReset();
        }
        

        internal void ResetQTInterval()
        {
            // Both QT methods forward to each ResultsSegmentCardio in Segments and skip other
            // segment types.
            foreach (var segment in Segments.Values)
            {
                var rseg = segment as ResultsSegmentCardio;
                if (rseg != null)
                {
                    rseg.ResetQTInterval();
                }
            }
        }
        internal void RemoveQTIntervalFromAnalysis()
        {
            foreach (var segment in Segments.Values)
            {
                var rseg = segment as ResultsSegmentCardio;
                if (rseg != null)
                {
                    rseg.RemoveQTIntervalFromAnalysis();
                }
            }
        }
        
        internal void ResetMinMax()
        {
            foreach (var segment in Segments.Values)
            {
                var rseg = segment as ResultsSegmentCardio;
                if (rseg != null)
                {
                    // Puts each segment's current min/max back into the Aggregator and raises a
                    // MinMax change per segment, undoing RemoveMinMaxFromAnalysis.
                    Aggregator.SetMinMax(segment.ID, rseg.GetMinMax().Item1);

                    var e = new ResultsChangedEventArgs(segment.GetResultAddress());
                    e.Parameter = enResultsInput.MinMax;
                    SignalResultsChanged(e);
                }
            }
        }
        internal void RemoveMinMaxFromAnalysis()
        {
            foreach (var segment in Segments.Values)
            {
                // A null min/max takes the segment out of the well aggregate while the segment
                // keeps its own data; a MinMax change is raised for each segment.
                Aggregator.SetMinMax(segment.ID, null);

                var e = new ResultsChangedEventArgs(segment.GetResultAddress());
                e.Parameter = enResultsInput.MinMax;
                SignalResultsChanged(e);
            }
        }


        internal void SetNaPeaks(ChannelResultAddress address, List<NaPeak> peaks, enHBTimeStampType timeStampType)
        {
            // For a selected channel, the segment Aggregator's NaPeaks and RR intervals are first
            // replaced with empty lists, so values from the previous peak set do not remain; the
            // channel then receives the new peaks.
            if (SelectedChannelsIndex.Contains(address.ChannelID))
            {
                Segments[address.SegmentID].Aggregator.SetNaPeaks(address.ChannelID, new List<NaPeak>());
                Segments[address.SegmentID].Aggregator.SetRRIntervals(address.ChannelID, new List<long>());
            }

            // A channel that is not a ResultsChannelCardio is skipped by the as-cast.
            var ch = Segments[address.SegmentID].Channels[address.ChannelID] as ResultsChannelCardio;
            if (ch != null)
            {
                ch.SetNaPeaks(peaks, timeStampType);
            }
        }

        internal List<NaPeak> GetNaPeaks(int chID, long from, long to, enHBTimeStampType timeStampType)
        {
            // Collects the channel's peaks in the half-open range [from, to) across segments. For
            // example, with from=50 and to=150, a segment 0..100 overlaps and is filtered by
            // timestamp, a segment 60..140 is taken whole, and a segment 150..200 is skipped
            // because its From equals to. The result is empty when no segment matches.
            var l = new List<NaPeak>();
            foreach (var t in Segments.Values)
            {
                if (!t.Channels.ContainsKey(chID)) continue;
                if (t.TimeRange.From >= to || t.TimeRange.To <= from) continue;
                if (t.TimeRange.From >= from && t.TimeRange.To <= to)
                {
                    // Whole segment inside
                    l.AddRange(((ResultsChannelCardio)t.Channels[chID]).GetNaPeaks());
                }
                else
                {
                    // Segment spanning the given from-to interval!
                    l.AddRange(((ResultsChannelCardio)t.Channels[chID]).GetNaPeaks().Where(x => x.GetTimeStamp(timeStampType) >= from && x.GetTimeStamp(timeStampType) < to));
                }
            }
            return l;
        }

        public override void Write(XmlWriter writer)
        {
            lock (syncLock)
            {
                // Element order matters to Read: HasDefaultSegment is written before Segments, so
                // the flag is known when the segments are read back.
                writer.WriteStartElement(name);
                writer.WriteAttributeString("Version", writeVersion.ToString()); // Version

                writer.WriteStartElement("ID");
                writer.WriteElementString("WellID", ID.ID.ToString());
                writer.WriteElementString("Guid", ID.ExperimentGuid.ToString());
                writer.WriteEndElement();

                writer.WriteElementString("Active", IsActive.ToString());
                writer.WriteStartElement("TimeRange");
                writer.WriteElementString("From", DoseTimeRange.From.ToString());
                writer.WriteElementString("To", DoseTimeRange.To.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("SelectedChannels");
                writer.WriteAttributeString("Count", SelectedChannelsIndex.Count.ToString());
                foreach (var i in SelectedChannelsIndex)
                {
                    writer.WriteElementString("ChannelID", i.ToString());
                }
                writer.WriteEndElement();
                
                writer.WriteStartElement("Channels");
                writer.WriteAttributeString("Count", Channels.Count.ToString());
                foreach (var i in Channels)
                {
                    writer.WriteElementString("ChannelID", i.ToString());
                }
                writer.WriteEndElement();

                writer.WriteElementString("HasDefaultSegment", HasDefaultSegment.ToString());

                writer.WriteStartElement("Segments");
                // The Count attribute tells Read how many segment elements to consume.
                writer.WriteAttributeString("Count", Segments.Count.ToString());
                foreach (var seg in Segments)
                {
                    seg.Value.Write(writer);
                }
                writer.WriteEndElement();
                
                writer.WriteEndElement();
            }
        }

        public override HashSet<enResultsInput> Read(XmlReader reader)
        {
            var r = new HashSet<enResultsInput>();

            lock (syncLock)
            {
                // Moves to the first node, which must be this class's element; any other name
                // throws FieldAccessException before anything is cleared.
                reader.Read();
                reader.IsStartElement();
                int readVersion = -1;
                if (name == reader.Name)
                {
                    readVersion = int.Parse(reader.GetAttribute("Version"));
                    // Inputs that the file's version did not store are added to r for the caller.
                    if (readVersion < 5)
                    {
                        r.Add(enResultsInput.NaPeaks2D);
                    }
                    if (readVersion < 4)
                    {
                        r.Add(enResultsInput.MinMax);
                    }
                }
                else
                {
                    throw new System.FieldAccessException("Cannot read Well results from results file.");
                }

                // Existing segments, channels and aggregates are discarded only after the header
                // has been checked.
                Clear();

                if (readVersion < 6)
                {
                    ReadPreV6(reader, readVersion, r);
                }
                else
                {
                    // Reads until this element's end tag; empty elements are skipped, so an empty
                    // Segments element adds no segment.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            if (reader.Name == name)
                            {
                                break;
                            }
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (!reader.IsEmptyElement)
                            {
                                if ("ID" == reader.Name)
                                {
                                    ReadWellID(reader);
                                }
                                else if ("Active" == reader.Name)
                                {
                                    IsActive = bool.Parse(reader.ReadString());
                                }
                                else if ("TimeRange" == reader.Name)
                                {
                                    ReadTimeRange(reader);
                                }
                                else if ("SelectedChannels" == reader.Name)
                                {
                                    ReadSelectedChannels(reader);
                                }
                                else if ("HasDefaultSegment" == reader.Name)
                                {
                                    HasDefaultSegment = Boolean.Parse(reader.ReadString());
                                }
                                else if ("Segments" == reader.Name)
                                {
                                    int segmentCount = int.Parse(reader.GetAttribute("Count"));
                                    // A single default segment is rebuilt through
                                    // AddDefaultSegment, which also connects it, and its data is
                                    // read into it. Otherwise each segment is read into a
                                    // placeholder, then keyed by the ID it has after Read and
                                    // connected.
                                    if (HasDefaultSegment && segmentCount == 1)
                                    {
                                        AddDefaultSegment();
                                        var rr = DefaultSegment.Read(reader);
                                        r.UnionWith(rr);
                                    }
                                    else
                                    {
                                        for (int i = 0; i < segmentCount; ++i)
                                        {
                                            var seg = new ResultsSegmentCardio(-1, -1, 0, new TimeRange(), this);
                                            var rr = seg.Read(reader);
                                            r.UnionWith(rr);
                                            Segments.Add(seg.ID, seg);
                                            // Clear emptied Channels, and in files from Write the
                                            // Channels element comes after Segments, so
                                            // ConnectSegment adds no well channels at this point.
                                            ConnectSegment(seg.ID);
                                        }
                                    }
                                }
                                else if ("Channels" == reader.Name)
                                {
                                    ReadChannelsIDs(reader);
                                }
                            }
                        }
                    }
                }
            }
            // Raised even when the file lacked some inputs; the caller learns which ones from the
            // returned set.
            SignalResultsReset();

            return r;
        }

        void ReadPreV6(XmlReader reader, int readVersion, HashSet<enResultsInput> missing)
        {
            // Legacy files keep a single segment's data at well level, so a default segment is
            // created first and filled from those elements.
            AddDefaultSegment();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == name)
                    {
                        break;
                    }
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (!reader.IsEmptyElement)
                    {
                        if ("ID" == reader.Name)
                        {
                            ReadWellID(reader);
                        }
                        else if ("Active" == reader.Name)
                        {
                            IsActive = Boolean.Parse(reader.ReadString());
                        }
                        else if ("TimeRange" == reader.Name)
                        {
                            ReadTimeRange(reader);
                            // The default segment was created with the dose range as it stood
                            // before reading, so it is aligned with the range just read.
                            DefaultSegment.TimeRange = DoseTimeRange;
                        }
                        else if ("SelectedChannel" == reader.Name)
                        {
                            // Older single-selection element, read alongside the newer
                            // SelectedChannels.
                            ReadSelectedChannel(reader);
                        }
                        else if ("SelectedChannels" == reader.Name)
                        {
                            ReadSelectedChannels(reader);
                        }
                        else if ("NaPeaks2D" == reader.Name)
                        {
                            ((ResultsSegmentCardio)DefaultSegment).ReadNaPeaks2D(reader, readVersion);
                        }
                        else if ("Channels" == reader.Name)
                        {
                            // Channel results go into the default segment, and the well's channel
                            // list is then taken from its channel keys; any inputs they lack join
                            // the returned set.
                            var rr = ((ResultsSegmentCardio)DefaultSegment).ReadResultChannels(reader);
                            missing.UnionWith(rr);
                            Channels.AddRange(DefaultSegment.Channels.Keys);
                        }
                        else if ("AverageMinMax" == reader.Name)
                        {
                            ((ResultsSegmentCardio)DefaultSegment).ReadMinMax(reader);
                        }
                    }
                }
            }
        }
    }
    #endregion
}
