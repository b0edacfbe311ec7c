/*
 * Caches one channel's samples for a fixed span in a single array preallocated from first to last,
 * one slot per tick. Add copies each chunk to its slot offset and widens From and To. Get copies
 * back the part of a request that lies inside From and To, with unwritten slots left as zero.
 */
using System;
using Branelor.DataStream;
using System.Diagnostics.CodeAnalysis;

namespace Branelor.Multiwell.RawData
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class ChannelCache : CacheSegment, IChannelCache
    {
        /// <summary>
        /// The span from first to last fixes the array size; a chunk reaching outside it makes
        /// Array.Copy throw.
        /// </summary>
        public ChannelCache(long first, long last, long tick)
            : base(tick, first, new int[(int)((last - first) / tick)])
        {
            From = long.MaxValue;
            To = long.MinValue;
            CompletedTo = long.MinValue;
        }

        public long From { get; private set; }

        public long To { get; private set; }

        public long CompletedTo { get; private set; }

        private object accessLock = new object();

        public void Add(DataChunk<int> chunk)
        {
            lock (accessLock)
            {
                var destOffset = (chunk.TimeStamp - SegmentStart) / Tick;
                var from = chunk.TimeStamp;
                var to = chunk.TimeStamp + chunk.Data.Length * Tick;

                From = Math.Min(From, from);
                To = Math.Max(To, to);

                // CompletedTo grows only while chunks continue from it: after 0..100 it is 100, a
                // chunk at 200..300 leaves it unchanged, and a later 100..200 moves it to 200.
                if ((from <= CompletedTo && to >= CompletedTo) || CompletedTo == long.MinValue)
                {
                    CompletedTo = to;
                }

                Array.Copy(chunk.Data, 0, Data, destOffset, chunk.Data.Length);
            }
        }

        public int[] Get(long from, long to)
        {
            lock (accessLock)
            {
                var start = Math.Max(From, from);
                var end = Math.Min(To, to);

                if (start < end)
                {
                    int[] resultArray = new int[(end - start) / Tick];
                    var sourceOffset = (start - SegmentStart) / Tick;
                    Array.Copy(Data, sourceOffset, resultArray, 0, resultArray.Length);
                    return resultArray;
                }
            }
            return Array.Empty<int>();
        }
    }
}
