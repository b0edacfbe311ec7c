/*
 * Stores multichannel sample blocks in one two-dimensional dataset whose rows are channels and
 * whose columns are samples, and reads them back as per-channel arrays. A constructor fixes the
 * channel order from the metadata keys and takes sample size, tick and raw type from the first
 * channel. CreateDataset must run before any Write or Read, because those use the Dataset it
 * creates. Both Write overloads flatten a packet channel by channel in that fixed order, and
 * ReadNextChunk and Read split the flat buffer back in the same order.
 */
using Branelor.DataStream;
using static Branelor.Hdf5.FileIO.BaseH5IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// IO class for channel data. Channel might also be digitial or analog data.
    /// </summary>
    public class DataIOChannels : DataIOBase
    {
        #region Properties

        /// <summary>
        /// Gets the channel info stream.
        /// </summary>
        public Dictionary<int, InfoChannel> Meta { get; private set; }

        #endregion

        #region Private members

        /// <summary>
        /// Shared settings are taken from the first channel in the constructor, and every channel
        /// is treated as matching them.
        /// </summary>
        private readonly enRawDataType rawDataType;
        private readonly int sizeT;
        private readonly long tick;
        private ulong chunkItems = 1000;
        private readonly int channelCount;
        /// <summary>
        /// Stays -1 when the one-argument constructor is used, and is stored as the DataChunkID
        /// attribute.
        /// </summary>
        private readonly int dataChunkID = -1;
        /// <summary>
        /// Channel IDs in the metadata's key order; this order sets the row of each channel for
        /// writing and reading.
        /// </summary>
        private readonly List<int> chIDs = new List<int>();

        #endregion

        #region Constructors, Init / Cleanup

        /// <summary>
        /// Initializes a new instance of the <see cref="DataIOChannels"/> class.
        /// </summary>
        /// <param name="meta"></param>
        /// <exception cref="System.ArgumentException">Empty channel stream is not allowed.</exception>
        public DataIOChannels(Dictionary<int, InfoChannel> meta)
        {
            Version = 1;
            Meta = new Dictionary<int, InfoChannel>();
            // An empty dictionary is rejected because the lines below read its first entry.
            if (meta.Count == 0)
            {
                throw new ArgumentException("Empty channel stream is not allowed.");
            }
            chIDs = new List<int>(meta.Keys);
            Meta = meta;
            sizeT = Meta[chIDs[0]].RawDataBytes;
            tick = Meta[chIDs[0]].Tick;
            rawDataType = Meta[chIDs[0]].RawDataType;
            channelCount = Meta.Keys.Count;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataIOChannels"/> class.
        /// </summary>
        /// <param name="meta"></param>
        /// <param name="dataChunkID"></param>
        /// <exception cref="System.ArgumentException">Empty channel stream is not allowed.</exception>
        public DataIOChannels(Dictionary<int, InfoChannel> meta, int dataChunkID)
        {
            Version = 1;
            Meta = new Dictionary<int, InfoChannel>();
            this.dataChunkID = dataChunkID;
            if (meta.Count == 0)
            {
                throw new ArgumentException("Empty channel stream is not allowed.");
            }
            chIDs = new List<int>(meta.Keys);
            Meta = meta;
            sizeT = Meta[chIDs[0]].RawDataBytes;
            tick = Meta[chIDs[0]].Tick;
            rawDataType = Meta[chIDs[0]].RawDataType;
            channelCount = Meta.Keys.Count;
        }

        #endregion

        #region Read / write data from / to file

        internal override void CreateDataset(Hdf5Group group, string name,
            Dictionary<Filter.TypeId, Filter> filterPipeline)
        {
            // Chunk length in samples is 1000000 divided by the tick, e.g. tick 50 gives 20000
            // samples per chunk. Integer division truncates, so a tick above 1000000 yields 0.
            chunkItems = (ulong)(1000000 / tick);
            var dims = new[] { (ulong)channelCount, ulong.MaxValue };
            // Each chunk spans all channel rows and chunkItems samples.
            var chunkDims = new[] { (ulong)channelCount, chunkItems };

            Identifier = new Identifier
            {
                Instance = name,
                InstanceID = Guid.NewGuid(),
                Type = TypeChannelEntityData,
                TypeID = TypeIDChannelEntityData
            };
            Dataset = group.Datasets.Add(Identifier.Instance);

            Dataset.Initialize(filterPipeline, rawDataType, dims, chunkDims);
            Identifier.Write(Dataset);
            Dataset.Attributes.Add("DataChunkID", dataChunkID);

            Dataset.Attributes.Add("Version", Version);
        }

        internal void Write<T>(long timeStamp, Dictionary<int, DataChunk<T>> packet) where T : struct
        {
            // The first channel's array length sets the sample count for all channels. Every ID in
            // chIDs must be present in the packet with at least that many values.
            var sample = packet[chIDs[0]].Data.Length;

            var data = new T[channelCount * sample];
            var dataPos = 0;
            for (var i = 0; i < channelCount; i++)
            {
                // Copies channel i into its own contiguous block, e.g. 3 channels of 4 samples
                // fill indexes 0-3, 4-7 and 8-11 of a 12-element array.
                Array.Copy(packet[chIDs[i]].Data, 0, data, dataPos, sample);
                dataPos += sample;
            }
            var dims = new ulong[] { (ulong)channelCount, (ulong)sample };
            // End time is the start plus one tick per sample, e.g. start 1000, 4 samples and tick
            // 50 give 1200.
            var timeStampEnd = timeStamp + sample * tick;
            Dataset.Write(timeStamp, timeStampEnd, new DatasetPacket<T>(data, dims));
        }

        /// <summary>
        /// Same flattening as the DataChunk overload, but it takes plain arrays keyed by channel
        /// ID.
        /// </summary>
        internal void Write<T>(long timeStamp, Dictionary<int, T[]> data) where T : struct
        {
            var sample = data[chIDs[0]].Length;

            var dataNew = new T[channelCount * sample];
            var dataPos = 0;
            for (var i = 0; i < channelCount; i++)
            {
                Array.Copy(data[chIDs[i]], 0, dataNew, dataPos, sample);
                dataPos += sample;
            }
            var dims = new ulong[] { (ulong)channelCount, (ulong)sample };
            var timeStampEnd = timeStamp + sample * tick;
            Dataset.Write(timeStamp, timeStampEnd, new DatasetPacket<T>(dataNew, dims));
        }

        /// <summary>
        /// Returns null once the dataset yields no further chunk. Otherwise it splits the chunk's
        /// flat buffer into one array per channel, each Dims[1] long, keyed in chIDs order.
        /// </summary>
        internal Dictionary<int, T[]> ReadNextChunk<T>()
        {
            var dataChunk = new Dictionary<int, T[]>();
            var data = Dataset.ReadNextChunk();
            if (data == null)
            {
                return null;
            }
            var sample = (long)data.Dims[1];
            var index = 0L;
            for (var i = 0; i < chIDs.Count; i++)
            {
                var d = new T[sample];
                Array.Copy(data.Data, index, d, 0, sample);
                dataChunk.Add(chIDs[i], d);
                index += sample;
            }
            return dataChunk;
        }

        internal Dictionary<int, T[]> Read<T>()
        {
            // Reads the dataset's full recorded time span.
            return Read<T>(Dataset.From, Dataset.To);
        }

        internal Dictionary<int, T[]> Read<T>(long from, long to)
        {
            // A request outside the From..To span returns null rather than a partial result.
            if (from < From || to > To)
            {
                return null;
            }
            var dataChunk = new Dictionary<int, T[]>();
            // Times become sample columns by dividing by the tick, e.g. From 0, tick 100, from
            // 1000 and to 3000 give offset column 10 and 20 columns. All channel rows are read.
            var offset = new[] { (ulong)0, (ulong)((from - From) / tick) };
            var dims = new[] { Dataset.FileSpace.Dims[0], (ulong)((to - from) / tick) };
            var data = Dataset.ReadRegion<T>(offset, dims);

            if (data != null)
            {
                var sample = (long)data.Dims[1];
                var index = 0L;
                for (var i = 0; i < chIDs.Count; i++)
                {
                    var d = new T[sample];
                    Array.Copy(data.Data, index, d, 0, sample);
                    dataChunk.Add(chIDs[i], d);
                    index += sample;
                }
                return dataChunk;
            }
            return null;
        }
        #endregion
    }
}
