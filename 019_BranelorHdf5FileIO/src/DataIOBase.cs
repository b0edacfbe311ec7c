/*
 * Base for objects that each wrap one HDF5 dataset. From, To, Size and Items forward to that
 * dataset and throw NullReferenceException until CreateDataset or SetDataset has supplied one.
 * ChunkFrom and ChunkTo form the cursor for sequential chunk reading.
 */
using System;
using System.Collections.Generic;

namespace Branelor.Hdf5.FileIO
{
    public abstract class DataIOBase
    {
        protected Hdf5Dataset Dataset;
        internal abstract void CreateDataset(Hdf5Group group, string name, Dictionary<Filter.TypeId, Filter> filterPipeline);
        protected Identifier Identifier;
        public int Version { get; protected set; }
        public long From { get { if (Dataset != null) return Dataset.From; else throw new NullReferenceException(); } set { if (Dataset != null) Dataset.From = value; else throw new NullReferenceException(); } }
        public long To { get { if (Dataset != null) return Dataset.To; else throw new NullReferenceException(); } set { if (Dataset != null) Dataset.To = value; else throw new NullReferenceException(); } }

        /// <summary>
        /// Size is in bytes: item count times element size. For example, 16900 two-byte items give
        /// 33800.
        /// </summary>
        public long Size { get { if (Dataset != null) return (long)Dataset.FileSpace.Items * Dataset.DataType.Size; else throw new NullReferenceException(); } }
        public long Items { get { if (Dataset != null) return (long)Dataset.FileSpace.Items; else throw new NullReferenceException(); } }

        /// <summary>
        /// Times of the last chunk read. A subclass advances them on each sequential read, and
        /// SetFilePosToFirstChunk resets them.
        /// </summary>
        protected long ChunkFrom;
        protected long ChunkTo;

        public DataIOBase()
        {
            Version = 1;
        }

        internal void SetDataset(Hdf5Dataset dataset)
        {
            Dataset = dataset;
        }

        internal virtual void Close()
        {
            Dataset.Close();
        }

        /// <summary>
        /// Must be called before a run of sequential chunk reads so that both the time cursor and
        /// the dataset's chunk position start over.
        /// </summary>
        internal void SetFilePosToFirstChunk()
        {
            ChunkFrom = 0;
            ChunkTo = 0;
            Dataset.InitReadNextChunk();
        }

    }
}
