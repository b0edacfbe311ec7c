using System;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// An open HDF5 file: its root attributes, groups and datasets.
    /// </summary>
    public class Hdf5File : Hdf5Object, IHasAttributes, IHasGroups, IHasDatasets, IDisposable
    {
        public enum enFileOpenAccess
        {
            ReadOnly,
            ReadWrite
        }

        public string FileName { get; private set; }
        public Identifier BranelorID { get; private set; }
        public Hdf5Attributes Attributes { get; private set; }
        public NamedItemList<Hdf5Group> Groups { get; private set; }
        public Hdf5Datasets Datasets { get; private set; }

        public void Open(string fileName, enFileOpenAccess access)
        {
            if (!System.IO.File.Exists(fileName))
                throw new Hdf5FileNotFoundException();
            Init(fileName, H5F.open(fileName, access == enFileOpenAccess.ReadOnly ? H5F.ACC_RDONLY : H5F.ACC_RDWR));
        }

        /// <summary>
        /// Creates an empty file; an existing file of that name is truncated.
        /// </summary>
        public void Create(string fileName)
        {
            Init(fileName, H5F.create(fileName, H5F.ACC_TRUNC));
        }

        private void Init(string fileName, long id)
        {
            if (id < 0)
                throw new Hdf5UnknownException();
            FileName = fileName;
            Id = id;
            FileId = id;
            Path = new Hdf5Path("/");
            Attributes = new Hdf5Attributes(id, "/");
            Groups = new NamedItemList<Hdf5Group>();
            Datasets = new Hdf5Datasets(id, Path);
        }

        /// <summary>
        /// True when the root holds the identifier attributes; they are then in BranelorID.
        /// </summary>
        public bool HasBranelorIdentifier()
        {
            try
            {
                var id = new Identifier();
                id.Read(this);
                BranelorID = id;
                return true;
            }
            catch (Hdf5MissingIdentifierException)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the tree of groups and datasets below the root.
        /// </summary>
        public void LoadHdf5Objects()
        {
            GroupHelper.PopulateChildrenObjects(Id, this);
        }

        /// <summary>
        /// Closes every dataset still open in the tree, then the file. A second call does nothing.
        /// </summary>
        public void Close()
        {
            if (Id <= 0)
                return;
            CloseDatasets(Datasets, Groups);
            H5F.close(Id);
            Id = -1;
        }

        private static void CloseDatasets(Hdf5Datasets datasets, NamedItemList<Hdf5Group> groups)
        {
            foreach (Hdf5Dataset dataset in datasets)
                dataset.Close();
            foreach (Hdf5Group group in groups)
                CloseDatasets(group.Datasets, group.Groups);
        }

        public void Dispose()
        {
            Close();
        }
    }
}
