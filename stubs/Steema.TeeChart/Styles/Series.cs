// Stand-in for Steema TeeChart (not served): Series, the base of the chart's series: the points it is
// given (x and y), with its title, colour and visibility.
using System.Drawing;

namespace Steema.TeeChart.Styles
{
    public abstract class Series
    {
        public string Title { get; set; } = "";

        public Color Color { get; set; }

        public bool Visible { get; set; } = true;

        public bool ShowInLegend { get; set; } = true;

        public ValueList XValues { get; } = new ValueList();

        public ValueList YValues { get; } = new ValueList();

        public int Count => XValues.Count;

        /// <summary>Appends the point (x, y) and returns its index.</summary>
        public int Add(double x, double y)
        {
            XValues.Add(x);
            YValues.Add(y);
            return XValues.Count - 1;
        }

        public void Clear()
        {
            XValues.Clear();
            YValues.Clear();
        }
    }
}
