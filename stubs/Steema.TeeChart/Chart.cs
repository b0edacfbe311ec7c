// Stand-in for Steema TeeChart (not served): Chart, the chart behind a TChart control, holding its walls.
namespace Steema.TeeChart
{
    public class Chart
    {
        public Walls Walls { get; } = new Walls();
    }
}
