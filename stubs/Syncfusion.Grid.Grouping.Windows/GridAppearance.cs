// Stand-in for Syncfusion's grid grouping control (not served): GridAppearance, the cell styles of a table.
using Syncfusion.Windows.Forms.Grid;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridAppearance
    {
        public GridStyleInfo AnyCell { get; } = new GridStyleInfo();
        public GridStyleInfo AnyRecordFieldCell { get; } = new GridStyleInfo();
        public GridStyleInfo AnyHeaderCell { get; } = new GridStyleInfo();
    }
}
