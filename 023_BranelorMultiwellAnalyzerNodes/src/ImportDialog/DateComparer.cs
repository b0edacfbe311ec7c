/*
 * Sorts cells by date, parsing each cell's text with FileView.StringToDateTime and comparing the
 * results.
 */
using System;
using System.Collections;

namespace Branelor.Multiwell.AnalyzerNodes.ImportDialog
{
    internal class DateComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            // A null on either side counts as equal.
            if (x == null || y == null)
            {
                return 0;
            }
            var a = FileView.StringToDateTime(x.ToString());
            var b = FileView.StringToDateTime(y.ToString());
            return a.CompareTo(b);
        }
    }
}
