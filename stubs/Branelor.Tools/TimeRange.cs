// Stand-in for Branelor.Tools (the maker's library, not served): TimeRange, a span of time stamps From..To and its Duration.
namespace Branelor.Tools
{
    public class TimeRange
    {
        public long From { get; set; }
        public long To { get; set; }
        public long Duration => To - From;

        public TimeRange(long from, long to)
        {
            From = from;
            To = to;
        }
    }
}
