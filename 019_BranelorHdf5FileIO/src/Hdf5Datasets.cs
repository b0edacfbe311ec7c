namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// The datasets of a group or of the file root.
    /// </summary>
    public class Hdf5Datasets : NamedItemList<Hdf5Dataset>
    {
        private readonly long fileId;
        private readonly Hdf5Path parentPath;

        internal Hdf5Datasets(long fileId, Hdf5Path parentPath)
        {
            this.fileId = fileId;
            this.parentPath = parentPath;
        }

        /// <summary>
        /// Adds a dataset named name below the parent; it is created in the file by Hdf5Dataset.Initialize.
        /// </summary>
        public Hdf5Dataset Add(string name)
        {
            var dataset = new Hdf5Dataset(fileId, -1, parentPath.Append(name).FullPath);
            Add(dataset);
            return dataset;
        }
    }
}