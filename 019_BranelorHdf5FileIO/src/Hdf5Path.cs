namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// The path of an object inside an HDF5 file; "/" is the root, its children are named without a
    /// leading separator (see PathHelper.Append).
    /// </summary>
    public class Hdf5Path
    {
        public string FullPath { get; }

        public Hdf5Path(string fullPath)
        {
            FullPath = fullPath;
        }
    }
}