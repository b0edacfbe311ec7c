// Stand-in for Branelor.DataStream (the maker's library, not served): enUnit, the base units of a channel.
namespace Branelor.DataStream
{
    public enum enUnit
    {
        Volt,
        None,
        Time,
        Second,
        µV,
        MicroSeconds
    }
}
