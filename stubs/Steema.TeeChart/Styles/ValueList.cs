// Stand-in for Steema TeeChart (not served): ValueList, the x or the y values of a series' points.
using System.Collections.Generic;

namespace Steema.TeeChart.Styles
{
    public class ValueList
    {
        private readonly List<double> values = new List<double>();

        public int Count => values.Count;

        public double this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        internal void Add(double value) => values.Add(value);

        internal void Clear() => values.Clear();
    }
}
