// Stand-in for Syncfusion's grid grouping control (not served): GridTableCellType, the kind of a cell of a table.
namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public enum GridTableCellType
    {
        RecordFieldCell,
        ColumnHeaderCell,
        GroupCaption,
        NestedTableButton,
        NestedTableCaption,
        NestedTableTotalSummary
    }
}
