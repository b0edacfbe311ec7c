/*
 * Holds one channel's spike and burst results and keeps them in step with readers and listeners.
 * Spike timestamps, spike cutouts, bursts and the gaps between bursts live in four lists guarded
 * by the inherited syncLock. Each Add or Set method changes a list under the lock, then, after
 * releasing it, raises its own event where it has one and a parameter-change signal. Inter-burst
 * intervals are never set directly; AddBurst, SetBursts and Read derive them from consecutive
 * bursts. Write and Read turn timestamps and bursts into versioned XML and back, and both Clear
 * and Read end with a results-reset signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.NeuroTools;
using Branelor.Multiwell.Cardio;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Results
{
    public class ResultsChannelNeuro : ResultsChannel
    {
        #region NestedTypes

        #region EventArgs

        /// <summary>
        /// Carries a batch of spike timestamps and the parent segment's duration at the moment of
        /// raising. AddSpikeTimeStamps passes only the new batch, while SetSpikeTimeStamps passes
        /// the full replacement list.
        /// </summary>
        public class TimeStampsEventArgs : BaseResults.NewResultEventArgs
        {
            public List<long> TimeStamps { get; }
            public long Duration { get; }

            public TimeStampsEventArgs(ChannelResultAddress address, List<long> timeStamps, long duration)
                : base(address)
            {
                TimeStamps = timeStamps;
                Duration = duration;
            }
        }

        /// <summary>
        /// Carries one burst; SetBursts raises one of these per burst, in list order.
        /// </summary>
        public class BurstEventArgs : BaseResults.NewResultEventArgs
        {
            public Burst Burst { get; }

            public BurstEventArgs(ChannelResultAddress address, Burst burst) :
                base(address)
            {
                Burst = burst;
            }
        }

        /// <summary>
        /// Carries one gap from the end of a burst to the start of the next, in the same units as
        /// the burst timestamps.
        /// </summary>
        public class InterBurstIntervalEventArgs : BaseResults.NewResultEventArgs
        {
            public long InterBurstInterval { get; }
            public InterBurstIntervalEventArgs(ChannelResultAddress address, long interBurstInterval) :
                base(address)
            {
                InterBurstInterval = interBurstInterval;
            }
        }

        

        #endregion EventArgs

        #endregion NestedTypes
        /// <summary>
        /// Version stamped into the XML; Read still accepts older layouts and branches on versions
        /// below 3 and below 4.
        /// </summary>
        private const int writeVersion = 4;
        private const string name = "ResultsChannelNeuro";

        /// <summary>
        /// Expected in ascending order, because GetSpikeTimeStamps(long) scans backwards and stops
        /// at the first value below its bound.
        /// </summary>
        private List<long> spikeTimeStamps;
        private List<Spike> spikeCutouts;
        private List<Burst> bursts;
        /// <summary>
        /// Entry k is the gap between consecutive bursts. When AddBurst is called with its ignore
        /// flag set, no gap is stored, so the count can fall below bursts.Count - 1.
        /// </summary>
        private List<long> interBurstIntervals;

        public event EventHandler<TimeStampsEventArgs> EvtNewTimeStamps;
        public event EventHandler<BurstEventArgs> EvtNewBurst;
        public event EventHandler<InterBurstIntervalEventArgs> EvtNewInterBurstInterval;

        /// <summary>
        /// The four lists start empty, and exponent goes into the inherited signalExponent.
        /// </summary>
        internal ResultsChannelNeuro(ResultsSegment parentSegment, int id, int exponent) :
            base(id, parentSegment)
        {
            spikeTimeStamps = new List<long>();
            spikeCutouts = new List<Spike>();
            bursts = new List<Burst>();
            interBurstIntervals = new List<long>();
            signalExponent = exponent;
        }


        /// <summary>
        /// The lock covers only the list change; the event and the SpikeCount signal run after it
        /// is released. Listeners receive the batch t itself, not the accumulated list.
        /// </summary>
        internal void AddSpikeTimeStamps(List<long> t)
        {
            lock (syncLock)
            {
                spikeTimeStamps.AddRange(t);
            }

            EvtNewTimeStamps?.Invoke(this, new TimeStampsEventArgs(GetResultAddress(), t, ParentSegment.TimeRange.Duration));
            SignalParameterChanged(enResultsInput.SpikeCount);
        }

        public List<long> GetSpikeTimeStamps()
        {
            return spikeTimeStamps;
        }

        /// <summary>
        /// Returns a new list of the spikes at or after from. If the segment ends at or before
        /// from, the result is empty; if it starts at or after from, all spikes are copied.
        /// Otherwise the scan finds the last spike below from. Example: spikes 1200, 2500, 3000,
        /// 4100 with from 3000 find 2500 at index 1, so ind is 2 and the result is 3000, 4100. If
        /// no spike is below from, ind stays 0 and all are returned.
        /// </summary>
        public List<long> GetSpikeTimeStamps(long from)
        {
            List<long> timeStamps = new List<long>();

            lock(syncLock)
            {
                if(ParentSegment.TimeRange.To <= from)
                {
                    return timeStamps;//no spikes;
                }
                else if(ParentSegment.TimeRange.From >= from)
                {
                    timeStamps.AddRange(spikeTimeStamps);//complete segment contained
                    return timeStamps;
                }

                if(spikeTimeStamps.Count > 0)
                {
                    int ind = 0;
                    for(int i = spikeTimeStamps.Count - 1 ; i >= 0 ; i--)
                    {
                        if(spikeTimeStamps[i] < from)
                        {
                            ind = i + 1;
                            break;
                        }
                    }

                    // When every spike is below from, ind equals Count and the result stays empty.
                    if(ind < spikeTimeStamps.Count)
                    {
                        timeStamps = spikeTimeStamps.GetRange(ind, spikeTimeStamps.Count - ind);
                    }
                }

            }
            return timeStamps;
        }

        /// <summary>
        /// Replaces the whole list; listeners receive the caller's timeStamps list as the batch.
        /// </summary>
        internal void SetSpikeTimeStamps(List<long> timeStamps)
        {
            lock (syncLock)
            {
                spikeTimeStamps.Clear();
                spikeTimeStamps.AddRange(timeStamps);
            }

            EvtNewTimeStamps?.Invoke(this, new TimeStampsEventArgs(GetResultAddress(), timeStamps, ParentSegment.TimeRange.Duration));
            SignalParameterChanged(enResultsInput.SpikeCount);
        }

        /// <summary>
        /// No dedicated event here, only the SpikeCutouts parameter signal.
        /// </summary>
        internal void AddSpikeCutouts(IEnumerable<Spike> cutouts)
        {
            lock (syncLock)
            {
                spikeCutouts.AddRange(cutouts);
            }

            SignalParameterChanged(enResultsInput.SpikeCutouts);
        }

        public List<Spike> GetSpikeCutouts()
        {
            return spikeCutouts;
        }

        internal void SetSpikeCutouts(IEnumerable<Spike> cutouts)
        {
            lock (syncLock)
            {
                spikeCutouts.Clear();
                spikeCutouts.AddRange(cutouts);
            }
            SignalParameterChanged(enResultsInput.SpikeCutouts);
        }

        /// <summary>
        /// The gap is the new burst's start minus the previous burst's end. Example: a burst at 100
        /// lasting 50, followed by one at 300, gives 150. No gap is stored for the first burst or
        /// when ignoreInterBurstInterval is true.
        /// </summary>
        internal void AddBurst(Burst burst, bool ignoreInterBurstInterval)
        {
            // -1 marks that no gap was computed in this call.
            long interBurstInterval = -1;
            lock (syncLock)
            {
                bursts.Add(burst);
                if (bursts.Count > 1 && !ignoreInterBurstInterval)
                {
                    interBurstInterval = burst.Timestamp - (bursts[bursts.Count - 2].Timestamp + bursts[bursts.Count - 2].Duration);
                    interBurstIntervals.Add(interBurstInterval);
                }
            }
            EvtNewBurst?.Invoke(this, new BurstEventArgs(GetResultAddress(), burst));
            // Only gaps of zero or more are announced; a negative gap from overlapping bursts is
            // stored but raises no event.
            if (interBurstInterval > -1)
            {
                EvtNewInterBurstInterval?.Invoke(this, new InterBurstIntervalEventArgs(GetResultAddress(), interBurstInterval));
            }

            SignalParameterChanged(enResultsInput.Burst);
        }

        public List<Burst> GetBursts()
        {
            return bursts;
        }

        /// <summary>
        /// Returns a new list of the bursts that end at or after from, so a burst that began
        /// earlier but overlaps from is included. Example: bursts (start 100, length 50), (300,
        /// 100), (600, 20) with from 350. The scan finds that ends 620 and 400 are not below 350
        /// but end 150 is, so ind is 1 and the bursts at 300 and 600 are returned. Unlike
        /// GetSpikeTimeStamps, this does not consult the segment's time range.
        /// </summary>
        public List<Burst> GetBursts(long from)
        {
            List<Burst> burst = new List<Burst>();

            lock(syncLock)
            {
                if(bursts.Count > 0)
                {
                    int ind = 0;
                    for(int i = bursts.Count - 1 ; i >= 0 ; i--)
                    {
                        if((bursts[i].Timestamp + bursts[i].Duration) < from)
                        {
                            ind = i + 1;
                            break;
                        }
                    }

                    if(ind < bursts.Count)
                    {
                        burst = bursts.GetRange(ind, bursts.Count - ind);
                    }
                }
            }

            return burst;
        }

        /// <summary>
        /// Rebuilds every gap from scratch for each consecutive pair, with no pair skipped. It
        /// keeps the new gaps in addedIntervals and a copy of the bursts so that the events can run
        /// without the lock.
        /// </summary>
        internal void SetBursts(IEnumerable<Burst> newBursts)
        {
            List<Burst> addedBursts;
            List<long> addedIntervals = new List<long>();
            lock (syncLock)
            {
                bursts.Clear();
                interBurstIntervals.Clear();
                bursts.AddRange(newBursts);
                for (int i = 1; i < bursts.Count; ++i)
                {
                    addedIntervals.Add(bursts[i].Timestamp - (bursts[i - 1].Timestamp + bursts[i - 1].Duration));
                }
                interBurstIntervals.AddRange(addedIntervals);
                addedBursts = new List<Burst>(bursts);
            }

            // This loop runs after the lock is released and raises events from copies taken under
            // it.
            for (int i = 0; i < addedBursts.Count; ++i)
            {
                EvtNewBurst?.Invoke(this, new BurstEventArgs(GetResultAddress(), addedBursts[i]));
                if (i > 0)
                {
                    // Gap i - 1 lies between bursts i - 1 and i, so each gap is announced right
                    // after the burst it leads up to.
                    long interBurstInterval = addedIntervals[i - 1];
                    if (interBurstInterval > -1)
                    {
                        EvtNewInterBurstInterval?.Invoke(this, new InterBurstIntervalEventArgs(GetResultAddress(), interBurstInterval));
                    }
                }
            }

            SignalParameterChanged(enResultsInput.Burst);
        }

        public List<long> GetInterBurstsIntervals()
        {
            return interBurstIntervals;
        }

        /// <summary>
        /// Empties all four lists under one lock so that lock-holding readers see either the old
        /// state or the empty one. It then signals a reset rather than individual parameter
        /// changes.
        /// </summary>
        internal void Clear()
        {
            lock (syncLock)
            {
                spikeTimeStamps.Clear();
                spikeCutouts.Clear();
                bursts.Clear();
                interBurstIntervals.Clear();
            }

            SignalResultsReset();
        }

        /// <summary>
        /// Writes the ID, active flag, spike timestamps and bursts under the lock. Spike cutouts
        /// and inter-burst intervals are not written; Read rebuilds the intervals from the bursts.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            lock (syncLock)
            {
                writer.WriteStartElement(name);
                writer.WriteAttributeString("Version", writeVersion.ToString());
                writer.WriteElementString("ID", this.ID.ToString());
                writer.WriteElementString("Active", IsActive.ToString());

                //do not write cutouts!!!!!

                writer.WriteStartElement("TimeStamps");
                writer.WriteAttributeString("Count", spikeTimeStamps.Count.ToString());
                // Version 4 layout puts all timestamps in one space-separated attribute, such as
                // 120 480 905, which Read splits on single spaces.
                writer.WriteAttributeString("TimeStamps", String.Join(" ", spikeTimeStamps));
                
                writer.WriteEndElement();

                writer.WriteStartElement("Bursts");
                writer.WriteAttributeString("Count", bursts.Count.ToString());
                foreach (Burst burst in bursts)
                {
                    burst.Write(writer);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Replaces the contents of the four lists with the source's, without taking the lock or
        /// raising events. The list objects themselves stay the same, and a source of another
        /// channel type leaves this channel unchanged.
        /// </summary>
        protected override void CopyInternal(ResultsChannel source)
        {
            ResultsChannelNeuro c = source as ResultsChannelNeuro;

            if (c != null)
            {
                spikeTimeStamps.Clear();
                spikeCutouts.Clear();
                bursts.Clear();
                interBurstIntervals.Clear();

                spikeTimeStamps.AddRange(c.spikeTimeStamps);
                spikeCutouts.AddRange(c.spikeCutouts);
                bursts.AddRange(c.bursts);
                interBurstIntervals.AddRange(c.interBurstIntervals);
            }
        }

        /// <summary>
        /// The reader must sit just before this channel's element: the first Read moves onto it,
        /// and any other element name throws FieldAccessException. Child elements are then handled
        /// until the matching end element. The returned set names parameters the caller must
        /// recompute, which is ActiveChannels for files below version 3.
        /// </summary>
        public override HashSet<enResultsInput> Read(XmlReader reader)
        {
            HashSet<enResultsInput> changedParameters = new HashSet<enResultsInput>();

            lock (syncLock)
            {
                reader.Read();
                reader.IsStartElement();
                int ver = 0;
                if (name == reader.Name)
                {
                    ver = int.Parse(reader.GetAttribute("Version"));
                    if(ver < 3)
                    {
                        changedParameters.Add(enResultsInput.ActiveChannels);
                    }
                }
                else
                {
                    throw new System.FieldAccessException("Cannot read Channel results from results file.");
                }

                
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    {
                        break;
                    }

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if ("ID" == reader.Name)
                        {
                            this.ID = int.Parse(reader.ReadString());
                        }
                        else if ("Active" == reader.Name)
                        {
                            IsActive = bool.Parse(reader.ReadString());
                        }
                        else if ("TimeStamps" == reader.Name)
                        {
                            spikeTimeStamps.Clear();
                            int count = int.Parse(reader.GetAttribute("Count"));
                            // Versions below 4 store one child element per spike with a TimeStamp
                            // attribute; a child without that attribute is skipped but still
                            // counted.
                            if (ver < 4)
                            {
                                for (int i = 0; i < count; ++i)
                                {
                                    reader.Read();
                                    reader.IsStartElement();
                                    if (reader.GetAttribute("TimeStamp") != null)
                                    {
                                        spikeTimeStamps.Add(long.Parse(reader.GetAttribute("TimeStamp")));
                                    }
                                }
                            }
                            else
                            {
                                string timeStamps = reader.GetAttribute("TimeStamps");
                                if(!string.IsNullOrEmpty(timeStamps))
                                {
                                    // With a positive segment duration, only spikes inside the
                                    // segment's time range are kept; a zero or negative duration
                                    // keeps every stored spike.
                                    if(ParentSegment.TimeRange.Duration > 0)
                                    {
                                        foreach(var ts in timeStamps.Split(' '))
                                        {
                                            var spkT = long.Parse(ts);
                                            if(ParentSegment.TimeRange.Contains(spkT))
                                            {
                                                spikeTimeStamps.Add(spkT);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        foreach (var ts in timeStamps.Split(' '))
                                        {
                                            spikeTimeStamps.Add(long.Parse(ts));
                                        }
                                    }
                                }    
                            }
                        }
                        else if ("Bursts" == reader.Name)
                        {
                            // Gaps are rebuilt for every consecutive pair as bursts are read, the
                            // same way SetBursts computes them.
                            bursts.Clear();
                            interBurstIntervals.Clear();
                            int count = int.Parse(reader.GetAttribute("Count"));
                            for(int i = 0 ; i < count ; ++i)
                            {
                                Burst burst = new Burst();
                                burst.Read(reader);
                                bursts.Add(burst);
                                if(i > 0)
                                {
                                    long interBurstInterval = burst.Timestamp - (bursts[bursts.Count-2].Timestamp + bursts[bursts.Count-2].Duration);
                                    interBurstIntervals.Add(interBurstInterval);
                                }
                            }
                        }
                    }
                }
            }
            // Raised once, after the lock is released and the data is loaded; no per-item events
            // are raised while reading.
            SignalResultsReset();
            return changedParameters;
        }

    }
}
