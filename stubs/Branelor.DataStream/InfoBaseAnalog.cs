// Stand-in for Branelor.DataStream (the maker's library, not served): InfoBaseAnalog, what every analog entity holds: its sampling tick and its unit.
namespace Branelor.DataStream
{
    public class InfoBaseAnalog : InfoEntity
    {
        public long Tick { get; set; }
        public Unit Unit { get; set; }
    }
}
