// Stand-in for Syncfusion.Tools.Windows (commercial, not served): DockingStyle, the side a docked control takes.
namespace Syncfusion.Windows.Forms.Tools
{
    public enum DockingStyle
    {
        Top,
        Bottom,
        Left,
        Right,
        Fill,
        Tabbed
    }
}
