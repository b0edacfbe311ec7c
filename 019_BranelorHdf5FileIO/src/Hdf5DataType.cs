namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// The in-memory element type of a dataset (compound members packed without padding) and its size in bytes.
    /// </summary>
    public class Hdf5DataType
    {
        internal long Id { get; }
        public int Size { get; }

        internal Hdf5DataType(long id, int size)
        {
            Id = id;
            Size = size;
        }
    }
}