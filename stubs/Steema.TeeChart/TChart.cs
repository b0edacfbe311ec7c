// Stand-in for Steema TeeChart (not served): TChart, the chart control. A Windows Forms control that
// holds its series, axes, legend, tools and look, so a screen that contains a chart opens and lays out;
// it draws no series. A paint raises BeforeDraw and AfterDraw around it.
using System;
using System.Drawing;
using System.Windows.Forms;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Export;
using Steema.TeeChart.Tools;

namespace Steema.TeeChart
{
    public delegate void PaintChartEventHandler(object sender, Graphics3D g);

    public class TChart : Control
    {
        public TChart()
        {
            Chart = new Chart(this);
            Axes = new Axes(Series);
            Export = new Exports(this);
        }

        public event PaintChartEventHandler BeforeDraw;

        public event PaintChartEventHandler AfterDraw;

        /// <summary>Raised when the chart is panned; the stand-in does not pan.</summary>
        public event EventHandler Scroll;

        /// <summary>Raised when the chart is zoomed; the stand-in does not zoom.</summary>
        public event EventHandler Zoomed;

        public bool AutoRepaint { get; set; } = true;

        public SeriesCollection Series { get; } = new SeriesCollection();

        public Axes Axes { get; }

        public Legend Legend { get; } = new Legend();

        public Title Header { get; } = new Title();

        public Title SubHeader { get; } = new Title();

        public Title Footer { get; } = new Title();

        public Title SubFooter { get; } = new Title();

        public Chart Chart { get; }

        public Aspect Aspect { get; } = new Aspect();

        public Panel Panel { get; } = new Panel();

        public Steema.TeeChart.Scroll Panning { get; } = new Steema.TeeChart.Scroll();

        public Zoom Zoom { get; } = new Zoom();

        public Walls Walls => Chart.Walls;

        public ToolsCollection Tools { get; } = new ToolsCollection();

        public Exports Export { get; }

        public Graphics3D Graphics3D { get; } = new Graphics3D();

        public ThemeType CurrentTheme { get; set; }

        /// <summary>The chart as drawn, at its size.</summary>
        public Bitmap Bitmap
        {
            get
            {
                var bitmap = new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
                DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                return bitmap;
            }
        }

        public void Draw()
        {
            Invalidate();
        }

        public void DoInvalidate()
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            BeforeDraw?.Invoke(this, Graphics3D);
            base.OnPaint(e);
            AfterDraw?.Invoke(this, Graphics3D);
        }
    }
}
