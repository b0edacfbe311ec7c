// Stand-in for Branelor.DataStream (the maker's library, not served): enEventSubType, what an event stream carries.
namespace Branelor.DataStream
{
    public enum enEventSubType
    {
        Position,
        Trigger,
        BRANELOR_EVENT,
        Digital
    }
}