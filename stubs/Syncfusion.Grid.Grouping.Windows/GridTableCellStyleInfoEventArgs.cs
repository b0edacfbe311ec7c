// Stand-in for Syncfusion's grid grouping control (not served): GridTableCellStyleInfoEventArgs, the style of a cell that a handler may change before it is shown.
using System;
using Syncfusion.Windows.Forms.Grid;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridTableCellStyleInfoEventArgs : EventArgs
    {
        public GridTableCellStyleInfoEventArgs(GridTableCellStyleInfoIdentity tableCellIdentity, GridStyleInfo style)
        {
            TableCellIdentity = tableCellIdentity;
            Style = style;
        }

        public GridTableCellStyleInfoIdentity TableCellIdentity { get; }
        public GridStyleInfo Style { get; }
    }
}
