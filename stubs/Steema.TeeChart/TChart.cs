// Stand-in for Steema TeeChart (not served): TChart, the chart control. A Windows Forms control that
// holds its series, axes and legend, so a screen that contains a chart opens and lays out; it draws
// nothing.
using System.Windows.Forms;

namespace Steema.TeeChart
{
    public class TChart : Control
    {
        public bool AutoRepaint { get; set; } = true;

        public SeriesCollection Series { get; } = new SeriesCollection();

        public Axes Axes { get; } = new Axes();

        public Legend Legend { get; } = new Legend();

        public Title Header { get; } = new Title();

        public Chart Chart { get; } = new Chart();
    }
}
