// Stand-in for Branelor.InstrumentBase (the maker's library, not served): WatchdogEventArgs, the backlog of an instrument's data queue.
namespace Branelor.InstrumentBase
{
    public class WatchdogEventArgs : System.EventArgs
    {
        public WatchdogEventArgs(long timeStamp, int id, string name, long dataQueueSize)
        {
            TimeStamp = timeStamp;
            ID = id;
            Name = name;
            DataQueueSize = dataQueueSize;
        }

        public long TimeStamp { get; }
        public int ID { get; }
        public string Name { get; }
        /// <summary>Items waiting in the queue.</summary>
        public long DataQueueSize { get; }
    }
}
