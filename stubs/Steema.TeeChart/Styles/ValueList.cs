// Stand-in for Steema TeeChart (not served): ValueList, one value of each of a series' points (the x or
// the y values, ...). Value is the array of the values itself, so a change to it changes the series; the array
// grows by doubling and is cut to Count when Value is read.
using System;
using System.Linq;

namespace Steema.TeeChart.Styles
{
    public class ValueList
    {
        private double[] values = new double[0];
        private int count;

        public int Count => count;

        public double this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        public double[] Value
        {
            get
            {
                if (values.Length != count)
                    Array.Resize(ref values, count);
                return values;
            }
        }

        /// <summary>Set by a caller that changed Value directly.</summary>
        public bool Modified { get; set; }

        public ValueListOrder Order { get; set; }

        public string DataMember { get; set; } = "";

        public double Maximum => count == 0 ? 0 : Value.Max();

        public double Minimum => count == 0 ? 0 : Value.Min();

        /// <summary>The index of the first point with this value, -1 for none.</summary>
        public int IndexOf(double value) => Array.IndexOf(values, value, 0, count);

        public void RemoveAt(int index)
        {
            values = Value.Where((v, i) => i != index).ToArray();
            count--;
        }

        internal void Add(double value)
        {
            if (count == values.Length)
                Array.Resize(ref values, Math.Max(4, 2 * count));
            values[count++] = value;
        }

        internal void Clear()
        {
            values = new double[0];
            count = 0;
        }
    }
}
