// Stand-in for Branelor.DataStream (the maker's library, not served): DataQueueState, a state change of a DataQueue<T>.
namespace Branelor.DataStream
{
    public class DataQueueState : System.EventArgs
    {
        public DataQueueState(long timeStamp, enDataQueueState state)
        {
            TimeStamp = timeStamp;
            State = state;
        }

        /// <summary>DateTime ticks of the change.</summary>
        public long TimeStamp { get; }
        public enDataQueueState State { get; }
    }
}
