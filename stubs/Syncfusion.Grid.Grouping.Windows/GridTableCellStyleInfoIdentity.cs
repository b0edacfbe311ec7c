// Stand-in for Syncfusion's grid grouping control (not served): GridTableCellStyleInfoIdentity, which cell a style is asked for.
using Syncfusion.Grouping;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridTableCellStyleInfoIdentity
    {
        public GridTableCellStyleInfoIdentity(GridTableCellType tableCellType, GridColumnDescriptor column, SortColumnDescriptor groupedColumn, Element displayElement)
        {
            TableCellType = tableCellType;
            Column = column;
            GroupedColumn = groupedColumn;
            DisplayElement = displayElement;
        }

        public GridTableCellType TableCellType { get; }
        public GridColumnDescriptor Column { get; }
        public SortColumnDescriptor GroupedColumn { get; }
        public Element DisplayElement { get; }
    }
}
