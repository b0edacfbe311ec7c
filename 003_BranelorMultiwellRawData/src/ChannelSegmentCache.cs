/*
 * Caches one channel's samples as a sliding window of at most maxNumSegments fixed-length segments
 * kept in time order. Add writes a chunk into the segments it overlaps and adds segments at the
 * front or back as the chunk runs past them, dropping segments from the opposite end at capacity.
 * A chunk that is disjoint from or far beyond the cached span replaces the whole cache. From and
 * To track the written span, and Get rebuilds a contiguous sample array from the overlapping
 * segments.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Branelor.Multiwell.RawData
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class ChannelSegmentCache : IChannelCache
    {
        private long tick;
        private int maxNumSegments;

        public ChannelSegmentCache(int maxSegments, long tick)
        {
            this.tick = tick;
            this.maxNumSegments = maxSegments;
            From = long.MaxValue;
            To = long.MinValue;
        }

        public long From { get; private set; }

        public long To { get; private set; }

        public long CompletedTo => To;

        public int NumSegments => segments.Count;

        /// <summary>
        /// Time span of one segment in the units of tick; each segment holds SegmentLength / tick
        /// samples, so a tick of 1000 gives 60000 samples.
        /// </summary>
        public const long SegmentLength = 60000000L;
        private List<CacheSegment> segments = new List<CacheSegment>();
        private object accessLock = new object();

        public void Add(DataChunk<int> chunk)
        {
            lock (accessLock)
            {
                var from = chunk.TimeStamp;
                var to = chunk.TimeStamp + chunk.Data.Length * tick;

                // Renews when the chunk leaves a gap after To or before From, or reaches more than
                // one segment beyond either end; an empty cache, with From at MaxValue and To at
                // MinValue, renews on its first chunk.
                if (from > To || to < From || from < From - SegmentLength || to > To + SegmentLength)
                {
                    RenewCache(chunk);
                    return;
                }

                // Each pass fills existing segments from from onward; when no segment contains
                // from, one new segment is added before or after and the pass repeats.
                while (from < to)
                {
                    if (!InsertChunkIntoCache(chunk, to, ref from))
                    {
                        if (from < From)
                        {
                            AddSegmentToFront(from);
                        }
                        else
                        {
                            AddSegmentToBack(from);
                        }
                    }
                }
            }
        }

        private bool InsertChunkIntoCache(DataChunk<int> chunk, long end, ref long start)
        {
            var found = false;
            foreach (var segment in segments)
            {
                // Segments are in ascending time order, so after one copy advances start, a later
                // segment in the same loop can continue the copy.
                if (segment.SegmentStart <= start && segment.SegmentEnd > start)
                {
                    // from is the sample index inside the chunk, destOffset the index inside the
                    // segment, and length runs to whichever ends first. Example: with tick 1000,
                    // segment 0..60000000 and a 20-sample chunk at 59990000, 10 samples go here
                    // and start moves to 60000000.
                    var from = (start - chunk.TimeStamp) / tick;
                    var destOffset = (start - segment.SegmentStart) / tick;
                    var length = (Math.Min(segment.SegmentEnd, end) - start) / tick;
                    From = Math.Min(From, start);
                    To = Math.Max(To, start + length * tick);
                    Array.Copy(chunk.Data, from, segment.Data, destOffset, length);
                    start = start + length * tick;
                    found = true;
                    if (start >= end)
                    {
                        break;
                    }
                }
            }
            return found;
        }

        private void AddSegmentToFront(long start)
        {
            // The new segment ends exactly where the first one begins, or starts at start when no
            // segments exist.
            var segmentStart = segments.Count == 0 ? start : segments[0].SegmentStart - SegmentLength;
            var newSegment = new CacheSegment(tick, segmentStart, new int[SegmentLength / tick]);
            // Evicts from the far end and pulls To back to the new last segment's end, so To stays
            // within the remaining segments.
            while (segments.Count >= maxNumSegments)
            {
                // Remove last segment because we do not need it anymore
                segments.RemoveAt(segments.Count - 1);
                To = segments.Count > 0 ? segments[segments.Count - 1].SegmentEnd : long.MinValue;
            }

            segments.Insert(0, newSegment);
        }

        private void AddSegmentToBack(long start)
        {
            // Starts where the written data ends, or at start when nothing has been written.
            var segmentStart = To == long.MinValue ? start : To;
            var newSegment = new CacheSegment(tick, segmentStart, new int[SegmentLength / tick]);
            while (segments.Count >= maxNumSegments)
            {
                // Remove first segment because we do not need it anymore
                segments.RemoveAt(0);
                From = segments.Count > 0 ? segments[0].SegmentStart : long.MaxValue;
            }

            segments.Add(newSegment);
        }

        private void RenewCache(DataChunk<int> chunk)
        {
            var curStart = chunk.TimeStamp;
            var end = chunk.TimeStamp + chunk.Data.Length * tick;
            segments.Clear();

            // At most maxNumSegments segments are filled and later samples are dropped. Example:
            // with 2 segments and tick 1000, a chunk of 150000 samples keeps 120000.
            end = Math.Min(end, curStart + maxNumSegments * SegmentLength);
            From = curStart;
            To = end;

            while (curStart < end)
            {
                var segment = new int[SegmentLength / tick];
                // The last segment may be only partly filled; the rest of it stays zero.
                long length = Math.Min(SegmentLength / tick, (end - curStart) / tick);
                Array.Copy(chunk.Data, (curStart - chunk.TimeStamp) / tick, segment, 0, length);
                var newSegment = new CacheSegment(tick, curStart, segment);
                segments.Add(newSegment);
                curStart += SegmentLength;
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
                    // Parts of the range that no segment covers stay zero.
                    int[] resultArray = new int[(end - start) / tick];

                    foreach (var segment in segments)
                    {
                        // Segments that only touch the range at a boundary pass this test but copy
                        // zero samples.
                        if (segment.SegmentEnd >= start && segment.SegmentStart <= end)
                        {
                            var starti = Math.Max(segment.SegmentStart, start);
                            var endi = Math.Min(segment.SegmentEnd, end);
                            var i0 = (starti - segment.SegmentStart) / tick;
                            var i1 = (starti - start) / tick;
                            var le = (endi - starti) / tick;
                            Array.Copy(segment.Data, i0, resultArray, i1, le);
                        }
                    }

                    return resultArray;
                }
            }
            return Array.Empty<int>();
        }
    }
}
