/*
 * Sorts dilution-series cells. Null or "merged" cells come first, two cells that parse as series
 * compare through DilutionSeries.CompareTo, and any other pair falls back to case-insensitive
 * current-culture text order.
 */
using System;
using System.Collections;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes.ImportDialog
{
    internal class DilutionSeriesComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x == null || (string)x == "merged")
            {
                // Null and "merged" count as equal to each other.
                return y == null || (string)y == "merged" ? 0 : -1;
            }

            if (y == null || (string)y == "merged")
            {
                return 1;
            }
            var strX = (string)x;
            var strY = (string)y;
            var xIsSeries = DilutionSeries.TryGetSeriesType(strX, out var typeX);
            var yIsSeries = DilutionSeries.TryGetSeriesType(strY, out var typeY);

            // Both cells must parse as series; if only one does, the pair is ordered as plain
            // text.
            if (xIsSeries && yIsSeries)
            {
                var seriesX = new DilutionSeries(strX, typeX);
                var seriesY = new DilutionSeries(strY, typeY);
                return seriesX.CompareTo(seriesY);
            }
            return string.Compare(strX, strY, StringComparison.CurrentCultureIgnoreCase);
        }

    }
}
