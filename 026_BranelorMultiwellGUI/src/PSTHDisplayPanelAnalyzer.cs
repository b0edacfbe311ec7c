/*
 * Abstract WinForms control that shows one well's PSTH plots in a grid, with a bottom toolstrip
 * for y-axis scaling, trigger-range scrolling, representative-channel selection and export.
 * Derived classes fill `psthPlots` and `grid` in `MakeDisplayLayout`, which the constructor calls
 * last, and release their subscriptions in `UnSubscribe`, which `Dispose(bool)` calls. Plot
 * settings come from the spike analyzer's algorithm settings for the current well.
 * `SetTriggerCount`, `EnableScrolling` and `SetYAxis` re-post themselves with `BeginInvoke` when
 * called off the UI thread. Selection events let listeners react to dose, channel or
 * representative-channel choices.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Branelor.FormsTools;
using Branelor.Multiwell.GUI.Properties;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using Branelor.TChart.FastLine;
using Button = System.Windows.Forms.Button;

namespace Branelor.Multiwell.GUI
{
  /// <summary>
  /// Abstract base class for PSTH display with multiple channels.
  /// </summary>
  public abstract class PSTHDisplayPanelAnalyzer : UserControl
  {
    #region delegates, ...
    // --------------------------------------------------------------------------
    //
    // delegates, events, and properties ...
    //
    // --------------------------------------------------------------------------
    #endregion

    #region private members
    private PSTHDisplaySettings displaySettings;
    /// <summary>
    /// Delegate types used only to re-post the matching method onto the UI thread via
    /// `BeginInvoke`.
    /// </summary>
    private delegate void DelegateEnableScrolling(bool enable);
    private delegate void DelegateSetCount(int total, int visible);
    private delegate void DelegateSetYAxis(double maximum, bool updateToolStrip);
    #endregion

    #region protected fields

    /// <summary>
    /// Source of the plate (labels for the CSV export) and of the per-well spike analyzer settings.
    /// </summary>
    protected readonly AnalyzerSettings analyzerSettings;
    protected readonly DilutionSeries dilutionSeries;
    /// <summary>
    /// Key into `AlgorithmSettings`, read in the constructor and again each time `ConfigurePlot`
    /// runs.
    /// </summary>
    protected WellIdentifier currentWell;

    /// <summary>
    /// Plots keyed by channel id. Derived classes fill it; the keys are also used as electrode ids
    /// in the CSV header and by `MarkPlot`.
    /// </summary>
    protected readonly Dictionary<int, PSTHPlot> psthPlots = new Dictionary<int, PSTHPlot>();
    /// <summary>
    /// Total trigger count; `OnSizeChanged` recomputes the scroll range only while this is above
    /// zero.
    /// </summary>
    protected int psthTriggerCount;
    #endregion

    #region public events
    /// <summary>
    /// Raised through `SignalSelection(well, dose)`.
    /// </summary>
    public event EventHandler<PSTHControlAnalyzer.DoseSelectionEventArgs> EvtDoseSelection;
    /// <summary>
    /// Raised through `SignalSelection(well, channelID)`.
    /// </summary>
    public event EventHandler<PSTHControlAnalyzer.ChannelSelectionEventArgs> EvtChannelSelection;
    /// <summary>
    /// Raised with empty args when the select toolstrip button is clicked.
    /// </summary>
    public event EventHandler EvtRepresentativeChannelSelection;
    #endregion

    #region color fields
    /// <summary>
    /// Semi-transparent green (alpha 50) used as the background of the one selected plot.
    /// </summary>
    private Color colorSelectedPlot = Color.FromArgb(50, Color.Green);
    #endregion

    // --------------------------------------------------------------------------
    //
    //  abstract methods of the base class ...
    //
    // --------------------------------------------------------------------------
    #region abstract methods

    //delegate to make the display/create the layout
    protected abstract void MakeDisplayLayout();
    //delegate for unsubscribing
    protected abstract void UnSubscribe();

    #endregion

    // --------------------------------------------------------------------------
    //
    //  constructors & destructor ...
    //
    // --------------------------------------------------------------------------
    #region constructors & destructor

    protected PSTHDisplayPanelAnalyzer(WellIdentifier well, AnalyzerSettings settings, DilutionSeries series)
    {
      // Must run first, because the trackbar configured below is created here.
      InitializeComponent();

      Dock = DockStyle.Fill;
      currentWell = well;
      analyzerSettings = settings;
      dilutionSeries = series;

      // `MaxNumberOfTraces` is set to `int.MaxValue` and is copied into each plot by
      // `ConfigurePlot`.
      displaySettings = new PSTHDisplaySettings
      {
        Plate = settings.Plate,
        ColorLineColor = Colors.ControlIconBlue,
        ValidLineColor = Colors.ControlIconOrange,
        MaxNumberOfTraces = int.MaxValue
      };

      // Casting to `NeuroSettings` throws if the application settings are another type; the
      // indexer looks up this well's entry.
      var psthAnalyzerSettings =
        ((NeuroSettings) settings.ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings.AlgorithmSettings[
          currentWell];
      displaySettings.PreTrigger = psthAnalyzerSettings.PreTriggerDuration;
      displaySettings.PostTrigger = psthAnalyzerSettings.PostTriggerDuration;
      displaySettings.HistogramBinWidth = psthAnalyzerSettings.BinWidth;

      // Initial 0–1000 range; `SetTriggerCount` later replaces `Maximum` with one based on the
      // trigger counts.
      yAxisScrollBar.TrackBar.Minimum = 0;
      yAxisScrollBar.TrackBar.Maximum = 1000;
      yAxisScrollBar.TrackBar.Value = 0;
      yAxisScrollBar.TrackBar.SmallChange = 10;
      yAxisScrollBar.TrackBar.LargeChange = 50;
      yAxisScrollBar.TrackBar.TickStyle = TickStyle.BottomRight;
      yAxisScrollBar.TrackBar.TickFrequency = 100;
      yAxisScrollBar.TrackBar.BackColor = SystemColors.ControlLightLight;

      // Called last so the settings above are ready. It runs before the derived constructor's
      // body, so it can rely only on state the base or field initializers set.
      MakeDisplayLayout();
    }
    
    /// <summary>
    /// This hides Component.Dispose() rather than overriding it. It forwards to the base, whose
    /// Dispose(bool) runs UnSubscribe.
    /// </summary>
    public void Dispose()
    {
      base.Dispose();
    }

    #endregion

    // --------------------------------------------------------------------------
    //
    // protected methods
    //
    // --------------------------------------------------------------------------
    #region protected methods

    protected void SignalSelection(WellIdentifier well, string dose)
    {
      // Does nothing when no handler is attached.
      EvtDoseSelection?.Invoke(this, new PSTHControlAnalyzer.DoseSelectionEventArgs(well, dose));
    }
    protected void SignalSelection(WellIdentifier well, int channelID)
    {
      EvtChannelSelection?.Invoke(this, new PSTHControlAnalyzer.ChannelSelectionEventArgs(well, channelID));
    }

    /// <summary>
    /// Highlights at most the plot whose ID matches and resets every other plot to the panel's own
    /// background, so earlier selections are cleared.
    /// </summary>
    protected void SelectPlot(int id)
    {
      foreach (PSTHPlot plot in psthPlots.Values)
      {
        if (plot.ID == id)
          plot.BackColor = colorSelectedPlot;
        else
          plot.BackColor = BackColor;
      }
    }

    /// <summary>
    /// Channels without a plot are ignored; `UnmarkAllPlots` restores the black 1-pixel border.
    /// </summary>
    protected void MarkPlot(int channelID)
    {
      if (psthPlots.ContainsKey(channelID))
        psthPlots[channelID].SetChannelBorder(Colors.ControlIconBlue, 5);
    }

    protected void UnmarkAllPlots()
    {
      foreach (PSTHPlot plot in psthPlots.Values)
        plot.SetChannelBorder(Color.Black, 1);
    }

    /// <summary>
    /// Applies the panel's colors and trace limit, fixes the y-axis so `SetYAxis` controls it, and
    /// takes bin width and trigger window from the well's analyzer settings. Example: pre 50000 and
    /// post 200000 give an x-axis of -50000 to 200000.
    /// </summary>
    protected void ConfigurePlot(PSTHPlot plot)
    {
      plot.Dock = DockStyle.Fill;
      plot.Settings.DisplayMode = PSTHPlotSettings.enDisplayMode.Triggered;
      plot.Settings.SelectedChannel = plot.ID;
      plot.Settings.YAxisAdjustMode = SettingsRasterTrace.enYAxisAdjustMode.YAxisFixed;
      plot.Settings.HistogramBorderColor = displaySettings.HistogramBorderColor;
      plot.Settings.HistogramFaceColor = displaySettings.HistogramFaceColor;
      plot.Settings.RasterColor = displaySettings.RasterColor;
      plot.Settings.ColorLineColor = displaySettings.ColorLineColor;
      plot.Settings.ValidLineColor = displaySettings.ValidLineColor;
      plot.Settings.MaxNumberOfTraces = displaySettings.MaxNumberOfTraces;

      var psthAnalyzerSettings =
        ((NeuroSettings) analyzerSettings.ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings.AlgorithmSettings[
          currentWell];
      plot.Settings.HistogramBinWidth = psthAnalyzerSettings.BinWidth;
      plot.Settings.PreTrigger = psthAnalyzerSettings.PreTriggerDuration;
      plot.Settings.PostTrigger = psthAnalyzerSettings.PostTriggerDuration;
      plot.SetXAxis(-psthAnalyzerSettings.PreTriggerDuration, psthAnalyzerSettings.PostTriggerDuration);
    }

    protected void ClearData()
    {
      foreach (PSTHPlot plot in psthPlots.Values) plot.Clear();
    }

    /// <summary>
    /// Always clears the plot; a null PSTH leaves it empty. Otherwise the binning and window are
    /// set before the histogram, one trace is started per trigger key before the spikes are added,
    /// and the x-axis is set last.
    /// </summary>
    protected void SetPSTH(PSTHPlot plot, PSTH fullPsth, List<long> spikeTimeStamps)
    {
      plot.Clear();
      if (fullPsth != null)
      {
        plot.Settings.HistogramBinWidth = fullPsth.BinWidth;
        plot.Settings.PreTrigger = fullPsth.PreTrigger;
        plot.Settings.PostTrigger = fullPsth.PostTrigger;
        plot.SetHistogram(fullPsth);
        plot.StartNewTraces(fullPsth.TriggerTimeStamps.Keys.ToList());
        plot.AddTimeStamps(spikeTimeStamps);
        plot.SetXAxis(-fullPsth.PreTrigger, fullPsth.PostTrigger);
      }
    }

    protected void SetTriggerCount(int total, int visible) {
      if (InvokeRequired) {
        BeginInvoke(new DelegateSetCount(SetTriggerCount), total, visible);
        return;
      }
      // Scroll range scales with the number of hidden triggers. Example: total 120 and visible 20
      // with SmallChange 10 give Maximum 1000.
      yAxisScrollBar.TrackBar.Maximum = (total - visible) * yAxisScrollBar.TrackBar.SmallChange;
      toolStripLabelTotal.Text = "Total: " + total + " Triggers";
    }
    #endregion

    // --------------------------------------------------------------------------
    //
    // event handling methods ...
    //
    // --------------------------------------------------------------------------
    #region event handler methods

    private void OnToolStripButtonSelectClick(object sender, EventArgs e) {
      EvtRepresentativeChannelSelection?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Does nothing without plots. `FilterIndex` is 1-based in the filter order built below: 1 CSV,
    /// 2 BMP, 3 JPG, 4 PNG.
    /// </summary>
    private void OnToolStripButtonExportClick(object sender, EventArgs e) {
      if (psthPlots.Count == 0) return;

      using (SaveFileDialog dialog = new SaveFileDialog()) {
        string formats = "Data (*.csv)|*.csv";
        formats += "|Image (*.bmp)|*.bmp";
        formats += "|Image (*.jpg)|*.jpg";
        formats += "|Image (*.png)|*.png";
        dialog.Filter = formats;

        if (dialog.ShowDialog(this) == DialogResult.OK && !string.IsNullOrEmpty(dialog.FileName)) {
          // A bitmap is built for every choice; for CSV it stays blank and is only disposed.
          using (Bitmap image = MakeSnapshot(dialog.FilterIndex)) {
            try {
              switch (dialog.FilterIndex) {
                case 1:
                  ExportToCsvFile(dialog.FileName);
                  break;
                case 2:
                  image.Save(dialog.FileName, ImageFormat.Bmp);
                  break;
                case 3:
                  image.Save(dialog.FileName, ImageFormat.Jpeg);
                  break;
                case 4:
                  image.Save(dialog.FileName, ImageFormat.Png);
                  break;
              }
            } catch (Exception) {
              // Any failure, including in the CSV writer, ends here with the same message.
              MessageBox.Show(
                "An error occurred while writing the file. Please make sure that the file is accessible and not already open.",
                "Error writing file");
            }
          }
        }
      }
    }

    private void ExportToCsvFile(string fileName) {
      using (StreamWriter writer = new StreamWriter(fileName, false, System.Text.Encoding.UTF8)) {
        // The well label is looked up from the first plot's channel id.
        writer.Write("Well " + analyzerSettings.Plate.GetWell(psthPlots.Keys.First()).Label + "\n");
        // Four bin columns, then four columns per plot, in the order `psthPlots` enumerates.
        string header = "Bin Index, Bin Start [µs], Bin End [µs], Bin Width [µs]";
        foreach (var plot in psthPlots) {
          header += ", ";
          string label = "El. " + analyzerSettings.Plate.GetElectrode(plot.Key).Label + " ";
          header += label + "Trace Count, ";
          header += label + "Total Spike Count, ";
          header += label + "Mean Spike Count, ";
          header += label + "Spikes Per Second";
        }

        header += "\n";
        writer.Write(header);

        if (psthPlots.Count > 0) {
          // The plot with the most bins supplies the row keys. Each plot's data is then indexed by
          // those keys, and a plot with fewer bins gets empty cells for the keys it lacks.
          var referenceBinInfo = psthPlots.Values.First().GetBinInfo();
          var data = new Dictionary<int, Dictionary<int, string>>();

          foreach (var plot in psthPlots.Values) {
            var info = plot.GetBinInfo();
            if (info.Count > referenceBinInfo.Count) referenceBinInfo = info;
            data[plot.ID] = plot.GetData();
          }

          foreach (var row in referenceBinInfo) {
            // `row.Value` holds the leading bin columns. Each plot's cell is appended in the same
            // order as the header, so column positions match.
            string line = row.Value;
            foreach (var otherPlot in data) {
              string cell;
              // For a missing bin, the leading ", " plus ", , , " yields four empty fields,
              // keeping later plots aligned.
              line += ", " + (otherPlot.Value.TryGetValue(row.Key, out cell) ? cell : ", , , ");
            }

            line += "\n";
            writer.Write(line);
          }
        }

        writer.Flush();
        writer.Close();
      }
    }

    /// <summary>
    /// Returns a grid-sized bitmap. For image formats it captures the grid, then paints each plot's
    /// histogram bitmap at the plot's location plus the histogram's offset inside the plot.
    /// </summary>
    private Bitmap MakeSnapshot(int filterIndex) {
      Bitmap bmp = new Bitmap(grid.Width, grid.Height);
      if (filterIndex > 1) {
        grid.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
        using (var graphics = Graphics.FromImage(bmp)) {
          foreach (PSTHPlot plot in psthPlots.Values) {
            using (var plotBmp = plot.GetHistogramBitmap()) {
              var location = plot.Location;
              location.X += plot.GetHistogramLocation().X;
              location.Y += plot.GetHistogramLocation().Y;
              graphics.DrawImage(plotBmp, new Rectangle(location.X, location.Y, plotBmp.Width, plotBmp.Height), new Rectangle(0, 0, plotBmp.Width, plotBmp.Height), GraphicsUnit.Pixel);
            }           
          }
        }
      }
      return bmp;
    }

    protected void EnableScrolling(bool enable) {
      if (InvokeRequired) {
        BeginInvoke(new DelegateEnableScrolling(EnableScrolling), enable);
        return;
      }
      // The separator, label, trackbar and range label are shown or hidden together.
      toolStripSeparatorScrollBar.Visible = enable;
      toolStripLabelScrollBar.Visible = enable;
      yAxisScrollBar.Visible = enable;
      toolStripLabelTriggerRange.Visible = enable;
      UpdateTriggerRangeInfo();
    }

    /// <summary>
    /// Uses the first plot only as the reference for all plots. The label stays empty unless that
    /// plot has more raster traces than it can show.
    /// </summary>
    private void UpdateTriggerRangeInfo() {
      if (psthPlots.Count == 0) {
        toolStripLabelTriggerRange.Text = "";
        return;
      }

      var plot = psthPlots.Values.First();
      if (!plot.HasMoreRasterTracesThanRepresentable()) {
        toolStripLabelTriggerRange.Text = "";
        return;
      }
      
      PSTHPlot.PSTHVisibleAxisRangeInfo info = plot.GetVisibleRangeInfo();
      string startTime = Extensions.ToRoundedString(info.StartTime / 1.0E+06, 3);
      string endTime = Extensions.ToRoundedString(info.EndTime / 1.0E+06, 3);

      // Triggers are shown 1-based and times are divided by 1e6 for seconds. Example: StartTrigger
      // 0, EndTrigger 19 and StartTime 2500000 give "Trigger 1-20 (2.5 s …".
      toolStripLabelTriggerRange.Text = $"Trigger {info.StartTrigger + 1}-{info.EndTrigger + 1} ({startTime} s - {endTime} s)";

    }

    /// <summary>
    /// True as soon as any one plot overflows; scrolling is then offered for all plots.
    /// </summary>
    protected bool MoreTracesThanRepresentable()
    {
      foreach (var plot in psthPlots.Values) {
        if (plot.HasMoreRasterTracesThanRepresentable())
          return true;
      }

      return false;
    }

    private void OnYAxisScrollBarValueChanged(object sender, EventArgs e)
    {
      foreach (PSTHPlot plot in psthPlots.Values) {
        // Converts the trackbar value to a 0–1 fraction of its range. Example: value 250 of 0–1000
        // gives 0.25 on every plot.
        plot.Settings.YAxisScrollPosition = (double) yAxisScrollBar.Value/
                                         (double) (yAxisScrollBar.TrackBar.Maximum - yAxisScrollBar.TrackBar.Minimum);
      }

      UpdateTriggerRangeInfo();
    }

    private void OnSizeChanged(object sender, EventArgs e)
    {
      // Re-evaluated on each resize, because the visible trace count comes from the plots after
      // their size changes.
      EnableScrolling(MoreTracesThanRepresentable());

      if (psthPlots.Count > 0 && psthTriggerCount > 0)
      {
        SetTriggerCount(psthTriggerCount, psthPlots.Values.First().GetNumberOfVisibleTraces());
      }
    }

    private void OnToolStripNudYAxisMaxValueChanged(object sender, EventArgs e)
    {
      // Passes false so the up-down is not written back from its own change handler.
      SetYAxis((double) toolStripNudYAxisMax.Value, false);
    }

    /// <summary>
    /// Applies the maximum to every plot. When updating the toolstrip, it raises the up-down's
    /// Maximum first so the Value assignment stays within range.
    /// </summary>
    protected void SetYAxis(double maximum, bool updateToolStrip = true)
    {
      if (this.InvokeRequired) {
        BeginInvoke(new DelegateSetYAxis(this.SetYAxis), maximum, updateToolStrip);
        return;
      }
      foreach (var plot in psthPlots) {
        plot.Value.YAxisMaximum = maximum;
      }

      if (updateToolStrip) {
        decimal max = (decimal) maximum;
        if (max > toolStripNudYAxisMax.Maximum)
          toolStripNudYAxisMax.Maximum = max;
        toolStripNudYAxisMax.Value = max;
      }
    }

    private void OnToolStripButtonAutoScaleClick(object sender, EventArgs e)
    {
      // Largest histogram value across all plots, or 0 when there are none. `SetYAxis` also
      // updates the up-down, whose handler reapplies the same value.
      double max = psthPlots.Values.Select(x => x.GetHistogramMaxValue()).DefaultIfEmpty(0).Max();
      SetYAxis(max);
    }
    #endregion

    #region Component Designer generated code
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private ToolStrip toolStrip;
    /// <summary>
    /// Protected so derived classes can place plots in it; it starts as a 2×2 grid of 50% rows and
    /// columns.
    /// </summary>
    protected TableLayoutPanel grid;
    private ToolStripButton toolStripButtonSelect;
    private ToolStripButton toolStripButtonExport;
    /// <summary>
    /// Scrolls through trigger rows (its tooltip reads "Move the displayed trigger range"); it is
    /// hidden until `EnableScrolling` shows it.
    /// </summary>
    private ToolStripBranelorTrackbar yAxisScrollBar;
    private ToolStripSeparator toolStripSeparatorScrollBar;
    private ToolStripLabel toolStripLabelScrollBar;
    private ToolStripLabel toolStripLabelTriggerRange;
    private ToolStripLabel toolStripLabelTotal;
    private ToolStripButton toolStripButtonAutoScale;
    private ToolStripNumericUpDown toolStripNudYAxisMax;
    private ToolStripLabel toolStripLabel2;
    private ToolStripSeparator toolStripSeparator1;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      if (disposing)
      {
        // `UnSubscribe` runs only on explicit disposal, before the components and base are
        // released.
        UnSubscribe();
      }
      if( disposing && (components != null) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Builds the bottom toolstrip with a 0–10000 y-axis up-down starting at 1, with the scroll
    /// controls hidden. It wires each button, the up-down, the trackbar and `SizeChanged` to the
    /// handlers above.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PSTHDisplayPanelAnalyzer));
      this.toolStrip = new System.Windows.Forms.ToolStrip();
      this.toolStripButtonAutoScale = new System.Windows.Forms.ToolStripButton();
      this.toolStripNudYAxisMax = new Branelor.FormsTools.ToolStripNumericUpDown();
      this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripButtonSelect = new System.Windows.Forms.ToolStripButton();
      this.toolStripButtonExport = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparatorScrollBar = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripLabelScrollBar = new System.Windows.Forms.ToolStripLabel();
      this.yAxisScrollBar = new Branelor.FormsTools.ToolStripBranelorTrackbar();
      this.toolStripLabelTriggerRange = new System.Windows.Forms.ToolStripLabel();
      this.toolStripLabelTotal = new System.Windows.Forms.ToolStripLabel();
      this.grid = new System.Windows.Forms.TableLayoutPanel();
      this.toolStrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // toolStrip
      // 
      this.toolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonAutoScale,
            this.toolStripNudYAxisMax,
            this.toolStripLabel2,
            this.toolStripSeparator1,
            this.toolStripButtonSelect,
            this.toolStripButtonExport,
            this.toolStripSeparatorScrollBar,
            this.toolStripLabelScrollBar,
            this.yAxisScrollBar,
            this.toolStripLabelTriggerRange,
            this.toolStripLabelTotal});
      this.toolStrip.Location = new System.Drawing.Point(0, 384);
      this.toolStrip.Name = "toolStrip";
      this.toolStrip.Size = new System.Drawing.Size(647, 31);
      this.toolStrip.TabIndex = 2;
      this.toolStrip.Text = "toolStrip";
      // 
      // toolStripButtonAutoScale
      // 
      this.toolStripButtonAutoScale.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButtonAutoScale.Image = global::Branelor.Multiwell.GUI.Properties.Resources.ScaleHistogram;
      this.toolStripButtonAutoScale.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.toolStripButtonAutoScale.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonAutoScale.Name = "toolStripButtonAutoScale";
      this.toolStripButtonAutoScale.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
      this.toolStripButtonAutoScale.Size = new System.Drawing.Size(33, 28);
      this.toolStripButtonAutoScale.Text = "Auto-scale histogram";
      this.toolStripButtonAutoScale.Click += new System.EventHandler(this.OnToolStripButtonAutoScaleClick);
      // 
      // toolStripNudYAxisMax
      // 
      this.toolStripNudYAxisMax.DecimalPlaces = 0;
      this.toolStripNudYAxisMax.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.toolStripNudYAxisMax.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
      this.toolStripNudYAxisMax.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
      this.toolStripNudYAxisMax.Name = "toolStripNudYAxisMax";
      this.toolStripNudYAxisMax.Size = new System.Drawing.Size(53, 28);
      this.toolStripNudYAxisMax.Text = "1";
      this.toolStripNudYAxisMax.ToolTipText = "Set maximum spike rate in histogram";
      this.toolStripNudYAxisMax.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.toolStripNudYAxisMax.ValueChanged += new System.EventHandler(this.OnToolStripNudYAxisMaxValueChanged);
      // 
      // toolStripLabel2
      // 
      this.toolStripLabel2.Name = "toolStripLabel2";
      this.toolStripLabel2.Size = new System.Drawing.Size(62, 28);
      this.toolStripLabel2.Text = "Spikes/sec";
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
      // 
      // toolStripButtonSelect
      // 
      this.toolStripButtonSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButtonSelect.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSelect.Image")));
      this.toolStripButtonSelect.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.toolStripButtonSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonSelect.Name = "toolStripButtonSelect";
      this.toolStripButtonSelect.Size = new System.Drawing.Size(28, 28);
      this.toolStripButtonSelect.Text = "Select representative channel";
      this.toolStripButtonSelect.Click += new System.EventHandler(this.OnToolStripButtonSelectClick);
      // 
      // toolStripButtonExport
      // 
      this.toolStripButtonExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButtonExport.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonExport.Image")));
      this.toolStripButtonExport.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.toolStripButtonExport.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonExport.Name = "toolStripButtonExport";
      this.toolStripButtonExport.Size = new System.Drawing.Size(28, 28);
      this.toolStripButtonExport.Text = "Export";
      this.toolStripButtonExport.Click += new System.EventHandler(this.OnToolStripButtonExportClick);
      // 
      // toolStripSeparatorScrollBar
      // 
      this.toolStripSeparatorScrollBar.Name = "toolStripSeparatorScrollBar";
      this.toolStripSeparatorScrollBar.Size = new System.Drawing.Size(6, 31);
      this.toolStripSeparatorScrollBar.Visible = false;
      // 
      // toolStripLabelScrollBar
      // 
      this.toolStripLabelScrollBar.Name = "toolStripLabelScrollBar";
      this.toolStripLabelScrollBar.Size = new System.Drawing.Size(71, 28);
      this.toolStripLabelScrollBar.Text = "View Range:";
      this.toolStripLabelScrollBar.Visible = false;
      // 
      // yAxisScrollBar
      // 
      this.yAxisScrollBar.Name = "yAxisScrollBar";
      this.yAxisScrollBar.Size = new System.Drawing.Size(104, 28);
      this.yAxisScrollBar.Text = "toolStripBranelorTrackbar1";
      this.yAxisScrollBar.ToolTipText = "Move the displayed trigger range";
      this.yAxisScrollBar.Value = 10;
      this.yAxisScrollBar.Visible = false;
      this.yAxisScrollBar.ValueChanged += new System.EventHandler(this.OnYAxisScrollBarValueChanged);
      // 
      // toolStripLabelTriggerRange
      // 
      this.toolStripLabelTriggerRange.Name = "toolStripLabelTriggerRange";
      this.toolStripLabelTriggerRange.Size = new System.Drawing.Size(104, 28);
      this.toolStripLabelTriggerRange.Text = "Trigger Range Info";
      this.toolStripLabelTriggerRange.Visible = false;
      // 
      // toolStripLabelTotal
      // 
      this.toolStripLabelTotal.Name = "toolStripLabelTotal";
      this.toolStripLabelTotal.Size = new System.Drawing.Size(85, 28);
      this.toolStripLabelTotal.Text = "Total: 0 Trigger";
      // 
      // grid
      // 
      this.grid.ColumnCount = 2;
      this.grid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.grid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
      this.grid.Location = new System.Drawing.Point(0, 0);
      this.grid.Name = "grid";
      this.grid.RowCount = 2;
      this.grid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.grid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.grid.Size = new System.Drawing.Size(647, 384);
      this.grid.TabIndex = 3;
      // 
      // PSTHDisplayPanelAnalyzer
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.grid);
      this.Controls.Add(this.toolStrip);
      this.Name = "PSTHDisplayPanelAnalyzer";
      this.Size = new System.Drawing.Size(647, 415);
      this.SizeChanged += new System.EventHandler(this.OnSizeChanged);
      this.toolStrip.ResumeLayout(false);
      this.toolStrip.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
