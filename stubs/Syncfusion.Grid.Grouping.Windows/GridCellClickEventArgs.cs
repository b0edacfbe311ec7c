// Stand-in for Syncfusion's grid grouping control (not served): GridCellClickEventArgs, the row and column of a clicked cell.
using System;

namespace Syncfusion.Windows.Forms.Grid
{
    public class GridCellClickEventArgs : EventArgs
    {
        public GridCellClickEventArgs(int rowIndex, int colIndex)
        {
            RowIndex = rowIndex;
            ColIndex = colIndex;
        }

        public int RowIndex { get; }
        public int ColIndex { get; }
    }
}
