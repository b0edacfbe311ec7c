// Stand-in for Branelor.DataStream (the maker's library, not served): enSegmentSubType, what a segment stream carries.
namespace Branelor.DataStream
{
    public enum enSegmentSubType
    {
    }
}