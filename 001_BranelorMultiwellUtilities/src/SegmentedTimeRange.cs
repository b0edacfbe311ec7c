using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Tools;

namespace Branelor.Multiwell.Utilities
{
    /// <summary>
    /// A span From..To with the segments of it that are included, kept sorted, disjoint and
    /// merged. A new range includes its whole span; Include widens the span, Exclude and Clear
    /// only remove segments. Segments are half-open: a point at a segment's To is outside.
    /// </summary>
    public class SegmentedTimeRange : ICopyable
    {
        private List<TimeRange> segments = new List<TimeRange>();

        public int GetNumberOfSegments() => segments.Count;

        public long From { get; private set; }
        public long To { get; private set; }

        public SegmentedTimeRange(long from, long to)
        {
            From = from;
            To = to;
            Include(new TimeRange(from, to));
        }

        public void Include(TimeRange range)
        {
            From = Math.Min(From, range.From);
            To = Math.Max(To, range.To);
            if (range.To <= range.From) return;

            long from = range.From, to = range.To;
            List<TimeRange> result = new List<TimeRange>();
            foreach (TimeRange s in segments)
            {
                if (s.To < from || s.From > to)
                {
                    result.Add(s);
                }
                else
                {
                    from = Math.Min(from, s.From);
                    to = Math.Max(to, s.To);
                }
            }
            result.Add(new TimeRange(from, to));
            segments = result.OrderBy(x => x.From).ToList();
        }

        public void Exclude(TimeRange range)
        {
            List<TimeRange> result = new List<TimeRange>();
            foreach (TimeRange s in segments)
            {
                if (s.To <= range.From || s.From >= range.To)
                {
                    result.Add(s);
                    continue;
                }
                if (s.From < range.From) result.Add(new TimeRange(s.From, range.From));
                if (s.To > range.To) result.Add(new TimeRange(range.To, s.To));
            }
            segments = result;
        }

        public void Clear()
        {
            segments = new List<TimeRange>();
        }

        /// <summary>
        /// Copies of the segments in ascending order; changing them leaves this range as it is.
        /// </summary>
        public List<TimeRange> GetSegments()
        {
            return segments.Select(s => new TimeRange(s.From, s.To)).ToList();
        }

        public bool Contains(long point)
        {
            return segments.Any(s => s.From <= point && point < s.To);
        }

        public bool ContainsFull(TimeRange range)
        {
            return segments.Any(s => s.From <= range.From && range.To <= s.To);
        }

        public bool ContainsPartial(TimeRange range)
        {
            return segments.Any(s => s.From < range.To && range.From < s.To);
        }

        /// <summary>
        /// The part of this range inside the given one (span and segments cut to it), or null
        /// when no segment lies inside.
        /// </summary>
        public SegmentedTimeRange GetTimeRangeWithin(TimeRange range)
        {
            if (!ContainsPartial(range)) return null;

            SegmentedTimeRange within = new SegmentedTimeRange(Math.Max(From, range.From), Math.Min(To, range.To));
            within.Clear();
            foreach (TimeRange s in segments)
            {
                if (s.From < range.To && range.From < s.To)
                {
                    within.segments.Add(new TimeRange(Math.Max(s.From, range.From), Math.Min(s.To, range.To)));
                }
            }
            return within;
        }

        public void Copy(ICopyable source)
        {
            SegmentedTimeRange other = (SegmentedTimeRange)source;
            From = other.From;
            To = other.To;
            segments = other.GetSegments();
        }

        public override bool Equals(object obj)
        {
            SegmentedTimeRange other = obj as SegmentedTimeRange;
            if (other == null || From != other.From || To != other.To || segments.Count != other.segments.Count) return false;
            for (int i = 0; i < segments.Count; i++)
            {
                if (segments[i].From != other.segments[i].From || segments[i].To != other.segments[i].To) return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return From.GetHashCode() ^ (To.GetHashCode() * 31) ^ segments.Count;
        }
    }
}
