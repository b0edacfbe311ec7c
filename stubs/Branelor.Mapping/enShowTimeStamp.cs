// Stand-in for Branelor.Mapping (the maker's library, not served): enShowTimeStamp, where a map shows its time stamp.
namespace Branelor.Mapping
{
    public enum enShowTimeStamp
    {
        end
    }
}
