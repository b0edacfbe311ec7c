// Stand-in for Steema TeeChart (not served): SeriesCollection, the series of a chart in drawing order
// (the first is drawn first, so the later ones lie on top).
using System.Collections.ObjectModel;
using Steema.TeeChart.Styles;

namespace Steema.TeeChart
{
    public class SeriesCollection : Collection<Series>
    {
    }
}
