// Stand-in for Branelor.Mapping (the maker's library, not served): en2DResample, how a map fills the space between electrodes.
namespace Branelor.Mapping
{
    public enum en2DResample
    {
        NearestNeighbor
    }
}
