/*
 * Cuts one channel's sample chunks down to the parts that fall inside a set of time segments. Each
 * chunk spans its timestamp plus tick times its sample count. A chunk wholly inside is passed
 * through, one partly inside is copied out once per overlapping segment, and one outside yields
 * nothing. Tick and the segment range are set from outside, as TimeSegmentSelector does.
 */
using Branelor.DataStream;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.RawData
{
    public class TimeSegmentFilterAlgorithm
    {
        public int ID { get; }

        private object settingsLock = new object();
        /// <summary>
        /// Sample spacing in timestamp units. Offsets and lengths for partly covered chunks divide
        /// by it, so a zero tick throws there.
        /// </summary>
        private long tick;

        public long Tick
        {
            get { return tick; }
            set
            {
                lock (settingsLock)
                {
                    tick = value;
                }
            }
        }

        private SegmentedTimeRange segmentedTimeRange;

        public SegmentedTimeRange SegmentedTimeRange
        {
            get { return segmentedTimeRange; }
            set
            {
                lock (settingsLock)
                {
                    segmentedTimeRange = value;
                }
            }
        }

        public TimeSegmentFilterAlgorithm(int chID)
        {
            ID = chID;
            // Starts from a cleared range until settings assign one.
            SegmentedTimeRange = new SegmentedTimeRange(0, 0);
            SegmentedTimeRange.Clear();
        }

        public List<DataChunk<int>> FilterDataChunk(DataChunk<int> data)
        {
            List<DataChunk<int>> newChunks = new List<DataChunk<int>>();
            var timeRange = new TimeRange(data.TimeStamp, (data.TimeStamp + tick * data.Data.Length));

            if (segmentedTimeRange.ContainsFull(timeRange))
            {
                newChunks.Add(data);
            }
            else if (segmentedTimeRange.ContainsPartial(timeRange))
            {
                List<TimeRange> containedSegments = segmentedTimeRange.GetTimeRangeWithin(timeRange).GetSegments();

                foreach (TimeRange segment in containedSegments)
                {
                    // Example: a chunk at 1000 with tick 100 and 10 samples spans 1000 to 2000. A
                    // segment from 1200 to 1500 gives start 2 and numSamples 3, copying samples 2,
                    // 3 and 4.
                    int start = (int)((segment.From - data.TimeStamp) / tick);
                    int numSamples = (int)(segment.Duration / tick);

                    if (start < 0 || start + numSamples > data.Data.Length)
                        throw new IndexOutOfRangeException("Index is out of range!");

                    int[] newData = new int[numSamples];
                    Array.Copy(data.Data, start, newData, 0, numSamples);
                    // Each piece starts at its segment's From and keeps the source chunk's Last
                    // flag.
                    DataChunk<int> channelPacket = new DataChunk<int>(data.ID, segment.From, data.Last, newData);

                    newChunks.Add(channelPacket);
                }
            }

            return newChunks;
        }
    }
}
