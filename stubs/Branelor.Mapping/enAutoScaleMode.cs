// Stand-in for Branelor.Mapping (the maker's library, not served): enAutoScaleMode, how a map's range limit follows the data.
namespace Branelor.Mapping
{
    public enum enAutoScaleMode
    {
        None,
        SafeCloud
    }
}
