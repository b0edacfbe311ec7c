// Stand-in for Syncfusion.Shared.Base (commercial, not served): VisualStyle, the look of the Syncfusion controls.
namespace Syncfusion.Windows.Forms
{
    public enum VisualStyle
    {
        Default
    }
}
