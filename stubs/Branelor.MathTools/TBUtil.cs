// Stand-in for Branelor.MathTools (the maker's library, not served): TBUtil, statistics and geometry helpers.
using System;
using System.Linq;

namespace Branelor.MathTools
{
    public static class TBUtil
    {
        /// <summary>
        /// Mean and sample standard deviation. With outlier > 0, samples farther than outlier
        /// standard deviations from the mean are left out and both are computed again.
        /// </summary>
        public static AveResult Ave(double[] data, int outlier = 0)
        {
            var result = Statistics(data);
            if (outlier > 0 && result.samples > 1)
            {
                double limit = outlier * result.stdDev;
                double mean = result.mean;
                result = Statistics(data.Where(x => Math.Abs(x - mean) <= limit).ToArray());
            }
            return result;
        }

        private static AveResult Statistics(double[] data)
        {
            var result = new AveResult { samples = data.Length };
            if (data.Length == 0)
            {
                return result;
            }
            result.mean = data.Average();
            if (data.Length > 1)
            {
                double mean = result.mean;
                result.stdDev = Math.Sqrt(data.Sum(x => (x - mean) * (x - mean)) / (data.Length - 1));
            }
            return result;
        }

        /// <summary>Euclidean distance between two points.</summary>
        public static double Distance(double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
