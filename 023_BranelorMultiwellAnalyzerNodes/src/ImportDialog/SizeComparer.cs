using System.Collections;

namespace Branelor.Multiwell.AnalyzerNodes.ImportDialog
{
    /// <summary>
    /// Orders dialog cells by the byte count that FileView.StringToBytes reads from their displayed
    /// text, not by the text itself.
    /// </summary>
    internal class SizeComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            // A null cell sorts before every non-null cell; two null cells are equal.
            if (x == null)
            {
                return y == null ? 0 : -1;
            }

            if (y == null)
            {
                return 1;
            }

            long a = FileView.StringToBytes(x.ToString());
            long b = FileView.StringToBytes(y.ToString());

            return a.CompareTo(b);
        }
    }
}
