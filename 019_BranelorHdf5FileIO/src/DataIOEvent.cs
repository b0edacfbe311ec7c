/*
 * Writes and reads timestamped event records in one growable one-dimensional dataset.
 * CreateDataset must run first so that Dataset exists. After that, each Write call appends one
 * record, built either from a DataEvent or from loose fields packed by ToArray. Read rewinds to
 * the first chunk and calls ReadNextChunk until it returns null. Each chunk is split into
 * fixed-size records, and the events are grouped by their ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Branelor.DataStream;

namespace Branelor.Hdf5.FileIO
{
    public class DataIOEvent : DataIOBase
    {
        private readonly int sizeT;
        public Dictionary<int, InfoEvent> Meta { get; private set; }
        private readonly ulong chunkItems = 100;

        public DataIOEvent(Dictionary<int, InfoEvent> meta)
        {
            Version = 1;
            Meta = meta;

            var keys = new List<int>(Meta.Keys);
            // The payload width comes from whichever entry the key list yields first; an empty
            // dictionary makes keys[0] throw ArgumentOutOfRangeException.
            sizeT = Meta[keys[0]].RawDataBytes;
        }

        internal override void CreateDataset(Hdf5Group group, string name, Dictionary<Filter.TypeId, Filter> filterPipeline)
        {
            ulong[] chunkDims = new ulong[] { chunkItems };  //chunk size must be bigger otherwise the calculation in the chache time is much to high
            ulong[] maxDims = new ulong[] { ulong.MaxValue }; // UnLimited dimensions
            ulong[] dims = new ulong[] { chunkItems };

            Identifier = new Identifier()
            {
                Instance = name,
                InstanceID = Guid.NewGuid(),
                Type = BaseH5IO.TypeEventEntityData,
                TypeID = BaseH5IO.TypeIDEventEntityData,
            };
            var list = new List<int>(Meta.Keys);

            Dataset = group.Datasets.Add(Identifier.Instance);
            // The on-disk record type comes from that same first entry, so all event IDs share one
            // record layout; the initial size and the chunk size are both 100 records, and the
            // upper bound is unlimited.
            Dataset.Initialize(filterPipeline, Meta[list[0]].GetEventDataType(), chunkDims, maxDims, dims);

            Identifier.Write(Dataset);
            Dataset.Attributes.Add("Version", Version);
        }



        internal void Write<T>(DataEvent<T> evt) where T : struct
        {
            Dataset.WriteToBuffer(evt.ToArray(sizeT), 1);
        }

        internal void Write<T>(int eventID, long timeStamp, long duration, T[] info = null) where T : struct
        {
            Dataset.WriteToBuffer(ToArray<T>(eventID, timeStamp, duration, info), 1);
        }

        internal Dictionary<int, List<DataEvent<T>>> Read<T>() where T : struct
        {
            Dictionary<int, List<DataEvent<T>>> retDt = new Dictionary<int, List<DataEvent<T>>>();

            SetFilePosToFirstChunk();
            while (true)
            {
                var retVal = ReadNextChunk<T>();
                if (retVal == null)
                    break;
                foreach (var evt in retVal)
                {
                    if (!retDt.ContainsKey(evt.EventID))
                        retDt.Add(evt.EventID, new List<DataEvent<T>>());
                    retDt[evt.EventID].Add(evt);
                }
            }
            return retDt;
        }

        internal List<DataEvent<T>> ReadNextChunk<T>() where T : struct
        {
            var rawData = Dataset.ReadNextChunk();
            if (rawData == null)
                return null;

            // Records are cut at the dataset type's size, not at sizeT; for example, with a
            // 28-byte type and three rows, copies start at offsets 0, 28 and 56.
            int itemSizeOnDisc = Dataset.DataType.Size;
            byte[] tmpData = new byte[itemSizeOnDisc];
            int ind = 0;

            var lst = new List<DataEvent<T>>();
            for (ulong r = 0; r < rawData.Dims[0]; r++)
            {
                Buffer.BlockCopy(rawData.Data, ind, tmpData, 0, itemSizeOnDisc);
                var evt = tmpData.ToEvent<T>(sizeT);
                lst.Add(evt);
                ind += itemSizeOnDisc;
            }

            return lst;
        }

        private byte[] ToArray<T>(int eventID, long timeStamp, long duration, T[] info = null) where T : struct
        {
            var arr = new List<byte>();

            // The header is 4 bytes of ID, then 8 of timestamp and 8 of duration, 20 bytes in all.
            arr.AddRange(BitConverter.GetBytes(eventID));
            arr.AddRange(BitConverter.GetBytes(timeStamp));
            arr.AddRange(BitConverter.GetBytes(duration));

            if (info != null)
            {
                // Info bytes are sized by the event's own RawDataBytes; two elements of 4 bytes
                // add 8, giving 28 bytes in total, and an ID missing from Meta throws
                // KeyNotFoundException.
                var info_arr = new byte[info.Length * Meta[eventID].RawDataBytes];
                Buffer.BlockCopy(info, 0, info_arr, 0, info_arr.Length);
                arr.AddRange(info_arr);
            }

            return arr.ToArray();
        }

    }
}
