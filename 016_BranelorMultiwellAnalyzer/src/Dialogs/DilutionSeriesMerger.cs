using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Utilities;

namespace Branelor.MultiwellAnalyzer.Dialogs
{
    /// <summary>
    /// Joins the dilution series of several experiments into one that holds every dose of each, so
    /// the results of all experiments fit it.
    /// </summary>
    public static class DilutionSeriesMerger
    {
        /// <summary>
        /// Series without doses (type None) add nothing. The merged series is numeric when every
        /// other series is numeric (doses sorted), else labelled in the order the doses first occur.
        /// </summary>
        public static DilutionSeries Merge(IEnumerable<DilutionSeries> series)
        {
            var used = series.Where(x => x.SeriesType != DilutionSeries.enSeriesType.None).ToList();
            var merged = new DilutionSeries(used.All(x => x.SeriesType == DilutionSeries.enSeriesType.Numeric)
                ? DilutionSeries.enSeriesType.Numeric
                : DilutionSeries.enSeriesType.Labelled);

            foreach (var dose in used.SelectMany(x => x))
            {
                if (!merged.Contains(dose.Label))
                    merged.Add(dose.Label);
            }

            return merged;
        }
    }
}
