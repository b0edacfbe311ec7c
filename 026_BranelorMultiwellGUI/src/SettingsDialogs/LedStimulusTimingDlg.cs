/*
 * Edits the timing of an LED stimulus sequence and shows a preview plot of it. Initialize binds
 * the control to a sequence and a stimulator. It then fills the burst and pause controls and
 * subscribes to the sequence's change event. Each control's handler writes its value back to the
 * sequence and redraws. UpdateStimulusDisplay and UpdateLedInterStimulusIntervals recompute the
 * preview and the per-LED interval boxes, both when a control changes and when the sequence raises
 * EvtSequenceChanged. Stored durations are treated as microseconds, which the preview scales to
 * seconds and the boxes to milliseconds.
 */
using System.Windows.Forms;
using Branelor.Multiwell.Settings.Stimulator;
using GalmeNex;
using System.Drawing;
using Branelor.Multiwell.GUI.Utils;
using System.Linq;
using System.Collections.Generic;
using System;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class LedStimulusTimingDlg : UserControl
    {
        private InfoLedStimulator stimulator;
        private LedStimulusLedSequence ledSequence;
        /// <summary>
        /// Created in code rather than by the designer, so Dispose releases it explicitly together
        /// with previewLine.
        /// </summary>
        private Branelor.TChart.FastLine.TChartWithMutex tChartTimingPreview;
        private string intensityUnit;
        private Steema.TeeChart.Styles.Line previewLine;
        /// <summary>
        /// The preview draws this many repeats, or this many whole bursts in burst mode.
        /// </summary>
        private const int numRepeatsInPreview = 3;
        public string IntensityUnit
        {
            get { return intensityUnit; }
            set 
            {
                intensityUnit = value;
                SetUnit(intensityUnit);
            }
        }

        /// <summary>
        /// Applied to every amplitude before plotting; the default divides the stored value by
        /// 1,000,000.
        /// </summary>
        public Func<double, double> AmplitudeConverter { get; set; }

        public LedStimulusTimingDlg()
        {
            InitializeComponent();

            tChartTimingPreview = new TChart.FastLine.TChartWithMutex();
            // The chart must already exist here, because the setter calls SetUnit, which writes
            // the axis title; the redraw that follows returns early since no sequence is bound
            // yet.
            IntensityUnit = "µW/mm^2";
            AmplitudeConverter = x => x / 1000000.0;
        }

        public void Initialize(LedStimulusLedSequence ledSequence, InfoLedStimulator stimulator)
        {
            this.stimulator = stimulator;

            // Detaching from the previous sequence keeps repeated Initialize calls from leaving
            // handlers on old sequences or subscribing twice.
            if (this.ledSequence != null)
            {
                this.ledSequence.EvtSequenceChanged -= OnSequenceChanged;
            }
            this.ledSequence = ledSequence;
            this.ledSequence.EvtSequenceChanged += OnSequenceChanged;

            foreach (var led in stimulator.Leds)
            {
                // Label text is read from stimulator.Leds at index led.ID; GetIsiLabelForLed
                // throws for any ID above 2.
                GetIsiLabelForLed(led).Text = stimulator.Leds[led.ID].Name;
            }
            InitializeStimulusDisplay();
            UpdateLedInterStimulusIntervals();   

            // Assigning these values fires the control handlers, which write back into ledSequence
            // and redraw, so ledSequence must be set first. Each value must lie within the
            // designer's Minimum and Maximum, because NumericUpDown throws on an out-of-range
            // Value.
            this.checkBoxEnableBurst.Checked = ledSequence.BurstStimulationOn;
            this.nudBurstStimulusCount.Value = Math.Max(1, ledSequence.BurstPulseCount);
            // Converts the stored microseconds to the milliseconds shown, e.g. 1000000 becomes
            // 1000.
            this.nudInterBurstInterval.Value = (decimal)(ledSequence.InterBurstIntervalDuration * 0.001);
            this.nudRepeatPause.Value = (decimal)ledSequence.InterRepeatIntervalDuration * 0.001M;
        }

        private void OnSequenceChanged(object sender, EventArgs e)
        {
            UpdateStimulusDisplay();
            UpdateLedInterStimulusIntervals();
        }

        private void InitializeStimulusDisplay()
        {
            TeeChartStyler.ConvertToClassicStyle(tChartTimingPreview);
           
            tChartTimingPreview.Axes.Bottom.Automatic = false;
            tChartTimingPreview.Axes.Left.Automatic = false;
            tChartTimingPreview.Axes.Right.Automatic = false;
            tChartTimingPreview.Axes.Right.FixedLabelSize = false;
            tChartTimingPreview.Legend.Visible = false;
            tChartTimingPreview.Panel.Color = Color.White;
            tChartTimingPreview.Graphics3D.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            tChartTimingPreview.Axes.Bottom.Title.Text = "Time [s]";
            tChartTimingPreview.Axes.Left.Title.Text = "Intensity [" + intensityUnit + "]";

            tChartTimingPreview.Header.Text = "Stimulus Timing Preview";
            tChartTimingPreview.Dock = DockStyle.Fill;
            
            tChartTimingPreview.Series.Clear();

            previewLine = new Steema.TeeChart.Styles.Line();
            previewLine.Color = Color.Black;
            previewLine.LinePen.Width = 2;
            tChartTimingPreview.Series.Add(previewLine);

            tableLayoutPanelTiming.Controls.Add(tChartTimingPreview, 0, 1);

            UpdateStimulusDisplay();
        }      

        private delegate void DelegateSetUnit(string unit);
        private void SetUnit(string unit)
        {
            // When called from another thread, the call is queued to the UI thread with
            // BeginInvoke and this invocation returns at once, so the title changes later.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetUnit(SetUnit), unit);
                return;
            }
            tChartTimingPreview.Axes.Left.Title.Text = "Intensity [" + intensityUnit + "]";
            UpdateStimulusDisplay();
        }

        private delegate void DelegateUpdate();
        private void UpdateStimulusDisplay()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateUpdate(UpdateStimulusDisplay));
                return;
            }
            if (ledSequence == null)
            {
                return;
            }

            // One cycle's length in seconds, summed over enabled steps only. Example: two steps of
            // 100000 µs on plus 400000 µs pause give 1.0 s. Without bursts, a 1000000 µs repeat
            // pause makes 2.0 s. A burst of 3 with a 1 s repeat pause and a 1 s inter-burst
            // interval gives 1×3 + 1×2 + 1 = 6 s.
            double ibi = ledSequence.InterBurstIntervalDuration * 0.000001;
            double xAxisRange = (double)(ledSequence.Where(x => x.Enabled).Sum(x => (x.Duration + x.Pause)) *0.000001M);
            if (checkBoxEnableBurst.Checked)
            {
                xAxisRange = xAxisRange * ledSequence.BurstPulseCount + (ledSequence.InterRepeatIntervalDuration * 0.000001) * (ledSequence.BurstPulseCount - 1) + ibi;
            }
            else
            {
                xAxisRange += ledSequence.InterRepeatIntervalDuration * 0.000001;
            }
          
            // Returns here before Max, which would throw on an empty set of enabled steps. The
            // line keeps a single gray point, and the axes keep their previous range.
            if (ledSequence.All(x => !x.Enabled))
            {
                previewLine.Clear();
                previewLine.Add(0, xAxisRange, Color.Gray);
                return;
            }

            double maxAmplitude = AmplitudeConverter((double)ledSequence.Where(x => x.Enabled).Max(x => x.Amplitude));
            // Both axes get a 10% margin. The x axis spans all drawn repeats, and the y axis spans
            // up to 110% of the largest converted amplitude.
            tChartTimingPreview.Axes.Bottom.Minimum = -xAxisRange / 10.0;
            tChartTimingPreview.Axes.Bottom.Maximum = xAxisRange * numRepeatsInPreview + xAxisRange / 10.0;
            tChartTimingPreview.Axes.Left.Minimum = -maxAmplitude / 10.0;
            tChartTimingPreview.Axes.Left.Maximum = maxAmplitude * 1.1;
            previewLine.Clear();
            double prevLastTime = 0;
            // The trace begins at the origin, so the first step's rising edge is drawn as a
            // vertical line from zero.
            previewLine.Add(0, 0, Color.Gray);
            for (int i = 0; i < numRepeatsInPreview; i++)
            {
                // The burst state is read from the checkbox, not from
                // ledSequence.BurstStimulationOn. The two agree because the checkbox handler
                // copies the value across.
                if (!checkBoxEnableBurst.Checked)
                {
                    AddRepeat(ref prevLastTime, i);
                }
                else
                {
                    // Index 0 makes AddRepeat append a repeat pause after each pulse of the burst.
                    // Passing numRepeatsInPreview for the last pulse suppresses that pause, and
                    // the inter-burst gap is added instead, except after the final burst.
                    for (int j = 0; j < ledSequence.BurstPulseCount - 1; j++)
                    {
                        AddRepeat(ref prevLastTime, 0);
                    }
                    AddRepeat(ref prevLastTime,numRepeatsInPreview);
                    
                    if (i < numRepeatsInPreview - 1)
                    {
                        previewLine.Add(prevLastTime + ibi, 0, Color.Gray);
                        prevLastTime += ibi;
                    }                  
                }
            }
        }

        /// <summary>
        /// Appends one pass through the enabled steps as rectangles. Each step rises at
        /// currentTime, holds its amplitude for Duration, then drops to zero and stays there gray
        /// for Pause. Zero-amplitude steps are drawn gray. currentTime is advanced past every point
        /// added.
        /// </summary>
        private void AddRepeat(ref double currentTime, int i )
        {
            foreach (var ledSeq in ledSequence)
            {
                if (ledSeq.Enabled)
                {
                    Color color = ledSeq.Amplitude == 0 ? Color.Gray : LedColorCreator.GetLedColor(stimulator.GetLedInfo(ledSeq.Led));
                    previewLine.Add(currentTime, AmplitudeConverter(ledSeq.Amplitude), color);
                    previewLine.Add(currentTime + ledSeq.Duration * 0.000001, AmplitudeConverter(ledSeq.Amplitude), color);
                    previewLine.Add(currentTime + ledSeq.Duration * 0.000001, 0, color);
                    previewLine.Add(currentTime + (ledSeq.Duration + ledSeq.Pause) * 0.000001, 0, Color.Gray);
                    currentTime = currentTime + (ledSeq.Duration + ledSeq.Pause) * 0.000001;
                }
            }
            // A trailing repeat pause is added only when i is below the last repeat index.
            if (i < numRepeatsInPreview -1)
            {
                double ird = ledSequence.InterRepeatIntervalDuration * 0.000001;
                previewLine.Add(currentTime + ird, 0, Color.Gray);
                currentTime = currentTime + ird;
            }
        }

        private void OnNudRepeatPauseValueChanged(object sender, EventArgs e)
        {
            // Milliseconds from the control are stored multiplied by 1000.
            ledSequence.InterRepeatIntervalDuration = (long)(nudRepeatPause.Value * 1000);
            UpdateStimulusDisplay();
            UpdateLedInterStimulusIntervals();
        }

        private void UpdateLedInterStimulusIntervals()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateUpdate(UpdateLedInterStimulusIntervals));
                return;
            }
            // For each LED, finds the gap between the end of its first active pulse and the start
            // of its second. A pulse counts as active only when it is enabled and its amplitude is
            // above zero. Start times accumulate over enabled steps only. Example, in µs: LED0
            // 100000 on with 400000 pause, LED1 200000 on with 300000 pause, then LED0 again gives
            // starts of 0, 500000 and 1000000. The gap is 1000000 − 100000 = 900000, shown as 900.
            Dictionary<int, long> ledToIsi = new Dictionary<int, long>();
            foreach (var led in stimulator.Leds)
            {
                long ledStimulusStartTime = 0;
                bool onePulseFound = false;
                long ledOnTime = 0;
                long maxOnDuration = 0;

                foreach (var ledStimulus in ledSequence)
                {
                    if (ledStimulus.Led == led.ID && ledStimulus.Enabled && ledStimulus.Amplitude > 0)
                    {
                        if (onePulseFound)
                        {
                            ledToIsi.Add(led.ID, ledStimulusStartTime - ledOnTime);
                            break;
                        }
                        else
                        {
                            onePulseFound = true;
                            ledOnTime = ledStimulusStartTime + ledStimulus.Duration;
                            maxOnDuration = ledStimulus.Duration;
                        }
                    }
                    if (ledStimulus.Enabled)
                    {
                        ledStimulusStartTime += (ledStimulus.Duration + ledStimulus.Pause);
                    }
                }

                // With only one active pulse, the interval wraps around to the next repeat. It is
                // taken as the total duration until the first repeat minus that pulse's duration.
                if (onePulseFound && !ledToIsi.ContainsKey(led.ID))
                {
                    long ibi = ledSequence.GetTotalDurationUntilFirstRepeat() - maxOnDuration;
                    ledToIsi.Add(led.ID, ibi);
                }
                var textbox = GetIsiTextBoxForLed(led);
                if (ledToIsi.ContainsKey(led.ID))
                {
                    // Multiplying by 0.001 and casting to long truncates toward zero, so any
                    // remainder under a millisecond is dropped.
                    textbox.Text = ((long)(ledToIsi[led.ID]*0.001)).ToString();
                }
                else
                {
                    textbox.Text = "Disabled";
                }
            }
        }

        /// <summary>
        /// Only LED IDs 0, 1 and 2 have a box; any other ID throws ArgumentException.
        /// </summary>
        private TextBox GetIsiTextBoxForLed(InfoLed led)
        {
            switch (led.ID)
            {
                case 0:
                    return textBoxIpiLed1;
                case 1:
                    return textBoxIpiLed2;
                case 2:
                    return textBoxIpiLed3;
                default:
                    throw new System.ArgumentException("no valid text box found for led");
            }
        }

        private Label GetIsiLabelForLed(InfoLed led)
        {
            switch (led.ID)
            {
                case 0:
                    return labelIpiLed1;
                case 1:
                    return labelIpiLed2;
                case 2:
                    return labelIpiLed3;
                default:
                    throw new System.ArgumentException("no valid label found for led");
            }
        }

        /// <summary>
        /// Toggles the burst inputs and copies the flag into the sequence. The preview is redrawn,
        /// but the interval boxes are not updated.
        /// </summary>
        private void OnCheckBoxEnableBurstCheckedChanged(object sender, EventArgs e)
        {
            bool check = checkBoxEnableBurst.Checked;
            nudBurstStimulusCount.Enabled = check;
            nudInterBurstInterval.Enabled = check;
            ledSequence.BurstStimulationOn = check;
            UpdateStimulusDisplay();
        }

        private void OnNudBurstStimulusCountValueChanged(object sender, EventArgs e)
        {
            ledSequence.BurstPulseCount = (int)nudBurstStimulusCount.Value;
            UpdateStimulusDisplay();
        }

        private void OnNudInterBurstIntervalValueChanged(object sender, EventArgs e)
        {
            ledSequence.InterBurstIntervalDuration = (long)(nudInterBurstInterval.Value) * 1000;
            UpdateStimulusDisplay();
        }

        /// <summary>
        /// The numeric inputs go through the SetReadOnly helper, while the checkbox is disabled
        /// outright. The interval boxes only change their ReadOnly flag; the designer already
        /// creates them disabled.
        /// </summary>
        public void EnableControls(bool enable)
        {
            nudBurstStimulusCount.SetReadOnly(!enable);
            nudInterBurstInterval.SetReadOnly(!enable);
            nudRepeatPause.SetReadOnly(!enable);

            checkBoxEnableBurst.Enabled = enable;
            textBoxIpiLed1.ReadOnly = !enable;
            textBoxIpiLed2.ReadOnly = !enable;
            textBoxIpiLed3.ReadOnly = !enable;
        }

        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // The chart and its line are created outside the designer's components container,
                // so they are disposed here explicitly.
                if (previewLine != null)
                {
                    previewLine.Dispose();
                }

                if (tChartTimingPreview != null)
                {
                    tChartTimingPreview.Dispose();
                }
            }
            base.Dispose( disposing );
        }
    }
}
