// Stand-in for Steema TeeChart (not served): Exports, the chart's exports (tChart.Export).
namespace Steema.TeeChart.Export
{
    public class Exports
    {
        public Exports(TChart chart)
        {
            Image = new ImageExports(chart);
        }

        public ImageExports Image { get; }
    }
}
