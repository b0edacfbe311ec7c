/*
 * Hosts a grid of per-channel plot panels, kept in panelGrid.Grid and keyed by channel ID, with a
 * tool strip docked at the bottom for display mode, X span, Y zoom, exclusion and selection.
 * Public setters first write a value into Settings and then copy it to every plot while holding
 * gridAccessLock, so plots added later pick up the same values in AddChannel. Adding or removing a
 * channel rebuilds a near-square layout from the sorted channel IDs, filling it column by column.
 * Plot clicks reach OnPanelClicked, which toggles selection or exclusion and reports each change
 * through EvtChannelClicked. The initialize flag stops tool strip change handlers from reacting
 * while code sets their values, and methods that touch controls first marshal themselves onto the
 * UI thread.
 */
using Branelor.FormsTools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Tools;

using static Branelor.MeaTrace.MeaTraceSettings;

namespace Branelor.MeaTrace
{
	public class MeaTraces : UserControl
	{
		/// <summary>
		/// Static, so every MeaTraces instance shares this one lock; it guards loops over
		/// panelGrid.Grid and changes to the grid's contents and to gridElements.
		/// </summary>
		private static readonly object gridAccessLock = new object();

		private PanelGrid panelGrid;
		/// <summary>
		/// Last value given to SetTick(long); AddChannel copies it into each new plot so late
		/// channels match the others.
		/// </summary>
		private long tick;
		/// <summary>
		/// While true, the X span, display mode and overlay buffer handlers return at once, so
		/// values set by code are not treated as user input.
		/// </summary>
		private bool initialize;

		/// <summary>
		/// Cell (column, row) of each channel, recorded when the channel is added with AddChannel.
		/// </summary>
		private Dictionary<int, Point> gridElements = new Dictionary<int, Point>();
		/// <summary>
		/// Cells whose plot counts as selected; AddChannel selects a new plot that lands on one of
		/// these cells.
		/// </summary>
		private List<Point> selectedGridElements = new List<Point>();
		private bool toolStripXSpanControlVisible = true;

		public MeaTraces()
		{
			// Raised before any tool strip value is set, so the ValueChanged and
			// SelectedIndexChanged handlers ignore the setup below.
			initialize = true;
			InitializeComponent();
			Dock = DockStyle.Fill;
			
			Settings = new MeaTraceSettings();
			Settings.EvtXAxisControl += OnSettingsEvtXAxisControl;
			Settings.EvtYAxisControl += OnSettingsEvtYAxisControl;
			Settings.EvtReset += OnSettingsEvtReset;

			toolStripNumericUpDownXSpan.NumericUpDownControl.Minimum = 1;
			toolStripNumericUpDownXSpan.NumericUpDownControl.Maximum = 100;
			// The spinner shows the span divided by one million, so a span of 5,000,000 shows as 5
			// with the "s" unit label.
			toolStripNumericUpDownXSpan.NumericUpDownControl.Value = Settings.XAxisRange.Span / 1000000;

			Settings.ContinuousDataLabel = enDisplayMode.Continuous.ToString();
			Settings.OverlayDataLabel = enDisplayMode.Overlay.ToString();

			toolStripComboBoxDisplayMode.Items.Clear();
			toolStripComboBoxDisplayMode.Items.Add(Settings.ContinuousDataLabel);
			toolStripComboBoxDisplayMode.Items.Add(Settings.OverlayDataLabel);
			toolStripComboBoxDisplayMode.SelectedIndex = 0;

			// The overlay buffer time is held at 1000 times the spinner value; the handler
			// multiplies by 1000 to go back.
			toolStripNumericUpDownOverlayBuffer.Value = (decimal)(Settings.OverlayBufferTime * 0.001);

			// Marks cell (0,0) as selected, so the first plot placed there is selected as soon as
			// it is created.
			selectedGridElements.Add(new Point(0, 0));

			// The grid is added before the tool strip, so the strip comes later in the collection
			// and is docked first; the fill-docked grid then takes the space left above it.
			panelGrid = new PanelGrid {Dock = DockStyle.Fill};
			Controls.Add(panelGrid);
			Controls.Add(toolStrip);

			initialize = false;
		}
		
		// Tool Strip ...................
		#region ToolBar

		public MeaTraceSettings Settings { get; }

		public bool ToolStripVisible
		{
			get { return toolStrip.Visible; }
			set { toolStrip.Visible = value; }
		}

		public bool ToolStripXSpanControlVisible
		{
			get{ return toolStripXSpanControlVisible; }
			set { toolStripXSpanControlVisible = value; UpdateToolStrip();}
		}
		
		public bool ToolStripYAxisControlsVisible
		{
			get { return toolStripButtonAdjustYAxes.Visible; }
			set
			{
				toolStripSeparatorAdjustZoom.Visible = value;
				toolStripButtonAdjustYAxes.Visible = value;
				toolStripButtonYZoomIn.Visible = value;
				toolStripButtonZoomOut.Visible = value;
			}
		}

		public bool ToolStripExcludeControlVisible
		{
			get { return toolStripButtonExcludeChannel.Visible; }
			set 
			{ 
				// The separator stays visible while either the exclude button or the select button
				// is visible.
				toolStripSeparatorExcludeChannel.Visible = value || toolStripButtonSelect.Visible;
				toolStripButtonExcludeChannel.Visible = value; 
			}
		}

		public bool ToolStripExcludeControlEnabled
		{
			get { return toolStripButtonExcludeChannel.Enabled; }
			set
			{
				toolStripButtonExcludeChannel.Enabled = value;
				// Unchecking here turns off exclude mode, so plot clicks go back to selecting.
				toolStripButtonExcludeChannel.Checked = false;
			}
		}

		public bool ToolStripSelectControlVisible
		{
			get { return toolStripButtonSelect.Visible; }
			set 
			{ 
				toolStripSeparatorExcludeChannel.Visible = value || toolStripButtonExcludeChannel.Visible;
				toolStripButtonSelect.Visible = value; 
			}
		}

		public bool ToolStripSelectDisplayModeVisible
		{
			get { return toolStripComboBoxDisplayMode.Visible; }
			set
			{
				toolStripComboBoxDisplayMode.Visible = value;
				toolStripSeparatorLabelYAxis.Visible = value;
			}
		}

		private bool toolStripOverlayControlsVisible = false;
		public bool ToolStripOverlayControlsVisible
		{
			get { return toolStripOverlayControlsVisible; }
			set
			{
				toolStripOverlayControlsVisible = value;
				UpdateToolStrip();
			}
		}

		#endregion
		
		
		// XAxis axis and dta processing ................
		#region General data processing

		public long XRange
		{
			set
			{
				// Min is forced to zero, so the window starts at the origin and reaches to value.
				Settings.XAxisRange.Min = 0;
				Settings.XAxisRange.Max = value;

				lock (gridAccessLock)
				{
					foreach (var kvp in panelGrid.Grid)
					{
						kvp.Value.AxisXContinuousMin = Settings.XAxisRange.Min;
						kvp.Value.AxisXContinuousSpan = Settings.XAxisRange.Span;
					}
				}
			}
		}

		public long XMin
		{
			set
			{
				// Max is computed from the span while Min still has its old value, so the window
				// moves without changing width.
				Settings.XAxisRange.Max = value + Settings.XAxisRange.Span;
				Settings.XAxisRange.Min = value;

				lock (gridAccessLock)
				{
					foreach (var kvp in panelGrid.Grid)
					{
						// Only the start is pushed to the plots; each plot keeps its span.
						kvp.Value.AxisXContinuousMin = value;
					}
				}
			}
		}

		public long XSpan
		{
			set
			{
				// Only the end moves; the window keeps its start.
				Settings.XAxisRange.Max = Settings.XAxisRange.Min + value;
				
				lock (gridAccessLock)
				{
					foreach (var kvp in panelGrid.Grid)
					{
						kvp.Value.AxisXContinuousSpan = value;
					}
				}
			}
		}

