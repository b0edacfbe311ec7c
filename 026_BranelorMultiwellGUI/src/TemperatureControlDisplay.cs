/*
 * A Windows Forms control that plots measured temperature and setpoint against time and sends
 * setpoint and enable requests back to its host. While the controller is enabled, a one-second
 * timer raises EvtRequestTemperature, and the host answers through AddMeasuredValue. That call
 * moves to the UI thread, stamps the point in microseconds since the timer started, and either
 * plots it or buffers it while the display is paused. Values arrive in Celsius and are converted
 * only for display. A unit switch rewrites the plotted values and the setpoint control in place,
 * while unitChangeInProgress keeps those writes from raising EvtTemperatureSetPoint.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Branelor.Multiwell.Settings.Displays;
using Math = System.Math;

namespace Branelor.Multiwell.GUI
{
  /// <summary>
  /// Shows the temperature and setpoint relative to time
  /// </summary>
  public partial class TemperatureControlDisplay : UserControl
  {
    /// <summary>
    /// Contains the temperature data with the corresponding timestamp
    /// </summary>
    private class DataPoint
    {
      /// <summary>
      /// Gets or sets the measured temperature
      /// </summary>
      public double Measured { get; set; }

      /// <summary>
      /// Gets or sets the temperature setpoint
      /// </summary>
      public double SetPoint { get; set; }

      /// <summary>
      /// Gets or sets the timestamp
      /// </summary>
      public long TimeStamp { get; set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="DataPoint"/> class
      /// </summary>
      public DataPoint(double measured, double setPoint, long timeStamp)
      {
        // UpdateTChart overwrites Measured and SetPoint with Fahrenheit values in place, so a
        // buffered point is converted with the unit that is current when it is replayed, not when
        // it arrived.
        this.Measured = measured;
        this.SetPoint = setPoint;
        this.TimeStamp = timeStamp;
      }
    }

    /// <summary>
    /// OnUpdateTimerTick adds exactly one to secondsSinceStart per tick, so the timestamps in
    /// AddMeasuredValue are only right while this stays 1.
    /// </summary>
    private const int updateInterval = 1; // seconds
    /// <summary>
    /// RemoveOldPoints trims each series to this many newest points; at one point per timer tick
    /// that is an hour.
    /// </summary>
    private const int displaySamples = 3600; //1 hour
    /// <summary>
    /// Converts microsecond timestamps to x-axis minutes, e.g. 90,000,000 µs gives 1.5 min;
    /// Settings.XAxisSpan is also scaled with it, so the code treats the span as microseconds.
    /// </summary>
    private const double µs2min = 1.0 / (60 * 1e6);
    private const double min2µs = 60 * 1e6;

    /// <summary>
    /// Held by ProcessDataPoint, the resume replay and the unit switches, so the buffer and the
    /// series are not changed halfway through one of them.
    /// </summary>
    private object paintLock = new object();
    private bool isConnected;
    /// <summary>
    /// True while a unit switch or settings reset rewrites the setpoint control, so the resulting
    /// ValueChanged events are not sent as new setpoints.
    /// </summary>
    private bool unitChangeInProgress;
    /// <summary>
    /// Its Elapsed handler runs on a thread-pool thread, so EvtRequestTemperature is raised off the
    /// UI thread.
    /// </summary>
    private System.Timers.Timer updateTimer = new System.Timers.Timer();
    /// <summary>
    /// The sentinels let the first plotted point set both bounds; Clear restores them, and
    /// ConvertTChart uses min &lt;= max to tell whether anything was plotted.
    /// </summary>
    private double minValue = Double.MaxValue;
    private double maxValue = Double.MinValue;
    /// <summary>
    /// Holds points that arrive while paused; they are replayed in arrival order on resume.
    /// </summary>
    private List<DataPoint> dataBuffer = new List<DataPoint>();
    /// <summary>
    /// DateTime ticks (100 ns) at the last timer tick or at timer start; AddMeasuredValue measures
    /// the fraction of a second from here.
    /// </summary>
    private long lastTick;
    private long secondsSinceStart;

    public bool IsConnected
    {
      get
      {
        return this.isConnected;
      }
      set
      {
        // Setting true only stores the flag; setting false also disables the controller, stops
        // polling and greys out the controls.
        this.isConnected = value;
        if (!this.isConnected)
        {
          ControllerIsEnabled = false;
          StopUpdateTimer();
          EnableControls(this.ControllerIsEnabled);
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the display is paused
    /// </summary>
    public bool DisplayIsPaused { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the controller is enabled
    /// </summary>
    public bool ControllerIsEnabled { get; private set; }

    /// <summary>
    /// Gets the settings for the temperature control
    /// </summary>
    public TemperatureControlDisplaySettings Settings { get; }

    /// <summary>
    /// Occurs when the setpoint is changed
    /// </summary>
    public event EventHandler<TemperatureSetPointEventArgs> EvtTemperatureSetPoint;

    /// <summary>
    /// Occurs when the data is requested
    /// </summary>
    public event EventHandler<EventArgs> EvtRequestTemperature;

    /// <summary>
    /// Occurs when the controller shall be enabled or disabled
    /// </summary>
    public event EventHandler<EnableEventArgs> EvtEnableChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="TemperatureControlDisplay"/> class
    /// </summary>
    public TemperatureControlDisplay()
    {
      InitializeComponent();

      Name = "TemperatureControlDisplay";
      // Starts enabled so the controls are usable until HandleControllerStateChanged reports the
      // real state.
      ControllerIsEnabled = true;

      Settings = new TemperatureControlDisplaySettings();
      Settings.EvtTemperatureUnit += OnTemperatureUnitChanged;
      Settings.EvtReset += OnSettingsReset;
      Settings.EvtXAxisSpan += OnXAxisSpanChanged;

      // The SelectedIndexChanged raised here only writes Settings.TemperatureUnit if the setting
      // is not already Celsius.
      toolStripComboBoxUnit.SelectedIndex = toolStripComboBoxUnit.FindStringExact("°C");

      this.updateTimer.Elapsed += this.OnUpdateTimerTick;

      this.measuredSeries.Clear();
      this.setPointSeries.Clear();

      Branelor.Multiwell.GUI.Utils.TeeChartStyler.ConvertToClassicStyle(tChart);
      // The x axis starts as a fixed 0 to 1 minute window, and both axes hide their labels until
      // UpdateTChart plots the first point.
      this.tChart.Axes.Bottom.Automatic = false;
      this.tChart.Axes.Bottom.Minimum = 0;
      this.tChart.Axes.Bottom.Maximum = 1;
      this.tChart.Axes.Left.Automatic = false;
      this.tChart.Axes.Left.MaximumOffset = 5;
      this.tChart.Axes.Left.MinimumOffset = 5;
      this.tChart.Axes.Bottom.Labels.Visible = false;
      this.tChart.Axes.Left.Labels.Visible = false;
      this.tChart.Graphics3D.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
      this.tChart.Invalidate();

      DisplayIsPaused = false;

      // Overrides the designer values so the setpoint moves in 0.1 steps within 0 to 100 and
      // starts at 37. No handler can be attached to EvtTemperatureSetPoint inside the constructor,
      // so nothing is sent yet.
      this.toolStripNudSetPoint.NumericUpDownControl.DecimalPlaces = 1;
      this.toolStripNudSetPoint.NumericUpDownControl.Increment = new decimal(0.1);
      this.toolStripNudSetPoint.NumericUpDownControl.Minimum = 0;
      this.toolStripNudSetPoint.NumericUpDownControl.Maximum = 100;
      this.toolStripNudSetPoint.NumericUpDownControl.Value = 37;

      // The range is in minutes; OnToolStripNudRange_ValueChanged turns it into seconds for
      // Settings.XAxisSpan.
      this.toolStripNudRange.NumericUpDownControl.Minimum = 1;
      this.toolStripNudRange.NumericUpDownControl.Maximum = 60;

      EnableControls(ControllerIsEnabled);
    }

    /// <summary>
    /// Adds temperature data
    /// </summary>
    /// <param name="temperatureMeasured">The measured temperature value</param>
    /// <param name="temperatureSetPoint">The temperature setpoint</param>
    public void AddMeasuredValue(double temperatureMeasured, double temperatureSetPoint)
    {
      // Calls from other threads are re-queued on the UI thread and return at once, so the
      // timestamp is taken when the queued call runs.
      if (this.InvokeRequired)
      {
        BeginInvoke(new DelegateAddValue(AddMeasuredValue), temperatureMeasured, temperatureSetPoint);
        return;
      }

      // in µs
      long timeStamp = this.secondsSinceStart * 1000000 + (long)((DateTime.Now.Ticks - this.lastTick) / 10.0);

      DataPoint dataPoint = new DataPoint(temperatureMeasured, temperatureSetPoint, timeStamp);

      ProcessDataPoint(dataPoint);
      RemoveOldPoints();
    }

    /// <summary>
    /// Process the data point, decides if the data point is added to the buffer or plotted directly
    /// </summary>
    /// <param name="dataPoint">The data point</param>
    private void ProcessDataPoint(DataPoint dataPoint)
    {
      lock (this.paintLock)
      {
        // While paused the point goes to the buffer unconverted; otherwise it is plotted now.
        if (DisplayIsPaused)
        {
          this.dataBuffer.Add(dataPoint);
        }
        else
        {
          UpdateTChart(dataPoint);
        }
      }
    }

    /// <summary>
    /// Updates the data shown in the TChart
    /// </summary>
    /// <param name="dataPoint">The data point added to the TChart</param>
    private void UpdateTChart(DataPoint dataPoint)
    {
      // Incoming values are Celsius; they are converted only when Fahrenheit is selected.
      if (Settings.TemperatureUnit == TemperatureControlDisplaySettings.enTemperatureUnit.Fahrenheit)
      {
        dataPoint.Measured = CelsiusToFahrenheit(dataPoint.Measured);
        dataPoint.SetPoint = CelsiusToFahrenheit(dataPoint.SetPoint);
      }

      this.measuredSeries.Add(dataPoint.TimeStamp * µs2min, dataPoint.Measured);
      this.setPointSeries.Add(dataPoint.TimeStamp * µs2min, dataPoint.SetPoint);


      // Labels were hidden at construction and appear once real data exists.
      if (!this.tChart.Axes.Bottom.Labels.Visible)
      {
        this.tChart.Axes.Bottom.Labels.Visible = true;
      }

      if (!this.tChart.Axes.Left.Labels.Visible)
      {
        this.tChart.Axes.Left.Labels.Visible = true;
      }

      // find min and max
      minValue = dataPoint.Measured < minValue ? dataPoint.Measured : minValue;
      minValue = dataPoint.SetPoint < minValue ? dataPoint.SetPoint : minValue;
      maxValue = dataPoint.Measured > maxValue ? dataPoint.Measured : maxValue;
      maxValue = dataPoint.SetPoint > maxValue ? dataPoint.SetPoint : maxValue;

      // check if minimum offset is reached
      if (maxValue - minValue < Settings.MinYRange)
      {
        double missingBelow = (Settings.MinYRange - (maxValue - minValue)) / (double)2;
        double missingAbove = (Settings.MinYRange - (maxValue - minValue)) / (double)2;
        minValue = minValue - missingBelow;
        maxValue = maxValue + missingAbove;
      }

      // set ranges and update chart
      this.tChart.Axes.Left.Automatic = false;
      this.tChart.Axes.Left.SetMinMax(minValue, maxValue);
      // Scrolls only when the point lies past the axis maximum and the window is already at least
      // one span wide. Example: span 10 min after Clear, a point at 10.02 min gives the window
      // 0.02 to 10.02.
      if (dataPoint.TimeStamp * µs2min > tChart.Axes.Bottom.Maximum && tChart.Axes.Bottom.Maximum >= (Settings.XAxisSpan * µs2min))
      {
        tChart.Axes.Bottom.Maximum = dataPoint.TimeStamp * µs2min;
        tChart.Axes.Bottom.Minimum = tChart.Axes.Bottom.Maximum - (Settings.XAxisSpan * µs2min);
      }
      this.tChart.Axes.Bottom.Increment = ComputeXAxesIncrement();
      // Keeps the y label step at 0.1 or more.
      this.tChart.Axes.Left.Increment = Math.Max(this.tChart.Axes.Left.Increment, 0.1);
      this.tChart.Invalidate();
    }

    /// <summary>
    /// Removes all the saved data except the last hour
    /// </summary>
    private void RemoveOldPoints()
    {
      if (this.measuredSeries.Count > displaySamples)
      {
        // Deletes the oldest points from the front, e.g. 3601 points lose one.
        this.measuredSeries.Delete(0, this.measuredSeries.Count - displaySamples);
      }

      if (this.setPointSeries.Count > displaySamples)
      {
        this.setPointSeries.Delete(0, this.setPointSeries.Count - displaySamples);
      }
    }

    /// <summary>
    /// Sets the number in the setpoint number up down control
    /// </summary>
    /// <param name="temperature">The temperature setpoint</param>
    public void SetSetPoint(double temperature)
    {
      if (this.InvokeRequired)
      {
        BeginInvoke(new DelegateSetSetPoint(SetSetPoint), temperature);
        return;
      }

      // The control's limits are in the display unit, so the Celsius value is converted before the
      // range check, e.g. 37 becomes 98.6 in a 32 to 212 range. Values outside the range are
      // dropped without notice.
      if (Settings.TemperatureUnit == TemperatureControlDisplaySettings.enTemperatureUnit.Fahrenheit)
      {
        temperature = CelsiusToFahrenheit(temperature);
      }

      decimal newValue = (decimal)temperature;
      if (newValue >= this.toolStripNudSetPoint.NumericUpDownControl.Minimum && 
          newValue <= this.toolStripNudSetPoint.NumericUpDownControl.Maximum)
      {
        this.toolStripNudSetPoint.NumericUpDownControl.Value = (decimal)temperature;
      }
    }

    /// <summary>
    /// Clears the data shown in the chart
    /// </summary>
    public void Clear()
    {
      if (this.InvokeRequired)
      {
        BeginInvoke(new DelegateClear(Clear));
        return;
      }

      // Restores the empty state: no data or buffer, an x window of 0 to one span, and sentinel
      // bounds so the next point defines the y range. Label visibility and timestamps are left as
      // they are.
      this.measuredSeries.Clear();
      this.setPointSeries.Clear();
      this.dataBuffer.Clear();
      this.tChart.Axes.Bottom.Minimum = 0;
      this.tChart.Axes.Bottom.Maximum = this.Settings.XAxisSpan * µs2min; 
      this.minValue = Double.MaxValue;
      this.maxValue = Double.MinValue;
    }

    /// <summary>
    /// Handles SelectedIndexChanged event of the toolStrip1 combo box
    /// </summary>
    private void OnToolStripComboBoxUnitSelectedIndexChanged(object sender, EventArgs e)
    {
      // Writes the setting only when it differs from the selection, so a selection that already
      // matches, such as the one OnSettingsReset makes, does not write it again.
      if ((toolStripComboBoxUnit.Text == "°C") && (Settings.TemperatureUnit == TemperatureControlDisplaySettings.enTemperatureUnit.Fahrenheit))
      {
        Settings.TemperatureUnit = TemperatureControlDisplaySettings.enTemperatureUnit.Celsius;
      }
      else if ((toolStripComboBoxUnit.Text == "°F") && (Settings.TemperatureUnit == TemperatureControlDisplaySettings.enTemperatureUnit.Celsius))
      {
        Settings.TemperatureUnit = TemperatureControlDisplaySettings.enTemperatureUnit.Fahrenheit;
      }
    }

    /// <summary>
    /// Handles the value changed event of the toolStrip1 number up down control, used to enter the setpoint
    /// </summary>
    private void OnToolStripNudSetPointValueChanged(object sender, EventArgs e)
    {
      // do not send new value if unit conversion is in progress
      if (unitChangeInProgress)
      {
        return;
      }

      EventHandler<TemperatureSetPointEventArgs> handler = EvtTemperatureSetPoint;
      if (handler != null)
      {
        TemperatureSetPointEventArgs arg = new TemperatureSetPointEventArgs();

        // The control shows the display unit, but the event carries Celsius, e.g. 98.6 °F is sent
        // as 37.
        double setPoint = (double)toolStripNudSetPoint.Value;
        if (Settings.TemperatureUnit == TemperatureControlDisplaySettings.enTemperatureUnit.Celsius)
        {
          arg.SetPoint = setPoint;
        }
        else if (Settings.TemperatureUnit == TemperatureControlDisplaySettings.enTemperatureUnit.Fahrenheit)
        {
          arg.SetPoint = FahrenheitToCelsius(setPoint);
        }

        handler(this, arg);
      }
    }

    /// <summary>
    /// Handles the click event of the toolStripButtonStartStop, which is used to pause and resume the output of temperatures
    /// </summary>
    private void OnToolStripButtonStartStopClick(object sender, EventArgs e)
    {
      // On resume the buffered points are plotted in order under the lock and the buffer is
      // emptied. The replay does not trim the series; the next AddMeasuredValue does.
      DisplayIsPaused = !DisplayIsPaused;

      toolStripButtonStartStop.Image = DisplayIsPaused ? Properties.Resources.Start : Properties.Resources.Stop;
      toolStripButtonStartStop.Text = DisplayIsPaused ? "Start" : "Stop"; 

      if (!DisplayIsPaused)
      {
        lock (this.paintLock)
        {
          // update chart
          foreach (DataPoint dataPoint in this.dataBuffer)
          {
            UpdateTChart(dataPoint);
          }

          this.dataBuffer.Clear();
        }
      }
    }

    private void OnTemperatureUnitChanged(object sender, TemperatureControlDisplaySettings.ResetEventArgs e)
    {
      if (this.InvokeRequired)
      {
        BeginInvoke(new DelegateSettingsReset(OnTemperatureUnitChanged), sender, e);
        return;
      }

      // The switch methods run synchronously here because this is already the UI thread, so the
      // flag covers every setpoint write they make.
      unitChangeInProgress = true;

      if (Settings.TemperatureUnit == TemperatureControlDisplaySettings.enTemperatureUnit.Celsius)
      {
        SwitchToCelsius();
      }
      else if (Settings.TemperatureUnit == TemperatureControlDisplaySettings.enTemperatureUnit.Fahrenheit)
      {
        SwitchToFahrenheit();
      }

      unitChangeInProgress = false;
    }

    private void OnSettingsReset(object sender, TemperatureControlDisplaySettings.ResetEventArgs e)
    {
      if (this.InvokeRequired)
      {
        BeginInvoke(new DelegateSettingsReset(OnSettingsReset), sender, e);
        return;
      }

      unitChangeInProgress = true;

      // select unit
      if (Settings.TemperatureUnit == TemperatureControlDisplaySettings.enTemperatureUnit.Celsius && toolStripComboBoxUnit.Text != "°C")
      {
        toolStripComboBoxUnit.SelectedIndex = toolStripComboBoxUnit.FindStringExact("°C");
        SwitchToCelsius();
      }
      else if (Settings.TemperatureUnit == TemperatureControlDisplaySettings.enTemperatureUnit.Fahrenheit && toolStripComboBoxUnit.Text != "°F")
      {
        toolStripComboBoxUnit.SelectedIndex = toolStripComboBoxUnit.FindStringExact("°F");
        SwitchToFahrenheit();
      }

      unitChangeInProgress = false;
    }

    private void OnTChartSizeChanged(object sender, EventArgs e)
    {
      // The x increment depends on the control width, so it is recomputed when the chart is
      // resized.
      this.tChart.Axes.Bottom.Increment = ComputeXAxesIncrement();
      this.tChart.Axes.Left.Increment = Math.Max(this.tChart.Axes.Left.Increment, 0.1);
    }

    private void OnToolStripButtonEnabledClick(object sender, EventArgs e)
    {
      // Indicate the mouse click action before sending event.
      toolStripButtonEnabled.ForeColor = Utils.Colors.ControlIconBlue;
      // Only asks for the opposite state; ControllerIsEnabled and the button text change when the
      // host answers through HandleControllerStateChanged.
      EvtEnableChanged?.Invoke(this, new EnableEventArgs( !ControllerIsEnabled));
    }

    private void OnToolStripButtonEnabledMouseEnter(object sender, EventArgs e)
    {
      // ActiveControl is ToolStrip, Numeric up down control or Combobox control
      // Border not drawn if combobox clicked
      if (this.ActiveControl != toolStripComboBoxUnit.Control 
        && this.ActiveControl != toolStripNudRange.Control 
        && this.ActiveControl != toolStripNudSetPoint.Control)
      {
        toolStripButtonEnabled.ForeColor = Utils.Colors.ControlIconBlue;
      }
    }

    private void OnToolStripButtonEnabledMouseLeave(object sender, EventArgs e)
    {
      toolStripButtonEnabled.ForeColor = System.Drawing.Color.White;
    }

    /// <summary>
    /// setPoint is in Celsius. It is written to the control without a range check, so it must fit
    /// the control's limits, or NumericUpDown throws ArgumentOutOfRangeException.
    /// </summary>
    public void HandleControllerStateChanged(bool connected, bool enabled, double setPoint)
    {
      // Form could be closed while an event is triggered and sent.
      if (IsDisposed)
      {
        return;
      }

      // Ensure calls from different threads are re-routed
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateStateChange(HandleControllerStateChanged), connected, enabled, setPoint);
        return;
      }

      // A negative setpoint counts as disabled, like a disconnected or disabled controller.
      if (connected && enabled && setPoint >= 0)
      {
        ControllerIsEnabled = true;
        toolStripButtonEnabled.Text = "Disable";

        if (Settings.TemperatureUnit == TemperatureControlDisplaySettings.enTemperatureUnit.Celsius)
        {
          toolStripNudSetPoint.NumericUpDownControl.Value = (decimal)setPoint;
        }
        else
        {
          toolStripNudSetPoint.NumericUpDownControl.Value = (decimal)CelsiusToFahrenheit(setPoint);
        }
        
        // Clearing before starting the timer resets the x window to 0 while the timer resets the
        // time base to 0, so new points start at the left edge.
        Clear();
        StartUpdateTimer();
      }
      else
      {
        ControllerIsEnabled = false;
        toolStripButtonEnabled.Text = "Enable";
        StopUpdateTimer();
      }

      EnableControls(ControllerIsEnabled);
    }

    /// <summary>
    /// The enable button is never disabled here, so the user can still send an enable request.
    /// </summary>
    private void EnableControls(bool enabled)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateEnableControls(EnableControls), enabled);
        return;
      }

      tChart.Enabled = enabled;
      toolStripButtonStartStop.Enabled = enabled;
      toolStripComboBoxUnit.Enabled = enabled;
      toolStripNudSetPoint.Enabled = enabled;
      toolStripNudRange.Enabled = enabled;
      toolStripButtonEnabled.Text = enabled ? "Disable" : "Enable";
    }

    /// <summary>
    /// Typed delegates for the BeginInvoke calls that move work to the UI thread;
    /// ConversionDelegate carries the unit converters.
    /// </summary>
    private delegate void DelegateAddValue(double temperatureMeasured, double temperatureSetPoint);
    private delegate void DelegateSetSetPoint(double temp);
    private delegate void DelegateUnitSwitch();
    private delegate void DelegateSettingsReset(object sender, TemperatureControlDisplaySettings.ResetEventArgs e);
    private delegate double ConversionDelegate(double value);
    private delegate void DelegateClear();
    private delegate void DelegateStateChange(bool connected, bool enabled, double setPoint);
    private delegate void DelegateEnableControls(bool enabled);

    public class TemperatureSetPointEventArgs : EventArgs
    {
      // setpoint in °C
      public double SetPoint { get; set; }
    }

    public class EnableEventArgs : EventArgs
    {
      /// <summary>
      /// The requested controller state, the opposite of ControllerIsEnabled when the button was
      /// clicked.
      /// </summary>
      public bool Enabled { get; }
      public EnableEventArgs(bool enabled)
      {
        Enabled = enabled;
      }
    }

    private void OnToolStripNudRange_ValueChanged(object sender, EventArgs e)
    {
      // Minutes become a seconds string for Tools.Convert.Time, e.g. 5 becomes "300 s".
      Settings.XAxisSpan = Tools.Convert.Time(((this.toolStripNudRange.Value * 60).ToString() + " s"));
    }

    private void OnXAxisSpanChanged(object sender, TemperatureControlDisplaySettings.ResetEventArgs e)
    {
      // Works in µs, the unit the code uses for Settings.XAxisSpan.
      long newMax, newMin; // in µs
      newMax = (long)(measuredSeries.XValues.Maximum * min2µs);
      newMin = (long)(measuredSeries.XValues.Minimum * min2µs);

      // Adjust min and max range of chart
      if (tChart.Axes.Bottom.Minimum * min2µs + Settings.XAxisSpan < newMax)
      {
        tChart.Axes.Bottom.Minimum = ((newMax - Settings.XAxisSpan) / min2µs);
      }

      if (tChart.Axes.Bottom.Minimum * min2µs < newMin)
      {
        tChart.Axes.Bottom.Minimum = (newMin / min2µs);
      }

      tChart.Axes.Bottom.Maximum = tChart.Axes.Bottom.Minimum + (Settings.XAxisSpan / min2µs);
    }

    /// <summary>
    /// Computes a rounded increment (1, 2 or 5 times a power of ten) for the x axis labels
    /// </summary>
    private double ComputeXAxesIncrement()
    {
      // Aims for one label per 160 px of control width and rounds down to 1, 2 or 5 times a power
      // of ten, so the step never exceeds the raw value. Example: 10 min over 400 px gives 4, so
      // the step is 2; 0.37 gives a scale of 10, so the step is 0.2.
      double rawIncrement = (this.tChart.Axes.Bottom.Maximum - this.tChart.Axes.Bottom.Minimum) / (this.Width / 160.0);
      double scale = Math.Pow(10, -Math.Floor(Math.Log10(rawIncrement)));
      double step = 1;
      if (rawIncrement * scale > 5)
      {
        step = 5;
      }
      else if (rawIncrement * scale > 2)
      {
        step = 2;
      }

      return step / scale;
    }

    private void SwitchToCelsius()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateUnitSwitch(SwitchToCelsius));
        return;
      }

      // The lock keeps a point from being plotted halfway through the conversion. Buffered points
      // stay in Celsius and are converted on replay.
      lock (paintLock)
      {
        this.tChart.Axes.Left.Title.Text = "Temperature [°C]";

        ConvertTChart(FahrenheitToCelsius);
        ConvertNumericUpDown(FahrenheitToCelsius);
      }
    }

    private void SwitchToFahrenheit()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateUnitSwitch(SwitchToFahrenheit));
        return;
      }

      lock (paintLock)
      {
        this.tChart.Axes.Left.Title.Text = "Temperature [°F]";

        ConvertTChart(CelsiusToFahrenheit);
        ConvertNumericUpDown(CelsiusToFahrenheit);
      }
    }

    private void ConvertTChart(ConversionDelegate converter)
    {
      // Rewrites every stored y value in place, and the same in both series.
      for (int i = 0; i < setPointSeries.YValues.Count; i++)
      {
        setPointSeries.YValues[i] = converter(setPointSeries.YValues[i]);
      }

      for (int i = 0; i < measuredSeries.YValues.Count; i++)
      {
        measuredSeries.YValues[i] = converter(measuredSeries.YValues[i]);
      }

      // Skips the sentinel bounds when nothing has been plotted. Both converters are increasing,
      // so min stays below max, e.g. 36 to 38 °C becomes 96.8 to 100.4 °F.
      if (minValue <= maxValue)
      {
        minValue = converter(minValue);
        maxValue = converter(maxValue);

        tChart.Axes.Left.Automatic = false;
        tChart.Axes.Left.SetMinMax(minValue, maxValue);
      }

      tChart.Invalidate();
    }

    private void ConvertNumericUpDown(ConversionDelegate converter)
    {
      // All three values are computed from the old limits before any limit changes. Each Value
      // write can raise ValueChanged, which is why callers set unitChangeInProgress.
      decimal value = (decimal)converter((double)toolStripNudSetPoint.Value);
      decimal min = (decimal)converter((double)this.toolStripNudSetPoint.NumericUpDownControl.Minimum);
      decimal max = (decimal)converter((double)this.toolStripNudSetPoint.NumericUpDownControl.Maximum);

      // Trace for Celsius to Fahrenheit from 0 to 100 at 37: Value becomes 100, Maximum becomes
      // 212, Minimum becomes 32, then Value becomes 98.6. For Fahrenheit to Celsius from 32 to 212
      // at 98.6, Value becomes 100, then the limits become 0 to 100 and Value becomes 37.
      toolStripNudSetPoint.NumericUpDownControl.Value = Math.Min(max, toolStripNudSetPoint.NumericUpDownControl.Maximum);
      toolStripNudSetPoint.NumericUpDownControl.Maximum = max;
      toolStripNudSetPoint.NumericUpDownControl.Minimum = min;
      toolStripNudSetPoint.NumericUpDownControl.Value = value;
    }

    private double FahrenheitToCelsius(double fahrenheit)
    {
      // The double cast keeps 5/9 from being integer division, which would give 0; 98.6 gives 37.
      return (fahrenheit - 32) * (5 / (double)9);
    }

    private double CelsiusToFahrenheit(double celsius)
    {
      return celsius * (9 / (double)5) + 32;
    }

    private void StartUpdateTimer()
    {
      // The interval is in milliseconds. The counters are reset so timestamps restart at 0,
      // matching the window set by Clear.
      updateTimer.Interval = updateInterval * 1000;
      updateTimer.Start();
      this.secondsSinceStart = 0;
      this.lastTick = DateTime.Now.Ticks;
    }

    private void StopUpdateTimer()
    {
      updateTimer.Stop();
    }

    private void OnUpdateTimerTick(object state, System.Timers.ElapsedEventArgs elapsedEventArgs)
    {
      // Runs on a thread-pool thread. The host is expected to answer the request through
      // AddMeasuredValue, which stamps its point relative to this tick.
      this.lastTick = DateTime.Now.Ticks;
      this.secondsSinceStart = this.secondsSinceStart + 1;

      EvtRequestTemperature?.Invoke(this, new EventArgs());
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        components?.Dispose();
        // The timer is not in components, so it is disposed here separately.
        this.updateTimer?.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
