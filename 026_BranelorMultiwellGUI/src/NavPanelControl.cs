/*
 * Implements a WinForms navigation strip that draws per-channel raw-data traces or detection marks
 * as a background bitmap, with an optional overlay, a time axis, channel labels and a toolstrip
 * for y-scaling, export, mode switching and visibility checkboxes. Callers push binned data into
 * NavBitmapCreator through the Update*Binning methods, then call UpdateChannels, which rescales
 * and redraws through RefreshBitmap. Mouse handlers on the inner NavPanel turn presses into
 * window-resize or drag gestures and report them through EvtMouseAction as positions relative to
 * the panel width. Two NavPanelSettings instances hold separate checkbox states for raw-data and
 * detection mode, and showTraces decides which one the checkboxes read and write. Calls from other
 * threads are marshalled to the UI thread, and UpdateChannels stores its arguments until the
 * handle exists, when OnNavPanelHandleCreated replays them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Branelor.FormsTools;
using Branelor.Multiwell.GUI.Properties;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.GUI
{
  /// <summary>
  /// Places the NavPanel in the centre cell of a three-column, two-row table, with channel-label
  /// panels to its left and right and the time-axis panel below it; the toolstrip is docked outside
  /// the table at the bottom.
  /// </summary>
  public class NavPanelControl : UserControl
  {
    #region Public Delegates

    /// <summary>
    /// Payload of EvtMouseAction; RelativeXPosition is mouse X divided by the nav panel width, so X
    /// = 537 on a 1074-pixel panel gives 0.5.
    /// </summary>
    public class NavigationMouseEventArgs : EventArgs
    {
      public NavigationMouseEventArgs(enMouseAction mouseAction, enMouseMode mouseMode, double relativeXPosition, int navWindowIndex)
      {
        MouseAction = mouseAction;
        RelativeXPosition = relativeXPosition;
        NavWindowIndex = navWindowIndex;
        MouseMode = mouseMode;
      }

      public double RelativeXPosition { get; }
      public enMouseAction MouseAction { get; }
      public enMouseMode MouseMode { get; }
      public int NavWindowIndex { get; }
    }

    /// <summary>
    /// These delegates let the methods below re-invoke themselves on the UI thread when called from
    /// another thread.
    /// </summary>
    private delegate void DelegateRefresh();
    private delegate void DelegateUpdateChannels(List<int> channels, long convFactor);
    private delegate void DelegateSetWidth(int width);
    private delegate void DelegateUpdateCheckBoxState(NavPanelSettings set);
    private delegate void DelegateSetApplication(MultiwellSettings.enApplication application);

    #endregion

    #region Public Properties
    
    /// <summary>
    /// During a drag only every Nth mouse move raises an event; with 4, moves 4, 8, 12 and so on
    /// fire, and because the counter is compared for equality, a value below 1 means no drag Move
    /// events at all.
    /// </summary>
    public int DragDropUpdateStep { get; set; } = 4;

    public int NavPanelWidth => navPanel.Width;

    public int NavPanelHeight => navPanel.Height;

    /// <summary>
    /// Read only by RefreshBitmap to label the time axis; assigning it does not redraw.
    /// </summary>
    public TimeRange TimeRange { get; set; } = new TimeRange(0, 1000000);

    public bool ShowSegmentControls
    {
      get
      {
        return showSegmentControls;
      }
      set
      {
        showSegmentControls = value;
        toolStripSeparator2.Visible = showSegmentControls;
        toolStripButtonEditSegments.Visible = showSegmentControls;
      }
    }

    public bool ShowRois
    {
      get
      {
        return showRois;
      }
      set
      {
        showRois = value;
        navPanel.ShowRois = value;
        navPanel.Invalidate();
      }
    }

    /// <summary>
    /// Switches mode like the mode button but without the click highlight colour, and redraws.
    /// </summary>
    public bool ShowTraces
    {
      get
      {
        return showTraces;
      }
      set
      {
        showTraces = value;
        UpdateControlsForShowTraceMode(false);
      }
    }

    /// <summary>
    /// When this is -9, LabelYAxisString moves the unit prefix up one step.
    /// </summary>
    public int SignalExponent { get; set; } = -12;

    /// <summary>
    /// Passed unchanged to every bitmap and overlay generator call.
    /// </summary>
    public bool FromStart { get; set; } = true;

    /// <summary>
    /// Checkbox state used while traces are shown; the constructor hides bursts, timestamps and
    /// network bursts here by default.
    /// </summary>
    public NavPanelSettings RawDataSettings { get; } = new NavPanelSettings();
    public NavPanelSettings DetectionSettings { get; } = new NavPanelSettings();

    #endregion

    #region Public Events

    public enum enMouseAction
    {
      Up,
      Down,
      Move
    }

    public enum enMouseMode
    {
      Move,
      ResizeLeft,
      ResizeRight
    }

    public event EventHandler<NavigationMouseEventArgs> EvtMouseAction;
    public event EventHandler EvtEditSegments;

    #endregion

    #region Fields

    /// <summary>
    /// Holds the binned data per channel and the y-scaling state; AutoScale and Zoom return the new
    /// limit in its own units.
    /// </summary>
    private readonly NavBitmapCreator navCreator = new NavBitmapCreator();
    private List<int> currentChannels = new List<int>();
    /// <summary>
    /// While true, UpdateChannels recomputes the y-limit from the data; zooming clears it and the
    /// Adjust button sets it again.
    /// </summary>
    private bool doAutoScale = true;
    /// <summary>
    /// Gesture state shared between mouse down, move and up: drag or resize in progress, throttling
    /// counter, and which handle is held.
    /// </summary>
    private bool dragDropInProgress;
    private int dragDropCount;
    private bool resizeInProgress;
    private bool resizeLeft;
    private bool showRois;
    private bool showTraces = true;
    private bool showSegmentControls = true;

    /// <summary>
    /// Limit from navCreator multiplied by conversionFactor, shown as the ± label in trace mode.
    /// </summary>
    private long yAxisLimit;
    /// <summary>
    /// Window index captured on mouse down and reused for the Move and Up events of the same
    /// gesture.
    /// </summary>
    private int windowIndex = -1;
    private long conversionFactor = 1;

    private IContainer components;
    private TableLayoutPanel tableLayoutPanel1;
    private Panel panelChannelsLeft;
    private Panel panelChannelsRight;
    private Panel panelAxis;
    protected NavPanel navPanel;
    private ToolStripLabel toolStripLabelYAxisLimit;
    private ToolStripSeparator toolStripSeparator4;
    private ToolStripButton toolStripButtonAdjust;
    private ToolStripButton toolStripButtonZoomIn;
    private ToolStripButton toolStripButtonZoomOut;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripButton toolStripButtonExport;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripButton toolStripButtonMode;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripButton toolStripButtonEditSegments;
    private ToolStripSeparator toolStripSeparator5;
    protected ToolStrip toolStrip;
    protected ToolStripCheckBox toolStripCheckBoxStimuli;
    protected ToolStripCheckBox toolStripCheckBoxTimestamps;
    protected ToolStripCheckBox toolStripCheckBoxBursts;
    protected ToolStripCheckBox toolStripCheckBoxNetwork;

    #endregion

    #region Constructor

    /// <summary>
    /// UpdateCheckBoxState returns early here because no handle exists yet, so the HandleCreated
    /// hook applies the checkbox state later.
    /// </summary>
    public NavPanelControl()
    {
      InitializeComponent();
      navPanel.BackgroundImageLayout = ImageLayout.Stretch;
      navPanel.MouseDown += OnPanelMouseDown;
      navPanel.MouseUp += OnPanelMouseUp;
      navPanel.MouseMove += OnPanelMouseMove;

      RawDataSettings.EvtReset += OnRawDataSettingsReset;
      RawDataSettings.BurstsVisible = false;
      RawDataSettings.TimestampsVisible = false;
      RawDataSettings.NetworkBurstsVisible = false;

      DetectionSettings.EvtReset += OnDetectionSettingsReset;
      UpdateCheckBoxState(RawDataSettings);
      HandleCreated += OnNavPanelHandleCreated;
    }

    

    #endregion

    #region Public Methods

    /// <summary>
    /// These binning setters only hand data to navCreator; nothing is redrawn until UpdateChannels
    /// or a toolstrip action calls RefreshBitmap.
    /// </summary>
    public void UpdateRawDataBinning(int channel, Binning binning)
    {
      navCreator.UpdateRawData(channel, binning);
    }

    public void UpdateEventBinning(int channel, Binning binning)
    {
      navCreator.UpdateEvents(channel, binning);
    }

    public void UpdateStimulationBinning(int channel, Binning binning)
    {
      navCreator.UpdateStimuli(channel, binning);
    }

    public void UpdateLedStimulationBinning(int channel, Dictionary<int, (Color color, Binning binning)> binning)
    {
      navCreator.UpdateLedStimuli(channel, binning);
    }

    public void UpdateDurationBinning(int channel, Binning binning)
    {
      navCreator.UpdateDurations(channel, binning);
    }

    public void UpdateAreaBinning(int channel, Binning binning)
    {
      navCreator.UpdateAreas(channel, binning);
    }

    /// <summary>
    /// Clears only the creator's data; the panel keeps showing the current bitmap until the next
    /// refresh.
    /// </summary>
    public void Clear()
    {
      navCreator.Clear();
    }

    public void SetCacheIndicator(int from, int to)
    {
      navPanel.SetCacheIndicator(from, to);
    }

    public void ClearCacheIndicator()
    {
      navPanel.ClearCacheIndicator();
    }

    public void SetNavWindow(int from, int to)
    {
      navPanel.SetNavWindow(from, to);
    }

    public void ClearRois()
    {
      navPanel.ClearRois();
    }

    public void AddRois(List<Rectangle> rois)
    {
      navPanel.AddRois(rois);
    }

    /// <summary>
    /// Before the handle exists the arguments are stored and replayed by OnNavPanelHandleCreated
    /// when channels are non-empty; on a disposed control the call is dropped. Cross-thread callers
    /// block on Invoke until the redraw is queued.
    /// </summary>
    public void UpdateChannels(List<int> channels, long convFactor)
    {
      if (IsDisposed || !IsHandleCreated)
      {
        if (!IsHandleCreated)
        {
          conversionFactor = convFactor;
          currentChannels = channels;
        }
         
        return;
      }

      if (InvokeRequired)
      {
        Invoke(new DelegateUpdateChannels(UpdateChannels), channels, convFactor);
        return;
      }

      conversionFactor = convFactor;
      currentChannels = channels;
      if (doAutoScale)
      {
        var limit = navCreator.AutoScale(currentChannels);
        // An auto-scale result of 0 becomes 1, so the label shows ±1 times conversionFactor
        // instead of a zero range.
        if (limit == 0)
        {
          limit = 1;
        }

        yAxisLimit = limit * conversionFactor;
      }

      RefreshBitmap();
    }

    /// <summary>
    /// Expects at least one name, since the count divides the panel height; with no thread
    /// marshalling it must run on the UI thread. Example: height 88 and 3 names give rows of 29,
    /// leftover 1, offset 0 + 14 − 5 = 9, so labels sit at y 9, 38 and 67.
    /// </summary>
    public void SetTraceNames(List<string> channelNames)
    {
      panelChannelsLeft.Controls.Clear();
      panelChannelsRight.Controls.Clear();

      var i = 0;
      var height = panelChannelsLeft.Height / channelNames.Count;
      var labelOffset = (panelChannelsLeft.Height - height * channelNames.Count) / 2 + height / 2 - 5;
      // Both sides use column 0's width, which holds because SetTraceNameWidth keeps columns 0 and
      // 2 equal.
      var width = (int) tableLayoutPanel1.ColumnStyles[0].Width - 5;
      foreach (var channelName in channelNames)
      {
        // Left
        var label = new Label();
        label.Text = channelName;
        label.Location = new Point(0, height * i + labelOffset);
        label.Size = new Size(width, height);
        label.TextAlign = ContentAlignment.TopRight;
        panelChannelsLeft.Controls.Add(label);

        // Right
        var labelR = new Label();
        labelR.Text = channelName;
        labelR.Location = new Point(0, height * i + labelOffset);
        labelR.Size = new Size(width, height);
        labelR.TextAlign = ContentAlignment.TopLeft;
        panelChannelsRight.Controls.Add(labelR);
        i++;
      }
    }

    /// <summary>
    /// Runs asynchronously via BeginInvoke; existing labels keep their old width until
    /// SetTraceNames rebuilds them.
    /// </summary>
    public void SetTraceNameWidth(int width)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateSetWidth(SetTraceNameWidth), width);
        return;
      }

      tableLayoutPanel1.ColumnStyles[0].Width = width;
      tableLayoutPanel1.ColumnStyles[2].Width = width;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Over a handle, or while resizing, only the resize cursor is shown and resize moves are
    /// reported unthrottled; passing over a handle mid-drag therefore skips drag events for those
    /// moves.
    /// </summary>
    private void OnPanelMouseMove(object sender, MouseEventArgs e)
    {
      if (resizeInProgress || IsResizeOperation(e.X, e.Y))
      {
        Cursor.Current = Cursors.SizeWE;
        if (EvtMouseAction != null && resizeInProgress)
        {
          var relativeX = e.X / (double)navPanel.Width;
          var mode = resizeLeft ? enMouseMode.ResizeLeft : enMouseMode.ResizeRight;
          EvtMouseAction(this, new NavigationMouseEventArgs(enMouseAction.Move, mode, relativeX, windowIndex));
        }
      }
      else
      {
        Cursor.Current = Cursors.Default;
        if (dragDropInProgress)
        {
          dragDropCount++;
          if (dragDropCount == DragDropUpdateStep)
          {
            dragDropCount = 0;
            var evt = EvtMouseAction;
            if (evt != null)
            {
              var relativeX = e.X / (double)navPanel.Width;
              evt(this, new NavigationMouseEventArgs(enMouseAction.Move, enMouseMode.Move, relativeX, windowIndex));
            }
          }
        }
      }
    }

    /// <summary>
    /// Ends whichever gesture is active and reports Up with the same mode and window index as the
    /// matching Down.
    /// </summary>
    private void OnPanelMouseUp(object sender, MouseEventArgs e)
    {
      if (resizeInProgress)
      {
        resizeInProgress = false;
        Cursor.Current = Cursors.Default;

        var evt = EvtMouseAction;
        if (evt != null)
        {
          var relativeX = e.X / (double)navPanel.Width;
          var mode = resizeLeft ? enMouseMode.ResizeLeft : enMouseMode.ResizeRight;
          evt(this, new NavigationMouseEventArgs(enMouseAction.Up, mode, relativeX, windowIndex));
        }
      }
      else
      {
        dragDropInProgress = false;
        var evt = EvtMouseAction;
        if (evt != null)
        {
          var relativeX = e.X / (double)navPanel.Width;
          evt(this, new NavigationMouseEventArgs(enMouseAction.Up, enMouseMode.Move, relativeX, windowIndex));
        }
      }
    }

    /// <summary>
    /// A press on a handle starts a resize, choosing the left side when the left-handle test hits;
    /// otherwise a drag starts and the counter is reset so throttling starts fresh. The window
    /// index is only captured when a subscriber exists.
    /// </summary>
    private void OnPanelMouseDown(object sender, MouseEventArgs e)
    {
      if (IsResizeOperation(e.X, e.Y))
      {
        resizeInProgress = true;
        Cursor.Current = Cursors.SizeWE;
        resizeLeft = navPanel.IsOnLeftWindowHandle(e.X, e.Y) >= 0;
        if (EvtMouseAction != null)
        {
          var relativeX = e.X / (double)navPanel.Width;
          var mode = resizeLeft ? enMouseMode.ResizeLeft : enMouseMode.ResizeRight;
          windowIndex = GetNavWindowHandleIndex(e.X, e.Y);
          EvtMouseAction(this, new NavigationMouseEventArgs(enMouseAction.Down, mode, relativeX, windowIndex));
        }
      }
      else
      {
        dragDropCount = 0;
        Cursor.Current = Cursors.Default;
        dragDropInProgress = true;
        var evt = EvtMouseAction;
        if (evt != null)
        {
          var relativeX = e.X / (double)navPanel.Width;
          windowIndex = navPanel.IsOnWindow(e.X, e.Y);
          evt(this, new NavigationMouseEventArgs(enMouseAction.Down, enMouseMode.Move, relativeX, windowIndex));
        }
      }
    }

    /// <summary>
    /// Checks the left handle before the right and returns -1 when neither is hit.
    /// </summary>
    private int GetNavWindowHandleIndex(int x, int y)
    {
      var index = navPanel.IsOnLeftWindowHandle(x, y);
      if (index != -1)
      {
        return index;
      }

      index = navPanel.IsOnRightWindowHandle(x, y);
      if (index != -1)
      {
        return index;
      }

      return -1;
    }

    private bool IsResizeOperation(int x, int y)
    {
      return navPanel.IsOnLeftWindowHandle(x, y) >= 0 || navPanel.IsOnRightWindowHandle(x, y) >= 0;
    }

    /// <summary>
    /// Rebuilds everything on each call: background, overlay (trace mode only, filtered by
    /// RawDataSettings) and time axis; runs asynchronously when called off the UI thread.
    /// </summary>
    protected void RefreshBitmap()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateRefresh(RefreshBitmap));
        return;
      }

      var bitmap = GenerateBitmap();
      if (showTraces)
      {
        var overlay = navCreator.GenerateRawDataDetectionOverlay(NavPanelWidth, navPanel.Height, currentChannels, RawDataSettings, FromStart);
        navPanel.ShowOverlay = true;
        navPanel.SetOverlay(overlay);
      }
      else
      {
        navPanel.ShowOverlay = false;
      }
      navPanel.SetBackground(bitmap);      

      var axisBitmap = NavAxisCreator.CreateAxis(TimeRange.From, TimeRange.To, panelAxis.Width, panelAxis.Height);      
      panelAxis.BackgroundImage = axisBitmap;
      // Only trace mode writes the label; detection mode leaves the empty text set by
      // UpdateControlsForShowTraceMode.
      if (showTraces)
      {
        toolStripLabelYAxisLimit.Text = LabelYAxisString();
      }
    }

    /// <summary>
    /// Trace mode passes only the height; detection mode also passes width and DetectionSettings.
    /// </summary>
    private Bitmap GenerateBitmap()
    {
      if (showTraces)
      {
        return navCreator.GenerateRawDataBitmap(navPanel.Height, currentChannels, FromStart);
      }      
      return navCreator.GenerateEventBitmap(navPanel.Width, navPanel.Height, currentChannels, DetectionSettings, FromStart);      
    }

    /// <summary>
    /// Unlike UpdateChannels, a zero auto-scale result is kept as is here.
    /// </summary>
    private void OnToolStripButtonAdjustClick(object sender, EventArgs e)
    {
      var limit = navCreator.AutoScale(currentChannels);
      yAxisLimit = limit * conversionFactor;
      doAutoScale = true;
      RefreshBitmap();
    }

    /// <summary>
    /// Refuses to zoom out once the limit reaches 2^30 times conversionFactor (1,073,741,824 with
    /// factor 1); both zoom buttons clear doAutoScale so later UpdateChannels calls keep the manual
    /// limit.
    /// </summary>
    private void OnToolStripButtonZoomOutClick(object sender, EventArgs e)
    {
      if (yAxisLimit >= Math.Pow(2, 30) * conversionFactor)
      {
        return;
      }
      var limit = navCreator.Zoom(0.5);
      yAxisLimit = limit * conversionFactor;
      doAutoScale = false;
      RefreshBitmap();
    }

    private void OnToolStripButtonZoomInClick(object sender, EventArgs e)
    {
      var limit = navCreator.Zoom(2.0);
      yAxisLimit = limit * conversionFactor;
      doAutoScale = false;
      RefreshBitmap();
    }

    private void OnToolStripButtonModeClick(object sender, EventArgs e)
    {
      showTraces = !showTraces;
      UpdateControlsForShowTraceMode(true);
    }

    /// <summary>
    /// Enables scaling buttons only in trace mode, loads that mode's settings into the checkboxes
    /// and redraws; isClick only controls the highlight colour.
    /// </summary>
    private void UpdateControlsForShowTraceMode(bool isClick)
    {
      if (showTraces)
      {
        toolStripButtonMode.Text = "Show Detections";
        toolStripButtonAdjust.Enabled = true;
        toolStripButtonZoomIn.Enabled = true;
        toolStripButtonZoomOut.Enabled = true;
        toolStripLabelYAxisLimit.Text = LabelYAxisString();
        UpdateCheckBoxState(RawDataSettings);
      }
      else
      {
        toolStripButtonMode.Text = "Show Raw Data";
        toolStripButtonAdjust.Enabled = false;
        toolStripButtonZoomIn.Enabled = false;
        toolStripButtonZoomOut.Enabled = false;
        toolStripLabelYAxisLimit.Text = "";
        UpdateCheckBoxState(DetectionSettings);
      }
      if (isClick)
      {
        toolStripButtonMode.ForeColor = Colors.ControlIconBlue;
      }
      RefreshBitmap();
    }

    /// <summary>
    /// Hover enter and leave both restore white text, replacing the blue set by a click.
    /// </summary>
    private void OnToolStripButtonModeMouseEnter(object sender, EventArgs e)
    {
      toolStripButtonMode.ForeColor = Color.White;
    }

    private void OnToolStripButtonModeMouseLeave(object sender, EventArgs e)
    {
      toolStripButtonMode.ForeColor = Color.White;
    }

    /// <summary>
    /// Left edge of the nav window as a fraction of the panel width.
    /// </summary>
    public double GetNavWindowRelativeFrom()
    {
      return navPanel.GetNavWindowFrom() / (double)NavPanelWidth;
    }

    private void OnToolStripButtonEditSegmentsClick(object sender, EventArgs e)
    {
      toolStripButtonEditSegments.ForeColor = Colors.ControlIconBlue;
      EvtEditSegments?.Invoke(this, new EventArgs());
    }

    private void OnToolStripButtonEditSegmentsMouseEnter(object sender, EventArgs e)
    {
      toolStripButtonEditSegments.ForeColor = Color.White;
    }

    private void OnToolStripButtonEditSegmentsMouseLeave(object sender, EventArgs e)
    {
      toolStripButtonEditSegments.ForeColor = Color.White;
    }

    public void EnableButtonEditSegments(bool enable)
    {
      toolStripButtonEditSegments.Enabled = enable;
    }

    /// <summary>
    /// Temporarily hides the nav window and ROIs so the image holds only traces, labels and axis;
    /// the toolstrip lies outside the table and is not captured. FilterIndex is 1-based, matching
    /// the three filter entries in order.
    /// </summary>
    private void OnToolStripButtonExportClick(object sender, EventArgs e)
    {
      using (var dialog = new SaveFileDialog())
      {
        var filter = "Image (*.bmp)|*.bmp";
        filter += "|Image (*.jpg)|*.jpg";
        filter += "|Image (*.png)|*.png";
        dialog.Filter = filter;
        if (dialog.ShowDialog(this) == DialogResult.OK && !string.IsNullOrEmpty(dialog.FileName))
        {
          var drawNavWindow = navPanel.ShowNavWindow;
          var drawRois = navPanel.ShowRois;
          navPanel.ShowNavWindow = false;
          navPanel.ShowRois = false;
          navPanel.Invalidate();
          using (var bitmap = new Bitmap(tableLayoutPanel1.Width, tableLayoutPanel1.Height))
          {
            tableLayoutPanel1.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            // Save errors are shown to the user and the display flags below are still restored.
            try
            {
              switch (dialog.FilterIndex)
              {
                case 1:
                  bitmap.Save(dialog.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
                  break;

                case 2:
                  bitmap.Save(dialog.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                  break;

                case 3:
                  bitmap.Save(dialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
                  break;
              }
            }
            catch (Exception exception)
            {
              MessageBox.Show("An error occurred during export!\n\n" + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
          }

          navPanel.ShowNavWindow = drawNavWindow;
          navPanel.ShowRois = drawRois;
          navPanel.Invalidate();
        }
      }
    }

    /// <summary>
    /// Chooses a prefix per factor of 1000, treating the raw value as pV. Example: 250000 gives
    /// log10 ≈ 5.4, /3 ≈ 1.8, mag 1, so "250.00 nV" over "-250.00 nV" (F uses the culture's default
    /// decimals).
    /// </summary>
    private string LabelYAxisString()
    {
      var dim = new[] {"p", "n", "µ", "m",""};
      var mag = (int)Math.Max(0, Math.Floor(Math.Log10(Math.Abs(yAxisLimit)) / 3));
      if (mag > 4)
      {
        mag = 4;
      }

      var unit = $"{dim[mag]}V";
      // With -9 the prefix moves one step up (mag 1 shows µV); at mag 4 the unit stays V and the
      // divisor drops to 10^9 instead.
      if (SignalExponent == -9)
      {
        if (mag < 4)
        {
          unit = $"{dim[mag + 1]}V";
        }
        else
        {
          mag--;
        }
      }

      if (mag > 0)
        {
        var lowerLimit = -(double) yAxisLimit / Math.Pow(10, 3 * mag);
        var upperLimit = (double) yAxisLimit / Math.Pow(10, 3 * mag);

        return $"{upperLimit:F} {unit}\r\n{lowerLimit:F} {unit}";
      }

      // Below 1000 the integer is printed without scaling or decimals; a zero limit yields mag 0
      // because Max clamps the negative infinity from Log10(0).
      return $"{yAxisLimit} {unit}\r\n{-yAxisLimit} {unit}";
        
    }

    #endregion

    #region CheckBoxes

    /// <summary>
    /// Each checkbox writes into the settings of the current mode only, so the two modes keep
    /// independent choices, then redraws.
    /// </summary>
    private void OnToolStripCheckBoxStimuliClick(object sender, EventArgs e)
    {
      if (showTraces)
      {
        RawDataSettings.StimulationVisible = toolStripCheckBoxStimuli.Checked;
      }
      else
      {
        DetectionSettings.StimulationVisible = toolStripCheckBoxStimuli.Checked;
      }
      RefreshBitmap();      
    }

    private void OnToolStripCheckBoxTimestampsClick(object sender, EventArgs e)
    {
      if (showTraces)
      {
        RawDataSettings.TimestampsVisible = toolStripCheckBoxTimestamps.Checked;
      }
      else
      {
        DetectionSettings.TimestampsVisible = toolStripCheckBoxTimestamps.Checked;
      }
      RefreshBitmap();
    }

    private void OnToolStripCheckBoxBurstsClick(object sender, EventArgs e)
    {
      if (showTraces)
      {
        RawDataSettings.BurstsVisible = toolStripCheckBoxBursts.Checked;
      }
      else
      {
        DetectionSettings.BurstsVisible = toolStripCheckBoxBursts.Checked;
      }
      RefreshBitmap();
    }

    private void OnToolStripCheckBoxNetworkClick(object sender, EventArgs e)
    {
      if (showTraces)
      {
        RawDataSettings.NetworkBurstsVisible = toolStripCheckBoxNetwork.Checked;
      }
      else
      {
        DetectionSettings.NetworkBurstsVisible = toolStripCheckBoxNetwork.Checked;
      }
      RefreshBitmap();
    }

    /// <summary>
    /// Resyncs the checkboxes only when the reset settings belong to the visible mode; no redraw is
    /// triggered.
    /// </summary>
    private void OnRawDataSettingsReset(object sender, EventArgs e)
    {
      if (showTraces)
      {
        UpdateCheckBoxState(RawDataSettings);
      }
    }

    private void OnDetectionSettingsReset(object sender, EventArgs e)
    {
      if (!showTraces)
      {
        UpdateCheckBoxState(DetectionSettings);
      }
    }

    /// <summary>
    /// A no-op until the handle exists; cross-thread callers block on Invoke.
    /// </summary>
    private void UpdateCheckBoxState(NavPanelSettings set)
    {
      if (IsDisposed || !IsHandleCreated)
      {
        return;
      }
      if (InvokeRequired)
      {
        Invoke(new DelegateUpdateCheckBoxState(UpdateCheckBoxState), set);
        return;
      }

      toolStripCheckBoxTimestamps.Checked = set.TimestampsVisible;
      toolStripCheckBoxStimuli.Checked = set.StimulationVisible;
      toolStripCheckBoxBursts.Checked = set.BurstsVisible;
      toolStripCheckBoxNetwork.Checked = set.NetworkBurstsVisible;
    }

    #endregion

    #region Settings

    /// <summary>
    /// Cardio hides the burst checkboxes and renames timestamps; Neuro shows them again; other
    /// values change nothing. The settings flags behind hidden checkboxes keep their values.
    /// </summary>
    public void SetApplication(MultiwellSettings.enApplication application)
    {

      if (InvokeRequired)
      {
        Invoke(new DelegateSetApplication(SetApplication), application);
        return;
      }
      if (application == MultiwellSettings.enApplication.Cardio)
      {
        toolStripCheckBoxBursts.Visible = false;
        toolStripCheckBoxNetwork.Visible = false;
        toolStripCheckBoxTimestamps.Text = "Heartbeats";
        toolStripCheckBoxTimestamps.ToolTipText = "(De-)activate detected heartbeats (red)";
      }
      else if (application == MultiwellSettings.enApplication.Neuro)
      {
        toolStripCheckBoxBursts.Visible = true;
        toolStripCheckBoxNetwork.Visible = true;
        toolStripCheckBoxTimestamps.Text = "Spikes";
        toolStripCheckBoxTimestamps.ToolTipText = "(De-)activate detected spikes (red)";
      }

    }

    #endregion

    /// <summary>
    /// Replays the checkbox state and any channels stored by UpdateChannels before the handle
    /// existed.
    /// </summary>
    private void OnNavPanelHandleCreated(object sender, EventArgs e)
    {
      if (showTraces)
      {
        UpdateCheckBoxState(RawDataSettings);
      }
      else
      {
        UpdateCheckBoxState(DetectionSettings);
      }

      if (currentChannels.Count > 0)
      {
        UpdateChannels(currentChannels, conversionFactor);
      }
      
    }

    #region Component Designer

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Side columns start at a fixed 25 pixels with the centre taking the rest; the second row is a
    /// fixed 25 pixels for the axis.
    /// </summary>
    private void InitializeComponent()
    {
      var resources = new ComponentResourceManager(typeof(NavPanelControl));
      tableLayoutPanel1 = new TableLayoutPanel();
      panelChannelsLeft = new Panel();
      panelChannelsRight = new Panel();
      panelAxis = new Panel();
      toolStripLabelYAxisLimit = new ToolStripLabel();
      toolStripSeparator4 = new ToolStripSeparator();
      toolStripButtonAdjust = new ToolStripButton();
      toolStripButtonZoomIn = new ToolStripButton();
      toolStripButtonZoomOut = new ToolStripButton();
      toolStripSeparator1 = new ToolStripSeparator();
      toolStripButtonExport = new ToolStripButton();
      toolStripSeparator3 = new ToolStripSeparator();
      toolStripButtonMode = new ToolStripButton();
      toolStripSeparator2 = new ToolStripSeparator();
      toolStripButtonEditSegments = new ToolStripButton();
      toolStripSeparator5 = new ToolStripSeparator();
      toolStrip = new ToolStrip();
      toolStripCheckBoxStimuli = new ToolStripCheckBox();
      toolStripCheckBoxTimestamps = new ToolStripCheckBox();
      toolStripCheckBoxBursts = new ToolStripCheckBox();
      toolStripCheckBoxNetwork = new ToolStripCheckBox();
      navPanel = new NavPanel();
      tableLayoutPanel1.SuspendLayout();
      toolStrip.SuspendLayout();
      SuspendLayout();

      // tableLayoutPanel1
      tableLayoutPanel1.ColumnCount = 3;
      tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 25F));
      tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
      tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 25F));
      tableLayoutPanel1.Controls.Add(navPanel, 1, 0);
      tableLayoutPanel1.Controls.Add(panelChannelsLeft, 0, 0);
      tableLayoutPanel1.Controls.Add(panelChannelsRight, 2, 0);
      tableLayoutPanel1.Controls.Add(panelAxis, 1, 1);
      tableLayoutPanel1.Dock = DockStyle.Fill;
      tableLayoutPanel1.Location = new Point(0, 0);
      tableLayoutPanel1.Name = "tableLayoutPanel1";
      tableLayoutPanel1.RowCount = 2;
      tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
      tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
      tableLayoutPanel1.Size = new Size(1130, 119);
      tableLayoutPanel1.TabIndex = 2;

      // panelChannelsLeft
      panelChannelsLeft.Dock = DockStyle.Fill;
      panelChannelsLeft.Location = new Point(3, 3);
      panelChannelsLeft.Name = "panelChannelsLeft";
      panelChannelsLeft.Size = new Size(19, 88);
      panelChannelsLeft.TabIndex = 2;

      // panelChannelsRight
      panelChannelsRight.Dock = DockStyle.Fill;
      panelChannelsRight.Location = new Point(1108, 3);
      panelChannelsRight.Name = "panelChannelsRight";
      panelChannelsRight.Size = new Size(19, 88);
      panelChannelsRight.TabIndex = 3;

      // panelAxis
      panelAxis.Dock = DockStyle.Fill;
      panelAxis.Location = new Point(28, 97);
      panelAxis.Name = "panelAxis";
      panelAxis.Size = new Size(1074, 19);
      panelAxis.TabIndex = 4;

      // toolStripLabelYAxisLimit
      toolStripLabelYAxisLimit.AutoSize = false;
      toolStripLabelYAxisLimit.Name = "toolStripLabelYAxisLimit";
      toolStripLabelYAxisLimit.Size = new Size(65, 28);
      toolStripLabelYAxisLimit.Text = "toolStripLabel1";
      toolStripLabelYAxisLimit.TextAlign = ContentAlignment.MiddleRight;

      // toolStripSeparator4
      toolStripSeparator4.Name = "toolStripSeparator4";
      toolStripSeparator4.Size = new Size(6, 31);

      // toolStripButtonAdjust
      toolStripButtonAdjust.DisplayStyle = ToolStripItemDisplayStyle.Image;
      toolStripButtonAdjust.Image = Properties.Resources.AdjustSignal;
      toolStripButtonAdjust.ImageScaling = ToolStripItemImageScaling.None;
      toolStripButtonAdjust.ImageTransparentColor = Color.Magenta;
      toolStripButtonAdjust.Name = "toolStripButtonAdjust";
      toolStripButtonAdjust.Size = new Size(28, 28);
      toolStripButtonAdjust.Text = "Adjust to Signal";
      toolStripButtonAdjust.Click += OnToolStripButtonAdjustClick;

      // toolStripButtonZoomIn
      toolStripButtonZoomIn.DisplayStyle = ToolStripItemDisplayStyle.Image;
      toolStripButtonZoomIn.Image = Properties.Resources.ZoomIn;
      toolStripButtonZoomIn.ImageScaling = ToolStripItemImageScaling.None;
      toolStripButtonZoomIn.ImageTransparentColor = Color.Magenta;
      toolStripButtonZoomIn.Name = "toolStripButtonZoomIn";
      toolStripButtonZoomIn.Size = new Size(28, 28);
      toolStripButtonZoomIn.Text = "Zoom In";
      toolStripButtonZoomIn.Click += OnToolStripButtonZoomInClick;

      // toolStripButtonZoomOut
      toolStripButtonZoomOut.DisplayStyle = ToolStripItemDisplayStyle.Image;
      toolStripButtonZoomOut.Image = Properties.Resources.ZoomOut;
      toolStripButtonZoomOut.ImageScaling = ToolStripItemImageScaling.None;
      toolStripButtonZoomOut.ImageTransparentColor = Color.Magenta;
      toolStripButtonZoomOut.Name = "toolStripButtonZoomOut";
      toolStripButtonZoomOut.Size = new Size(28, 28);
      toolStripButtonZoomOut.Text = "Zoom Out";
      toolStripButtonZoomOut.Click += OnToolStripButtonZoomOutClick;

      // toolStripSeparator1
      toolStripSeparator1.Name = "toolStripSeparator1";
      toolStripSeparator1.Size = new Size(6, 31);

      // toolStripButtonExport
      toolStripButtonExport.DisplayStyle = ToolStripItemDisplayStyle.Image;
      toolStripButtonExport.Image = Properties.Resources.Export;
      toolStripButtonExport.ImageScaling = ToolStripItemImageScaling.None;
      toolStripButtonExport.ImageTransparentColor = Color.Magenta;
      toolStripButtonExport.Name = "toolStripButtonExport";
      toolStripButtonExport.Size = new Size(28, 28);
      toolStripButtonExport.Text = "toolStripButton1";
      toolStripButtonExport.ToolTipText = "Export";
      toolStripButtonExport.Click += OnToolStripButtonExportClick;

      // toolStripSeparator3
      toolStripSeparator3.Name = "toolStripSeparator3";
      toolStripSeparator3.Size = new Size(6, 31);

      // toolStripButtonMode
      toolStripButtonMode.BackColor = Color.FromArgb(0, 111, 180);
      toolStripButtonMode.DisplayStyle = ToolStripItemDisplayStyle.Text;
      toolStripButtonMode.ForeColor = Color.White;
      toolStripButtonMode.Image = (Image)resources.GetObject("toolStripButtonMode.Image");
      toolStripButtonMode.ImageTransparentColor = Color.Magenta;
      toolStripButtonMode.Name = "toolStripButtonMode";
      toolStripButtonMode.Size = new Size(99, 28);
      toolStripButtonMode.Text = "Show Detections";
      toolStripButtonMode.Click += OnToolStripButtonModeClick;
      toolStripButtonMode.MouseEnter += OnToolStripButtonModeMouseEnter;
      toolStripButtonMode.MouseLeave += OnToolStripButtonModeMouseLeave;

      // toolStripSeparator2
      toolStripSeparator2.Name = "toolStripSeparator2";
      toolStripSeparator2.Size = new Size(6, 31);

      // toolStripButtonEditSegments
      toolStripButtonEditSegments.BackColor = Color.FromArgb(0, 111, 180);
      toolStripButtonEditSegments.DisplayStyle = ToolStripItemDisplayStyle.Text;
      toolStripButtonEditSegments.ForeColor = Color.White;
      toolStripButtonEditSegments.Image = (Image)resources.GetObject("toolStripButtonEditSegments.Image");
      toolStripButtonEditSegments.ImageTransparentColor = Color.Magenta;
      toolStripButtonEditSegments.Name = "toolStripButtonEditSegments";
      toolStripButtonEditSegments.Size = new Size(132, 28);
      toolStripButtonEditSegments.Text = "Edit Analysis Segments";
      toolStripButtonEditSegments.Click += OnToolStripButtonEditSegmentsClick;
      toolStripButtonEditSegments.MouseEnter += OnToolStripButtonEditSegmentsMouseEnter;
      toolStripButtonEditSegments.MouseLeave += OnToolStripButtonEditSegmentsMouseLeave;

      // toolStripSeparator5
      toolStripSeparator5.Name = "toolStripSeparator5";
      toolStripSeparator5.Size = new Size(6, 31);

      // toolStrip
      toolStrip.Dock = DockStyle.Bottom;
      toolStrip.Items.AddRange(new ToolStripItem[]
      {
        toolStripLabelYAxisLimit,
        toolStripSeparator4,
        toolStripButtonAdjust,
        toolStripButtonZoomIn,
        toolStripButtonZoomOut,
        toolStripSeparator1,
        toolStripButtonExport,
        toolStripSeparator3,
        toolStripButtonMode,
        toolStripSeparator2,
        toolStripButtonEditSegments,
        toolStripSeparator5,
        toolStripCheckBoxStimuli,
        toolStripCheckBoxTimestamps,
        toolStripCheckBoxBursts,
        toolStripCheckBoxNetwork
      });
      toolStrip.Location = new Point(0, 119);
      toolStrip.Name = "toolStrip";
      toolStrip.Size = new Size(1130, 31);
      toolStrip.TabIndex = 0;
      toolStrip.Text = "toolStrip1";

      // toolStripCheckBoxStimuli
      toolStripCheckBoxStimuli.Checked = false;
      toolStripCheckBoxStimuli.Name = "toolStripCheckBoxStimuli";
      toolStripCheckBoxStimuli.Size = new Size(63, 28);
      toolStripCheckBoxStimuli.Text = "Stimuli";
      toolStripCheckBoxStimuli.ToolTipText = "(De-)activate stimulation timestamps (yellow)";
      toolStripCheckBoxStimuli.Click += OnToolStripCheckBoxStimuliClick;

      // toolStripCheckBoxTimestamps
      toolStripCheckBoxTimestamps.Checked = false;
      toolStripCheckBoxTimestamps.Name = "toolStripCheckBoxTimestamps";
      toolStripCheckBoxTimestamps.Size = new Size(91, 28);
      toolStripCheckBoxTimestamps.Text = "Timestamps";
      toolStripCheckBoxTimestamps.ToolTipText = "(De-)activate detected timestamps (red)";
      toolStripCheckBoxTimestamps.Click += OnToolStripCheckBoxTimestampsClick;

      // toolStripCheckBoxBursts
      toolStripCheckBoxBursts.Checked = false;
      toolStripCheckBoxBursts.Name = "toolStripCheckBoxBursts";
      toolStripCheckBoxBursts.Size = new Size(58, 28);
      toolStripCheckBoxBursts.Text = "Bursts";
      toolStripCheckBoxBursts.ToolTipText = "(De-)activate detected bursts (red)";
      toolStripCheckBoxBursts.Click += OnToolStripCheckBoxBurstsClick;

      // toolStripCheckBoxNetwork
      toolStripCheckBoxNetwork.Checked = false;
      toolStripCheckBoxNetwork.Name = "toolStripCheckBoxNetwork";
      toolStripCheckBoxNetwork.Size = new Size(106, 28);
      toolStripCheckBoxNetwork.Text = "Network Bursts";
      toolStripCheckBoxNetwork.ToolTipText = "(De-)activate detected network bursts (blue)";
      toolStripCheckBoxNetwork.Click += OnToolStripCheckBoxNetworkClick;

      // navPanel
      navPanel.Dock = DockStyle.Fill;
      navPanel.Location = new Point(28, 3);
      navPanel.Name = "navPanel";
      navPanel.NavWindowColor = Color.Red;
      navPanel.RoiColor = Color.LightGreen;
      navPanel.ShowCacheIndicator = false;
      navPanel.ShowNavWindow = true;
      navPanel.ShowOverlay = true;
      navPanel.ShowRois = false;
      navPanel.Size = new Size(1074, 88);
      navPanel.TabIndex = 1;

      // NavPanelControl
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(tableLayoutPanel1);
      Controls.Add(toolStrip);
      Name = "NavPanelControl";
      Size = new Size(1130, 150);
      tableLayoutPanel1.ResumeLayout(false);
      toolStrip.ResumeLayout(false);
      toolStrip.PerformLayout();
      ResumeLayout(false);
      PerformLayout();
    }

    #endregion
  }
}