		public long OverlayInterval
		{
			set
			{
				Settings.OverlayInterval = value;
				
				lock (gridAccessLock)
				{
					foreach (var kvp in panelGrid.Grid)
					{
						kvp.Value.AxisXOverlayInterval = Settings.OverlayInterval;
					}
				}

				// In overlay mode the X spinner shows this interval, so the tool strip is
				// refreshed.
				UpdateToolStrip();
			}
		}

		public long OverlayBufferTime
		{
			set
			{
				Settings.OverlayBufferTime = value;
				lock (gridAccessLock)
				{
					foreach (var kvp in panelGrid.Grid)
					{
						kvp.Value.OverlayPlot.OverlayBufferTime = Settings.OverlayBufferTime;
					}
				}
			}
		}

		public string ContinuousDataLabel
		{
			set
			{
				Settings.ContinuousDataLabel = value;
				InitToolStripComboBoxDisplayMode();
			}
		}

		public string OverlayDataLabel
		{
			set
			{
				Settings.OverlayDataLabel = value;
				InitToolStripComboBoxDisplayMode();
			}
		}

		public bool DisplayOverlaySampleCount
		{
			set
			{
				Settings.DisplayOverlaySampleCount = value;
				lock (gridAccessLock)
				{
					foreach (var kvp in panelGrid.Grid)
					{
						kvp.Value.OverlayPlot.DisplaySampleCount = Settings.DisplayOverlaySampleCount;
					}
				}
			}
		}

		public bool SelectOnClick
		{
			set { Settings.SelectOnClick = value; }
		}
		#endregion

		
		#region YAxis axis and data processing

		public AxisRange YRange
		{
			get { return Settings.YAxisRange; }
			set
			{
				Settings.YAxisRange = value;

				lock (gridAccessLock)
				{
					foreach (var kvp in panelGrid.Grid)
					{
						kvp.Value.AxisYMin = Settings.YAxisRange.Min;
						kvp.Value.AxisYSpan = Settings.YAxisRange.Span;
					}
				}

				// Any exception from the label update is discarded; the plots already carry the
				// new range by then.
				try { UpdateToolStripLabelYAxisText(); }
				catch (Exception) { }
			}
		}

		public long GlobalMin
		{
			get
			{
				// Stays long.MaxValue when the grid has no plots; YAdjustAxes checks for this
				// value before using it.
				long min = long.MaxValue;
				
				lock (gridAccessLock)
				{
					foreach (var kvp in panelGrid.Grid)
					{
						var mn = kvp.Value.ConvertedYMin;
						if (mn < min)
						{
							min = mn;
						}
					}
				}

				return min;
			}
		}

		public long GlobalMax
		{
			get
			{
				// Stays long.MinValue when there are no plots, which YAdjustAxes tests for.
				long max = long.MinValue;

				lock (gridAccessLock)
				{
					foreach (var kvp in panelGrid.Grid)
					{
						var mx = kvp.Value.ConvertedYMax;
						if (mx > max)
						{
							max = mx;
						}
					}
				}

				return max;
			}
		}
		#endregion


		// Tool Strip Event Handlers...............
		#region ToolBar Event Handlers

		private void OnToolStripButtonExcludeChannelClick(object sender, EventArgs e)
		{
			toolStripButtonExcludeChannel.Checked = !toolStripButtonExcludeChannel.Checked;
		}

		private void OnToolStripNumericUpDownXSpanValueChanged(object sender, EventArgs e)
		{
			if (!initialize && Settings.DisplayMode == enDisplayMode.Continuous)
			{
				// Only continuous mode takes the spinner as a span; in overlay mode the spinner is
				// disabled and only shows the interval. A value of 5 gives an X range of 0 to
				// 5,000,000.
				XRange = (long)((ToolStripNumericUpDown)sender).Value * 1000000;
			}
		}

		private void OnToolStripButtonAdjustYAxesClick(object sender, EventArgs e)
		{
			YAdjustAxes();
		}

		private void OnToolStripButtonYAxesZoomInClick(object sender, EventArgs e)
		{
			YZoomIn();
		}

		private void OnToolStripButtonYAxesZoomOutClick(object sender, EventArgs e)
		{
			YZoomOut();
		}

		private void OnToolStripComboBoxDisplayModeSelectedIndexChanged(object sender, EventArgs e)
		{
			if (!initialize)
			{
				enDisplayMode mode;
				// The item text is compared with the configurable labels, not with the index,
				// because the labels can be replaced at run time.
				string selected = ((ToolStripComboBox) sender).SelectedItem.ToString();
				if (selected == Settings.ContinuousDataLabel)
				{
					mode = enDisplayMode.Continuous;
				}
				else if (selected == Settings.OverlayDataLabel)
				{
					mode = enDisplayMode.Overlay;
				}
				else
				{
					// do not proceed if selected string is unknown
					return;
				}

				Settings.DisplayMode = mode;
				
				// Settings are updated before the plots switch and the tool strip is rebuilt, so
				// UpdateToolStrip reads the new mode.
				panelGrid.Grid.SetDisplayMode(mode);
				UpdateToolStrip();
				EvtDisplayMode?.Invoke(this, new DisplayModeEventArgs(mode));
			}
		}

		private void OnToolStripNumericUpDownOverlayBufferValueChanged(object sender, EventArgs e)
		{
			if (!initialize)
			{
				// A spinner value of 500 becomes an overlay buffer time of 500,000.
				OverlayBufferTime = (long)((ToolStripNumericUpDown)sender).Value * 1000;
			}
		}
		
		private delegate void DelegateUpdateToolStripComboBoxDisplayMode();
		/// <summary>
		/// Rebuilds the combo box after a label change and puts back the previous index; the flag
		/// keeps the refill from being taken as a mode switch.
		/// </summary>
		private void InitToolStripComboBoxDisplayMode()
		{
			if (InvokeRequired)
			{
				Invoke((DelegateUpdateToolStripComboBoxDisplayMode)InitToolStripComboBoxDisplayMode);
				return;
			}

			initialize = true;
			var idx = toolStripComboBoxDisplayMode.SelectedIndex;
			
			toolStripComboBoxDisplayMode.Items.Clear();
			toolStripComboBoxDisplayMode.Items.Add(Settings.ContinuousDataLabel);
			toolStripComboBoxDisplayMode.Items.Add(Settings.OverlayDataLabel);
			toolStripComboBoxDisplayMode.SelectedIndex = idx;

			initialize = false;
		}

