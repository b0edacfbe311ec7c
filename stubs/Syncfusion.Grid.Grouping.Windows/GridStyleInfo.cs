// Stand-in for Syncfusion's grid grouping control (not served): GridStyleInfo, the look and text of cells.
using System.Drawing;

namespace Syncfusion.Windows.Forms.Grid
{
    public class GridStyleInfo
    {
        public string Text { get; set; }
        public bool WrapText { get; set; } = true;
        public StringTrimming Trimming { get; set; }
        public GridVerticalAlignment VerticalAlignment { get; set; }
        public Color BackColor { get; set; } = Color.Empty;
        public GridFontInfo Font { get; } = new GridFontInfo();
        public string CellType { get; set; }
        public string CellTipText { get; set; }
    }
}
