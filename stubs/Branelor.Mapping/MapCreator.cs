// Stand-in for Branelor.Mapping (the maker's library, not served): MapCreator, builds the map of one time
// stamp from the values of the shown channels.
using System.Collections.Generic;

namespace Branelor.Mapping
{
    public class MapCreator
    {
        /// <summary>Time stamp of the last map.</summary>
        public long TimeStamp { get; private set; } = -1;

        /// <summary>Value of each shown channel in the last map; a channel under its threshold shows 0.</summary>
        public Dictionary<int, long> Map { get; private set; } = new Dictionary<int, long>();

        /// <summary>Starts over: the next map is the first.</summary>
        public void Update()
        {
            TimeStamp = -1;
            Map = new Dictionary<int, long>();
        }

        public void Create(long ts, List<int> chIDs, Dictionary<int, long> data, Dictionary<int, long> thresholds)
        {
            var map = new Dictionary<int, long>();
            foreach (int chID in chIDs)
            {
                if (!data.ContainsKey(chID))
                    continue;
                long value = data[chID];
                if (thresholds.ContainsKey(chID) && System.Math.Abs(value) < thresholds[chID])
                    value = 0;
                map[chID] = value;
            }
            TimeStamp = ts;
            Map = map;
        }
    }
}
