// Stand-in for Steema TeeChart (not served): Tool, the base of the tools placed on a chart.
using System.ComponentModel;

namespace Steema.TeeChart.Tools
{
    public abstract class Tool : Component
    {
        public bool Active { get; set; } = true;
    }
}
