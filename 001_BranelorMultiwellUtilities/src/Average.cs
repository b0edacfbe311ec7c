/*
 * Holds a summary over a time span: per-element mean and standard deviation arrays, the sample
 * count and pre and post intervals. Only From and To can change after construction.
 */
namespace Branelor.Multiwell.Utilities
{
    public class Average
    {
        public long From { get; set; }
        public long To { get; set; }
        public int[] Mean { get; }
        public int[] StdDev { get; }
        public int Samples { get; }
        public long PreInterval { get; }
        public long PostInterval { get; }

        /// <summary>
        /// The parameterless form marks the span as unset with -1 bounds, no arrays and zero
        /// samples.
        /// </summary>
        public Average()
        {
            From = -1;
            To = -1;
            Mean = null;
            StdDev = null;
            Samples = 0;
            PreInterval = 0;
            PostInterval = 0;
        }

        public Average(long from, long to, int[] mean, int[] stdDev, int samples, long preInterval, long postInterval)
        {
            From = from;
            To = to;
            Mean = mean;
            StdDev = stdDev;
            Samples = samples;
            PreInterval = preInterval;
            PostInterval = postInterval;
        }
    }
}
