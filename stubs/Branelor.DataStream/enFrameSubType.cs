// Stand-in for Branelor.DataStream (the maker's library, not served): enFrameSubType, what a sensor-frame stream carries.
namespace Branelor.DataStream
{
    public enum enFrameSubType
    {
    }
}