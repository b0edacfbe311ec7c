// Stand-in for Syncfusion's grid grouping control (not served): GridTableControlCellClickEventArgs, a clicked cell of a table control.
using System;
using Syncfusion.Windows.Forms.Grid;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridTableControlCellClickEventArgs : EventArgs
    {
        public GridTableControlCellClickEventArgs(GridTableControl tableControl, GridCellClickEventArgs inner)
        {
            TableControl = tableControl;
            Inner = inner;
        }

        public GridTableControl TableControl { get; }
        public GridCellClickEventArgs Inner { get; }
    }
}
