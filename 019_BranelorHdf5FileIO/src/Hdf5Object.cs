namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// An object of an HDF5 file: its HDF5 id, the id of its file and its path.
    /// </summary>
    public abstract class Hdf5Object
    {
        public long Id { get; protected set; }
        public long FileId { get; set; }
        public Hdf5Path Path { get; protected set; }
    }
}