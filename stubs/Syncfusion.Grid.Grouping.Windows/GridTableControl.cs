// Stand-in for Syncfusion's grid grouping control (not served): GridTableControl, the events of the control that shows a table.
using Syncfusion.Windows.Forms.Grid;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridTableControl
    {
        public event GridCellClickEventHandler CellDoubleClick;

        internal void RaiseCellDoubleClick(object sender, GridCellClickEventArgs e)
        {
            CellDoubleClick?.Invoke(sender, e);
        }
    }
}
