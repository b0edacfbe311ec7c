// Stand-in for Branelor.DataStream (the maker's library, not served): DataSegment<T>, the cutouts of one segment entity at one time stamp, keyed by channel.
using System.Collections.Generic;

namespace Branelor.DataStream
{
    public class DataSegment<T>
    {
        public int ID { get; }
        public long TimeStamp { get; }
        public bool Last { get; }
        public Dictionary<int, T[]> Segments { get; }

        public DataSegment(int id, long timeStamp, bool last, Dictionary<int, T[]> segments)
        {
            ID = id;
            TimeStamp = timeStamp;
            Last = last;
            Segments = segments;
        }
    }
}