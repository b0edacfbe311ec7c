// Stand-in for Steema TeeChart (not served): ColorLine, a line tool across a chart at a value of an axis.
namespace Steema.TeeChart.Tools
{
    public class ColorLine : Tool
    {
    }
}
