// Stand-in for Branelor.DataStream (the maker's library, not served): enSegmentType, what cut a segment out (a burst, ...).
namespace Branelor.DataStream
{
    public enum enSegmentType
    {
        Burst
    }
}
