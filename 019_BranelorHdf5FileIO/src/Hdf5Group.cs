namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// A group of an HDF5 file with its subgroups, datasets and attributes.
    /// </summary>
    public class Hdf5Group : Hdf5Object, IHasAttributes, IHasGroups, IHasDatasets
    {
        public Hdf5Group(long fileId, long groupId, string path)
        {
            FileId = fileId;
            Id = groupId;
            Path = new Hdf5Path(path);
            Attributes = new Hdf5Attributes(fileId, path);
            Groups = new NamedItemList<Hdf5Group>();
            Datasets = new Hdf5Datasets(fileId, Path);
        }

        public Hdf5Attributes Attributes { get; }
        public NamedItemList<Hdf5Group> Groups { get; }
        public Hdf5Datasets Datasets { get; }

        /// <summary>
        /// Loads the subgroups and datasets stored below this group; Id must be open.
        /// </summary>
        public void LoadChildObjects()
        {
            GroupHelper.PopulateChildrenObjects(FileId, this);
        }
    }
}