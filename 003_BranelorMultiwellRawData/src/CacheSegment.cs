/*
 * Holds consecutive samples that start at SegmentStart, one per Tick. SegmentEnd is exclusive:
 * start 100, tick 10 and six samples end at 160.
 */
namespace Branelor.Multiwell.RawData
{
    internal class CacheSegment
    {
        public CacheSegment(long tick, long timeStamp, int[] data)
        {
            Tick = tick;
            SegmentStart = timeStamp;
            Data = data;
        }

        public long Tick { get; }

        public long SegmentStart { get; }

        public int[] Data { get; }

        public long SegmentEnd => SegmentStart + Data.Length * Tick;
    }
}
