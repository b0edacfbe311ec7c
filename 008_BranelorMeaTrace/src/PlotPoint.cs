/*
 * Declares an immutable bucket holding a timestamp and the minimum and maximum values seen in it.
 */
namespace Branelor.MeaTrace
{
    internal struct PlotPoint
    {
        public PlotPoint(long timestamp, double min, double max)
        {
            Timestamp = timestamp;
            Min = min;
            Max = max;
        }

        public double Min { get; }
        public double Max { get; }
        public long Timestamp { get; }
    }
}
