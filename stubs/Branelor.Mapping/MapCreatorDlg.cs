// Stand-in for Branelor.Mapping (the maker's library, not served): MapCreatorDlg, the modeless dialog that
// edits a map's settings (value range, cell size, border) in place.
using System;
using System.Windows.Forms;

namespace Branelor.Mapping
{
    public class MapCreatorDlg : Form
    {
        private readonly MapCreatorProperty property;
        private readonly NumericUpDown nudMin = new NumericUpDown { Minimum = long.MinValue, Maximum = long.MaxValue };
        private readonly NumericUpDown nudMax = new NumericUpDown { Minimum = long.MinValue, Maximum = long.MaxValue };
        private readonly NumericUpDown nudScale = new NumericUpDown { Minimum = 1, Maximum = 1000 };
        private readonly CheckBox cbBorder = new CheckBox { Text = "Draw border" };

        /// <param name="title">Shown in the title bar after "Map Settings".</param>
        public MapCreatorDlg(string title, MapCreatorProperty property)
        {
            this.property = property;
            Text = ("Map Settings " + title).Trim();
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };
            layout.Controls.Add(new Label { Text = "Minimum" });
            layout.Controls.Add(nudMin);
            layout.Controls.Add(new Label { Text = "Maximum" });
            layout.Controls.Add(nudMax);
            layout.Controls.Add(new Label { Text = "Cell size [px]" });
            layout.Controls.Add(nudScale);
            layout.Controls.Add(cbBorder);
            Controls.Add(layout);
            nudMin.Value = property.Min;
            nudMax.Value = property.Max;
            nudScale.Value = Math.Max(1, Math.Min(1000, property.ScaleFactor));
            cbBorder.Checked = property.DrawBorder;
            nudMin.ValueChanged += (s, e) => property.Min = (long)nudMin.Value;
            nudMax.ValueChanged += (s, e) => property.Max = (long)nudMax.Value;
            nudScale.ValueChanged += (s, e) => property.ScaleFactor = (int)nudScale.Value;
            cbBorder.CheckedChanged += (s, e) => property.DrawBorder = cbBorder.Checked;
        }
    }
}
