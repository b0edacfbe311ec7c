// Stand-in for Steema TeeChart (not served): TailParams, the tail of a series mark.
using System.Drawing;

namespace Steema.TeeChart.Styles
{
    public class TailParams
    {
        public PointF CustomPointPos { get; set; }

        public float Margin { get; set; }

        public double PointerHeight { get; set; }

        public double PointerWidth { get; set; }
    }
}
