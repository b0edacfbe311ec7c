// Stand-in for Syncfusion.Shared.Base (commercial, not served): BrushInfo, a solid brush description.
using System.Drawing;

namespace Syncfusion.Drawing
{
    public class BrushInfo
    {
        public BrushInfo(Color color)
        {
            BackColor = color;
        }

        public Color BackColor { get; }
    }
}
