// Stand-in for Branelor.DataStream (the maker's library, not served): DataQueueWatchdog, the backlog a DataQueue<T> reports.
namespace Branelor.DataStream
{
    public class DataQueueWatchdog : System.EventArgs
    {
        public DataQueueWatchdog(long timeStamp, int dataQueueSize)
        {
            TimeStamp = timeStamp;
            DataQueueSize = dataQueueSize;
        }

        /// <summary>DateTime ticks of the report.</summary>
        public long TimeStamp { get; }
        /// <summary>Items waiting in the queue.</summary>
        public int DataQueueSize { get; }
    }
}
