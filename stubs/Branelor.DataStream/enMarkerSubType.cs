// Stand-in for Branelor.DataStream (the maker's library, not served): enMarkerSubType, what a marker stream carries.
namespace Branelor.DataStream
{
    public enum enMarkerSubType
    {
    }
}