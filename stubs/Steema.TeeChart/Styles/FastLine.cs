// Stand-in for Steema TeeChart (not served): FastLine, a series drawn as a line through its points.
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Styles
{
    public class FastLine : Series
    {
        public ChartPen LinePen { get; } = new ChartPen();

        public bool DrawAllPoints { get; set; } = true;

        public DrawAllPointsStyle DrawAllPointsStyle { get; set; }

        public bool Stairs { get; set; }

        public TreatNullsStyle TreatNulls { get; set; }

        /// <summary>The points as saved by the designer; the stand-in keeps the text only.</summary>
        public string SeriesData { get; set; } = "";
    }
}
