// Stand-in for Syncfusion's grid grouping control (not served): GridFontInfo, the font of a cell style.
using System.Drawing;

namespace Syncfusion.Windows.Forms.Grid
{
    public class GridFontInfo
    {
        public FontStyle FontStyle { get; set; }
        public float Size { get; set; }
    }
}
