// Stand-in for Branelor.DataStream (the maker's library, not served): enTimeValueSubType, what a time-value stream carries.
namespace Branelor.DataStream
{
    public enum enTimeValueSubType
    {
    }
}