// Stand-in for Branelor.DataStream (the maker's library, not served): EnMarkerSource, where a marker came from.
namespace Branelor.DataStream
{
    public enum EnMarkerSource
    {
    }
}