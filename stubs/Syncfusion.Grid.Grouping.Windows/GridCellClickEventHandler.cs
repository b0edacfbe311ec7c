// Stand-in for Syncfusion's grid grouping control (not served): GridCellClickEventHandler.
namespace Syncfusion.Windows.Forms.Grid
{
    public delegate void GridCellClickEventHandler(object sender, GridCellClickEventArgs e);
}
