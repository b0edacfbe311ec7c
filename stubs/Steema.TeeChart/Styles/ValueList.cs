// Stand-in for Steema TeeChart (not served): ValueList, one value of each of a series' points (the x or
// the y values, ...). Value is the array of the values itself, so a change to it changes the series.
using System;
using System.Linq;

namespace Steema.TeeChart.Styles
{
    public class ValueList
    {
        private double[] values = new double[0];

        public int Count => values.Length;

        public double this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        public double[] Value => values;

        /// <summary>Set by a caller that changed Value directly.</summary>
        public bool Modified { get; set; }

        public ValueListOrder Order { get; set; }

        public string DataMember { get; set; } = "";

        public double Maximum => values.Length == 0 ? 0 : values.Max();

        public double Minimum => values.Length == 0 ? 0 : values.Min();

        /// <summary>The index of the first point with this value, -1 for none.</summary>
        public int IndexOf(double value) => Array.IndexOf(values, value);

        public void RemoveAt(int index)
        {
            values = values.Take(index).Concat(values.Skip(index + 1)).ToArray();
        }

        internal void Add(double value)
        {
            Array.Resize(ref values, values.Length + 1);
            values[values.Length - 1] = value;
        }

        internal void Clear() => values = new double[0];
    }
}
