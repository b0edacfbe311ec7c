/*
 * Reads stored averaged waveforms per channel out of a segment-based file. Each reader picks the
 * Average-subtype segment stream, choosing by label when there are several. It then positions the
 * wrapped reader on a channel's segment and turns a stored average record into an Average that
 * carries that segment's pre and post intervals. GetAverages collects these per channel, and file,
 * recording and position calls are delegated to the wrapped reader. The int variant filters
 * records by time range, while the long (2D) variant takes the first record and rescales it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.FileIO
{
    public abstract class BaseAverageReader<T> : BaseSegmentReader<T>, IAverageProvider where T : struct
    {
        public abstract Average GetAverage(int chID, TimeRange timeRange);

        /// <summary>
        /// Stored on the wrapped reader, so it is shared with any other user of the same reader.
        /// </summary>
        public int RecordingID { get => reader.RecordingID; set => reader.RecordingID = value; }

        protected BaseAverageReader(ISegmentReader<T> reader) : base(reader, enSegmentSubType.Average)
        {
        }

        public void FileOpen(string fileName)
        {
            reader.FileOpen(fileName);
        }

        public void FileClose()
        {
            reader.FileClose();
        }

        public Dictionary<int, Average> GetAverages(TimeRange timeRange)
        {
            // Queries every channel that has a segment entity.
            return GetAverages(mapSegmentEntity.Keys, timeRange);
        }

        /// <summary>
        /// Returns the averages of all averaged channels.
        /// A maximum of one average is returned per channel.
        /// </summary>
        /// <param name="timeRange">resulting averages will be in this range</param>
        public Dictionary<int, Average> GetAverages(IEnumerable<int> chIDs, TimeRange timeRange)
        {
            Dictionary<int, Average> averages = new Dictionary<int, Average>();
            foreach (var chID in chIDs)
            {
                var average = GetAverage(chID, timeRange);
                // Channels without a segment or without a matching record are left out, not stored
                // as null; a channel ID repeated in chIDs makes Add throw.
                if (average != null)
                {
                    averages.Add(chID, average);
                }
            }

            return averages;
        }

        public List<int> GetRecordings()
        {
            return reader.GetRecordings();
        }

        protected override InfoStreamSegment GetSegmentStream()
        {
            return GetAverageStreamWithLabel(CardioAverageStreamWriter.StreamLabel);
        }

        /// <summary>
        /// Without forceUseLabel, a single average stream is returned whatever its label; with it,
        /// or when there are several, only a label match counts and null results if none matches.
        /// </summary>
        protected InfoStreamSegment GetAverageStreamWithLabel(string streamLabel, bool forceUseLabel = false)
        {
            var allAverages = reader.GetSegmentStreams().Values.Where(x => x.DataSubType == enSegmentSubType.Average).ToList();
            if (allAverages.Count == 0)
            {
                return null;
            }
            else if (!forceUseLabel && allAverages.Count == 1)
            {
                //fallback for not adjusted Layouts
                return allAverages[0];
            }
            else
            {
                return allAverages.FirstOrDefault(x => x.Label == streamLabel);
            }
        }
    }

    public class AverageReader : BaseAverageReader<int>
    {
        public AverageReader(ISegmentReader<int> reader) : base(reader)
        {
        }

        public override Average GetAverage(int chID, TimeRange timeRange)
        {
            if (mapSegmentEntity.ContainsKey(chID))
            {
                // Positions the reader at this channel's segment so the scan below reads only its
                // records.
                reader.SetReaderPosition(SegmentStream.Stream, mapSegmentEntity[chID].ID);
                bool hasData;
                do
                {
                    var next = reader.ReadNextAverage(SegmentStream.Stream, mapSegmentEntity[chID].ID);
                    // The scan stops at the first record starting at or after timeRange.To, or
                    // when the reader has no more records.
                    hasData = next != null && next.From < timeRange.To;

                    if (hasData)
                    {
                        // A record is taken if it starts no more than 200 ms before the range
                        // start and ends within the range; for a range of 1000–2000 ms, a record
                        // from 850 ms is accepted, while one from 700 ms is skipped and the scan
                        // moves on.
                        if (next.From - timeRange.From >= Tools.Convert.Time("-200 ms") && next.To <= timeRange.To)
                        {
                            // PreInterval is passed negated.
                            return new Average(next.From, next.To, next.Mean, next.StdDev, next.Samples, -mapSegmentEntity[chID].PreInterval, mapSegmentEntity[chID].PostInterval); //resulting averages will be in this range
                        }
                    }
                } while (hasData);
            }

            return null;
        }
    }

    public class AverageReaderCardio2D : BaseAverageReader<long>
    {
        public AverageReaderCardio2D(ISegmentReader<long> reader) : base(reader)
        {
        }

        public override Average GetAverage(int chID, TimeRange timeRange)
        {
            if (mapSegmentEntity.ContainsKey(chID))
            {
                // Uses the first source channel's factor; stored long values are divided and
                // truncated to int, e.g. 12345 with factor 1000 gives 12.
                var factor = mapSegmentEntity[chID].SourceChannels.Values.First().ConversionFactor;
                reader.SetReaderPosition(SegmentStream.Stream, mapSegmentEntity[chID].ID);

                // Only the first record is read, and timeRange is not checked here.
                var next = reader.ReadNextAverage(SegmentStream.Stream, mapSegmentEntity[chID].ID);
                if (next != null)
                {
                    return new Average(next.From, next.To, next.Mean.Select(x => (int)(x / factor)).ToArray(), next.StdDev.Select(x => (int)(x / factor)).ToArray(), 
                        next.Samples, -mapSegmentEntity[chID].PreInterval, mapSegmentEntity[chID].PostInterval);
                }
            }

            return null;
        }
    }

    public class TriggeredAverageReader : AverageReader
    {
        public TriggeredAverageReader(ISegmentReader<int> reader) : base(reader)
        {

        }

        protected override InfoStreamSegment GetSegmentStream()
        {
            // Forcing the label means even a lone average stream is used only if its label is the
            // triggered one.
            return GetAverageStreamWithLabel(CardioTriggeredAverageStreamWriter.StreamLabel, true);
        }
    }

}
