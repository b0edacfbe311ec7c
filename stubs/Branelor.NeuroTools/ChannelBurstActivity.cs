// Stand-in for Branelor.NeuroTools (the maker's library, not served): ChannelBurstActivity, a change point within a network burst: from Timestamp on, the channels in BurstingChannels burst.
using System.Collections.Generic;

namespace Branelor.NeuroTools
{
    public class ChannelBurstActivity
    {
        public ChannelBurstActivity(long timestamp, List<int> burstingChannels)
        {
            Timestamp = timestamp;
            BurstingChannels = burstingChannels;
        }

        public long Timestamp { get; }
        public List<int> BurstingChannels { get; }
    }
}
