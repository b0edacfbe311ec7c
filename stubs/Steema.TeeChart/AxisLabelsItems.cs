// Stand-in for Steema TeeChart (not served): AxisLabelsItems, custom labels of an axis at given values.
using System.Collections.Generic;

namespace Steema.TeeChart
{
    public class AxisLabelsItems
    {
        private readonly SortedDictionary<double, string> items = new SortedDictionary<double, string>();

        public int Count => items.Count;

        public void Add(double value, string text)
        {
            items[value] = text;
        }

        /// <summary>A label showing the value itself.</summary>
        public void Add(double value)
        {
            Add(value, value.ToString());
        }

        public void Clear()
        {
            items.Clear();
        }
    }
}
