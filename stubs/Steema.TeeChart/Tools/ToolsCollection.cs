// Stand-in for Steema TeeChart (not served): ToolsCollection, the tools placed on a chart.
using System.Collections.ObjectModel;

namespace Steema.TeeChart.Tools
{
    public class ToolsCollection : Collection<Tool>
    {
    }
}
