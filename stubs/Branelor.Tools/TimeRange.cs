// Stand-in for Branelor.Tools (the maker's library, not served): TimeRange, a span of time stamps From..To, its Duration and whether it holds a time stamp.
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

        public TimeRange()
        {
        }

        /// <summary>A time stamp lies in the range when From &lt;= t &lt; To.</summary>
        public bool Contains(long t)
        {
            return From <= t && t < To;
        }
    }
}
