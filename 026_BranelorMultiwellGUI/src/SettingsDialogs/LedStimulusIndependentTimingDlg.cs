/*
 * Shows a chart preview of LED stimulus timing, with one line trace per LED over a time window the
 * user picks on a tool strip. Initialize stores the definition and stimulator, redraws both tool
 * strip icons and rebuilds one line series and one custom vertical axis per LED, keyed by LED ID.
 * It then reruns the same update steps that the tool strip events call. UpdateStimulusDisplay
 * walks each enabled LED through its start offset, pulses, pauses and burst gaps, and AddEntry
 * clips points at the window end, which ends the walk. Both dictionaries must hold the same keys,
 * because the overlay and display code look up split axes by line keys.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Branelor.FormsTools;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings.Stimulator;
using Branelor.TChart.FastLine;
using GalmeNex;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
  public class LedStimulusIndependentTimingDlg : UserControl
  {
    #region Enums

    /// <summary>
    /// Split stacks each LED trace on its own custom axis band; Overlay draws all traces against
    /// the shared left axis.
    /// </summary>
    private enum enOverlayMode
    {
      Split,
      Overlay
    }

    #endregion



    #region Private fields

    private enOverlayMode _overlayMode;
    private Bitmap _splitImage;
    private Bitmap _overlayImage;
    /// <summary>
    /// Window length in the base time unit, where 1 ms counts 1000. Multiplying by _durationFactor
    /// gives the window in the chosen unit, e.g. 5 s gives 5,000,000 × 1e-6 = 5.
    /// </summary>
    private long _duration;
    private double _durationFactor;
    private TChartWithMutex _tChartPreview;
    private Dictionary<int, Line> _previewLines;
    private Dictionary<int, Axis> _splitAxes;
    private InfoLedStimulator _stimulator;
    private LedStimulusDefinition _definition;

    #endregion



    #region Public properties

    /// <summary>
    /// Maps raw stimulus amplitudes to plotted values, both for the axis range and for pulse
    /// heights. The default divides by 1,000,000, so 2,500,000 is drawn as 2.5.
    /// </summary>
    public Func<double, double> AmplitudeConverter { get; set; }

    #endregion



    #region Construction

    /// <summary>
    /// The updates here run before Initialize, while the definition is null and the dictionaries
    /// are empty, so they only set up the axes and tool strip. Setting SelectedIndex to "s" last
    /// raises SelectedIndexChanged, and that computes the first real duration; before it, the unit
    /// text is empty and matches no case.
    /// </summary>
    public LedStimulusIndependentTimingDlg()
    {
      InitializeComponent();
      AmplitudeConverter = x => x / 1000000.0;

      _overlayMode = enOverlayMode.Split;
      InitializeTChart();
      UpdateOverlayMode();
      UpdateToolStrip();
      UpdateDuration();
      UpdateStimulusDisplay();

      toolStripComboBoxDurationUnit.SelectedIndex = 1;
    }

    private void InitializeTChart()
    {
      _tChartPreview = new TChartWithMutex();
      TeeChartStyler.ConvertToClassicStyle(_tChartPreview);
      _tChartPreview.Axes.Bottom.Automatic = true;
      _tChartPreview.Axes.Left.Automatic = false;
      _tChartPreview.Axes.Right.Automatic = false;
      _tChartPreview.Axes.Right.FixedLabelSize = false;
      _tChartPreview.Legend.Visible = false;
      _tChartPreview.Panel.Color = Color.White;
      _tChartPreview.Graphics3D.SmoothingMode = SmoothingMode.AntiAlias;
      _tChartPreview.Axes.Bottom.Title.Text = "Time [ms]";
      _tChartPreview.Axes.Left.Title.Text = "Intensity [mA]";
      _tChartPreview.Header.Text = "Stimulus Timing Preview";
      // BringToFront makes the chart the last control docked, so the fill takes only the space the
      // bottom-docked tool strip leaves.
      _tChartPreview.Dock = DockStyle.Fill;
      _tChartPreview.Panning.Allow = ScrollModes.Vertical;
      Controls.Add(_tChartPreview);
      _tChartPreview.BringToFront();

      _previewLines = new Dictionary<int, Line>();
      _splitAxes = new Dictionary<int, Axis>();
    }

    /// <summary>
    /// May be called again with a new stimulator: the icons, series and axes are all rebuilt from
    /// its LEDs.
    /// </summary>
    public void Initialize(LedStimulusDefinition definition, InfoLedStimulator stimulator)
    {
      _stimulator = stimulator;
      _definition = definition;

      CreateSplitImage();
      CreateOverlayImage();
      InitializeTChartLines();
      UpdateOverlayMode();
      UpdateToolStrip();
      UpdateDuration();
      UpdateStimulusDisplay();
    }

    /// <summary>
    /// Old series and axes are removed first, so repeated calls do not stack duplicates. A
    /// duplicate LED ID would make Dictionary.Add throw.
    /// </summary>
    private void InitializeTChartLines()
    {
      foreach (Line line in _previewLines.Values)
      {
        _tChartPreview.Series.Remove(line);
      }
      _previewLines.Clear();

      foreach (Axis splitAxis in _splitAxes.Values)
      {
        _tChartPreview.Axes.Custom.Remove(splitAxis);
      }
      _splitAxes.Clear();

      foreach (InfoLed led in _stimulator.Leds)
      {
        var line = new Line();
        line.LinePen.Width = 2;
        line.Color = LedColorCreator.GetLedColor(led);
        _previewLines.Add(led.ID, line);
        _tChartPreview.Series.Add(line);

        var splitAxis = new Axis();
        splitAxis.Horizontal = false;
        splitAxis.Automatic = false;
        splitAxis.Title.Text = led.Name + " [mA]";
        splitAxis.Title.Angle = 90;
        // Each axis takes a 30 percent band with 5 percent gaps: ID 0 spans 70 to 100, ID 1 spans
        // 35 to 65, and ID 2 spans 0 to 30.
        splitAxis.EndPosition = (100 - led.ID * 35);
        splitAxis.StartPosition = (100 - (30 + led.ID * 35));
        TeeChartStyler.ConvertToClassicStyle(_tChartPreview, splitAxis);
        _splitAxes.Add(led.ID, splitAxis);
        _tChartPreview.Axes.Custom.Add(splitAxis);
      }
    }

    #endregion



    #region Bitmaps

    private void CreateSplitImage()
    {
      _splitImage?.Dispose();
      _splitImage = new Bitmap(24, 24);
      using (Graphics g = Graphics.FromImage(_splitImage))
      {
        foreach (InfoLed led in _stimulator.Leds)
        {
          // Each LED gets its own row, 7 pixels apart, with a 5-pixel-high pulse shifted 6 pixels
          // right per ID. ID 0 sits on y 21 and peaks at 16; ID 2 sits on y 7 and peaks at 2.
          var y = (3 - led.ID) * 7;
          var y2 = (3 - led.ID) * 7 - 5;
          using (Pen pen = new Pen(LedColorCreator.GetLedColor(led), 2))
          {
            g.DrawLine(pen, 3, y, 3 + led.ID * 6, y);
            g.DrawLine(pen, 3 + led.ID * 6, y, 3 + led.ID * 6, y2);
            g.DrawLine(pen, 3 + led.ID * 6, y2, 3 + led.ID * 6 + 5, y2);
            g.DrawLine(pen, 3 + led.ID * 6 + 5, y2, 3 + led.ID * 6 + 5, y);
            g.DrawLine(pen, 3 + led.ID * 6 + 5, y, 24 - 3, y);
          }
        }
      }
    }

    private void CreateOverlayImage()
    {
      _overlayImage?.Dispose();
      _overlayImage = new Bitmap(24, 24);
      using (Graphics g = Graphics.FromImage(_overlayImage))
      {
        foreach (InfoLed led in _stimulator.Leds)
        {
          using (Pen pen = new Pen(LedColorCreator.GetLedColor(led), 2))
          {
            // All LEDs share the baseline at y 21 and peak at y 5, with 3-pixel-wide pulses
            // staggered 6 pixels per ID.
            g.DrawLine(pen, 3, 24 - 3, 3 + led.ID * 6, 24 - 3);
            g.DrawLine(pen, 3 + led.ID * 6, 24 - 3, 3 + led.ID * 6, 5);
            g.DrawLine(pen, 3 + led.ID * 6, 5, 3 + led.ID * 6 + 3, 5);
            g.DrawLine(pen, 3 + led.ID * 6 + 3, 5, 3 + led.ID * 6 + 3, 24 - 3);
            g.DrawLine(pen, 3 + led.ID * 6 + 3, 24 - 3, 24 - 3, 24 - 3);
          }
        }
      }
    }

    #endregion



    #region Event handlers

    private void OnToolStripButtonOverlayModeClick(object sender, EventArgs e)
    {
      _overlayMode = _overlayMode == enOverlayMode.Overlay ? enOverlayMode.Split : enOverlayMode.Overlay;
      UpdateOverlayMode();
      UpdateToolStrip();
      UpdateStimulusDisplay();
    }

    private void UpdateOverlayMode()
    {
      if (_overlayMode == enOverlayMode.Overlay)
      {
        foreach (Line line in _previewLines.Values)
        {
          line.VertAxis = VerticalAxis.Left;
        }

        foreach (Axis splitAxis in _splitAxes.Values)
        {
          splitAxis.Visible = false;
        }

        _tChartPreview.Panel.MarginLeft = 0;
        _tChartPreview.Axes.Left.Visible = true;
      }
      else
      {
        // Looks up the split axis by the line's key, which relies on both dictionaries having been
        // filled together.
        foreach (KeyValuePair<int, Line> preview in _previewLines)
        {
          preview.Value.CustomVertAxis = _splitAxes[preview.Key];
          _splitAxes[preview.Key].Visible = true;
        }

        _tChartPreview.Axes.Left.Visible = false;
        _tChartPreview.Panel.MarginLeft = 5.1;
      }
    }

    private void UpdateToolStrip()
    {
      if (_overlayImage != null && _splitImage != null)
      {
        // The button shows the icon of the mode a click switches to. Until Initialize creates the
        // bitmaps, the designer image stays.
        toolStripButtonOverlayMode.Image = _overlayMode == enOverlayMode.Overlay ? _splitImage : _overlayImage;
      }

      toolStripButtonOverlayMode.ToolTipText = _overlayMode == enOverlayMode.Overlay ? "Switch to individual color traces" : "Switch to overlaying traces";
    }

    private void OnToolStripNudDurationValueChanged(object sender, EventArgs e)
    {
      UpdateDuration();
      UpdateStimulusDisplay();
    }

    private void OnToolStripComboBoxDurationUnitSelectedIndexChanged(object sender, EventArgs e)
    {
      UpdateDuration();
      UpdateStimulusDisplay();
    }

    private void UpdateDuration()
    {
      // The designer limits the value to whole numbers from 1 to 1000.
      long durationInNewUnit = (long)toolStripNudDuration.Value;

      // Text that matches no case leaves the previous duration and factor unchanged.
      switch (toolStripComboBoxDurationUnit.Text)
      {
        case "ms":
          _duration = durationInNewUnit * 1000;
          _durationFactor = 1e-3;
          break;

        case "s":
          _duration = durationInNewUnit * 1000000;
          _durationFactor = 1e-6;
          break;

        case "min":
          _duration = durationInNewUnit * 60000000;
          _durationFactor = 1.0 / 60000000.0;
          break;
      }
      _tChartPreview.Axes.Bottom.Title.Text = "Time [" + toolStripComboBoxDurationUnit.Text + "]";
      _tChartPreview.Axes.Bottom.Automatic = true;
    }

    public void UpdateStimulusDisplay()
    {
      if (_definition == null)
      {
        return;
      }

      // All is true for an empty stimulus set, so no stimuli also hides every line. This guard
      // also keeps Max from running on an empty sequence.
      if (_definition.Stimuli.Values.All(x => !x.Enabled))
      {
        foreach (int key in _previewLines.Keys)
        {
          _previewLines[key].Visible = false;
        }

        return;
      }

      // Every axis gets the same range, with 10 percent room below zero and above the peak. A peak
      // of 2.0 gives -0.2 to 2.2, so traces stay comparable between modes.
      double maxCurrent = AmplitudeConverter(_definition.Stimuli.Values.Where(x => x.Enabled).Max(x => x.Amplitude));
      _tChartPreview.Axes.Left.Minimum = -maxCurrent / 10.0;
      _tChartPreview.Axes.Left.Maximum = maxCurrent + maxCurrent / 10.0;

      foreach (int key in _previewLines.Keys)
      {
        if (_definition.Stimuli.ContainsKey(key))
        {
          LedStimulusLedDefinition definition = _definition.Stimuli[key];
          _splitAxes[key].Minimum = -maxCurrent / 10.0;
          _splitAxes[key].Maximum = maxCurrent + maxCurrent / 10.0;
          Line line = _previewLines[key];
          line.Clear();

          if (!definition.Enabled)
          {
            line.Visible = false;
            continue;
          }

          line.Visible = true;
          double currentTime = 0.0;
          // Each trace starts at the origin, so a start offset shows as a flat lead-in.
          line.Add(0.0, 0.0);

          // A positive offset adds a baseline point where the offset ends, so the first rising
          // edge is vertical. If the offset reaches the window end, the trace stops there.
          currentTime += definition.StartOffsetDuration * _durationFactor;
          if (definition.StartOffsetDuration > 0 && AddEntry(currentTime, 0.0, line))
          {
            continue;
          }

          // Each pass draws a rise, a flat top, a fall and a gap; the loop condition adds the
          // baseline point at the gap's end. With a 5 ms window and pulse and pause of 1000 each,
          // the pulses run 0–1, 2–3 and 4–5, and the third is cut at 5.
          int currentBurstPulseNum = 0;
          do
          {
            if (AddEntry(currentTime, AmplitudeConverter((double)definition.Amplitude), line))
            {
              break;
            }

            currentTime += definition.Duration * _durationFactor;
            if (AddEntry(currentTime, AmplitudeConverter((double)definition.Amplitude), line))
            {
              break;
            }

            if (AddEntry(currentTime, 0.0, line))
            {
              break;
            }

            currentBurstPulseNum++;
            // After BurstPulseCount pulses, the inter-burst interval replaces the pause and the
            // count restarts. A count of 3 gives pause, pause, interval.
            if (definition.BurstStimulationOn && currentBurstPulseNum >= definition.BurstPulseCount)
            {
              currentTime += definition.InterBurstIntervalDuration * _durationFactor;
              currentBurstPulseNum = 0;
            }
            else
            {
              currentTime += definition.Pause * _durationFactor;
            }
          } while (!AddEntry(currentTime, 0.0, line));
        }
      }
    }

    /// <summary>
    /// Returns true once the point reaches the window end, after drawing it at the end with the
    /// given value; callers then stop adding points for that LED.
    /// </summary>
    private bool AddEntry(double currentTime, double dacValue, Line line)
    {
      double stimuliDuration = _duration * _durationFactor;
      if (currentTime >= stimuliDuration)
      {
        line.Add(stimuliDuration, dacValue);
        return true;
      }

      line.Add(currentTime, dacValue);
      return false;
    }

    #endregion



    #region Component designer

    private System.ComponentModel.IContainer components;

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // components holds the tool tip created in InitializeComponent.
        components?.Dispose();
        _tChartPreview?.Dispose();
      }
      base.Dispose(disposing);
      // The button images go only after the tool strip, which still lays out with them while it
      // is disposed.
      if (disposing)
      {
        _overlayImage?.Dispose();
        _splitImage?.Dispose();
      }
    }

    /// <summary>
    /// The unit list starts with no selection; the constructor picks "s" after this runs.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LedStimulusIndependentTimingDlg));
      this.toolStripLedTiming = new System.Windows.Forms.ToolStrip();
      this.toolStripButtonOverlayMode = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripNudDuration = new ToolStripNumericUpDown();
      this.toolStripComboBoxDurationUnit = new System.Windows.Forms.ToolStripComboBox();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.toolStripLedTiming.SuspendLayout();
      this.SuspendLayout();
      // 
      // toolStripLedTiming
      // 
      this.toolStripLedTiming.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.toolStripLedTiming.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonOverlayMode,
            this.toolStripSeparator1,
            this.toolStripNudDuration,
            this.toolStripComboBoxDurationUnit});
      this.toolStripLedTiming.Location = new System.Drawing.Point(0, 343);
      this.toolStripLedTiming.Name = "toolStripLedTiming";
      this.toolStripLedTiming.Size = new System.Drawing.Size(618, 25);
      this.toolStripLedTiming.TabIndex = 0;
      this.toolStripLedTiming.Text = "toolStripLedTiming";
      // 
      // toolStripButtonOverlayMode
      // 
      this.toolStripButtonOverlayMode.AutoToolTip = false;
      this.toolStripButtonOverlayMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButtonOverlayMode.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonOverlayMode.Image")));
      this.toolStripButtonOverlayMode.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.toolStripButtonOverlayMode.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonOverlayMode.Name = "toolStripButtonOverlayMode";
      this.toolStripButtonOverlayMode.Size = new System.Drawing.Size(23, 22);
      this.toolStripButtonOverlayMode.Click += new System.EventHandler(this.OnToolStripButtonOverlayModeClick);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
      // 
      // toolStripNudDuration
      // 
      this.toolStripNudDuration.AutoSize = false;
      this.toolStripNudDuration.DecimalPlaces = 0;
      this.toolStripNudDuration.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.toolStripNudDuration.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
      this.toolStripNudDuration.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.toolStripNudDuration.Name = "toolStripNudDuration";
      this.toolStripNudDuration.Size = new System.Drawing.Size(80, 22);
      this.toolStripNudDuration.Text = "5";
      this.toolStripNudDuration.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
      this.toolStripNudDuration.ValueChanged += new System.EventHandler(this.OnToolStripNudDurationValueChanged);
      // 
      // toolStripComboBoxDurationUnit
      // 
      this.toolStripComboBoxDurationUnit.AutoSize = false;
      this.toolStripComboBoxDurationUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.toolStripComboBoxDurationUnit.Items.AddRange(new object[] {
            "ms",
            "s",
            "min"});
      this.toolStripComboBoxDurationUnit.Name = "toolStripComboBoxDurationUnit";
      this.toolStripComboBoxDurationUnit.Size = new System.Drawing.Size(60, 23);
      this.toolStripComboBoxDurationUnit.SelectedIndexChanged += new System.EventHandler(this.OnToolStripComboBoxDurationUnitSelectedIndexChanged);
      // 
      // LedStimulusIndependentTimingDlg
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.toolStripLedTiming);
      this.Name = "LedStimulusIndependentTimingDlg";
      this.Size = new System.Drawing.Size(618, 368);
      this.toolStripLedTiming.ResumeLayout(false);
      this.toolStripLedTiming.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.ToolStrip toolStripLedTiming;
    private System.Windows.Forms.ToolStripButton toolStripButtonOverlayMode;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private ToolStripNumericUpDown toolStripNudDuration;
    private System.Windows.Forms.ToolStripComboBox toolStripComboBoxDurationUnit;
    private System.Windows.Forms.ToolTip toolTip;
    #endregion

  }
}
