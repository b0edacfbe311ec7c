// Stand-in for Steema TeeChart (not served): Graphics3D, the canvas a chart draws on.
namespace Steema.TeeChart.Drawing
{
    public class Graphics3D
    {
    }
}