		private delegate void DelegateUpdateToolStrip();
		/// <summary>
		/// Sets up the X spinner for the current mode and shows the overlay controls only when they
		/// are enabled and overlay mode is active.
		/// </summary>
		private void UpdateToolStrip()
		{
			if (InvokeRequired)
			{
				Invoke((DelegateUpdateToolStrip)UpdateToolStrip);
				return;
			}

			toolStripSeparatorXSpanNUD.Visible = toolStripXSpanControlVisible;
			toolStripNumericUpDownXSpan.Visible = toolStripXSpanControlVisible;
			toolStripLabelXSpanNUDUnit.Visible = toolStripXSpanControlVisible;
			
			// The old flag value is saved and restored rather than cleared, so a caller that is
			// already guarding its own update stays guarded.
			var wasInitializing = initialize;
			initialize = true;
			if (Settings.DisplayMode == enDisplayMode.Overlay)
			{
				toolStripNumericUpDownXSpan.Enabled = false;

				toolStripNumericUpDownXSpan.DecimalPlaces = 1;
				toolStripNumericUpDownXSpan.Maximum = 200;
				// Shows the overlay interval at one thousandth, clamped into the spinner's range;
				// an interval of 50,000 shows as 50.0 ms.
				toolStripNumericUpDownXSpan.Value = Math.Min(toolStripNumericUpDownXSpan.NumericUpDownControl.Maximum, Math.Max((decimal) (Settings.OverlayInterval*0.001), toolStripNumericUpDownXSpan.NumericUpDownControl.Minimum));
				toolStripLabelXSpanNUDUnit.Text = "ms";
			}
			else
			{
				toolStripNumericUpDownXSpan.Enabled = true;

				toolStripNumericUpDownXSpan.DecimalPlaces = 0;
				toolStripNumericUpDownXSpan.Maximum = 100;
				// The span is scaled to seconds and truncated before clamping, so 2,500,000 shows
				// as 2 and anything under 1,000,000 shows as the minimum.
				toolStripNumericUpDownXSpan.Value = Math.Min(toolStripNumericUpDownXSpan.NumericUpDownControl.Maximum, Math.Max((decimal)(long)(Settings.XAxisRange.Span * 1e-6), toolStripNumericUpDownXSpan.NumericUpDownControl.Minimum));
				toolStripLabelXSpanNUDUnit.Text = "s";
			}
			initialize = wasInitializing;

			toolStripSeparatorOverlay.Visible = toolStripOverlayControlsVisible && Settings.DisplayMode == enDisplayMode.Overlay;
			toolStripLabelOverlay.Visible = toolStripOverlayControlsVisible && Settings.DisplayMode == enDisplayMode.Overlay;
			toolStripNumericUpDownOverlayBuffer.Visible = toolStripOverlayControlsVisible && Settings.DisplayMode == enDisplayMode.Overlay;
			toolStripLabelOverlayBufferUnit.Visible = toolStripOverlayControlsVisible && Settings.DisplayMode == enDisplayMode.Overlay;
		}

		/// <summary>
		/// Builds the two-line Y label, maximum first, choosing an SI prefix from the size of the
		/// larger limit.
		/// </summary>
		private string LabelYAxisString()
		{
			string[] subUnit = new string[] { "p", "n", "µ", "m", ""};

			// Scales a raw value into pico units, to match the first prefix in the table.
			double multiplierOffset = Math.Pow(10, 12 + Settings.SignalExponent);

			// log10 divided by 3 gives the prefix index, clamped to 0..4. With a scaled value of
			// 2.5e9, log10 is 9.4, divided by 3 gives 3.13 and the floor is 3, which picks "m".
			int min = Math.Max(0, (int)Math.Floor(Math.Log10(Math.Abs(YRange.Min * multiplierOffset)) / 3));
			if (min > 4) { min = 4; }

			int max = Math.Max(0, (int)Math.Floor(Math.Log10(Math.Abs(YRange.Max * multiplierOffset)) / 3));
			if (max > 4) { max = 4; }

			// Both limits use the prefix of the larger magnitude, so the two lines share one unit.
			int subIdx = Math.Max(min, max);
			string unit = subUnit[subIdx] + Settings.YAxisUnit;

			if (subIdx > 0)
			{
				// Continuing the example, 2.5e9 divided by 10^9 prints as 2.50 with the "m"
				// prefix.
				var valueMin = YRange.Min * multiplierOffset / Math.Pow(10, (3 * subIdx));
				var valueMax = YRange.Max * multiplierOffset / Math.Pow(10, (3 * subIdx));
				return string.Format("{0:F} {1}\r\n{2:F} {3}", valueMax, unit, valueMin, unit);
			}

			// With index 0 the raw limits are printed without the scaling.
			return string.Format("{0} {1}\r\n{2} {3}", YRange.Max, unit, YRange.Min, unit);
		}
		#endregion
		
		#region User control
		/// <summary>
		/// Fits the Y range to the lowest and highest converted values across all plots, padded by
		/// a twentieth of the spread; with no plots it does nothing.
		/// </summary>
		public void YAdjustAxes()
		{
			if (Settings.YAdjustStyle == enYAdjustStyle.Minimum)
			{
				var min = GlobalMin;
				var max = GlobalMax;

				if (min < long.MaxValue && max > long.MinValue)
				{
					// For min -100 and max 300, the offset is 20 and the range becomes -120..320.
					var newOffset = Math.Abs(max - min) / 20;
					YRange = new AxisRange(min - newOffset, max + newOffset);
				}
			}
			else if (Settings.YAdjustStyle == enYAdjustStyle.Symmetric)
			{
				var min = GlobalMin;
				var max = GlobalMax;

				if (min < long.MaxValue && max > long.MinValue)
				{
					// For the same data, absMax is 300 and the offset is 30, giving a range of
					// -330..330 centered on zero.
					var absMax = Math.Max(Math.Abs(min), Math.Abs(max));
					var newOffsetSymmetric = Math.Abs(2 * absMax) / 20;
					YRange = new AxisRange(-absMax - newOffsetSymmetric, absMax + newOffsetSymmetric);
				}
			}
		}
		/// <summary>
		/// Halves the Y range around its center. newMax holds the new lower limit and newMin the
		/// new upper limit.
		/// </summary>
		public void YZoomIn()
		{
			// For -100..300, the center is 100, newMax is 0 and newMin is 200, giving 0..200.
			var center = (YRange.Max + YRange.Min) / 2;
			var newMax = center + ((YRange.Min - center) / 2);
			var newMin = center + ((YRange.Max - center) / 2);

			if (newMax < newMin)
			{
				YRange = new AxisRange(newMax, newMin);
			}
			else
			{
				// When integer division collapses the range, the limits are widened by one
				// instead: 5..6 has center 5, both values become 5, and the result is 4..6.
				YRange = new AxisRange(newMax - 1, newMin + 1);
			}
		}

		/// <summary>
		/// Doubles the Y range around its center, but only while both limits lie inside the
		/// converted values of ±50000 V.
		/// </summary>
		public void YZoomOut()
		{
			if (YRange.Max < Branelor.Tools.Convert.Voltage("50000 V", Settings.SignalExponent)
				&& YRange.Min > Branelor.Tools.Convert.Voltage("-50000 V", Settings.SignalExponent))
			{
				var center = (YRange.Max + YRange.Min) / 2;
				// For 0..200, the center is 100 and the new range is -100..300; the names are
				// swapped just as in YZoomIn.
				var newMax = center + ((YRange.Min - center) * 2);
				var newMin = center + ((YRange.Max - center) * 2);
				YRange = new AxisRange(newMax, newMin);
			}
		}

		private delegate void DelegateSetDisplayMode(enDisplayMode mode);
		/// <summary>
		/// Works only by changing the combo box selection; the SelectedIndexChanged handler then
		/// does the switch. Nothing happens if that item is already selected.
		/// </summary>
		public void SetDisplayMode(enDisplayMode mode)
		{
			if (InvokeRequired)
			{
				Invoke(new DelegateSetDisplayMode(SetDisplayMode), mode);
				return;
			}

			switch (mode)
			{
				case enDisplayMode.Continuous:
					toolStripComboBoxDisplayMode.SelectedIndex = toolStripComboBoxDisplayMode.FindString(Settings.ContinuousDataLabel);
					break;
				case enDisplayMode.Overlay:
					toolStripComboBoxDisplayMode.SelectedIndex = toolStripComboBoxDisplayMode.FindString(Settings.OverlayDataLabel);
					break;
			}
		}

