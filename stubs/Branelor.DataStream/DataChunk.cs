// Stand-in for Branelor.DataStream (the maker's library, not served): DataChunk<T>, the samples of one channel from a start time on.
namespace Branelor.DataStream
{
    public class DataChunk<T>
    {
        public int ID { get; }
        /// <summary>Time of the first sample; the others follow one tick apart.</summary>
        public long TimeStamp { get; }
        public bool Last { get; private set; }
        public T[] Data { get; }

        public DataChunk(int id, long timeStamp, bool last, T[] data)
        {
            ID = id;
            TimeStamp = timeStamp;
            Last = last;
            Data = data;
        }

        /// <summary>Marks the chunk as the last of its channel.</summary>
        public void SetLast()
        {
            Last = true;
        }
    }
}
