// Stand-in for Steema TeeChart (not served): Axes, the axes of a chart.
using Steema.TeeChart.Styles;

namespace Steema.TeeChart
{
    public class Axes
    {
        public Axes(SeriesCollection series)
        {
            Bottom = new Axis(series, true);
            Top = new Axis(series, true);
            Left = new Axis(series, false);
            Right = new Axis(series, false);
            Depth = new Axis(series, false);
            DepthTop = new Axis(series, false);
        }

        public bool Automatic { get; set; } = true;

        public Axis Bottom { get; }

        public Axis Left { get; }

        public Axis Top { get; }

        public Axis Right { get; }

        public Axis Depth { get; }

        public Axis DepthTop { get; }

        /// <summary>The further axes added to the chart.</summary>
        public System.Collections.Generic.List<Axis> Custom { get; } = new System.Collections.Generic.List<Axis>();
    }
}
