// Stand-in for Branelor.NeuroTools (the maker's library, not served): BurstDetectorAlgorithm, the burst detector of one channel (max-interval method):
// a run of spikes opens with an interval of at most MaxIntervalStart and goes on while the intervals stay within MaxIntervalEnd; it is a burst once it
// holds MinSpikeCount spikes over MinDuration, and a burst that starts within MinIntervalBetween of the last one's end is joined to it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.NeuroTools
{
    public class BurstDetectorAlgorithm
    {
        /// <summary>Start, updates and end of one burst carry the same Burst object, grown in place.</summary>
        public class BurstEventArgs : EventArgs
        {
            public BurstEventArgs(int channelID, Burst burst)
            {
                ChannelID = channelID;
                Burst = burst;
            }

            public int ChannelID { get; }
            public Burst Burst { get; }
        }

        public event EventHandler<BurstEventArgs> EvtBurstStart;
        public event EventHandler<BurstEventArgs> EvtBurstUpdate;
        public event EventHandler<BurstEventArgs> EvtBurstEnd;

        public BurstDetectorAlgorithm(int chID)
        {
            ID = chID;
        }

        public int ID { get; }
        public long MaxIntervalStart { get; set; }
        public long MaxIntervalEnd { get; set; }
        public long MinDuration { get; set; }
        public long MinIntervalBetween { get; set; }
        public int MinSpikeCount { get; set; }

        private long runFirst, runLast;
        private int runCount;
        private bool runInBurst;
        // Spikes after the burst's last one that are not in it yet (without a burst: those of the run).
        private readonly List<long> tail = new List<long>();
        private Burst burst;
        private long burstEnd;

        /// <summary>No spikes come before this time any more.</summary>
        public void SetCurrentTimestamp(long timeStamp)
        {
            Advance(timeStamp);
        }

        public void AddTimestamps(List<long> timeStamps)
        {
            foreach (long t in timeStamps.OrderBy(x => x))
            {
                Advance(t);
                if (runCount == 0)
                    runFirst = t;
                runCount++;
                runLast = t;
                tail.Add(t);

                if (runInBurst)
                {
                    Grow(EvtBurstUpdate);
                }
                else if (runCount >= MinSpikeCount && runLast - runFirst >= MinDuration)
                {
                    bool join = burst != null && runFirst - burstEnd <= MinIntervalBetween;
                    if (!join)
                    {
                        End();
                        burst = new Burst { Timestamp = runFirst };
                    }
                    Grow(join ? EvtBurstUpdate : EvtBurstStart);
                    runInBurst = true;
                }
            }
        }

        private void Advance(long time)
        {
            if (runCount > 0 && time - runLast > (runCount == 1 ? MaxIntervalStart : MaxIntervalEnd))
            {
                runCount = 0;
                runInBurst = false;
                if (burst == null)
                    tail.Clear();
            }
            if (burst != null && !runInBurst && time - burstEnd > MinIntervalBetween && (runCount == 0 || runFirst - burstEnd > MinIntervalBetween))
                End();
        }

        private void Grow(EventHandler<BurstEventArgs> evt)
        {
            burst.SpikeCount += tail.Count;
            burstEnd = tail.Last();
            tail.Clear();
            burst.Duration = burstEnd - burst.Timestamp;
            burst.SpikeFrequency = burst.Duration > 0 ? burst.SpikeCount / (burst.Duration * 1e-6) : 0;
            evt?.Invoke(this, new BurstEventArgs(ID, burst));
        }

        private void End()
        {
            if (burst == null)
                return;
            Burst ended = burst;
            burst = null;
            tail.RemoveAll(x => runCount == 0 || x < runFirst);
            EvtBurstEnd?.Invoke(this, new BurstEventArgs(ID, ended));
        }

        /// <summary>Ends the open burst: no more spikes follow.</summary>
        public void Flush()
        {
            runCount = 0;
            runInBurst = false;
            End();
            tail.Clear();
        }

        public void Reset()
        {
            runCount = 0;
            runInBurst = false;
            burst = null;
            tail.Clear();
        }
    }
}
