namespace Branelor.Multiwell.GUI
{
  partial class TemperatureControlDisplay
  {
    private System.ComponentModel.IContainer components = null;

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TemperatureControlDisplay));
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.panel2 = new System.Windows.Forms.Panel();
      this.tChart = new Branelor.TChart.FastLine.TChartWithMutex();
      this.setPointSeries = new Steema.TeeChart.Styles.FastLine();
      this.measuredSeries = new Steema.TeeChart.Styles.FastLine();
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.toolStripButtonEnabled = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripLabelSetPoint = new System.Windows.Forms.ToolStripLabel();
      this.toolStripNudSetPoint = new Branelor.FormsTools.ToolStripNumericUpDown();
      this.toolStripComboBoxUnit = new System.Windows.Forms.ToolStripComboBox();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripLabelRange = new System.Windows.Forms.ToolStripLabel();
      this.toolStripNudRange = new Branelor.FormsTools.ToolStripNumericUpDown();
      this.toolStripLabelRangeUnit = new System.Windows.Forms.ToolStripLabel();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripButtonStartStop = new System.Windows.Forms.ToolStripButton();
      this.tableLayoutPanel1.SuspendLayout();
      this.panel2.SuspendLayout();
      this.toolStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // tableLayoutPanel1
      // 
      this.tableLayoutPanel1.ColumnCount = 1;
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 0);
      this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.RowCount = 1;
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 318F));
      this.tableLayoutPanel1.Size = new System.Drawing.Size(399, 318);
      this.tableLayoutPanel1.TabIndex = 1;
      // 
      // panel2
      // 
      this.panel2.Controls.Add(this.tChart);
      this.panel2.Controls.Add(this.toolStrip1);
      this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel2.Location = new System.Drawing.Point(3, 3);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(393, 312);
      this.panel2.TabIndex = 0;
      // 
      // tChart
      // 
      this.tChart.Aspect.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
      this.tChart.Aspect.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
      this.tChart.Aspect.View3D = false;
      this.tChart.Axes.Automatic = true;
      this.tChart.Axes.Bottom.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      this.tChart.Axes.Bottom.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
      this.tChart.Axes.Bottom.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
      this.tChart.Axes.Bottom.Grid.Visible = true;
      this.tChart.Axes.Bottom.Labels.Font.Name = "Arial";
      this.tChart.Axes.Bottom.Ticks.Length = 2;
      this.tChart.Axes.Bottom.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      this.tChart.Axes.Bottom.TicksInner.Visible = true;
      this.tChart.Axes.Bottom.Title.Caption = "Time [s]";
      this.tChart.Axes.Bottom.Title.Font.Name = "Arial";
      this.tChart.Axes.Bottom.Title.Lines = new string[] { "Time [s]" };
      this.tChart.Axes.Bottom.Title.Visible = false;
      this.tChart.Axes.Depth.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      this.tChart.Axes.Depth.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
      this.tChart.Axes.Depth.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
      this.tChart.Axes.Depth.Labels.Font.Name = "Arial";
      this.tChart.Axes.Depth.Ticks.Length = 2;
      this.tChart.Axes.Depth.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      this.tChart.Axes.Depth.TicksInner.Visible = true;
      this.tChart.Axes.Depth.Title.Font.Name = "Arial";
      this.tChart.Axes.DepthTop.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      this.tChart.Axes.DepthTop.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
      this.tChart.Axes.DepthTop.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
      this.tChart.Axes.DepthTop.Labels.Font.Name = "Arial";
      this.tChart.Axes.DepthTop.Ticks.Length = 2;
      this.tChart.Axes.DepthTop.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      this.tChart.Axes.DepthTop.TicksInner.Visible = true;
      this.tChart.Axes.DepthTop.Title.Font.Name = "Arial";
      this.tChart.Axes.Left.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      this.tChart.Axes.Left.AxisPen.Visible = true;
      this.tChart.Axes.Left.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
      this.tChart.Axes.Left.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
      this.tChart.Axes.Left.Labels.Font.Name = "Arial";
      this.tChart.Axes.Left.MinorTicks.Visible = true;
      this.tChart.Axes.Left.Ticks.Length = 2;
      this.tChart.Axes.Left.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      this.tChart.Axes.Left.TicksInner.Visible = true;
      this.tChart.Axes.Left.Title.Caption = "Temperature [°C]";
      this.tChart.Axes.Left.Title.Font.Name = "Arial";
      this.tChart.Axes.Left.Title.Lines = new string[] { "Temperature [°C]" };
      this.tChart.Axes.Right.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      this.tChart.Axes.Right.AxisPen.Visible = true;
      this.tChart.Axes.Right.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
      this.tChart.Axes.Right.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
      this.tChart.Axes.Right.Labels.Font.Name = "Arial";
      this.tChart.Axes.Right.Ticks.Length = 2;
      this.tChart.Axes.Right.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      this.tChart.Axes.Right.TicksInner.Visible = true;
      this.tChart.Axes.Right.Title.Font.Name = "Arial";
      this.tChart.Axes.Right.Visible = false;
      this.tChart.Axes.Top.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      this.tChart.Axes.Top.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
      this.tChart.Axes.Top.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
      this.tChart.Axes.Top.Labels.Font.Name = "Arial";
      this.tChart.Axes.Top.Ticks.Length = 2;
      this.tChart.Axes.Top.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      this.tChart.Axes.Top.TicksInner.Visible = true;
      this.tChart.Axes.Top.Title.Font.Name = "Arial";
      this.tChart.Axes.Top.Visible = false;
      this.tChart.CurrentTheme = Steema.TeeChart.ThemeType.Report;
      this.tChart.Cursor = System.Windows.Forms.Cursors.Default;
      this.tChart.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tChart.Header.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
      this.tChart.Header.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
      this.tChart.Header.Brush.Gradient.SigmaFocus = 0F;
      this.tChart.Header.Brush.Gradient.SigmaScale = 0F;
      this.tChart.Header.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
      this.tChart.Header.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 255);
      this.tChart.Header.Font.Name = "Arial";
      this.tChart.Header.Pen.Visible = false;
      this.tChart.Header.Shadow.Height = 0;
      this.tChart.Header.Shadow.Width = 0;
      this.tChart.Header.Visible = false;
      this.tChart.Legend.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
      this.tChart.Legend.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
      this.tChart.Legend.Brush.Gradient.SigmaFocus = 0F;
      this.tChart.Legend.Brush.Gradient.SigmaScale = 0F;
      this.tChart.Legend.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
      this.tChart.Legend.Font.Name = "Arial";
      this.tChart.Legend.Pen.Visible = true;
      this.tChart.Legend.Shadow.Visible = false;
      this.tChart.Legend.TopLeftPos = 0;
      this.tChart.Location = new System.Drawing.Point(0, 0);
      this.tChart.Name = "tChart";
      this.tChart.PaintRemoveMutex = null;
      this.tChart.Panel.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
      this.tChart.Panel.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
      this.tChart.Panel.Brush.Gradient.SigmaFocus = 0F;
      this.tChart.Panel.Brush.Gradient.SigmaScale = 0F;
      this.tChart.Panel.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
      this.tChart.Panel.Brush.Gradient.UseMiddle = false;
      this.tChart.Panel.Brush.Gradient.Visible = false;
      this.tChart.Panel.Shadow.Height = 0;
      this.tChart.Panel.Shadow.Width = 0;
      this.tChart.Series.Add(this.setPointSeries);
      this.tChart.Series.Add(this.measuredSeries);
      this.tChart.Size = new System.Drawing.Size(393, 281);
      this.tChart.TabIndex = 1;
      this.tChart.Walls.Back.Brush.Color = System.Drawing.Color.FromArgb(255, 255, 255);
      this.tChart.Walls.Back.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
      this.tChart.Walls.Back.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
      this.tChart.Walls.Back.Brush.Gradient.SigmaFocus = 0F;
      this.tChart.Walls.Back.Brush.Gradient.SigmaScale = 0F;
      this.tChart.Walls.Back.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
      this.tChart.Walls.Back.Brush.Gradient.Visible = false;
      this.tChart.Walls.Bottom.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
      this.tChart.Walls.Bottom.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
      this.tChart.Walls.Bottom.Brush.Gradient.SigmaFocus = 0F;
      this.tChart.Walls.Bottom.Brush.Gradient.SigmaScale = 0F;
      this.tChart.Walls.Bottom.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
      this.tChart.Walls.Bottom.Visible = false;
      this.tChart.Walls.Left.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
      this.tChart.Walls.Left.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
      this.tChart.Walls.Left.Brush.Gradient.SigmaFocus = 0F;
      this.tChart.Walls.Left.Brush.Gradient.SigmaScale = 0F;
      this.tChart.Walls.Left.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
      this.tChart.Walls.Left.Visible = false;
      this.tChart.Walls.Right.Brush.Color = System.Drawing.Color.FromArgb(192, 192, 192);
      this.tChart.Walls.Right.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
      this.tChart.Walls.Right.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
      this.tChart.Walls.Right.Brush.Gradient.SigmaFocus = 0F;
      this.tChart.Walls.Right.Brush.Gradient.SigmaScale = 0F;
      this.tChart.Walls.Right.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
      this.tChart.SizeChanged += new System.EventHandler(this.OnTChartSizeChanged);
      // 
      // setPointSeries
      // 
      this.setPointSeries.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      this.setPointSeries.ColorEach = false;
      this.setPointSeries.DrawAllPoints = false;
      this.setPointSeries.DrawAllPointsStyle = Steema.TeeChart.Styles.DrawAllPointsStyle.MinMax;
      this.setPointSeries.LinePen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
      this.setPointSeries.LinePen.Width = 2;
      this.setPointSeries.Marks.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
      this.setPointSeries.Marks.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
      this.setPointSeries.Marks.Brush.Gradient.SigmaFocus = 0F;
      this.setPointSeries.Marks.Brush.Gradient.SigmaScale = 0F;
      this.setPointSeries.Marks.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
      this.setPointSeries.Marks.Font.Name = "Arial";
      this.setPointSeries.Marks.Shadow.Visible = false;
      this.setPointSeries.Marks.TailParams.CustomPointPos = ((System.Drawing.PointF)(resources.GetObject("resource.CustomPointPos")));
      this.setPointSeries.Marks.TailParams.Margin = 0F;
      this.setPointSeries.Marks.TailParams.PointerHeight = 8D;
      this.setPointSeries.Marks.TailParams.PointerWidth = 8D;
      this.setPointSeries.Marks.TailStyle = Steema.TeeChart.Styles.MarksTail.WithPointer;
      this.setPointSeries.OriginalCursor = System.Windows.Forms.Cursors.Default;
      this.setPointSeries.SeriesData = resources.GetString("setPointSeries.SeriesData");
      this.setPointSeries.Stairs = true;
      this.setPointSeries.Title = "Setpoint";
      this.setPointSeries.TreatNulls = Steema.TeeChart.Styles.TreatNullsStyle.Ignore;
      this.setPointSeries.UseExtendedNumRange = false;
      this.setPointSeries.XValues.DataMember = "X";
      this.setPointSeries.XValues.Order = Steema.TeeChart.Styles.ValueListOrder.Ascending;
      this.setPointSeries.YValues.DataMember = "Y";
      // 
      // measuredSeries
      // 
      this.measuredSeries.Color = System.Drawing.Color.FromArgb(255, 0, 0);
      this.measuredSeries.ColorEach = false;
      this.measuredSeries.DrawAllPoints = false;
      this.measuredSeries.DrawAllPointsStyle = Steema.TeeChart.Styles.DrawAllPointsStyle.MinMax;
      this.measuredSeries.LinePen.Color = System.Drawing.Color.FromArgb(255, 0, 0);
      this.measuredSeries.LinePen.Width = 2;
      this.measuredSeries.Marks.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
      this.measuredSeries.Marks.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
      this.measuredSeries.Marks.Brush.Gradient.SigmaFocus = 0F;
      this.measuredSeries.Marks.Brush.Gradient.SigmaScale = 0F;
      this.measuredSeries.Marks.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
      this.measuredSeries.Marks.Font.Name = "Arial";
      this.measuredSeries.Marks.Shadow.Visible = false;
      this.measuredSeries.Marks.TailParams.CustomPointPos = ((System.Drawing.PointF)(resources.GetObject("resource.CustomPointPos1")));
      this.measuredSeries.Marks.TailParams.Margin = 0F;
      this.measuredSeries.Marks.TailParams.PointerHeight = 8D;
      this.measuredSeries.Marks.TailParams.PointerWidth = 8D;
      this.measuredSeries.Marks.TailStyle = Steema.TeeChart.Styles.MarksTail.WithPointer;
      this.measuredSeries.OriginalCursor = System.Windows.Forms.Cursors.Default;
      this.measuredSeries.SeriesData = resources.GetString("measuredSeries.SeriesData");
      this.measuredSeries.Stairs = true;
      this.measuredSeries.Title = "Measured";
      this.measuredSeries.TreatNulls = Steema.TeeChart.Styles.TreatNullsStyle.Ignore;
      this.measuredSeries.UseExtendedNumRange = false;
      this.measuredSeries.XValues.DataMember = "X";
      this.measuredSeries.XValues.Order = Steema.TeeChart.Styles.ValueListOrder.Ascending;
      this.measuredSeries.YValues.DataMember = "Y";
      // 
      // toolStrip1
      // 
      this.toolStrip1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonEnabled,
            this.toolStripSeparator2,
            this.toolStripLabelSetPoint,
            this.toolStripNudSetPoint,
            this.toolStripComboBoxUnit,
            this.toolStripSeparator1,
            this.toolStripLabelRange,
            this.toolStripNudRange,
            this.toolStripLabelRangeUnit,
            this.toolStripSeparator3,
            this.toolStripButtonStartStop});
      this.toolStrip1.Location = new System.Drawing.Point(0, 281);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(393, 31);
      this.toolStrip1.TabIndex = 2;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // toolStripButtonEnabled
      // 
      this.toolStripButtonEnabled.BackColor = System.Drawing.Color.FromArgb(0, 111, 180);
      this.toolStripButtonEnabled.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.toolStripButtonEnabled.ForeColor = System.Drawing.Color.White;
      this.toolStripButtonEnabled.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonEnabled.Image")));
      this.toolStripButtonEnabled.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonEnabled.Name = "toolStripButtonEnabled";
      this.toolStripButtonEnabled.Size = new System.Drawing.Size(46, 28);
      this.toolStripButtonEnabled.Text = "Enable";
      this.toolStripButtonEnabled.ToolTipText = "Enable temperature control";
      this.toolStripButtonEnabled.Click += new System.EventHandler(this.OnToolStripButtonEnabledClick);
      this.toolStripButtonEnabled.MouseEnter += new System.EventHandler(this.OnToolStripButtonEnabledMouseEnter);
      this.toolStripButtonEnabled.MouseLeave += new System.EventHandler(this.OnToolStripButtonEnabledMouseLeave);
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(6, 31);
      // 
      // toolStripLabelSetPoint
      // 
      this.toolStripLabelSetPoint.Name = "toolStripLabelSetPoint";
      this.toolStripLabelSetPoint.Size = new System.Drawing.Size(54, 28);
      this.toolStripLabelSetPoint.Text = "Setpoint:";
      // 
      // toolStripNudSetPoint
      // 
      this.toolStripNudSetPoint.AutoSize = false;
      this.toolStripNudSetPoint.DecimalPlaces = 0;
      this.toolStripNudSetPoint.Increment = new decimal(new int[] { 1, 0, 0, 0 });
      this.toolStripNudSetPoint.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
      this.toolStripNudSetPoint.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
      this.toolStripNudSetPoint.Name = "toolStripNudSetPoint";
      this.toolStripNudSetPoint.Size = new System.Drawing.Size(60, 28);
      this.toolStripNudSetPoint.Text = "0";
      this.toolStripNudSetPoint.Value = new decimal(new int[] { 0, 0, 0, 0 });
      this.toolStripNudSetPoint.ValueChanged += new System.EventHandler(this.OnToolStripNudSetPointValueChanged);
      // 
      // toolStripComboBoxUnit
      // 
      this.toolStripComboBoxUnit.AutoSize = false;
      this.toolStripComboBoxUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.toolStripComboBoxUnit.Items.AddRange(new object[] {
            "°C",
            "°F"});
      this.toolStripComboBoxUnit.Name = "toolStripComboBoxUnit";
      this.toolStripComboBoxUnit.Size = new System.Drawing.Size(40, 23);
      this.toolStripComboBoxUnit.SelectedIndexChanged += new System.EventHandler(this.OnToolStripComboBoxUnitSelectedIndexChanged);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
      // 
      // toolStripLabelRange
      // 
      this.toolStripLabelRange.Name = "toolStripLabelRange";
      this.toolStripLabelRange.Size = new System.Drawing.Size(43, 28);
      this.toolStripLabelRange.Text = "Range:";
      // 
      // toolStripNudRange
      // 
      this.toolStripNudRange.DecimalPlaces = 0;
      this.toolStripNudRange.Increment = new decimal(new int[] { 1, 0, 0, 0 });
      this.toolStripNudRange.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
      this.toolStripNudRange.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
      this.toolStripNudRange.Name = "toolStripNudRange";
      this.toolStripNudRange.Size = new System.Drawing.Size(41, 28);
      this.toolStripNudRange.Text = "1";
      this.toolStripNudRange.Value = new decimal(new int[] { 1, 0, 0, 0 });
      this.toolStripNudRange.ValueChanged += new System.EventHandler(this.OnToolStripNudRange_ValueChanged);
      // 
      // toolStripLabelRangeUnit
      // 
      this.toolStripLabelRangeUnit.Name = "toolStripLabelRangeUnit";
      this.toolStripLabelRangeUnit.Size = new System.Drawing.Size(28, 28);
      this.toolStripLabelRangeUnit.Text = "min";
      // 
      // toolStripSeparator3
      // 
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new System.Drawing.Size(6, 31);
      // 
      // toolStripButtonStartStop
      // 
      this.toolStripButtonStartStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButtonStartStop.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonStartStop.Image")));
      this.toolStripButtonStartStop.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.toolStripButtonStartStop.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonStartStop.Name = "toolStripButtonStartStop";
      this.toolStripButtonStartStop.Size = new System.Drawing.Size(28, 28);
      this.toolStripButtonStartStop.Text = "Stop";
      this.toolStripButtonStartStop.Click += new System.EventHandler(this.OnToolStripButtonStartStopClick);
      // 
      // TemperatureControlDisplay
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.tableLayoutPanel1);
      this.Name = "TemperatureControlDisplay";
      this.Size = new System.Drawing.Size(399, 318);
      this.tableLayoutPanel1.ResumeLayout(false);
      this.panel2.ResumeLayout(false);
      this.panel2.PerformLayout();
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.ResumeLayout(false);
    }

    private Branelor.TChart.FastLine.TChartWithMutex tChart;
    private Steema.TeeChart.Styles.FastLine setPointSeries;
    private Steema.TeeChart.Styles.FastLine measuredSeries;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.ToolStrip toolStrip1;
    private System.Windows.Forms.ToolStripComboBox toolStripComboBoxUnit;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripButton toolStripButtonStartStop;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private Branelor.FormsTools.ToolStripNumericUpDown toolStripNudSetPoint;
    private System.Windows.Forms.ToolStripButton toolStripButtonEnabled;
    private System.Windows.Forms.ToolStripLabel toolStripLabelRange;
    private Branelor.FormsTools.ToolStripNumericUpDown toolStripNudRange;
    private System.Windows.Forms.ToolStripLabel toolStripLabelRangeUnit;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    private System.Windows.Forms.ToolStripLabel toolStripLabelSetPoint;
  }
}
