using System;
using System.Windows.Forms;

namespace Branelor.MeaTrace
{
    /// <summary>
    /// Panel that lays out the channel plots on a grid of columns x rows cells; plot positions
    /// 0..gridWidth and 0..gridHeight are spread over the panel.
    /// </summary>
    public class PanelGrid : Panel
    {
        private int columns = 1;
        private int rows = 1;
        private int gridWidth;
        private int gridHeight;

        public PanelGrid()
        {
            Grid = new PlotGrid(this);
        }

        public PlotGrid Grid { get; }

        public void SetGridLayout(int columns, int rows, int gridWidth, int gridHeight)
        {
            SetGridLayout(columns, rows, gridWidth, gridHeight, false);
        }

        /// <summary>
        /// Without keepPlots all plots are removed; with it they stay where they are until placed
        /// again with SetRelativePlotPosition.
        /// </summary>
        public void SetGridLayout(int columns, int rows, int gridWidth, int gridHeight, bool keepPlots)
        {
            this.columns = columns;
            this.rows = rows;
            this.gridWidth = gridWidth;
            this.gridHeight = gridHeight;
            if (!keepPlots)
            {
                Grid.Clear();
            }
        }

        /// <summary>
        /// A plot is one cell wide and high; position gridWidth puts it at the right edge. For
        /// example, 4 columns with gridWidth 3 put x = 1 at a quarter of the width.
        /// </summary>
        public void SetRelativePlotPosition(Plots plot, int x, int y)
        {
            plot.RelativeWidth = 1.0 / columns;
            plot.RelativeHeight = 1.0 / rows;
            plot.RelativeLeft = gridWidth > 0 ? x * (1.0 - plot.RelativeWidth) / gridWidth : 0.0;
            plot.RelativeTop = gridHeight > 0 ? y * (1.0 - plot.RelativeHeight) / gridHeight : 0.0;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Grid.SizePlots();
        }
    }
}
