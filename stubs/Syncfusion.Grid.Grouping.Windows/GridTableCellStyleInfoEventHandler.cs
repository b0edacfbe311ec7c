// Stand-in for Syncfusion's grid grouping control (not served): GridTableCellStyleInfoEventHandler.
namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public delegate void GridTableCellStyleInfoEventHandler(object sender, GridTableCellStyleInfoEventArgs e);
}
