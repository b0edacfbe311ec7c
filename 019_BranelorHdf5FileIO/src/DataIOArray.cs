/*
 * Stores a time series of 2-D sensor frames as a single three-dimensional HDF5 dataset (frame
 * index, column, row). CreateDataset makes the dataset with an open-ended frame axis, chunks it
 * into slices of about one time window, and tags it with an identifier and attributes. Write adds
 * blocks by time range. ReadNextChunk walks the chunks in order after SetFilePosToFirstChunk and
 * derives each chunk's time span from Meta.Tick. The Read overloads cut a rectangular sub-region
 * out of a time window by turning times into frame indices relative to From.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;

namespace Branelor.Hdf5.FileIO
{
    public class DataIOArray : DataIOBase
    {
        /// <summary>
        /// Supplies Tick, the full Frame, the stored element type and the per-sensor conversion
        /// factors for every read and write.
        /// </summary>
        public InfoFrame Meta { get; }

        public DataIOArray(InfoFrame meta)
        {
            this.Version = 1;
            this.Meta = meta;
        }

        /// <summary>
        /// The chunk id is written as the DataChunkID attribute; the other constructor leaves it at
        /// -1.
        /// </summary>
        public DataIOArray(InfoFrame infoFrame, int dataChunkID)
        {
            this.Version = 1;
            this.Meta = infoFrame;
            this.dataChunkID = dataChunkID;
        }

        /// <summary>
        /// The number of timeslots in each slice.
        /// </summary>
        private ulong chunkFrameItems = 1000;

        /// <summary>
        /// The number of columns in each slice.
        /// </summary>

        private ulong chunkColItems = 13;

        /// <summary>
        /// The number of rows in each slice.
        /// </summary>

        private ulong chunkRowItems = 13;

        private int dataChunkID = -1;

        internal override void CreateDataset(Hdf5Group group, string name, Dictionary<Filter.TypeId, Filter> filterPipeline)
        {
            // One chunk spans 100000 time units. For example, a Tick of 100 gives 1000 frames per
            // chunk. The division is integral, so a Tick above 100000 gives 0 frames.
            chunkFrameItems = (ulong)(100000 / Meta.Tick); //100ms
            // ulong.MaxValue is HDF5's unlimited-size marker, so the frame axis can keep growing
            // while width and height stay fixed.
            ulong[] dims = new ulong[] { ulong.MaxValue, (ulong)Meta.Frame.Width, (ulong)Meta.Frame.Height };
            ulong[] chunkDims = new ulong[] { chunkFrameItems, chunkColItems, chunkRowItems };
            // Chunks never exceed the frame. For example, an 8-column frame gets 8 chunk columns
            // instead of 13.
            if (dims[1] < chunkDims[1])
                chunkDims[1] = dims[1];

            if (dims[2] < chunkDims[2])
                chunkDims[2] = dims[2];

            // Every newly created dataset gets a fresh InstanceID, so two datasets with the same
            // name still have distinct identities.
            Identifier = new Identifier()
            {
                Instance = name,
                InstanceID = System.Guid.NewGuid(),
                Type = BaseH5IO.TypeSensorEntityData,
                TypeID = BaseH5IO.TypeIDSensorEntityData
            };

            // The dataset is named after Identifier.Instance. It has to be initialized before the
            // attributes are attached to it.
            this.Dataset = group.Datasets.Add(Identifier.Instance);
            Dataset.Initialize(filterPipeline, Meta.RawDataType, dims, chunkDims);
            Identifier.Write(Dataset);
            Dataset.Attributes.Add("RegionID", Meta.ID);
            Dataset.Attributes.Add("DataChunkID", dataChunkID);
            Dataset.Attributes.Add("Version", Version);
        }

        /// <summary>
        /// DataBlock holds int dims, while the dataset API takes ulong; from and to are passed
        /// through unchanged.
        /// </summary>
        internal void Write<T>(long from, long to, DataBlock<T> dataBlock)
        {
            ulong[] dims64 = new ulong[dataBlock.Dims.Length];
            for (int i = 0; i < dataBlock.Dims.Length; i++)
            {
                dims64[i] = (ulong)dataBlock.Dims[i];
            }
            DatasetPacket<T> packet = new DatasetPacket<T>(dataBlock.Data, dims64);
            Dataset.Write(from, to, packet);
        }

        /// <summary>
        /// Reads raw bytes and reinterprets them as T. The element count is bytes divided by the
        /// stored element size. Buffer.BlockCopy accepts only primitive element types, so T must be
        /// one of them.
        /// </summary>
        internal DataBlock<T> ReadNextChunk<T>()
        {

            DatasetPacket<byte> packet = Dataset.ReadNextChunk();
            if (packet == null)
                return null;

            T[] data = new T[packet.Data.Length / Dataset.DataType.Size];
            Buffer.BlockCopy(packet.Data, 0, data, 0, packet.Data.Length);

            int[] dims = new int[packet.Rank];
            for (int i = 0; i < packet.Rank; i++)
            {
                dims[i] = (int)packet.Dims[i];
            }

            // Chunk times chain together starting from the cursor that SetFilePosToFirstChunk
            // resets to 0, not from From. For example, with 1000 frames per chunk and a Tick of
            // 100, the chunks cover 0–100000, then 100000–200000.
            ChunkFrom = ChunkTo;
            ChunkTo = ChunkFrom + (dims[0] * Meta.Tick);

            var dataMeta = new DataBlockMeta();
            dataMeta.From = ChunkFrom;
            dataMeta.To = ChunkTo;
            dataMeta.Tick = Meta.Tick;
            dataMeta.Region = new Frame(Meta.Frame);
            // A chunk always spans the whole frame, so it carries the full conversion-factor
            // table.
            dataMeta.ConversionFactor = Meta.SensorConversionFactors;

            return new DataBlock<T>(ref data, dims, dataMeta);
        }

        /// <summary>
        /// Returns null when the window leaves [From, To] or the region is not inside Meta.Frame. A
        /// caller-supplied array is reused when its length already fits.
        /// </summary>
        internal DataBlock<T> Read<T>(Frame region, long from, long to, ref T[] array)
        {

            if (from < From || to > To || !Meta.Frame.Containes(region))
                return null;

            // Time is mapped to a frame offset and the region is mapped to frame-relative
            // coordinates. For example, with From 0, Tick 100, from 500 and to 1500, the frame
            // start is 5 and the count is 10. Partial ticks are truncated.
            ulong[] start = new ulong[] { (ulong)((from - From) / Meta.Tick), (ulong)(region.Left - Meta.Frame.Left), (ulong)(region.Top - Meta.Frame.Top) };
            ulong[] count = new ulong[] { (ulong)((to - from) / Meta.Tick), (ulong)region.Width, (ulong)region.Height };

            // Data is always read as short. Array.Copy below then converts it to T, which only
            // succeeds when T is short or a type that short widens to, such as int, long or
            // double.
            DatasetPacket<short> packet = Dataset.ReadRegion<short>(start, count);
            if (packet == null)
                return null;

            int[] dims = new int[packet.Dims.Length];
            for (int i = 0; i < packet.Dims.Length; i++)
            {
                dims[i] = (int)packet.Dims[i];
            }

            // The end time is recomputed from the number of frames actually returned, which can be
            // fewer than requested.
            to = from + dims[0] * Meta.Tick;



            var dataMeta = new DataBlockMeta();
            dataMeta.From = from;
            dataMeta.To = to;
            dataMeta.Tick = Meta.Tick;
            dataMeta.Region = new Frame(region);

            // Conversion factors are looked up per pixel in absolute frame coordinates, indexed
            // [x, y] relative to the region.
            dataMeta.ConversionFactor = new long[dataMeta.Region.Width, dataMeta.Region.Height];
            dataMeta.SensorID = new int[dataMeta.Region.Width, dataMeta.Region.Height];
            for (int x = 0; x < dataMeta.Region.Width; x++)
            {
                for (int y = 0; y < dataMeta.Region.Height; y++)
                {
                    dataMeta.ConversionFactor[x, y] = Meta.GetSensorConversionFactor(region.Left + x, region.Top + y);
                }
            }

            // When the sizes differ, the caller's reference is replaced through ref with a new
            // array; otherwise the buffer is overwritten in place.
            if (array.Length != packet.Data.Length)
                array = new T[packet.Data.Length];

            Array.Copy(packet.Data, array, packet.Data.Length);

            return new DataBlock<T>(ref array, dims, dataMeta);

        }

        /// <summary>
        /// Behaves like the overload above but allocates a new array on every call.
        /// </summary>
        internal DataBlock<T> Read<T>(Frame region, long from, long to)
        {

            if (from < From || to > To || !Meta.Frame.Containes(region))
                return null;

            ulong[] start = new ulong[] { (ulong)((from - From) / Meta.Tick), (ulong)(region.Left - Meta.Frame.Left), (ulong)(region.Top - Meta.Frame.Top) };
            ulong[] count = new ulong[] { (ulong)((to - from) / Meta.Tick), (ulong)region.Width, (ulong)region.Height };

            DatasetPacket<short> packet = Dataset.ReadRegion<short>(start, count);
            if (packet == null)
                return null;

            int[] dims = new int[packet.Dims.Length];
            for (int i = 0; i < packet.Dims.Length; i++)
            {
                dims[i] = (int)packet.Dims[i];
            }

            to = from + dims[0] * Meta.Tick;



            var dataMeta = new DataBlockMeta();
            dataMeta.From = from;
            dataMeta.To = to;
            dataMeta.Tick = Meta.Tick;
            dataMeta.Region = new Frame(region);

            dataMeta.ConversionFactor = new long[dataMeta.Region.Width, dataMeta.Region.Height];
            dataMeta.SensorID = new int[dataMeta.Region.Width, dataMeta.Region.Height];
            for (int x = 0; x < dataMeta.Region.Width; x++)
            {
                for (int y = 0; y < dataMeta.Region.Height; y++)
                {
                    dataMeta.ConversionFactor[x, y] = Meta.GetSensorConversionFactor(region.Left + x, region.Top + y);
                }
            }

            var array = new T[packet.Data.Length];
            Array.Copy(packet.Data, array, packet.Data.Length);

            return new DataBlock<T>(ref array, dims, dataMeta);

        }

        /// <summary>
        /// Reads the region across the dataset's whole stored time span.
        /// </summary>
        internal DataBlock<T> Read<T>(Frame region)
        {
            return Read<T>(region, From, To);
        }

        internal DataBlock<T> Read<T>(Frame region, ref T[] array)
        {
            return Read<T>(region, From, To, ref array);
        }
    }
}
