// Stand-in for Syncfusion's grid grouping control (not served): GridTableControlCellClickEventHandler.
namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public delegate void GridTableControlCellClickEventHandler(object sender, GridTableControlCellClickEventArgs e);
}
