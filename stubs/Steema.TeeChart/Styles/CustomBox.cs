// Stand-in for Steema TeeChart (not served): CustomBox, the base of the box plot series: a box plot of the samples it is given at one position:
// median, quartiles, fences (WhiskerLength and twice it times the interquartile range beyond the
// quartiles) and adjacent points (the outermost samples within the inner fences), computed from them.
using System;
using System.Linq;
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Styles
{
    public class CustomBox : Series
    {
        public SeriesPointer Box { get; } = new SeriesPointer();

        public ChartPen MedianPen { get; } = new ChartPen();

        public ChartPen WhiskerPen { get; } = new ChartPen();

        public double WhiskerLength { get; set; } = 1.5;

        public double Position { get; private set; }

        /// <summary>Sets the position and the samples of the box.</summary>
        public void Add(double position, double[] samples)
        {
            Clear();
            Position = position;
            foreach (double sample in samples)
                Add(position, sample);
        }

        public double Median => Quantile(0.5);

        public double Quartile1 => Quantile(0.25);

        public double Quartile3 => Quantile(0.75);

        public double InnerFence1 => Quartile1 - WhiskerLength * (Quartile3 - Quartile1);

        public double InnerFence3 => Quartile3 + WhiskerLength * (Quartile3 - Quartile1);

        public double OuterFence1 => Quartile1 - 2 * WhiskerLength * (Quartile3 - Quartile1);

        public double OuterFence3 => Quartile3 + 2 * WhiskerLength * (Quartile3 - Quartile1);

        public double AdjacentPoint1 => YValues.Value.Where(v => v >= InnerFence1).DefaultIfEmpty(double.NaN).Min();

        public double AdjacentPoint3 => YValues.Value.Where(v => v <= InnerFence3).DefaultIfEmpty(double.NaN).Max();

        /// <summary>The quantile of the samples, linear between the two nearest sorted samples.</summary>
        private double Quantile(double p)
        {
            double[] sorted = YValues.Value.OrderBy(v => v).ToArray();
            if (sorted.Length == 0)
                return double.NaN;
            double h = (sorted.Length - 1) * p;
            int lo = (int)Math.Floor(h);
            int hi = Math.Min(lo + 1, sorted.Length - 1);
            return sorted[lo] + (h - lo) * (sorted[hi] - sorted[lo]);
        }
    }
}
