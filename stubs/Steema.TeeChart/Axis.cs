// Stand-in for Steema TeeChart (not served): Axis, one axis of a chart, keeping the range it is given,
// and AxisTitle, its title.
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart
{
    public class Axis
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public AxisTitle Title { get; } = new AxisTitle();

        public AxisLabels Labels { get; } = new AxisLabels();
    }

    public class AxisTitle
    {
        public string Text { get; set; } = "";

        public ChartFont Font { get; set; }
    }
}
