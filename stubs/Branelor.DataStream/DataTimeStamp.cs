// Stand-in for Branelor.DataStream (the maker's library, not served): DataTimeStamp, the time stamps of one entity found in a time span.
namespace Branelor.DataStream
{
    public class DataTimeStamp
    {
        public int ID { get; }
        public long From { get; }
        public long To { get; }
        /// <summary>True when no time stamps of the entity follow this block.</summary>
        public bool Last { get; }
        public TaggedTimeStamp[] TimeStamps { get; }

        public DataTimeStamp(int id, long from, long to, bool last, long[] timeStamps)
        {
            ID = id;
            From = from;
            To = to;
            Last = last;
            TimeStamps = System.Array.ConvertAll(timeStamps, x => new TaggedTimeStamp(x));
        }

        public long[] GetTimeStampsForAllTags()
        {
            return System.Array.ConvertAll(TimeStamps, x => x.Timestamp);
        }
    }
}
