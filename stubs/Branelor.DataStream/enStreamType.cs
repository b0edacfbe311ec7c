// Stand-in for Branelor.DataStream (the maker's library, not served): enStreamType, the kind of a data stream.
namespace Branelor.DataStream
{
    public enum enStreamType
    {
        Channel
    }
}
