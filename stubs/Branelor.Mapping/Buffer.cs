// Stand-in for Branelor.Mapping (the maker's library, not served): Buffer, the raw samples of each channel
// from a start time on, one tick apart, read back by time stamp.
using System.Collections.Generic;

namespace Branelor.Mapping
{
    public class Buffer
    {
        private readonly long tick;
        private readonly Dictionary<int, long> start = new Dictionary<int, long>();
        private readonly Dictionary<int, List<int>> samples = new Dictionary<int, List<int>>();

        public Buffer(long tick)
        {
            this.tick = tick;
        }

        /// <summary>Appends samples of a channel; the first write of a channel sets its start time.</summary>
        public void Write(int chID, long timeStamp, int[] data)
        {
            lock (samples)
            {
                if (!samples.ContainsKey(chID))
                {
                    start[chID] = timeStamp;
                    samples[chID] = new List<int>();
                }
                samples[chID].AddRange(data);
            }
        }

        /// <summary>The sample at time stamp ts of each of the channels that holds one.</summary>
        public Dictionary<int, int> Get(List<int> chIDs, long ts)
        {
            var result = new Dictionary<int, int>();
            lock (samples)
            {
                foreach (int chID in chIDs)
                {
                    if (!samples.ContainsKey(chID) || ts < start[chID])
                        continue;
                    long i = (ts - start[chID]) / tick;
                    if (i < samples[chID].Count)
                        result[chID] = samples[chID][(int)i];
                }
            }
            return result;
        }
    }
}
