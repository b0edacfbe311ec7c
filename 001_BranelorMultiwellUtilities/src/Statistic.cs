using System;
using System.Collections.Generic;

namespace Branelor.Multiwell.Utilities
{
    /// <summary>
    /// Running count, mean, sample standard deviation and coefficient of variation of a series of
    /// values; values can be added, replaced, removed or set as a whole.
    /// </summary>
    public class Statistic
    {
        private double sum;
        private double sumOfSquares;

        public int Count { get; private set; }

        /// <summary>NaN while the series is empty.</summary>
        public double Mean => Count > 0 ? sum / Count : double.NaN;

        /// <summary>Sample standard deviation (n - 1); 0 for fewer than two values.</summary>
        public double StdDev => Count > 1 ? Math.Sqrt(Math.Max(0, (sumOfSquares - sum * sum / Count) / (Count - 1))) : 0;

        /// <summary>Coefficient of variation, StdDev / Mean.</summary>
        public double CV => StdDev / Mean;

        /// <summary>Standard error of the mean.</summary>
        public double SEM => Count > 0 ? StdDev / Math.Sqrt(Count) : 0;

        public Statistic()
        {
        }

        /// <summary>
        /// A series of count values with the given mean and standard deviation.
        /// </summary>
        public Statistic(double mean, double stdDev, int count)
        {
            Count = count;
            sum = mean * count;
            sumOfSquares = stdDev * stdDev * Math.Max(0, count - 1) + mean * mean * count;
        }

        public void Add(double value)
        {
            sum += value;
            sumOfSquares += value * value;
            Count++;
        }

        public void Remove(double value)
        {
            sum -= value;
            sumOfSquares -= value * value;
            Count--;
        }

        /// <summary>Replaces oldValue by newValue.</summary>
        public void Update(double oldValue, double newValue)
        {
            Remove(oldValue);
            Add(newValue);
        }

        /// <summary>Replaces the series by values.</summary>
        public void Set(IEnumerable<double> values)
        {
            sum = 0;
            sumOfSquares = 0;
            Count = 0;
            foreach (double value in values)
            {
                Add(value);
            }
        }
    }
}
