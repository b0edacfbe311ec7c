using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Branelor.DataStream;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// A dataset of an HDF5 file. It grows along its unlimited axis (the first one when none is
    /// unlimited): Write appends a packet, WriteToBuffer appends records and writes them a chunk at a
    /// time. ReadNextChunk reads along the same axis. From and To are the time span of the written
    /// packets; they are stored as attributes when the dataset is closed.
    /// </summary>
    public class Hdf5Dataset : Hdf5Object, IHasAttributes
    {
        private bool isOpen;
        private bool created;
        private bool written;
        private int growAxis;
        private ulong[] chunkDims;
        private ulong rows;
        private ulong readPos;
        private readonly List<byte> buffer = new List<byte>();
        private int bufferedRows;

        public Hdf5Dataset(long fileId, long datasetId, string fullPath)
        {
            FileId = fileId;
            Id = datasetId;
            Path = new Hdf5Path(fullPath);
            Attributes = new Hdf5Attributes(fileId, fullPath);
            From = -1;
            To = -1;
        }

        public Hdf5Attributes Attributes { get; }
        public Hdf5DataType DataType { get; private set; }
        public Hdf5Dataspace FileSpace { get; private set; }
        public long From { get; set; }
        public long To { get; set; }

        /// <summary>
        /// Opens the stored dataset; does nothing when it is open already.
        /// </summary>
        public void Open()
        {
            if (isOpen)
                return;
            Id = H5D.open(FileId, Path.FullPath);
            if (Id < 0)
                throw new Hdf5UnknownException();
            long fileType = H5D.get_type(Id);
            long memoryType = H5T.get_native_type(fileType, H5T.direction_t.DEFAULT);
            H5T.close(fileType);
            OnOpened(memoryType);
            rows = FileSpace.Dims[growAxis];
            if (Attributes.Exists("From"))
                From = (long)Attributes["From"].Value;
            if (Attributes.Exists("To"))
                To = (long)Attributes["To"].Value;
        }

        /// <summary>
        /// Creates the dataset with maximum dimensions maxDims; it starts empty along its unlimited axis.
        /// </summary>
        public void Initialize(Dictionary<Filter.TypeId, Filter> filterPipeline, enRawDataType type, ulong[] maxDims, ulong[] chunkDims)
        {
            Initialize(filterPipeline, type, maxDims.Select(d => d == H5S.UNLIMITED ? 0 : d).ToArray(), maxDims, chunkDims);
        }

        public void Initialize(Dictionary<Filter.TypeId, Filter> filterPipeline, enRawDataType type, ulong[] dims, ulong[] maxDims, ulong[] chunkDims)
        {
            Create(filterPipeline, CreateType(type), dims, maxDims, chunkDims);
        }

        /// <summary>
        /// Creates the dataset with a compound element type of the named members, packed in their order.
        /// </summary>
        public void Initialize(Dictionary<Filter.TypeId, Filter> filterPipeline, List<Tuple<string, enRawDataType>> members, ulong[] dims, ulong[] maxDims, ulong[] chunkDims)
        {
            long compound = H5T.create(H5T.class_t.COMPOUND, new IntPtr(members.Sum(m => RawDataTypeSize.Of(m.Item2))));
            int offset = 0;
            foreach (var member in members)
            {
                long memberType = CreateType(member.Item2);
                H5T.insert(compound, member.Item1, new IntPtr(offset), memberType);
                H5T.close(memberType);
                offset += RawDataTypeSize.Of(member.Item2);
            }
            Create(filterPipeline, compound, dims, maxDims, chunkDims);
        }

        /// <summary>
        /// Creates a fixed-size dataset of opaque records of recordSize bytes.
        /// </summary>
        internal void Initialize(int recordSize, ulong[] dims)
        {
            Create(null, H5T.create(H5T.class_t.OPAQUE, new IntPtr(recordSize)), dims, dims, null);
        }

        private void Create(Dictionary<Filter.TypeId, Filter> filterPipeline, long type, ulong[] dims, ulong[] maxDims, ulong[] chunk)
        {
            long space = H5S.create_simple(dims.Length, dims, maxDims);
            long dcpl = H5P.create(H5P.DATASET_CREATE);
            if (chunk != null)
            {
                H5P.set_chunk(dcpl, chunk.Length, chunk);
                if (filterPipeline != null && filterPipeline.ContainsKey(Filter.TypeId.SHUFFLING))
                    H5P.set_shuffle(dcpl);
                if (filterPipeline != null && filterPipeline.ContainsKey(Filter.TypeId.GZIP))
                    H5P.set_deflate(dcpl, ((GzipFilter)filterPipeline[Filter.TypeId.GZIP]).CompressionLevel);
            }
            Id = H5D.create(FileId, Path.FullPath, type, space, H5P.DEFAULT, dcpl);
            H5P.close(dcpl);
            H5S.close(space);
            if (Id < 0)
            {
                H5T.close(type);
                throw new Hdf5UnknownException();
            }
            created = true;
            OnOpened(type);
            rows = 0;
        }

        private void OnOpened(long memoryType)
        {
            isOpen = true;
            if (H5T.get_class(memoryType) == H5T.class_t.COMPOUND)
                H5T.pack(memoryType);
            DataType = new Hdf5DataType(memoryType, H5T.get_size(memoryType).ToInt32());
            ReadExtent();
            growAxis = Math.Max(0, Array.IndexOf(FileSpace.MaxDims, H5S.UNLIMITED));
            long dcpl = H5D.get_create_plist(Id);
            chunkDims = (ulong[])FileSpace.Dims.Clone();
            if (H5P.get_layout(dcpl) == H5D.layout_t.CHUNKED)
                H5P.get_chunk(dcpl, chunkDims.Length, chunkDims);
            H5P.close(dcpl);
        }

        private void ReadExtent()
        {
            long space = H5D.get_space(Id);
            int rank = H5S.get_simple_extent_ndims(space);
            var dims = new ulong[rank];
            var maxDims = new ulong[rank];
            H5S.get_simple_extent_dims(space, dims, maxDims);
            H5S.close(space);
            FileSpace = new Hdf5Dataspace(dims, maxDims);
        }

        private static long CreateType(enRawDataType type)
        {
            switch (type)
            {
                case enRawDataType.SInt16: return H5T.copy(H5T.NATIVE_INT16);
                case enRawDataType.UInt16: return H5T.copy(H5T.NATIVE_UINT16);
                case enRawDataType.Int32_t:
                case enRawDataType.Int32: return H5T.copy(H5T.NATIVE_INT32);
                case enRawDataType.raw64_i: return H5T.copy(H5T.NATIVE_INT64);
                case enRawDataType.Float32: return H5T.copy(H5T.NATIVE_FLOAT);
                case enRawDataType.Double: return H5T.copy(H5T.NATIVE_DOUBLE);
                case enRawDataType.String:
                    long stringType = H5T.copy(H5T.C_S1);
                    H5T.set_size(stringType, H5T.VARIABLE);
                    return stringType;
                default:
                    throw new Hdf5UnsupportedDataTypeException();
            }
        }

        /// <summary>
        /// The HDF5 native type of the element type T of a managed array.
        /// </summary>
        private static long MemoryType(Type type)
        {
            if (type == typeof(short)) return H5T.NATIVE_INT16;
            if (type == typeof(ushort)) return H5T.NATIVE_UINT16;
            if (type == typeof(int)) return H5T.NATIVE_INT32;
            if (type == typeof(uint)) return H5T.NATIVE_UINT32;
            if (type == typeof(long)) return H5T.NATIVE_INT64;
            if (type == typeof(ulong)) return H5T.NATIVE_UINT64;
            if (type == typeof(float)) return H5T.NATIVE_FLOAT;
            if (type == typeof(double)) return H5T.NATIVE_DOUBLE;
            if (type == typeof(byte)) return H5T.NATIVE_UINT8;
            if (type == typeof(sbyte)) return H5T.NATIVE_INT8;
            throw new Hdf5UnsupportedDataTypeException();
        }

        /// <summary>
        /// Appends the packet along the growing axis; the first packet sets From, each one sets To.
        /// </summary>
        public void Write<T>(long from, long to, DatasetPacket<T> packet)
        {
            if (!written)
                From = from;
            written = true;
            To = to;
            Append(packet.Dims, MemoryType(typeof(T)), packet.Data);
        }

        /// <summary>
        /// Adds count records (rows along the growing axis) of the bytes in data; full chunks are written.
        /// </summary>
        public void WriteToBuffer(byte[] data, int count)
        {
            int rowSize = DataType.Size;
            for (int axis = 0; axis < FileSpace.Dims.Length; axis++)
            {
                if (axis != growAxis)
                    rowSize *= (int)FileSpace.Dims[axis];
            }
            var record = new byte[rowSize * count];
            Array.Copy(data, record, Math.Min(data.Length, record.Length));
            buffer.AddRange(record);
            bufferedRows += count;
            if ((ulong)bufferedRows >= chunkDims[growAxis])
                FlushBuffer();
        }

        private void FlushBuffer()
        {
            if (bufferedRows == 0)
                return;
            var count = (ulong[])FileSpace.Dims.Clone();
            count[growAxis] = (ulong)bufferedRows;
            Append(count, DataType.Id, buffer.ToArray());
            buffer.Clear();
            bufferedRows = 0;
        }

        private void Append(ulong[] count, long memoryType, Array data)
        {
            var start = new ulong[count.Length];
            start[growAxis] = rows;
            if (rows + count[growAxis] > FileSpace.Dims[growAxis])
            {
                var dims = (ulong[])FileSpace.Dims.Clone();
                dims[growAxis] = rows + count[growAxis];
                H5D.set_extent(Id, dims);
                ReadExtent();
            }
            if (Transfer(start, count, memoryType, data, false) < 0)
                throw new Hdf5UnknownException();
            rows += count[growAxis];
        }

        private int Transfer(ulong[] start, ulong[] count, long memoryType, Array data, bool read)
        {
            long fileSpace = H5D.get_space(Id);
            long memorySpace = H5S.create_simple(count.Length, count, null);
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            int result = H5S.select_hyperslab(fileSpace, H5S.seloper_t.SET, start, null, count, null);
            if (result >= 0)
            {
                result = read
                    ? H5D.read(Id, memoryType, memorySpace, fileSpace, H5P.DEFAULT, handle.AddrOfPinnedObject())
                    : H5D.write(Id, memoryType, memorySpace, fileSpace, H5P.DEFAULT, handle.AddrOfPinnedObject());
            }
            handle.Free();
            H5S.close(memorySpace);
            H5S.close(fileSpace);
            return result;
        }

        /// <summary>
        /// Reads the block of count items from start, converted to T; null when it lies outside the dataset.
        /// </summary>
        public DatasetPacket<T> ReadRegion<T>(ulong[] start, ulong[] count)
        {
            var data = new T[BaseH5IO.GetItemCount(count)];
            if (Transfer(start, count, MemoryType(typeof(T)), data, true) < 0)
                return null;
            return new DatasetPacket<T>(data, count);
        }

        private DatasetPacket<byte> ReadBytes(ulong[] start, ulong[] count)
        {
            var data = new byte[BaseH5IO.GetItemCount(count) * (ulong)DataType.Size];
            if (Transfer(start, count, DataType.Id, data, true) < 0)
                return null;
            return new DatasetPacket<byte>(data, count);
        }

        /// <summary>
        /// The whole dataset as bytes of the in-memory element type.
        /// </summary>
        public DatasetPacket<byte> ReadByteArray()
        {
            return ReadBytes(new ulong[FileSpace.Dims.Length], FileSpace.Dims);
        }

        public void InitReadNextChunk()
        {
            readPos = 0;
        }

        /// <summary>
        /// The next chunk along the growing axis as bytes (the last one may be shorter); null at the end.
        /// </summary>
        public DatasetPacket<byte> ReadNextChunk()
        {
            ulong extent = FileSpace.Dims[growAxis];
            if (readPos >= extent)
                return null;
            var start = new ulong[FileSpace.Dims.Length];
            start[growAxis] = readPos;
            var count = (ulong[])FileSpace.Dims.Clone();
            count[growAxis] = Math.Min(chunkDims[growAxis], extent - readPos);
            readPos += count[growAxis];
            return ReadBytes(start, count);
        }

        /// <summary>
        /// Writes buffered records, trims a created dataset to the rows written, stores From and To of
        /// written packets and closes the dataset. A second call does nothing.
        /// </summary>
        public void Close()
        {
            if (!isOpen)
                return;
            FlushBuffer();
            if (created && rows != FileSpace.Dims[growAxis])
            {
                var dims = (ulong[])FileSpace.Dims.Clone();
                dims[growAxis] = rows;
                H5D.set_extent(Id, dims);
                ReadExtent();
            }
            if (written)
            {
                Attributes.Add("From", From);
                Attributes.Add("To", To);
            }
            H5T.close(DataType.Id);
            H5D.close(Id);
            isOpen = false;
        }
    }
}
