/*
 * Pairs a flat data array with its per-axis dimensions; Rank is the axis count.
 */
namespace Branelor.Hdf5.FileIO
{
    public class DatasetPacket<T>
    {
        public int Rank => Dims.Length;
        public ulong[] Dims;
        public T[] Data;

        public DatasetPacket(T[] data, ulong[] dims)
        {
            Data = data;
            Dims = dims;
        }
    }
}
