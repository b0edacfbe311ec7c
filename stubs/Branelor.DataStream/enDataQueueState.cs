// Stand-in for Branelor.DataStream (the maker's library, not served): enDataQueueState, the states a DataQueue<T> reports.
namespace Branelor.DataStream
{
    public enum enDataQueueState
    {
        Started,
        Finished
    }
}
