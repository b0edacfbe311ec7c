/*
 * Writes spike events as binary records into an extendable one-dimensional dataset and reads them
 * back grouped by sensor ID. CreateDataset must run first, and it takes the record type from the
 * first Meta entry. Write serializes one record with ToArray. Read rewinds and drains
 * ReadNextChunk, which slices each chunk into records the size of the dataset type.
 */
using Branelor.DataStream;
using static Branelor.Hdf5.FileIO.BaseH5IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Class for IO operations for spike data.
    /// </summary>
    /// <seealso cref="Branelor.Hdf5.FileIO.DataIOBase" />
    public class DataIOSpikes : DataIOBase
    {
        /// <summary>
        /// Gets the spike info stream.
        /// </summary>
        public Dictionary<int, InfoSpike> Meta { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataIOSpikes"/> class.
        /// </summary>
        /// <param name="meta">The meta.</param>
        public DataIOSpikes(Dictionary<int, InfoSpike> meta)
        {
            Version = 1;
            Meta = meta;
        }

        internal override void CreateDataset(Hdf5Group group, string name,
            Dictionary<Filter.TypeId, Filter> filterPipeline)
        {
            // The dataset starts at 1000 records, has no maximum, and is chunked in blocks of
            // 1000.
            var dims = new[] { (ulong)1000 };
            var maximumDims = new[] { ulong.MaxValue };
            var chunkDims = new[] { (ulong)1000 };

            Identifier = new Identifier
            {
                Instance = name,
                InstanceID = Guid.NewGuid(),
                Type = TypeSpikeEntityData,
                TypeID = TypeIDSpikeEntityData
            };
            Dataset = group.Datasets.Add(Identifier.Instance);

            var keys = new List<int>(Meta.Keys);
            Dataset.Initialize(filterPipeline, Meta[keys[0]].GetSpikeDataType(), dims, maximumDims, chunkDims);
            Identifier.Write(Dataset);
            Dataset.Attributes.Add("Version", Version);
        }

        /// <summary>
        /// The waveform may be null, in which case only the ID and the time stamp are written.
        /// </summary>
        internal void Write<T>(int sensorID, long timeStamp, T[] waveform = null) where T : struct
        {
            var data = ToArray(sensorID, timeStamp, waveform);
            // Each call buffers one record.
            Dataset.WriteToBuffer(data, 1);
        }

        internal Dictionary<int, List<DataSpike>> Read()
        {
            var spikes = new Dictionary<int, List<DataSpike>>();
            // Reading starts from the first chunk. A null chunk ends the loop, so an empty dataset
            // gives an empty dictionary, and each sensor's list keeps file order.
            SetFilePosToFirstChunk();
            while (true)
            {
                var chunk = ReadNextChunk();
                if (chunk == null)
                {
                    break;
                }
                foreach (var item in chunk)
                {
                    if (!spikes.ContainsKey(item.SensorID))
                    {
                        spikes.Add(item.SensorID, new List<DataSpike>());
                    }
                    spikes[item.SensorID].Add(item);
                }
            }
            return spikes;
        }

        internal List<DataSpike> ReadNextChunk()
        {
            var chunk = Dataset.ReadNextChunk();
            if (chunk == null)
            {
                return null;
            }
            // Record size comes from the stored data type, not from the written bytes, and
            // chunk.Dims[0] records are read back to back.
            var recordSize = Dataset.DataType.Size;
            var sampleData = new byte[recordSize];
            var index = 0;
            var spikes = new List<DataSpike>();
            for (ulong i = 0; i < chunk.Dims[0]; i++)
            {
                Buffer.BlockCopy(chunk.Data, index, sampleData, 0, recordSize);
                spikes.Add(new DataSpike(sampleData));
                index += recordSize;
            }
            return spikes;
        }

        /// <summary>
        /// Record bytes are a 4-byte sensor ID, an 8-byte time stamp, then the raw waveform bytes
        /// if given, all in machine byte order. For example, 32 float samples give 4+8+128 = 140
        /// bytes, and no waveform gives 12.
        /// </summary>
        private byte[] ToArray<T>(int sensorID, long timeStamp, T[] waveform = null) where T : struct
        {
            var data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(sensorID));
            data.AddRange(BitConverter.GetBytes(timeStamp));
            if (waveform != null)
            {
                // variable part for W<x> variants only
                var d = new byte[Buffer.ByteLength(waveform)];
                Buffer.BlockCopy(waveform, 0, d, 0, d.Length);
                data.AddRange(d);
            }
            return data.ToArray();
        }
    }
}
