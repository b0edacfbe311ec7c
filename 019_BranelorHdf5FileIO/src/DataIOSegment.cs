/*
 * Stores time segments cut from a frame or from a set of channels. The samples go in one dataset,
 * and a companion dataset holds one 64-bit timestamp per segment row. CreateDataset builds both
 * datasets and links them through attributes; each Write appends one sample row and one timestamp.
 * Channel arrays are laid out in ascending channel-ID order, and that order is saved in the
 * SourceChannelIDs attribute so Read can restore it. Read loads every timestamp first, then walks
 * the sample chunks and pairs each row with its timestamp by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Branelor.DataStream;

namespace Branelor.Hdf5.FileIO
{
    public class DataIOSegment : DataIOBase
    {
        private readonly int sizeT;
        public InfoSegment Meta { get; }
        private Hdf5Dataset datasetTimestamp;
        private List<int> multiSegmentSequence;
        private readonly long tick;
        private readonly enRawDataType rawDataType;

        public DataIOSegment(InfoSegment infoSegment)
        {
            Version = 1;
            Meta = infoSegment;

            // Sample width, tick and sample type come from the frame if there is one, else from
            // the first source channel, so all channels are treated as matching it; an empty
            // channel dictionary makes First throw InvalidOperationException.
            if (Meta.SourceFrame != null)
            {
                // source is a frame
                sizeT = Meta.SourceFrame.RawDataBytes;
                tick = Meta.SourceFrame.Tick;
                rawDataType = Meta.SourceFrame.RawDataType;
            }
            else
            {
                // source are multiple channels
                sizeT = Meta.SourceChannels.First().Value.RawDataBytes;
                tick = Meta.SourceChannels.First().Value.Tick;
                rawDataType = Meta.SourceChannels.First().Value.RawDataType;
            }
        }

        internal override void CreateDataset(Hdf5Group group, string name, Dictionary<Filter.TypeId, Filter> filterPipeline)
        {
            ulong[] chunkDims;
            ulong[] maxDims;

            if(Meta.SegmentCount == 1)
            {
                (maxDims, chunkDims) = GetSingleSegmentDimensions();
            }
            else
            {
                (maxDims, chunkDims) = GetMultiSegmentDimensions();
            }

            Identifier = new Identifier()
            {
                Instance = name,
                InstanceID = Guid.NewGuid(),
                Type = BaseH5IO.TypeSegmentEntityData,
                TypeID = BaseH5IO.TypeIDSegmentEntityData,
            };

            Dataset = group.Datasets.Add(Identifier.Instance);
            // The initial extent equals the chunk shape, so the dataset starts with room for 10
            // segment rows.
            Dataset.Initialize(filterPipeline, rawDataType, chunkDims, maxDims, chunkDims);

            Identifier.Write(Dataset);
            Dataset.Attributes.Add("Version", Version);
            Dataset.Attributes.Add("SegmentID", Meta.ID);

            //Also create the timestamp Dataset
            var idTs = new Identifier()
            {
                Instance = name + "_ts",
                InstanceID = Guid.NewGuid(),
                Type = BaseH5IO.TypeSegmentTimestampEntityData,
                TypeID = BaseH5IO.TypeIDSegmentTimestampEntityData,
            };
            datasetTimestamp = group.Datasets.Add(idTs.Instance);
            // Timestamps form a growable one-dimensional array of 64-bit integers, 1000 per chunk.
            datasetTimestamp.Initialize(filterPipeline, enRawDataType.raw64_i, new ulong[] { 1000 }, new ulong[] { ulong.MaxValue }, new ulong[] { 1000 });
            idTs.Write(datasetTimestamp);
            datasetTimestamp.Attributes.Add("Version", Version);
            datasetTimestamp.Attributes.Add("SegmentID", Meta.ID);

            // The two datasets name each other, so either one can be found from the other.
            datasetTimestamp.Attributes.Add("SegmentsDataset", Identifier.Instance);
            Dataset.Attributes.Add("TimestampDataset", idTs.Instance);

            //add information that can not be stored in the Guid
            if (Meta.SourceFrame != null)
            {
                Dataset.Attributes.Add("SourceFrame", Meta.SourceFrame.ID);
            }
            else
            {
                // Channel keys are sorted ascending; keys 5, 2, 9 give the sequence 2, 5, 9 and
                // the attribute text "2 5 9".
                this.multiSegmentSequence = Meta.SourceChannels.Keys.OrderBy(x => x).ToList();

                string list = String.Join(" ", multiSegmentSequence.Select(x => x.ToString()));
                Dataset.Attributes.Add("SourceChannelIDs", list);
            }
        }

        //Get the Dataspace for a dataset containing one time segment
        private (ulong[], ulong[]) GetSingleSegmentDimensions()
        {
            // Row width in samples is the full pre-plus-post window divided by the tick; for
            // PreInterval -100, PostInterval 300 and tick 20 that is 400 / 20 = 20 samples, and a
            // chunk holds 10 such rows.
            ulong samples = (ulong)((Meta.PostInterval + Math.Abs(Meta.PreInterval)) / tick);
            ulong[] maxDims = new ulong[] { ulong.MaxValue, samples }; //Unlimited segment in x direction
            ulong[] chunkDims = new ulong[] { 10, samples };  //chunk size set to 10 times the sample number this corresponds to the cache size needed

            return (maxDims, chunkDims);
        }
        //Get the Dataspace for a dataset containing multiple time segments with the same time interval
        private (ulong[], ulong[]) GetMultiSegmentDimensions()
        {
            ulong samples = (ulong)((Meta.PostInterval + Math.Abs(Meta.PreInterval)) / tick);
            // A third axis of length SegmentCount is added, so each row holds SegmentCount windows
            // of that width.
            ulong[] maxDims = new ulong[] { ulong.MaxValue, samples, (ulong)Meta.SegmentCount }; //Unlimited segment in x direction
            ulong[] chunkDims = new ulong[] { 10, samples, (ulong)Meta.SegmentCount };  //chunk size set to 10 times the sample number this corresponds to the cache size needed

            return (maxDims, chunkDims);
        }

        internal void Write<T>(DataSegment<T> segment) where T : struct
        {
            // Exactly one distinct length is required, so a segment with no arrays at all also
            // fails this check.
            if (segment.Segments.Values.Select(x => x.Length).Distinct().Count() != 1)
                throw new ArgumentException("All segments need to have the same length!");
            Dataset.WriteToBuffer(SegmentsToArray(segment), 1);
            datasetTimestamp.WriteToBuffer(TimestampToArray(segment), 1);
        }

        internal List<DataSegment<T>> Read<T>() where T : struct
        {
            var retList = new List<DataSegment<T>>();

            //First read all Timestamps
            datasetTimestamp.InitReadNextChunk();
            var ts = new List<Int64>();
            while (true)
            {
                var tsArray = ReadNextTimestampChunk();
                if (tsArray == null)
                    break;
                ts.AddRange(tsArray);
            }

            //find the multiSegmentSequence
            var multiSegementIDS = ((string)Dataset.Attributes["SourceChannelIDs"].Value);
            // The sequence must be restored before samples are read because ToSegment uses it to
            // key each slice; for frame sources this attribute is written by SegmentsToArray on
            // the first Write, not by CreateDataset.
            this.multiSegmentSequence = multiSegementIDS.Split(' ').Select(int.Parse).ToList();

            //read all the segments
            SetFilePosToFirstChunk();
            var allCount = 0;
            while (true)
            {
                // Passing only the remaining timestamps makes row r of this chunk use timestamp
                // allCount + r.
                var retVal = ReadNextChunk<T>(ts.GetRange(allCount, ts.Count - allCount));
                if (retVal == null)
                    break;
                retList.AddRange(retVal);
                allCount += retVal.Count;
            }

            return retList;
        }

        private List<DataSegment<T>> ReadNextChunk<T>(List<Int64> timeStamps) where T : struct
        {
            var rawData = Dataset.ReadNextChunk();
            if (rawData == null)
                return null;

            // Bytes per channel window: 20 samples of 2 bytes give 40, and a three-dimensional row
            // with a third dimension of 3 spans 120 bytes.
            int singleSegmentSize = (int)((Math.Abs(Meta.PreInterval) + Meta.PostInterval) / tick) * this.sizeT;
            int depth = rawData.Dims.Length == 2 ? singleSegmentSize : singleSegmentSize * (int)(rawData.Dims[2]);
            byte[] tmpData = new byte[depth];
            int ind = 0;

            var lst = new List<DataSegment<T>>();
            //Normaly each chunk contains only one segment but this code was made for more than on segment per chunk so it never hurts
            for (ulong r = 0; r < rawData.Dims[0]; r++)
            {
                Buffer.BlockCopy(rawData.Data, ind, tmpData, 0, depth);
                var seg = ToSegment<T>(tmpData, singleSegmentSize, timeStamps[(int)r]);
                lst.Add(seg);
                ind += depth;
            }
            return lst;
        }
        private Int64[] ReadNextTimestampChunk()
        {
            var rawData = datasetTimestamp.ReadNextChunk();
            if (rawData == null)
                return null;

            // Each timestamp is 8 bytes, so an 8000-byte chunk yields 1000 values.
            var array = new Int64[rawData.Data.Length / 8];

            Buffer.BlockCopy(rawData.Data, 0, array, 0, rawData.Data.Length);
            return array;
        }

        private byte[] SegmentsToArray<T>(DataSegment<T> segment) where T : struct
        {
            var arr = new List<byte>();

            //Save the sequence of elements in the data here
            if (multiSegmentSequence == null)
            {
                // The first write fixes the channel order when CreateDataset did not, and every
                // later write reuses it; a channel in the sequence but absent from a later segment
                // makes the indexer throw KeyNotFoundException.
                multiSegmentSequence = segment.Segments.Keys.OrderBy(x => x).ToList();

                string list = String.Join(" ", multiSegmentSequence.Select(x => x.ToString()));
                Dataset.Attributes.Add("SourceChannelIDs", list);
            }

            //Now write the data in the correct sequence
            foreach (var ch in multiSegmentSequence)
            {
                if (segment.Segments[ch] == null)
                    continue;

                // Bytes copied equal array length times sizeT, so 20 samples of 2 bytes give 40
                // bytes.
                var sizeOnDisc = segment.Segments[ch].Length * sizeT; // sample numbers on disk matching toArray NOT multiSegmentID!!!!
                if (sizeOnDisc > 0)
                {
                    byte[] data = new byte[sizeOnDisc];
                    Buffer.BlockCopy(segment.Segments[ch], 0, data, 0, sizeOnDisc);
                    arr.AddRange(data);
                }
            }
            return arr.ToArray();
        }

        private byte[] TimestampToArray<T>(DataSegment<T> segment) where T : struct
        {
            var arr = new List<byte>();

            // One 8-byte timestamp is written per segment row.
            arr.AddRange(BitConverter.GetBytes(segment.TimeStamp));

            return arr.ToArray();
        }

        private DataSegment<T> ToSegment<T>(byte[] array, int segmentSize, Int64 timeStamp) where T : struct
        {
            int ind = 0;
            var segments = new Dictionary<int, T[]>();
            for (; ind < array.Length; ind += segmentSize)
            {
                // Slice k of the row becomes channel multiSegmentSequence[k]; with 40-byte slices,
                // a 120-byte row maps offsets 0, 40 and 80 to channels 2, 5 and 9.
                var segValues = new T[segmentSize / sizeT];
                Buffer.BlockCopy(array, ind, segValues, 0, segmentSize);
                segments.Add(multiSegmentSequence[ind / segmentSize], segValues);
            }
            return new DataSegment<T>(Meta.ID, timeStamp, false, segments);
        }

        internal void SetTimestampDataset(Hdf5Dataset tsDataset)
        {
            // Supplies the companion dataset when CreateDataset was not called, since Read, Write
            // and Close all use datasetTimestamp.
            this.datasetTimestamp = tsDataset;
        }

        internal override void Close()
        {
            base.Close();
            this.datasetTimestamp.Close();
        }
    }
}
