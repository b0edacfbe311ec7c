// Stand-in for Branelor.DataStream (the maker's library, not served): enTimeStampSubType, what a time stamp stream carries.
namespace Branelor.DataStream
{
    public enum enTimeStampSubType
    {
        NONE,
        Analog,
        EventOccuranceTimeStamp,
        Ticks,
        Spike,
        US,
        BRANELOR_TIMESTAMP
    }
}
