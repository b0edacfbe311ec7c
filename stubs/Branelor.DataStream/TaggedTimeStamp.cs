// Stand-in for Branelor.DataStream (the maker's library, not served): TaggedTimeStamp, one time stamp of a DataTimeStamp block (the stand-in carries no tags: no caller reads one).
namespace Branelor.DataStream
{
    public struct TaggedTimeStamp
    {
        public TaggedTimeStamp(long timestamp)
        {
            Timestamp = timestamp;
        }

        public long Timestamp { get; }
    }
}
