// Stand-in for Branelor.NeuroTools (the maker's library, not served): NetworkBurstDetectorAlgorithm, the network burst detector of one well; here how it
// counts spikes, and the detection: the overlapping bursts of the well's channels form a network burst when at least MinChannelsActive channels take part
// and at least MinSimultaneousChannels burst at one time; it is decided once MaxSpikeBurstDecisionDelay has passed after its end (no burst can join later).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.NeuroTools
{
    public class NetworkBurstDetectorAlgorithm
    {
        public enum enSpikeCountMode
        {
            ActiveChannels,
            AllInDuration,
            NoCount,
            None,
            ParticipatingBursts,
            ParticipatingIndividualTimerange,
            ParticipatingOnly,
            TotalRange,
            Unspecified,
            WholeTimerange
        }

        public class NetworkBurstEventArgs : EventArgs
        {
            public NetworkBurstEventArgs(int id, NetworkBurst networkBurst)
            {
                ID = id;
                NetworkBurst = networkBurst;
            }

            /// <summary>The well.</summary>
            public int ID { get; }
            public NetworkBurst NetworkBurst { get; }
        }

        /// <summary>Asks the handler for the spikes of the well in From..To; it answers through SetSpikeCountCallback.</summary>
        public class SpikeCountRequestEventArgs : EventArgs
        {
            private readonly Action<int, int> callback;

            public SpikeCountRequestEventArgs(int id, enSpikeCountMode spikeCountMode, long from, long to, List<ChannelBurstActivity> participating, Action<int, int> callback)
            {
                ID = id;
                SpikeCountMode = spikeCountMode;
                From = from;
                To = to;
                Participating = participating;
                this.callback = callback;
            }

            public int ID { get; }
            public enSpikeCountMode SpikeCountMode { get; }
            public long From { get; }
            public long To { get; }
            /// <summary>The change points of the network burst in time order, the last one at its end with no channel.</summary>
            public List<ChannelBurstActivity> Participating { get; }

            public void SetSpikeCountCallback(int spikeCount, int wellSize)
            {
                callback(spikeCount, wellSize);
            }
        }

        public event EventHandler<NetworkBurstEventArgs> EvtNetworkBurstDetected;
        public event EventHandler<SpikeCountRequestEventArgs> EvtRequestSpikeCount;

        public NetworkBurstDetectorAlgorithm(int wellID)
        {
            ID = wellID;
        }

        public int ID { get; }
        public int MinChannelsActive { get; set; }
        public int MinSimultaneousChannels { get; set; }
        public long MaxSpikeBurstDecisionDelay { get; set; }
        public enSpikeCountMode SpikeCountMode { get; set; }

        private readonly object sync = new object();
        private readonly Dictionary<int, Dictionary<long, Burst>> bursts = new Dictionary<int, Dictionary<long, Burst>>();
        private long decidedUntil = long.MinValue;
        private long now = long.MinValue;

        /// <summary>Bursts of the well's channels, keyed by channel; a burst given again (same start) replaces the earlier one.</summary>
        public void AddBursts(Dictionary<int, List<Burst>> channelBursts)
        {
            lock (sync)
            {
                foreach (var channel in channelBursts)
                {
                    if (!bursts.ContainsKey(channel.Key))
                        bursts[channel.Key] = new Dictionary<long, Burst>();
                    foreach (Burst burst in channel.Value.Where(x => x.Timestamp > decidedUntil))
                        bursts[channel.Key][burst.Timestamp] = burst;
                }
                Decide(false);
            }
        }

        public void SetCurrentTimestamp(long timeStamp)
        {
            lock (sync)
            {
                now = timeStamp;
                Decide(false);
            }
        }

        /// <summary>Offline: detects the network bursts among the bursts given, all at once.</summary>
        public void Detect(Dictionary<int, List<Burst>> channelBursts)
        {
            AddBursts(channelBursts);
            Flush();
        }

        /// <summary>Decides all bursts held: no more follow.</summary>
        public void Flush()
        {
            lock (sync)
                Decide(true);
        }

        public void Reset()
        {
            lock (sync)
            {
                bursts.Clear();
                decidedUntil = long.MinValue;
                now = long.MinValue;
            }
        }

        private void Decide(bool all)
        {
            long horizon = all ? long.MaxValue : now == long.MinValue ? long.MinValue : now - MaxSpikeBurstDecisionDelay;
            var list = bursts.SelectMany(c => c.Value.Values.Select(b => new KeyValuePair<int, Burst>(c.Key, b))).OrderBy(x => x.Value.Timestamp).ToList();
            int i = 0;
            while (i < list.Count)
            {
                long start = list[i].Value.Timestamp, end = start + list[i].Value.Duration;
                int j = i + 1;
                for (; j < list.Count && list[j].Value.Timestamp <= end; j++)
                    end = Math.Max(end, list[j].Value.Timestamp + list[j].Value.Duration);
                if (end >= horizon)
                    break;

                List<KeyValuePair<int, Burst>> cluster = list.GetRange(i, j - i);
                foreach (var x in cluster)
                    bursts[x.Key].Remove(x.Value.Timestamp);
                decidedUntil = end;
                Evaluate(cluster, start, end);
                i = j;
            }
        }

        private void Evaluate(List<KeyValuePair<int, Burst>> cluster, long start, long end)
        {
            int channels = cluster.Select(x => x.Key).Distinct().Count();
            var activities = cluster.SelectMany(x => new[] { x.Value.Timestamp, x.Value.Timestamp + x.Value.Duration }).Distinct().OrderBy(t => t)
                .Select(t => new ChannelBurstActivity(t, cluster.Where(x => x.Value.Timestamp <= t && t < x.Value.Timestamp + x.Value.Duration).Select(x => x.Key).Distinct().ToList()))
                .ToList();
            if (channels < MinChannelsActive || activities.Max(x => x.BurstingChannels.Count) < MinSimultaneousChannels)
                return;

            var networkBurst = new NetworkBurst { Timestamp = start, Duration = end - start };
            Action<int, int> setSpikeCount = (spikeCount, wellSize) =>
            {
                networkBurst.SpikeCount = spikeCount;
                networkBurst.SpikeFrequency = networkBurst.Duration > 0 && wellSize > 0 ? spikeCount / (networkBurst.Duration * 1e-6) / wellSize : 0;
            };
            switch (SpikeCountMode)
            {
                case enSpikeCountMode.ParticipatingOnly:
                case enSpikeCountMode.ParticipatingIndividualTimerange:
                case enSpikeCountMode.TotalRange:
                case enSpikeCountMode.WholeTimerange:
                case enSpikeCountMode.AllInDuration:
                    EvtRequestSpikeCount?.Invoke(this, new SpikeCountRequestEventArgs(ID, SpikeCountMode, start, end, activities, setSpikeCount));
                    break;
                case enSpikeCountMode.NoCount:
                case enSpikeCountMode.None:
                    break;
                default:
                    // The spikes of the bursts that make up the network burst.
                    setSpikeCount(cluster.Sum(x => x.Value.SpikeCount), channels);
                    break;
            }
            EvtNetworkBurstDetected?.Invoke(this, new NetworkBurstEventArgs(ID, networkBurst));
        }
    }
}
