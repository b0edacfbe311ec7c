// Stand-in for Branelor.Mapping (the maker's library, not served): enMapContour, whether a map draws contour lines.
namespace Branelor.Mapping
{
    public enum enMapContour
    {
        NoContour,
        Line
    }
}
