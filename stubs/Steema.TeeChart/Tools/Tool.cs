// Stand-in for Steema TeeChart (not served): Tool, the base of the tools placed on a chart.
namespace Steema.TeeChart.Tools
{
    public abstract class Tool
    {
        public bool Active { get; set; } = true;
    }
}
