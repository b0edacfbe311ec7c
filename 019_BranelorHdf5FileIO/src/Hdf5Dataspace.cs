namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// The extent of a dataset: current and maximum dimensions (ulong.MaxValue is unlimited).
    /// </summary>
    public class Hdf5Dataspace
    {
        public ulong[] Dims { get; }
        public ulong[] MaxDims { get; }
        public ulong Items => BaseH5IO.GetItemCount(Dims);

        public Hdf5Dataspace(ulong[] dims, ulong[] maxDims)
        {
            Dims = dims;
            MaxDims = maxDims;
        }
    }
}