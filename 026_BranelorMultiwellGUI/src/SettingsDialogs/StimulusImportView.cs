/*
 * Shows an imported stimulus pattern as a two-band step chart, with voltage or current on top and
 * sync/blanking below, and lets the user edit the pause between repeats. Initialize copies a
 * settings definition into the labels, the pause fields and two FastLine series. GetRepeatPause
 * reads the pause back in microseconds. The chart's draw handlers and Initialize share one mutex,
 * so the series are not painted while they are being refilled. The Import and Discard buttons only
 * raise events and leave the actual work to the subscriber.
 */
using System;
using System.Windows.Forms;
using scg = System.Collections.Generic;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings.Stimulator;
using System.Drawing;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;


namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class StimulusImportView : UserControl
    {
        public StimulusImportView()
        {
            InitializeComponent();

            // Index 1 is "s", so the pause shows in seconds until SetRepeatPause picks a unit.
            cbTimeUnit.SelectedIndex = 1;

            // Must follow InitializeComponent, since the chart is placed into panelStimulus, which
            // that call creates.
            InitializeTChart();
        }

        private void InitializeTChart()
        {
            tChart = new TChart.FastLine.TChartWithMutex();
            // BeforeDraw takes the shared mutex and AfterDraw releases it, so each paint holds it
            // from start to finish.
            tChart.BeforeDraw += OnBeforeDraw;
            tChart.AfterDraw += OnAfterDraw;
            // The same mutex is handed to the chart, so Initialize can lock it through
            // PaintRemoveMutex.
            tChart.PaintRemoveMutex = mutex;
            TeeChartStyler.ConvertToClassicStyle(tChart);
            tChart.AutoRepaint = true;
            tChart.Dock =  DockStyle.Fill;
            tChart.Chart.Header.Visible = false;
            tChart.Panel.Color = Color.White;
            tChart.Legend.Visible = false;

            tChart.Zoomed += OnZoomed;
            tChart.Zoom.Direction = Steema.TeeChart.ZoomDirections.Both;
            
            // Axis ranges are set by hand in Initialize and OnZoomed rather than fitted to the
            // data.
            tChart.Axes.Bottom.Automatic = false;
            tChart.Axes.Bottom.Title.Caption = "Time [s]";

            tChart.Axes.Left.Automatic = false;
            tChart.Axes.Left.Title.Caption = "Voltage [mV]";
            tChart.Axes.Left.StartPosition = 0; // unit [Percent] from top 
            tChart.Axes.Left.EndPosition = 45;  // unit [Percent] from top 

            stimulusAxis = tChart.Axes.Left;

            // sync/blanking axis
            syncAxis = new Axis(false, false, tChart.Chart);
            // The fixed range of -0.05 to 1.05 leaves a small margin around the 0 and 1 sync
            // levels.
            syncAxis.Automatic = false;
            syncAxis.Title.Caption = "Sync/Blanking";
            syncAxis.Title.Angle = 90;
            syncAxis.Minimum = -0.05;
            syncAxis.Maximum = 1.05;
            syncAxis.StartPosition = 55; // unit [Percent] from top 
            syncAxis.EndPosition = 100;  // unit [Percent] from top 

            tChart.Axes.Custom.Add(syncAxis);

            // The first styling pass ran before this custom axis existed, so the axis is styled on
            // its own.
            TeeChartStyler.ConvertToClassicStyle(tChart, syncAxis);

            // stimulus/voltage
            stimulus = new Steema.TeeChart.Styles.FastLine();
            stimulus.Color = Color.Red;
            stimulus.LinePen.Width = 2;
            stimulus.Title = "Stimulus";

            tChart.Series.Add(stimulus);

            // sync/bkanking
            sync = new Steema.TeeChart.Styles.FastLine();
            sync.Color = Colors.ControlIconBlue;
            sync.LinePen.Width = 2;
            sync.Title = "Sync/Blanking";
            // Plotting sync against syncAxis keeps its levels in their own band, independent of
            // the stimulus scale.
            sync.CustomVertAxis = syncAxis;

            tChart.Series.Add(sync);

            panelStimulus.Controls.Add(tChart);
        }

        private void OnZoomed(object sender, EventArgs e)
        {
            // Zooming rescales the axes; this restores the fixed sync range, so only the time and
            // stimulus axes follow the zoom.
            syncAxis.Minimum = -0.05;
            syncAxis.Maximum = 1.05;
        }
        private void OnAfterDraw(object sender, Graphics3D g)
        {
            mutex.ReleaseMutex();
        }
        private void OnBeforeDraw(object sender, Graphics3D g)
        {
            mutex.WaitOne();
        }

        private delegate void DelegateInitialize(StimulatorSettings settings);

        public void Initialize(StimulatorSettings settings)
        {
            // Settings may arrive from a non-UI thread; the call is marshalled to the UI thread
            // and blocks until it has finished.
            if (InvokeRequired)
            {
                Invoke(new DelegateInitialize(Initialize), new object[] { settings });
                return;
            }

            ImportedStimulusDefinition definition = settings.ImportedStimulusDefinition;

            // An invalid definition returns before any control is touched, leaving the previous
            // file name, pause and traces on screen.
            if (!definition.IsValid)
            {
                return;
            }

            labelFileName.Text = definition.FileName;

            // Holding the mutex stops a paint from running while the series are cleared and
            // refilled; it is released before Refresh, whose BeforeDraw takes it again.
            tChart.PaintRemoveMutex.WaitOne();

            SetOutputMode(definition.StimulationMode);
            SetRepeatPause(definition.RepeatPause);

            
            stimulus.Clear();
            sync.Clear();
            // Accumulates elapsed time already scaled to seconds; after both loops it holds the
            // end time of the last series filled, which then sizes the time axis.
            double microSec = 0;
            // The stimulus unit is µsec. Dividing this by 1E6 gives a time unit in [s]
            double pointsAreaDurationScaler = 1.0E-6;

            // Add the stimulus data
            if (definition.HasStimulusData)
            {
                stimulus.BeginUpdate();
                microSec = 0;
                double minStimulusValue = 0;
                double maxStimulusValue = 0;
                // The trace starts at (0,0) and each segment adds two points at the same level,
                // drawing steps: {(500 mV, 100 µs)} gives (0,0),(0,500),(0.0001,500).
                stimulus.Add(0, 0);
                foreach ((long milliVolt, long microSecond) in definition.Stimulus)
                {
                    // Amplitudes are stored times 1000 (see PerformPostImportChecks), so 500000
                    // plots as 500 on the axis captioned in mV or µA.
                    double volt = milliVolt / 1000.0;
                    stimulus.Add(microSec, volt);
                    stimulus.Add(microSec + microSecond * pointsAreaDurationScaler, volt);
                    microSec += microSecond * pointsAreaDurationScaler;
                    minStimulusValue = Math.Min(minStimulusValue, volt);
                    maxStimulusValue = Math.Max(maxStimulusValue, volt);
                }
                stimulus.EndUpdate();

                // 5% margin on each side: values from -1 to 1 give an axis from -1.1 to 1.1. The
                // range always includes the zero start point; a zero-width range uses a span of 1.
                double stimulusRange = maxStimulusValue - minStimulusValue;
                if (stimulusRange == 0) stimulusRange = 1;
                stimulusAxis.Minimum = minStimulusValue -0.05*stimulusRange;
                stimulusAxis.Maximum = maxStimulusValue + 0.05 * stimulusRange;
            }

            // Add the sync/blanking data
            if (definition.HasSync)
            {
                sync.BeginUpdate();
                microSec = 0;
                sync.Add(0, 0);
                // Each sync level is drawn as a step over its duration, in the same way as the
                // stimulus, against the 0 to 1 axis.
                foreach ((long active, long microSecond) in definition.Sync)
                {
                    sync.Add(microSec, active);
                    sync.Add(microSec + microSecond * pointsAreaDurationScaler, active);
                    microSec += microSecond * pointsAreaDurationScaler;
                }
                sync.EndUpdate();
            }

            // Leaves a 2% margin on each side, so a 0.5 s pattern shows from -0.01 to 0.51 s. When
            // sync data exists, its total is used; with no data, both limits are 0.
            tChart.Axes.Bottom.Minimum = -0.02 * microSec;
            tChart.Axes.Bottom.Maximum = +1.02 * microSec;
             
            // enable, possibly stacked, or disable axes and series depending on the settings
            stimulusAxis.Visible = definition.HasStimulusData;
            syncAxis.Visible = definition.HasSync;
            // With both traces, the chart is split into an upper band (0–45%) and a lower band
            // (55–100%); a lone trace takes the full height.
            if (stimulusAxis.Visible && syncAxis.Visible)
            {
                stimulusAxis.StartPosition = 0; // unit [Percent] from top 
                stimulusAxis.EndPosition = 45;  // unit [Percent] from top 
                syncAxis.StartPosition = 55; // unit [Percent] from top 
                syncAxis.EndPosition = 100;  // unit [Percent] from top 
            }
            else if (stimulusAxis.Visible)
            {
                stimulusAxis.StartPosition = 0; // unit [Percent] from top 
                stimulusAxis.EndPosition = 100;  // unit [Percent] from top 
            }
            else if (syncAxis.Visible)
            {
                syncAxis.StartPosition = 0; // unit [Percent] from top 
                syncAxis.EndPosition = 100;  // unit [Percent] from top 
            }


            tChart.PaintRemoveMutex.ReleaseMutex();
            tChart.Refresh();

            // The sync axis shows only the labels 0 and 1 instead of automatic ticks.
            syncAxis.Labels.Items.Clear();
            syncAxis.Labels.Items.Add(0);
            syncAxis.Labels.Items.Add(1);

        }

        /// <summary>
        /// Shows the mode name and retitles the stimulus axis; any mode other than Voltage is
        /// labelled as a current in µA.
        /// </summary>
        private void SetOutputMode(StimulatorSettings.enStimulationMode mode)
        {
            labelOutputMode.Text = Convert.ToString(mode);
            if (mode== StimulatorSettings.enStimulationMode.Voltage)
            {
                stimulusAxis.Title.Caption = "Voltage [mV]";
            }
            else
            {
                stimulusAxis.Title.Caption = "Current [µA]";
            }
        }

        /// <summary>
        /// Returns microseconds: 250 in ms gives 250,000, and 2 in s gives 2,000,000. The cast
        /// truncates any fraction, and an unrecognised unit text leaves the value unscaled.
        /// </summary>
        public long GetRepeatPause()
        {
            string timeUnit = cbTimeUnit.Text;
            double unitScale = 1.0;
            if (timeUnit == "ms")
            {
                unitScale = 1.0E3;
            }
            else if (timeUnit == "s")
            {
                unitScale = 1.0E6;
            }
            return (long)((double)nudRepeatPause.Value * unitScale);
        }

        /// <summary>
        /// Takes microseconds and picks the larger unit that still shows the value exactly.
        /// </summary>
        private void SetRepeatPause(long repeatPause)
        {
            // A negative pause is shown as 0.
            repeatPause = Math.Max(0, repeatPause);

            decimal valTime;
            // Whole seconds go to "s" and all other values to "ms": 3,000,000 shows as 3 s,
            // 1,500,000 as 1500 ms, and 0 as 0 s.
            if (repeatPause % 1000000 == 0)
            {
                cbTimeUnit.SelectedIndex = 1;
                valTime = (decimal)repeatPause / 1000000.0M;
            }
            else
            {
                cbTimeUnit.SelectedIndex = 0;
                valTime = (decimal)repeatPause / 1000.0M;
            }
            // Assigning a Value above Maximum throws, so the limit is raised first; 100,000,500
            // µs, for example, gives 100000.5 ms, which is above the designer limit of 100000.
            if (nudRepeatPause.Maximum < valTime)
            {
                nudRepeatPause.Maximum = valTime;
            }
            nudRepeatPause.Value = valTime;
        }


        #region UI EventHandler        
        /// <summary>
        /// The buttons only raise events; the subscriber does the importing or discarding.
        /// </summary>
        private void OnButtonImportAsciiClick(object sender, EventArgs e)
        {
            EvtImportAscii?.Invoke(this, EventArgs.Empty);
        }
        private void OnButtonDiscardClick(object sender, EventArgs e)
        {
            EvtDiscard?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        public void EnableControls(bool enable)
        {
            buttonDiscard.Enabled = enable;
            buttonImportAscii.Enabled = enable;
            // The pause box is made read-only rather than disabled, while the other controls are
            // disabled.
            nudRepeatPause.SetReadOnly(!enable);
            cbTimeUnit.Enabled = enable;
        }
            
        public event EventHandler EvtImportAscii;
        public event EventHandler EvtDiscard;
    }
}