		/// <summary>
		/// Sets selection from code. With multiple selection it always writes the flag and raises
		/// an event. With single selection, a deselect request or a select of an already selected
		/// plot does nothing. Unlike the click path, it leaves selectedGridElements unchanged.
		/// </summary>
		public void SetSelected(int chID, bool select)
		{
			if (!panelGrid.Grid.ContainsChannel(chID))
			{
				return;
			}

			if (Settings.MultipleSelection)
			{
				panelGrid.Grid[chID].Selected = select;
				if (select)
				{
					EvtChannelClicked?.Invoke(this, new ChannelClickedEventArgs(chID, enState.Select));
				}
				else
				{
					EvtChannelClicked?.Invoke(this, new ChannelClickedEventArgs(chID, enState.Deselect));
				}
			}
			else
			{
				if (select && !panelGrid.Grid[chID].Selected)
				{
					lock (gridAccessLock)
					{
						foreach (var kvp in panelGrid.Grid)
						{
							// The other plots are deselected without Deselect events; only the
							// Select of chID is reported.
							kvp.Value.Selected = false;
						}
					}
					panelGrid.Grid[chID].Selected = true;

					EvtChannelClicked?.Invoke(this, new ChannelClickedEventArgs(chID, enState.Select));
				}
			}
		}

		/// <summary>
		/// Takes a snapshot of the plots under the lock, then sets each plot through the
		/// per-channel overload, which takes the lock again for each plot.
		/// </summary>
		public void SetConversionFactor(long conversionFactor)
		{
			List<Plots> plots;
			lock (gridAccessLock)
			{
				plots = panelGrid.Grid.Select(x => x.Value).ToList();
			}

			foreach (var plot in plots)
			{
				SetConversionFactor(plot.ID, conversionFactor);
			}
		}

		public void SetConversionFactor(int chID, long conversionFactor)
		{
			lock (gridAccessLock)
			{
				if (panelGrid.Grid.ContainsChannel(chID))
				{
					panelGrid.Grid[chID].ConversionFactor = conversionFactor;
				}
			}
		}

		public long GetConversionFactor(int chID)
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				return panelGrid.Grid[chID].ConversionFactor;
			}

