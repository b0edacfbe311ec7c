// Stand-in for Syncfusion's grid grouping control (not served): GridTableOptionsStyleInfo, the options of the tables.
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridTableOptionsStyleInfo
    {
        public SelectionMode ListBoxSelectionMode { get; set; } = SelectionMode.One;
        public bool AllowDragColumns { get; set; }
    }
}
