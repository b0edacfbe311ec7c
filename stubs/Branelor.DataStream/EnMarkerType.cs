// Stand-in for Branelor.DataStream (the maker's library, not served): EnMarkerType, the kind of a marker.
namespace Branelor.DataStream
{
    public enum EnMarkerType
    {
    }
}