using System;

namespace Branelor.Multiwell.RawData
{
    /// <summary>
    /// Holds the min and max of the samples between From and To (half-open, in ticks).
    /// </summary>
    public class Bin
    {
        /// <summary>
        /// Initializer of a single bin
        /// </summary>
        /// <param name="from">From timestamp</param>
        /// <param name="to">To timestamp</param>
        public Bin(long from, long to)
        {
            From = from;
            To = to;
            // Sentinels for an empty bin; HasData tests them.
            Min = int.MaxValue;
            Max = int.MinValue;
        }

        /// <summary>
        /// A bin that only received int.MaxValue or int.MinValue samples would read as empty.
        /// </summary>
        public bool HasData => Min != int.MaxValue && Max != int.MinValue;

        public int Min { get; private set; }

        public int Max { get; private set; }

        public long From { get; }

        public long To { get; }

        /// <summary>
        /// Add a single channel point to the bin
        /// </summary>
        /// <param name="point">The new sample</param>
        public void Add(int point)
        {
            Min = Math.Min(Min, point);
            Max = Math.Max(Max, point);
        }
    }
}
