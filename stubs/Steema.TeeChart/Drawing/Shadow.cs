// Stand-in for Steema TeeChart (not served): Shadow, the shadow of a chart element.
namespace Steema.TeeChart.Drawing
{
    public class Shadow
    {
        public bool Visible { get; set; } = true;

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