			// Unknown channels give 0.
			return 0;
		}

		public void SetTick(long tick)
		{
			// Stored so that channels added later get the same tick.
			this.tick = tick;

			List<Plots> plots = new List<Plots>();

			lock (gridAccessLock)
			{
				plots = panelGrid.Grid.Select(x => x.Value).ToList();
			}

			foreach (var plot in plots)
			{
				plot.SignalTick = tick;
			}
		}

		public void SetTick(int chID, long tick)
		{
			lock (gridAccessLock)
			{
				if (panelGrid.Grid.ContainsChannel(chID))
				{
					panelGrid.Grid[chID].SignalTick = tick;
				}
			}
		}

		public long GetTick(int chID)
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				return panelGrid.Grid[chID].SignalTick;
			}

			// Unknown channels give -1.
			return -1;
		}

		public void NewMarker(int chID, long timeStamp)
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].ContinuousPlot.NewMarker(timeStamp);
			}
		}


		public void NewDuration(int chID, long timeStamp)
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				// A single time stamp becomes a duration that starts and ends at the same point.
				panelGrid.Grid[chID].ContinuousPlot.NewDuration(timeStamp, timeStamp);
			}
		}

		public void NewDuration(int chID, long from, long to)
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].ContinuousPlot.NewDuration(from, to);
			}
		}

		public void NewArea(int chID, long timeStamp)
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				// A single time stamp becomes an area that starts and ends at the same point.
				panelGrid.Grid[chID].ContinuousPlot.NewArea(timeStamp, timeStamp);
			}
		}

		public void NewArea(int chID, long from, long to)
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].ContinuousPlot.NewArea(from, to);
			}
		}

		public void AddContinuousData<T>(int chID, T[] data, long timeStamp) where T : struct
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].ContinuousPlot.ExtractDisplayData(data, timeStamp);
			}
		}

		public void AddConvertedContinuousData<T>(int chID, T[] data, long timeStamp) where T : struct
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].ContinuousPlot.ExtractConvertedDisplayData(data, timeStamp);
			}
		}

		public void AddOverlayData<T>(int chID, T[] data, long timeStamp) where T : struct
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				// The last argument is true for the overlay methods without "Converted" in their
				// names and false for the "Converted" ones.
				panelGrid.Grid[chID].OverlayPlot.AddDisplayData(data, timeStamp, true);
			}
		}

		public void AddConvertedOverlayData<T>(int chID, T[] data, long timeStamp) where T : struct
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].OverlayPlot.AddDisplayData(data, timeStamp, false);
			}
		}

		public void AddOverlayDataWithColor<T>(int chID, T[] data, long timeStamp, Color color) where T : struct
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].OverlayPlot.AddDisplayData(data, timeStamp, color, true);
			}
		}

		public void AddConvertedOverlayDataWithColor<T>(int chID, T[] data, long timeStamp, Color color) where T : struct
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].OverlayPlot.AddDisplayData(data, timeStamp, color, false);
			}
		}

		public void AddOverlayDataListWithColor<T>(int chID, IEnumerable<T[]> data, long timeStamp, Color color) where T : struct
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].OverlayPlot.AddDisplayDataList(data, timeStamp, color, true);
			}
		}

		public void AddConvertedOverlayDataListWithColor<T>(int chID, IEnumerable<T[]> data, long timeStamp, Color color) where T : struct
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].OverlayPlot.AddDisplayDataList(data, timeStamp, color, false);
			}
		}

		public void SetOverlayBufferTimeStamp(int chID, long timeStamp)
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].OverlayPlot.SetCurrentTime(timeStamp);
			}
		}

		public void UpdateDisplay(int chID)
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].UpdateDisplay();
			}
		}

		public void ClearData()
		{
			lock (gridAccessLock)
			{
				foreach (var kvp in panelGrid.Grid)
				{
					kvp.Value.Clear();
				}
			}
		}

		public void ClearData(int chID)
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].Clear();
			}
		}

		public void ClearMarker(int chID)
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].ContinuousPlot.ClearMarker();
			}
		}

		/// <summary>
		/// Clears data and selection on every plot without raising EvtChannelClicked, and keeps the
		/// channels and their layout.
		/// </summary>
		public void Reset()
		{
			lock (gridAccessLock)
			{
				foreach (var kvp in panelGrid.Grid)
				{
					kvp.Value.Clear();
					kvp.Value.Selected = false;
				}
			}
		}
		#endregion
		
		#region Grid management
		
		/// <summary>
		/// With the exclude button checked, a click toggles the plot's exclusion. Otherwise, if
		/// SelectOnClick is set, it selects or deselects the plot; excluded plots then ignore
		/// clicks.
		/// </summary>
		private void OnPanelClicked(object sender, Plot.MouseClickEventArgs e)
		{
			if (toolStripButtonExcludeChannel != null && toolStripButtonExcludeChannel.Checked)
			{
				if (panelGrid.Grid[e.ChID].Excluded)
				{
					IncludeChannel(e.ChID);
				}
				else
				{
					ExcludeChannel(e.ChID);	
				}
			}
			else
			{
				if (Settings.SelectOnClick && !panelGrid.Grid[e.ChID].Excluded)
				{
					if (Settings.MultipleSelection)
					{
						if (panelGrid.Grid[e.ChID].Selected)
						{
							DeselectChannel(e.ChID);
						}
						else
						{
							SelectChannelMultipleSelection(e.ChID);								
						}
					}
					else
					{
						SelectChannelSingleSelection(e.ChID);
					}
				}
			}
		}

		/// <summary>
		/// Clicking an already selected plot does nothing. Otherwise the selected-cell list is
		/// replaced by this plot's cell, and every other selected plot that is not excluded is
		/// deselected with its own Deselect event.
		/// </summary>
		private void SelectChannelSingleSelection(int chID)
		{
			if (!panelGrid.Grid[chID].Selected)
			{
				selectedGridElements.Clear();
				if (gridElements.ContainsKey(chID))
				{
					selectedGridElements.Add(gridElements[chID]);
				}

				lock (gridAccessLock)
				{
					foreach (var kvp in panelGrid.Grid)
					{
						// Excluded plots that are still selected keep their selection.
						if (!kvp.Value.Excluded && kvp.Value.Selected)
						{
							kvp.Value.Selected = false;
							EvtChannelClicked?.Invoke(this, new ChannelClickedEventArgs(kvp.Key, enState.Deselect));
						}
					}
				}

				panelGrid.Grid[chID].Selected = true;

				EvtChannelClicked?.Invoke(this, new ChannelClickedEventArgs(chID, enState.Select));
			}
		}

		private void SelectChannelMultipleSelection(int chID)
		{
			panelGrid.Grid[chID].Selected = true;
			if (gridElements.ContainsKey(chID))
			{
				selectedGridElements.Add(gridElements[chID]);
			}

			EvtChannelClicked?.Invoke(this, new ChannelClickedEventArgs(chID, enState.Select));
		}
		
		private void DeselectChannel(int chID)
		{
			panelGrid.Grid[chID].Selected = false;
			if (gridElements.ContainsKey(chID))
			{
				// List.Remove drops only the first matching cell.
				selectedGridElements.Remove(gridElements[chID]);
			}

			EvtChannelClicked?.Invoke(this, new ChannelClickedEventArgs(chID, enState.Deselect));
		}
		
		private void ExcludeChannel(int chID)
		{
			// An excluded plot must not stay selected, so Deselect is raised before Exclude.
			if (panelGrid.Grid[chID].Selected)
			{
				panelGrid.Grid[chID].Selected = false;
				EvtChannelClicked?.Invoke(this, new ChannelClickedEventArgs(chID, enState.Deselect));
			}

			panelGrid.Grid[chID].Excluded = true;
			EvtChannelClicked?.Invoke(this, new ChannelClickedEventArgs(chID, enState.Exclude));
		}

		private void IncludeChannel(int chID)
		{
			panelGrid.Grid[chID].Excluded = false;
			EvtChannelClicked?.Invoke(this, new ChannelClickedEventArgs(chID, enState.Include));
		}

		/// <summary>
		/// Also forgets every recorded cell, so later AddChannel and RemoveChannel calls treat the
		/// existing plots as having no recorded position.
		/// </summary>
		public void SetGridLayout(int columns, int rows, int gridWidth, int gridHeight)
		{
			lock (gridAccessLock)
			{
				panelGrid.SetGridLayout(columns, rows, gridWidth, gridHeight);
				gridElements.Clear();
			}
		}

		/// <summary>
		/// With keepPlots set, the recorded cells survive the relayout, which AddChannel and
		/// RemoveChannel depend on.
		/// </summary>
		private void SetGridLayout(int columns, int rows, int gridWidth, int gridHeight, bool keepPlots)
		{
			lock (gridAccessLock)
			{
				if (!keepPlots)
				{
					gridElements.Clear();
				}
				panelGrid.SetGridLayout(columns, rows, gridWidth, gridHeight, keepPlots);
			}
		}

		public void ClearSelectedGridElements()
		{
			selectedGridElements.Clear();
		}

		/// <summary>
		/// Re-lays out all channels plus the new one. There are floor(sqrt(n)) columns and
		/// ceil(n/cols) rows, filled column by column in ID order. For 5 channels that is 2 columns
		/// and 3 rows: IDs 1,2,3 fill column 0 and IDs 4,5 fill column 1. Adding an ID a second
		/// time ends in an exception.
		/// </summary>
		public void AddChannel(int chID, string name)
		{
			SuspendLayout();

			// keep current positions
			Dictionary<int, Plots> storedPlots = new Dictionary<int, Plots>();
			// Plots are captured before SetGridLayout so they can be put back into the new cells
			// afterwards.
			foreach (var key in gridElements.Keys)
			{
				storedPlots.Add(key, panelGrid.Grid.Get(key));
			}

			List<int> newGrid = new List<int>(gridElements.Keys);
			newGrid.Add(chID);
			newGrid.Sort();

			var cols = (int) Math.Sqrt(newGrid.Count);
			var rows = (int) Math.Ceiling(newGrid.Count/(double) cols);
			SetGridLayout(cols, rows, cols - 1, rows - 1, true);

			int idx = 0;
			for (int c = 0; c < cols; c++)
			{
				for (int r = 0; r < rows; r++)
				{
					if (idx < newGrid.Count)
					{
						var newID = newGrid[idx];
						if (chID == newID)
						{
							// Only the new channel is created; the existing plots are moved.
							AddChannel(newID, name, c, r);
						}
						else
						{
							panelGrid.SetRelativePlotPosition(storedPlots[newID], c, r);
						}

						idx++;
					}
				}
			}

			panelGrid.Grid.SizePlots();

			ResumeLayout();
		}

		/// <summary>
		/// Creates a plot at the given cell, copying all current axis, color and overlay settings
		/// into it, so it matches plots set up earlier through the property setters.
		/// </summary>
		public void AddChannel(int chID, string name, int x, int y)
		{
			SuspendLayout();
			// add to panel
			Plots plot = new Plots(chID);

			panelGrid.SetRelativePlotPosition(plot, x, y);
			
			plot.Label = name;
			plot.SignalTick = tick;
			plot.BackColor = Settings.PlotBackColor;
			plot.DefaultColor = Settings.PlotBackColor;
			plot.SelectColor = Settings.ColorSelectedPlot;
			plot.ExcludeColor = Settings.ColorExcludedPlot;
			plot.PaddingControls = Settings.PlotPadding;
			plot.SetBorderLine(true, Settings.PlotBorderColor, 1);
			plot.SetTrace(SettingsGUI.GetTraceColor(0), 1);

			plot.AxisXContinuousMin = Settings.XAxisRange.Min;
			plot.AxisXContinuousSpan = Settings.XAxisRange.Span;
			plot.AxisXOverlayInterval = Settings.OverlayInterval;

			plot.AxisYMin = Settings.YAxisRange.Min;
			plot.AxisYSpan = Settings.YAxisRange.Span;
			plot.Offset = Settings.Offset;
			plot.DisplayMode = Settings.DisplayMode;
			plot.Visible = true;
			
			plot.OverlayPlot.OverlayBufferTime = Settings.OverlayBufferTime;
			plot.OverlayPlot.DisplaySampleCount = Settings.DisplayOverlaySampleCount;
			plot.OverlayPlot.UseAntiAliasing = Settings.UseAntiAliasing;
			plot.ContinuousPlot.UseAntiAliasing = Settings.UseAntiAliasing;

			// Clicks on the plot go to OnPanelClicked; RemoveChannel unsubscribes this handler
			// again.
			plot.EvtMouseClick += OnPanelClicked;

			lock (gridAccessLock)
			{
				panelGrid.Grid.Add(chID, plot);
			}

			// Dictionary.Add throws if chID already has a cell.
			gridElements.Add(chID, new Point(x, y));			
			if (selectedGridElements.Count > 0)
			{
				foreach (Point p in selectedGridElements)
				{
					// A plot placed on a remembered selected cell is selected and reported.
					// Because the constructor seeds (0,0), the first channel placed there starts
					// selected.
					if (p.X == x && p.Y == y)
					{
						plot.Selected = true;
						EvtChannelClicked?.Invoke(this, new ChannelClickedEventArgs(chID, enState.Select));
					}
				}
			}

			panelGrid.Grid.SizePlots();
			ResumeLayout();
		}

		/// <summary>
		/// Removes the channel if it exists, then always rebuilds the layout from the remaining IDs
		/// in the same column-by-column order that AddChannel uses.
		/// </summary>
		public void RemoveChannel(int chID)
		{
			SuspendLayout();
			
			bool hasSelection = false;

			lock (gridAccessLock)
			{
				var currentPlot = panelGrid.Grid.Get(chID);

				if (currentPlot != null)
				{
					currentPlot.EvtMouseClick -= OnPanelClicked;
					hasSelection = currentPlot.Selected;
					panelGrid.Grid.Remove(chID);
					if (hasSelection)
					{
						// The cell is dropped from the selection list only when the plot was
						// selected.
						selectedGridElements.Remove(gridElements[chID]);
					}

					gridElements.Remove(chID);
				}
			}

			// keep current positions
			var storedPlots = new Dictionary<int, Plots>();
			foreach (var key in gridElements.Keys)
			{
				storedPlots.Add(key, panelGrid.Grid.Get(key));
			}

			List<int> newGrid = new List<int>(gridElements.Keys);
			newGrid.Sort();

			// Math.Max keeps at least a 1x1 layout when the last channel goes; without it cols
			// would be 0 and the row count would come from 0/0.
			var cols = Math.Max(1, (int)Math.Sqrt(newGrid.Count));
			var rows = Math.Max(1, (int)Math.Ceiling(newGrid.Count / (double)cols));

			SetGridLayout(cols, rows, cols - 1, rows - 1, true);

			int idx = 0;
			for (var c = 0; c < cols; c++)
			{
				for (var r = 0; r < rows; r++)
				{
					if (idx < newGrid.Count)
					{
						var newID = newGrid[idx];
						panelGrid.SetRelativePlotPosition(storedPlots[newID], c, r);
						idx++;
					}
				}
			}

			panelGrid.Grid.SizePlots();
			ResumeLayout();
		}

		public void RemoveChannels()
		{
			SuspendLayout();

			lock (gridAccessLock)
			{
				panelGrid.Grid.Clear();
				gridElements.Clear();
				// Also removes the seeded (0,0) cell, so after this call the next channel does not
				// start selected.
				selectedGridElements.Clear();
			}

			ResumeLayout();
		}

		public void SetChannelLabel(int chID, string label)
		{
			SuspendLayout();

			if (panelGrid.Grid.ContainsChannel(chID))
			{
				panelGrid.Grid[chID].Label = label;
			}

			ResumeLayout();
		}

		public string GetChannelLabel(int chID)
		{
			if (panelGrid.Grid.ContainsChannel(chID))
			{
				return panelGrid.Grid[chID].Label;
			}

			return "";
		}
		
		public void HideChannel(int chID, bool hide)
		{
			// Grid.Get is used without a check that the channel exists.
			panelGrid.Grid.Get(chID).Visible = !hide;
		}

		/// <summary>
		/// Sets the flag only; unlike the click path, it raises no event and does not deselect the
		/// plot first.
		/// </summary>
		public void ExcludeChannel(int chID, bool exclude)
		{
			if(exclude)
			{
				panelGrid.Grid[chID].Excluded = true;
			}
			else
			{
				panelGrid.Grid[chID].Excluded = false;
			}
		}

		public void EnableChannel(int chID, bool enable)
		{
			panelGrid.Grid[chID].Enabled = enable;
		}
		
		public void SetChannelBorder(int chID, Color color, int width)
		{
			if(panelGrid.Grid.ContainsChannel(chID))
				panelGrid.Grid[chID].SetBorderLine(true, color, width);
		}

		#endregion

		#region SelectButton
		
		private delegate void ButtonStateDelegate(bool enabled);
		/// <summary>
		/// Queued with BeginInvoke from other threads, so the call may return before the button
		/// changes.
		/// </summary>
		public void SetSelectButtonState(bool enabled)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new ButtonStateDelegate(SetSelectButtonState), enabled);
				return;
			}
			toolStripButtonSelect.Enabled = enabled;
		}

		public void SetExcludeButtonState(bool enabled)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new ButtonStateDelegate(SetExcludeButtonState), enabled);
				return;
			}
			toolStripButtonExcludeChannel.Enabled = enabled;

			if (!enabled)
			{
				// Disabling also unchecks the button, so the control leaves exclude mode.
				toolStripButtonExcludeChannel.Checked = false;
			}
		}
		
		/// <summary>
		/// Collects the selected IDs under the lock and raises the event after the lock is
		/// released, so handlers can call back into the grid.
		/// </summary>
		private void OnToolStripButtonSelectClick(object sender, EventArgs e)
		{
			var selected = new List<int>();

			lock (gridAccessLock)
			{
				foreach (var kvp in panelGrid.Grid)
				{
					if (kvp.Value.Selected)
					{
						selected.Add(kvp.Key);
					}
				}
			}

			EvtChannelSelectButtonClicked?.Invoke(this, new ChannelSelectButtonEventArgs(selected));
		}
		#endregion
		
		/// <summary>
		/// Carries the channel and the state it has just entered.
		/// </summary>
		public class ChannelClickedEventArgs : EventArgs
		{
			public int ChannelID { get; }
			public enState State { get; }

			public ChannelClickedEventArgs(int chID, enState state)
			{
				ChannelID = chID;
				State = state;
			}
		}

		/// <summary>
		/// Select is 0; Deselect, Include and Exclude follow as 1, 2 and 3.
		/// </summary>
		public enum enState
		{
			Select = 0,
			Deselect,
			Include,
			Exclude
		}

		/// <summary>
		/// Selected channel IDs in the order the grid enumerates them.
		/// </summary>
		public class ChannelSelectButtonEventArgs : EventArgs
		{
			public List<int> SelectedChannels { get; }

			public ChannelSelectButtonEventArgs(List<int> selectedChannels)
			{
				SelectedChannels = selectedChannels;
			}
		}

		public event EventHandler<ChannelClickedEventArgs> EvtChannelClicked;
		public event EventHandler<ChannelSelectButtonEventArgs> EvtChannelSelectButtonClicked;

		/// <summary>
		/// Raised after Settings, the plots and the tool strip already show the new mode.
		/// </summary>
		public event EventHandler<DisplayModeEventArgs> EvtDisplayMode;
		public class DisplayModeEventArgs : EventArgs
		{
			public enDisplayMode DisplayMode { get; }

			public DisplayModeEventArgs(enDisplayMode displayMode)
			{
				DisplayMode = displayMode;
			}
		}

		#region BigPictureExport

		/// <summary>
		/// Renders this control into a bitmap of the given size.
		/// </summary>
		/// <param name="width">The width of the image</param>
		/// <param name="height">The heigth of the image</param>
		/// <returns>The final bitmap of this control</returns>
		private delegate Bitmap DelegateExportBitmap(int width, int height);
		/// <summary>
		/// Called from another thread, it blocks on Invoke until the UI thread has drawn the
		/// bitmap.
		/// </summary>
		public Bitmap ExportBitmap(int width, int height)
		{
			if (InvokeRequired)
			{
				return (Bitmap)Invoke(new DelegateExportBitmap(ExportBitmap), width, height);
			}
			else
			{
				Bitmap bmp = new Bitmap(width, height);
				// The target rectangle stops short of the bitmap's bottom by the tool strip's
				// height; with a bitmap as tall as the control, the bottom-docked strip is cut
				// off.
				DrawToBitmap(bmp, new Rectangle(0, 0, width, height-toolStrip.Height));
				return bmp;
			}
		}
		#endregion

		// Global Settings...............
		#region Global Settings
		public void SetMarkerColor(Color color)
		{
			foreach (KeyValuePair<int, Plots> kvp in panelGrid.Grid)
			{
				kvp.Value.SetMarkerColor(color);
			}
		}

		public void SetDurationColor(Color color)
		{
			foreach (KeyValuePair<int, Plots> kvp in panelGrid.Grid)
			{
				kvp.Value.SetDurationColor(color);
			}
		}

		public void SetAreaColor(Color color)
		{
			foreach (KeyValuePair<int, Plots> kvp in panelGrid.Grid)
			{
				kvp.Value.SetAreaColor(color);
			}
		}

		public void SetBackColor(Color color)
		{
			BackColor = color;
			panelGrid.BackColor = color;
		}
		#endregion
		
		#region Settings update
		private delegate void DelegateSettingsReset(object sender, ResetEventArgs e);
		/// <summary>
		/// Resyncs the X spinner and, when shown, the Y label after Settings is reset; it is
		/// marshalled because the event can come from any thread.
		/// </summary>
		private void OnSettingsEvtReset(object sender, ResetEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateSettingsReset(OnSettingsEvtReset), sender, e);
				return;
			}

			// The long division happens before the cast, so whole seconds only: 2,500,000 gives 2.
			// The result is then clamped into the spinner's range.
			decimal xSpanSeconds = (decimal) (e.Settings.XAxisRange.Span/1000000);
			xSpanSeconds = Math.Min(toolStripNumericUpDownXSpan.NumericUpDownControl.Maximum, Math.Max(xSpanSeconds, toolStripNumericUpDownXSpan.NumericUpDownControl.Minimum));
			toolStripNumericUpDownXSpan.NumericUpDownControl.Value = xSpanSeconds;

			if (Settings.ShowYAxisControl)
			{
				UpdateToolStripLabelYAxisText();
			}
		}

		private void OnSettingsEvtXAxisControl(object sender, ResetEventArgs e)
		{
			toolStripSeparatorXSpanNUD.Visible = Settings.ShowXAxisControl;
			toolStripNumericUpDownXSpan.Visible = Settings.ShowXAxisControl;
			toolStripLabelXSpanNUDUnit.Visible = Settings.ShowXAxisControl;
		}

		private void OnSettingsEvtYAxisControl (object sender, ResetEventArgs e)
		{
			toolStripLabelYAxis.Visible = Settings.ShowYAxisControl;
			toolStripSeparatorAdjustZoom.Visible = Settings.ShowYAxisControl;
			toolStripButtonAdjustYAxes.Visible = Settings.ShowYAxisControl;
			toolStripButtonYZoomIn.Visible = Settings.ShowYAxisControl;
			toolStripButtonZoomOut.Visible = Settings.ShowYAxisControl;
			if (Settings.ShowYAxisControl)
			{
				UpdateToolStripLabelYAxisText();
			}
		}

		private delegate void DelegateUpdateLabelText();
		/// <summary>
		/// Posted with BeginInvoke, so the label may update after the caller returns.
		/// </summary>
		private void UpdateToolStripLabelYAxisText()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateUpdateLabelText(UpdateToolStripLabelYAxisText));
				return;
			}

			toolStripLabelYAxis.Text = LabelYAxisString();
		}
		#endregion

		#region Component Designer generated code

		private IContainer components;
		private ToolStrip toolStrip;
		private ToolStripLabel toolStripLabelYAxis;
		private ToolStripSeparator toolStripSeparatorAdjustZoom;
		private ToolStripButton toolStripButtonAdjustYAxes;
		private ToolStripButton toolStripButtonYZoomIn;
		private ToolStripButton toolStripButtonZoomOut;
		private ToolStripSeparator toolStripSeparatorXSpanNUD;
		private ToolStripNumericUpDown toolStripNumericUpDownXSpan;
		private ToolStripLabel toolStripLabelXSpanNUDUnit;
		private ToolStripSeparator toolStripSeparatorExcludeChannel;
		private ToolStripButton toolStripButtonExcludeChannel;
		private ToolStripButton toolStripButtonSelect;
		private ToolStripSeparator toolStripSeparatorOverlay;
		private ToolStripLabel toolStripLabelOverlay;
		private ToolStripSeparator toolStripSeparatorLabelYAxis;
		private ToolStripComboBox toolStripComboBoxDisplayMode;
		private ToolStripNumericUpDown toolStripNumericUpDownOverlayBuffer;
		private ToolStripLabel toolStripLabelOverlayBufferUnit;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the tool strip items in display order and wires their handlers. The display mode
		/// combo box, its separator and the overlay controls start hidden, and the X span minimum
		/// of 0 set here is raised to 1 by the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MeaTraces));
			toolStrip = new ToolStrip();
			toolStripComboBoxDisplayMode = new ToolStripComboBox();
			toolStripSeparatorLabelYAxis = new ToolStripSeparator();
			toolStripLabelYAxis = new ToolStripLabel();
			toolStripSeparatorAdjustZoom = new ToolStripSeparator();
			toolStripButtonAdjustYAxes = new ToolStripButton();
			toolStripButtonYZoomIn = new ToolStripButton();
			toolStripButtonZoomOut = new ToolStripButton();
			toolStripSeparatorXSpanNUD = new ToolStripSeparator();
			toolStripNumericUpDownXSpan = new ToolStripNumericUpDown();
			toolStripLabelXSpanNUDUnit = new ToolStripLabel();
			toolStripSeparatorExcludeChannel = new ToolStripSeparator();
			toolStripButtonExcludeChannel = new ToolStripButton();
			toolStripButtonSelect = new ToolStripButton();
			toolStripSeparatorOverlay = new ToolStripSeparator();
			toolStripLabelOverlay = new ToolStripLabel();
			toolStripNumericUpDownOverlayBuffer = new ToolStripNumericUpDown();
			toolStripLabelOverlayBufferUnit = new ToolStripLabel();
			toolStrip.SuspendLayout();
			SuspendLayout();
			// 
			// toolStrip
			// 
			toolStrip.BackColor = SystemColors.Control;
			toolStrip.Dock = DockStyle.Bottom;
			toolStrip.Font = new Font("Segoe UI", 9F);
			toolStrip.Items.AddRange(new ToolStripItem[] {
				toolStripComboBoxDisplayMode,
				toolStripSeparatorLabelYAxis,
				toolStripLabelYAxis,
				toolStripSeparatorAdjustZoom,
				toolStripButtonAdjustYAxes,
				toolStripButtonYZoomIn,
				toolStripButtonZoomOut,
				toolStripSeparatorXSpanNUD,
				toolStripNumericUpDownXSpan,
				toolStripLabelXSpanNUDUnit,
				toolStripSeparatorExcludeChannel,
				toolStripButtonExcludeChannel,
				toolStripButtonSelect,
				toolStripSeparatorOverlay,
				toolStripLabelOverlay,
				toolStripNumericUpDownOverlayBuffer,
				toolStripLabelOverlayBufferUnit});
			toolStrip.Location = new Point(0, 359);
			toolStrip.Name = "toolStrip";
			toolStrip.Size = new Size(419, 31);
			toolStrip.TabIndex = 0;
			toolStrip.Text = "toolStrip1";
			// 
			// toolStripComboBoxDisplayMode
			// 
			toolStripComboBoxDisplayMode.DropDownStyle = ComboBoxStyle.DropDownList;
			toolStripComboBoxDisplayMode.Name = "toolStripComboBoxDisplayMode";
			toolStripComboBoxDisplayMode.Size = new Size(121, 31);
			toolStripComboBoxDisplayMode.ToolTipText = "Switch Display Mode";
			toolStripComboBoxDisplayMode.Visible = false;
			toolStripComboBoxDisplayMode.SelectedIndexChanged += OnToolStripComboBoxDisplayModeSelectedIndexChanged;
			// 
			// toolStripSeparatorLabelYAxis
			// 
			toolStripSeparatorLabelYAxis.Name = "toolStripSeparatorLabelYAxis";
			toolStripSeparatorLabelYAxis.Size = new Size(6, 31);
			toolStripSeparatorLabelYAxis.Visible = false;
			// 
			// toolStripLabelYAxis
			// 
			toolStripLabelYAxis.AutoSize = false;
			toolStripLabelYAxis.Name = "toolStripLabelYAxis";
			toolStripLabelYAxis.Size = new Size(65, 28);
			toolStripLabelYAxis.TextAlign = ContentAlignment.MiddleRight;
			// 
			// toolStripSeparatorAdjustZoom
			// 
			toolStripSeparatorAdjustZoom.Name = "toolStripSeparatorAdjustZoom";
			toolStripSeparatorAdjustZoom.Size = new Size(6, 31);
			// 
			// toolStripButtonAdjustYAxes
			// 
			toolStripButtonAdjustYAxes.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolStripButtonAdjustYAxes.Image = Properties.Resources.AdjustSignal;
			toolStripButtonAdjustYAxes.ImageScaling = ToolStripItemImageScaling.None;
			toolStripButtonAdjustYAxes.ImageTransparentColor = Color.Magenta;
			toolStripButtonAdjustYAxes.Name = "toolStripButtonAdjustYAxes";
			toolStripButtonAdjustYAxes.Size = new Size(28, 28);
			toolStripButtonAdjustYAxes.Text = "Adjust to Signal Min/Max";
			toolStripButtonAdjustYAxes.Click += OnToolStripButtonAdjustYAxesClick;
			// 
			// toolStripButtonYZoomIn
			// 
			toolStripButtonYZoomIn.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolStripButtonYZoomIn.Image = Properties.Resources.ZoomIn;
			toolStripButtonYZoomIn.ImageScaling = ToolStripItemImageScaling.None;
			toolStripButtonYZoomIn.ImageTransparentColor = Color.Magenta;
			toolStripButtonYZoomIn.Name = "toolStripButtonYZoomIn";
			toolStripButtonYZoomIn.Size = new Size(28, 28);
			toolStripButtonYZoomIn.Text = "Zoom In";
			toolStripButtonYZoomIn.Click += OnToolStripButtonYAxesZoomInClick;
			// 
			// toolStripButtonZoomOut
			// 
			toolStripButtonZoomOut.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolStripButtonZoomOut.Image = Properties.Resources.ZoomOut;
			toolStripButtonZoomOut.ImageScaling = ToolStripItemImageScaling.None;
			toolStripButtonZoomOut.ImageTransparentColor = Color.Magenta;
			toolStripButtonZoomOut.Name = "toolStripButtonZoomOut";
			toolStripButtonZoomOut.Size = new Size(28, 28);
			toolStripButtonZoomOut.Text = "Zoom Out";
			toolStripButtonZoomOut.Click += OnToolStripButtonYAxesZoomOutClick;
			// 
			// toolStripSeparatorXSpanNUD
			// 
			toolStripSeparatorXSpanNUD.Name = "toolStripSeparatorXSpanNUD";
			toolStripSeparatorXSpanNUD.Size = new Size(6, 31);
			// 
			// toolStripNumericUpDownXSpan
			// 
			toolStripNumericUpDownXSpan.DecimalPlaces = 0;
			toolStripNumericUpDownXSpan.Font = new Font("Segoe UI", 9F);
			toolStripNumericUpDownXSpan.Increment = 1;
			toolStripNumericUpDownXSpan.Maximum = 100;
			toolStripNumericUpDownXSpan.Minimum = 0;
			toolStripNumericUpDownXSpan.Name = "toolStripNumericUpDownXSpan";
			toolStripNumericUpDownXSpan.Size = new Size(41, 28);
			toolStripNumericUpDownXSpan.Text = "5";
			toolStripNumericUpDownXSpan.ToolTipText = "X Axes Span";
			toolStripNumericUpDownXSpan.Value = 5;
			toolStripNumericUpDownXSpan.ValueChanged += OnToolStripNumericUpDownXSpanValueChanged;
			// 
			// toolStripLabelXSpanNUDUnit
			// 
			toolStripLabelXSpanNUDUnit.Name = "toolStripLabelXSpanNUDUnit";
			toolStripLabelXSpanNUDUnit.Size = new Size(12, 28);
			toolStripLabelXSpanNUDUnit.Text = "s";
			// 
			// toolStripSeparatorExcludeChannel
			// 
			toolStripSeparatorExcludeChannel.Name = "toolStripSeparatorExcludeChannel";
			toolStripSeparatorExcludeChannel.Size = new Size(6, 31);
			// 
			// toolStripButtonExcludeChannel
			// 
			toolStripButtonExcludeChannel.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolStripButtonExcludeChannel.Image = Properties.Resources.Exclude;
			toolStripButtonExcludeChannel.ImageScaling = ToolStripItemImageScaling.None;
			toolStripButtonExcludeChannel.ImageTransparentColor = Color.Magenta;
			toolStripButtonExcludeChannel.Name = "toolStripButtonExcludeChannel";
			toolStripButtonExcludeChannel.Size = new Size(28, 28);
			toolStripButtonExcludeChannel.Text = "Exclude channel";
			toolStripButtonExcludeChannel.Click += OnToolStripButtonExcludeChannelClick;
			// 
			// toolStripButtonSelect
			// 
			toolStripButtonSelect.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolStripButtonSelect.Image = (Image)resources.GetObject("toolStripButtonSelect.Image");
			toolStripButtonSelect.ImageScaling = ToolStripItemImageScaling.None;
			toolStripButtonSelect.ImageTransparentColor = Color.White;
			toolStripButtonSelect.Name = "toolStripButtonSelect";
			toolStripButtonSelect.Size = new Size(28, 28);
			toolStripButtonSelect.Text = "Select channel";
			toolStripButtonSelect.ToolTipText = "Select representative channel";
			toolStripButtonSelect.Click += OnToolStripButtonSelectClick;
			// 
			// toolStripSeparatorOverlay
			// 
			toolStripSeparatorOverlay.Name = "toolStripSeparatorOverlay";
			toolStripSeparatorOverlay.Size = new Size(6, 31);
			toolStripSeparatorOverlay.Visible = false;
			// 
			// toolStripLabelOverlay
			// 
			toolStripLabelOverlay.Name = "toolStripLabelOverlay";
			toolStripLabelOverlay.Size = new Size(85, 15);
			toolStripLabelOverlay.Text = "Overlay Buffer:";
			toolStripLabelOverlay.Visible = false;
			// 
			// toolStripNumericUpDownOverlayBuffer
			// 
			toolStripNumericUpDownOverlayBuffer.DecimalPlaces = 0;
			toolStripNumericUpDownOverlayBuffer.Font = new Font("Segoe UI", 9F);
			toolStripNumericUpDownOverlayBuffer.Increment = 100;
			toolStripNumericUpDownOverlayBuffer.Maximum = 5000;
			toolStripNumericUpDownOverlayBuffer.Minimum = 100;
			toolStripNumericUpDownOverlayBuffer.Name = "toolStripNumericUpDownOverlayBuffer";
			toolStripNumericUpDownOverlayBuffer.Size = new Size(47, 23);
			toolStripNumericUpDownOverlayBuffer.Text = "100";
			toolStripNumericUpDownOverlayBuffer.ToolTipText = "Overlay Buffer Size";
			toolStripNumericUpDownOverlayBuffer.Value = 100;
			toolStripNumericUpDownOverlayBuffer.Visible = false;
			toolStripNumericUpDownOverlayBuffer.ValueChanged += OnToolStripNumericUpDownOverlayBufferValueChanged;
			// 
			// toolStripLabelOverlayBufferUnit
			// 
			toolStripLabelOverlayBufferUnit.Name = "toolStripLabelOverlayBufferUnit";
			toolStripLabelOverlayBufferUnit.Size = new Size(23, 15);
			toolStripLabelOverlayBufferUnit.Text = "ms";
			toolStripLabelOverlayBufferUnit.Visible = false;
			// 
			// MeaTraces
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Name = "MeaTraces";
			Size = new Size(419, 410);
			toolStrip.ResumeLayout(false);
			toolStrip.PerformLayout();
			ResumeLayout(false);
		}

		#endregion
	}
}
