/*
 * Stores timestamped double values as 20-byte records in an extendable one-dimensional dataset and
 * reads them back grouped by ID. CreateDataset must run first, and it takes the record type from
 * the first Meta entry. Write serializes one record and buffers it. Read rewinds and drains
 * ReadNextChunk, which slices chunks into records the size of the dataset type.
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
    /// IO class for time-value types.
    /// </summary>
    public class DataIOTimeValue : DataIOBase
    {

        /// <summary>
        /// Gets the time-value info stream.
        /// </summary>
        public Dictionary<int, InfoTimeValue> Meta { get; private set; }

        /// <summary>
        /// Initial length and chunk length of the dataset, in records.
        /// </summary>
        private ulong chunkItems = 100;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataIOTimeValue"/> class.
        /// </summary>
        /// <param name="meta"></param>
        public DataIOTimeValue(Dictionary<int, InfoTimeValue> meta)
        {
            Version = 1;
            Meta = meta;
        }

        internal override void CreateDataset(Hdf5Group group, string name,
            Dictionary<Filter.TypeId, Filter> filterPipeline)
        {
            var dims = new[] { chunkItems };
            var maximumDims = new[] { ulong.MaxValue };
            var chunkDims = new[] { chunkItems };

            Identifier = new Identifier
            {
                Instance = name,
                InstanceID = Guid.NewGuid(),
                Type = TypeTimeValueEntityData,
                TypeID = TypeIDTimeValueEntityData
            };
            Dataset = group.Datasets.Add(Identifier.Instance);

            // Meta must hold at least one entry, because the first one supplies the record type.
            var keys = new List<int>(Meta.Keys);
            Dataset.Initialize(filterPipeline, Meta[keys[0]].GetTimeValueDataType(), dims, maximumDims, chunkDims);
            Identifier.Write(Dataset);
            Dataset.Attributes.Add("Version", Version);
        }

        internal void Write(int id, long timeStamp, double value)
        {
            var data = ToArray(id, timeStamp, value);
            Dataset.WriteToBuffer(data, 1);
        }

        internal Dictionary<int, List<DataTimeValue>> Read()
        {
            var timeValues = new Dictionary<int, List<DataTimeValue>>();
            // Rewinding makes Read return every record. A null chunk ends the loop, and each ID's
            // list keeps file order.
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
                    if (!timeValues.ContainsKey(item.ID))
                    {
                        timeValues.Add(item.ID, new List<DataTimeValue>());
                    }
                    timeValues[item.ID].Add(item);
                }
            }
            return timeValues;
        }

        internal List<DataTimeValue> ReadNextChunk()
        {
            var chunk = Dataset.ReadNextChunk();
            if (chunk == null)
            {
                return null;
            }
            // Each of the chunk.Dims[0] records is copied out at consecutive multiples of the
            // type's size before DataTimeValue parses it.
            var recordSize = Dataset.DataType.Size;
            var sampleData = new byte[recordSize];
            var index = 0;
            var timeValues = new List<DataTimeValue>();
            for (ulong i = 0; i < chunk.Dims[0]; i++)
            {
                Buffer.BlockCopy(chunk.Data, index, sampleData, 0, recordSize);
                timeValues.Add(new DataTimeValue(sampleData));
                index += recordSize;
            }
            return timeValues;
        }

        /// <summary>
        /// Layout in machine byte order is a 4-byte ID, an 8-byte time stamp and an 8-byte double,
        /// 20 bytes in total. For example, the ID sits in bytes 0-3 and the value in bytes 12-19.
        /// </summary>
        private byte[] ToArray(int id, long timeStamp, double value)
        {
            var data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(id));
            data.AddRange(BitConverter.GetBytes(timeStamp));
            data.AddRange(BitConverter.GetBytes(value));
            return data.ToArray();
        }
    }
}
