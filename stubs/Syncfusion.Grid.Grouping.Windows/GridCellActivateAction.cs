// Stand-in for Syncfusion's grid grouping control (not served): GridCellActivateAction, how a click activates the current cell.
namespace Syncfusion.Windows.Forms.Grid
{
    public enum GridCellActivateAction
    {
        None,
        ClickOnCell,
        DblClickOnCell
    }
}
