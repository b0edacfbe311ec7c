// Stand-in for Branelor.Mapping (the maker's library, not served): enSizeMode, the scale prefix of a map's value range.
namespace Branelor.Mapping
{
    public enum enSizeMode
    {
        Milli
    }
}
