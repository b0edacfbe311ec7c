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
        /// <summary>The ID of the segment entity (ID).</summary>
        public int SegmentID => ID;
        /// <summary>The tag stored with the segment (a unit ID, -1 when it has none).</summary>
        public int Tag { get; set; }

        public DataSegment(int id, long timeStamp, bool last, Dictionary<int, T[]> segments)
        {
            ID = id;
            TimeStamp = timeStamp;
            Last = last;
            Segments = segments;
        }

        public DataSegment(int id, long timeStamp, bool last, Dictionary<int, T[]> segments, int tag) : this(id, timeStamp, last, segments)
        {
            Tag = tag;
        }
    }
}