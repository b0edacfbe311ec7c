// Stand-in for Branelor.DataStream (the maker's library, not served): RawDataPacket<T>, the data of one channel over a time span.
namespace Branelor.DataStream
{
    public class RawDataPacket<T> where T : struct
    {
        public long From { get; }
        public long To { get; }
        /// <summary>The samples of each channel, keyed by channel ID.</summary>
        public System.Collections.Generic.Dictionary<int, DataChunk<T>> Data { get; }

        public RawDataPacket(long from, long to, System.Collections.Generic.Dictionary<int, DataChunk<T>> data)
        {
            From = from;
            To = to;
            Data = data;
        }
    }
}
