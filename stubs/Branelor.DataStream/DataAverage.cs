// Stand-in for Branelor.DataStream (the maker's library, not served): DataAverage<T>, one stored average
// of an entity (time span, mean and standard deviation of each sample, count of averaged segments).
namespace Branelor.DataStream
{
    public class DataAverage<T> where T : struct
    {
        public int ID { get; }
        public long From { get; }
        public long To { get; }
        public T[] Mean { get; }
        public T[] StdDev { get; }
        public int Samples { get; }
        /// <summary>True for the entity's last average in its recording.</summary>
        public bool Last { get; }

        public DataAverage(long from, long to, T[] mean, T[] stdDev, int samples, bool last)
        {
            From = from;
            To = to;
            Mean = mean;
            StdDev = stdDev;
            Samples = samples;
            Last = last;
        }

        public DataAverage(int id, long from, long to, bool last, T[] mean, T[] stdDev, int samples)
            : this(from, to, mean, stdDev, samples, last)
        {
            ID = id;
        }
    }
}
