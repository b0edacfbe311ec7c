// Stand-in for Syncfusion's grid grouping control (not served): GridShowCurrentCellBorder, when the current cell shows its border.
namespace Syncfusion.Windows.Forms.Grid
{
    public enum GridShowCurrentCellBorder
    {
        AlwaysVisible,
        HideAlways,
        VisibleOnGotFocus
    }
}
