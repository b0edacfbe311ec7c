// Stand-in for Syncfusion's grid grouping control (not served): GridVerticalAlignment.
namespace Syncfusion.Windows.Forms.Grid
{
    public enum GridVerticalAlignment
    {
        Top,
        Middle,
        Bottom
    }
}
