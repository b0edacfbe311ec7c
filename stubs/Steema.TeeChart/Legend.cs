// Stand-in for Steema TeeChart (not served): Legend, the legend of a chart.
namespace Steema.TeeChart
{
    public class Legend
    {
        public bool Visible { get; set; } = true;
    }
}
