// Stand-in for Branelor.Mapping (the maker's library, not served): enMapColor, the colour scale of a map.
namespace Branelor.Mapping
{
    public enum enMapColor
    {
        Wheat
    }
}
