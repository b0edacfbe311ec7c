// Stand-in for Branelor.DataStream (the maker's library, not served): DataBlock<T>, a block of sensor-array samples with its dimensions (frames x width x height) and meta data.
namespace Branelor.DataStream
{
    public class DataBlock<T>
    {
        public T[] Data { get; }
        public int[] Dims { get; }
        public DataBlockMeta Meta { get; }

        public DataBlock(ref T[] data, int[] dims, DataBlockMeta meta)
        {
            Data = data;
            Dims = dims;
            Meta = meta;
        }
    }
}