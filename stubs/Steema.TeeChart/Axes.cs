// Stand-in for Steema TeeChart (not served): Axes, the axes of a chart.
namespace Steema.TeeChart
{
    public class Axes
    {
        public Axis Bottom { get; } = new Axis();

        public Axis Left { get; } = new Axis();
    }
}
