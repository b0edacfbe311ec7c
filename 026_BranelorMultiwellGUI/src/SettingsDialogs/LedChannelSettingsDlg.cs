/*
 * Provides a WinForms panel that edits one LED's stimulus definition and draws a preview of it.
 * Populate copies the LED limits and the stimulus values into numeric controls, converting nA to
 * mA and µs to ms. Each control's ValueChanged handler converts back and writes straight into the
 * same stimulus object, then SignalUpdate redraws the TeeChart preview and raises
 * EvtSettingChanged. Max current mode swaps the control limits between the LED's continuous and
 * pulsed ratings. Populate must run before user input reaches the handlers, since they read
 * stimulus and led.
 */
#region Using Directives

using Branelor.Multiwell.GUI.Properties;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings.Stimulator;
using GalmeNex;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

#endregion Using Directives

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    #region Classes

    public class LedChannelSettingsDlg : UserControl
    {
        #region Constructors

        /// <summary>
        /// Designer controls are built first because InitializeTChart adds the chart into
        /// tableLayoutPanel1. The default converter divides by 1e6, turning the nA amplitude into
        /// the mA shown on the intensity axis, e.g. 2500000 plots as 2.5.
        /// </summary>
        public LedChannelSettingsDlg()
        {
            InitializeComponent();
            AmplitudeConverter = (x) => x / 1e6;
            InitializeTChart();
        }

        #endregion Constructors

        #region Public Events

        /// <summary>
        /// Carries the ID of the LED whose stimulus was edited; SignalUpdate fills it from led.ID.
        /// </summary>
        public class SettingChangedEventArgs : EventArgs
        {
            public SettingChangedEventArgs(int led)
            {
                LED = led;
            }

            public int LED { get; set; }
        }

        /// <summary>
        /// Raised after every stored setting change, once the preview has been redrawn.
        /// </summary>
        public event EventHandler<SettingChangedEventArgs> EvtSettingChanged;

        /// <summary>
        /// Raised only from the enable checkbox handler, after EvtSettingChanged, with the LED ID
        /// and the new enabled state.
        /// </summary>
        public event EventHandler<LedEnableChangedEventArgs> EvtEnableChanged;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Maps a stimulus amplitude to the preview's vertical unit. UpdateStimulusDisplay uses it
        /// both for the axis range and for each pulse point, so replacing it rescales the whole
        /// plot.
        /// </summary>
        public Func<double, double> AmplitudeConverter { get; set; }

        #endregion Public Properties

        #region Methods

        /// <summary>
        /// The stimulus object is kept by reference and edited in place by every handler, so the
        /// caller sees edits without copying back. Fields are assigned first because setting
        /// control values below raises handlers that read led and stimulus. Intensity Maximum is
        /// set to the pulsed limit before Value, so an amplitude above the continuous limit is
        /// accepted; UpdateMaxCurrentMode narrows it afterwards.
        /// </summary>
        public void Populate(InfoLed led, LedStimulusLedDefinition stimulus, int maxRepeats)
        {
            this.led = led;
            this.stimulus = stimulus;

            labelLedName.Text = $"{led.Name} ({led.Wavelength} nm)";
            nudIntensity.Maximum = led.MaxCurrent / 1000000.0m; // nA => mA
            // When this differs from the checkbox's current state, its CheckedChanged handler
            // runs. That handler stores the same value back, enables or disables the inner grid,
            // and raises EvtSettingChanged and EvtEnableChanged.
            checkBoxEnable.Checked = this.stimulus.Enabled;
            // Setting each Value here raises its ValueChanged handler, which writes the ms value
            // back in µs. Duration and pause are set with their handlers detached, so 1500 µs
            // shows as 1 ms and stays stored as 1500 µs.
            nudDuration.ValueChanged -= OnNudDurationValueChanged;
            // Minimum is 1 ms, so durations under 1000 µs, which truncate to 0 ms, display as 1
            // ms; e.g. 400 µs gives 0, then Max(1, 0) shows 1.
            nudDuration.Value = Math.Max(nudDuration.Minimum, (long)(this.stimulus.Duration * 0.001)); // us => ms
            nudDuration.ValueChanged += OnNudDurationValueChanged;
            nudIntensity.Value = this.stimulus.Amplitude / 1000000.0m; // nA => mA
            nudIntensity.Minimum = led.MinCurrent / 1000000.0m; // nA => mA
            nudPause.ValueChanged -= OnNudPauseValueChanged;
            nudPause.Value = (long)(this.stimulus.Pause * 0.001); // us => ms
            nudPause.ValueChanged += OnNudPauseValueChanged;
            // Start offset, repeats and burst pause keep their handlers attached. When the new
            // value differs from the control's current one, it is written back in µs and
            // EvtSettingChanged is raised. On a first call the preview is skipped because
            // previewLine is still null.
            nudStartOffset.Value = (long)(this.stimulus.StartOffsetDuration * 0.001); // us => ms
            nudRepeats.Maximum = maxRepeats;
            // Repeats shows 1 when burst mode is off; the repeats handler treats 1 as burst off
            // and any larger count as burst on.
            nudRepeats.SafeSetValue(stimulus.BurstStimulationOn ? stimulus.BurstPulseCount : 1);
            nudBurstPause.Value = (long)(this.stimulus.InterBurstIntervalDuration * 0.001); // us => ms
            // Set after repeats because the repeats handler enables this control from the burst
            // flag alone; here it also requires the stimulus to be enabled.
            nudBurstPause.Enabled = this.stimulus.Enabled && this.stimulus.BurstStimulationOn;

            // An amplitude above the continuous rating is only allowed in max current mode, so the
            // mode is restored from the stored amplitude.
            var maxCurrentModeChecked = stimulus.Amplitude > led.MaxContinuousCurrent;
            UpdateMaxCurrentMode(maxCurrentModeChecked);

            // Icons are drawn at the picture boxes' current sizes in the LED's color.
            InitializePulseSvg();

            // The series is created here; until it exists UpdateStimulusDisplay does nothing.
            previewLine = new Line();
            previewLine.LinePen.Width = 2;
            previewLine.Color = LedColorCreator.GetLedColor(led);
            tChartPreview.Series.Add(previewLine);

            // Draws the preview now that previewLine exists, since handler calls above may have
            // returned early.
            UpdateStimulusDisplay();
        }

        /// <summary>
        /// Check boxes are disabled, but the numeric fields stay enabled and only switch to
        /// read-only.
        /// </summary>
        public void EnableControls(bool enable)
        {
            checkBoxEnable.Enabled = enable;
            checkBoxMaxCurrent.Enabled = enable;

            //Setting to read-only to allow mouse scroll
            nudBurstPause.SetReadOnly(!enable);
            nudDuration.SetReadOnly(!enable);
            nudIntensity.SetReadOnly(!enable);
            nudPause.SetReadOnly(!enable);
            nudRepeats.SetReadOnly(!enable);
            nudStartOffset.SetReadOnly(!enable);
        }

        /// <summary>
        /// The chart and its series are created in code rather than in the designer container, so
        /// they are disposed explicitly next to components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                previewLine?.Dispose();
                tChartPreview?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each icon is a small square pulse with the part its neighboring field controls drawn in
        /// the LED color and the rest in light gray.
        /// </summary>
        private void InitializePulseSvg()
        {
            var ledColor = LedColorCreator.GetLedColor(led);

            pictureBoxAmplitude.Image = CreateAmplitudePulseBitmap(ledColor, pictureBoxAmplitude.Width, pictureBoxAmplitude.Height);
            pictureBoxDuration.Image = CreateDurationPulseBitmap(ledColor, pictureBoxDuration.Width, pictureBoxDuration.Height);
            pictureBoxPause.Image = CreatePausePulseBitmap(ledColor, pictureBoxPause.Width, pictureBoxPause.Height);
            pictureBoxStartOffset.Image = CreateStartOffsetBitmap(ledColor, pictureBoxStartOffset.Width, pictureBoxStartOffset.Height);
            pictureBoxBurstPause.Image = CreateBurstPausePulseBitmap(ledColor, pictureBoxBurstPause.Width, pictureBoxBurstPause.Height);
        }

        /// <summary>
        /// Axes are switched to manual because UpdateStimulusDisplay sets their ranges on each
        /// redraw. The chart goes into row 2 of tableLayoutPanel1, the percent row that fills the
        /// space under the 60 px header row and the 80 px field grid.
        /// </summary>
        private void InitializeTChart()
        {
            tChartPreview = new Branelor.TChart.FastLine.TChartWithMutex();
            TeeChartStyler.ConvertToClassicStyle(tChartPreview);

            tChartPreview.Axes.Bottom.Automatic = false;
            tChartPreview.Axes.Left.Automatic = false;
            tChartPreview.Axes.Right.Automatic = false;
            tChartPreview.Axes.Right.FixedLabelSize = false;
            tChartPreview.Legend.Visible = false;
            tChartPreview.Panel.Color = Color.White;
            tChartPreview.Graphics3D.SmoothingMode = SmoothingMode.AntiAlias;

            tChartPreview.Axes.Bottom.Title.Text = "Time [ms]";
            tChartPreview.Axes.Left.Title.Text = "Intensity [mA]";
            tChartPreview.Header.Text = "Stimulus Preview";

            tChartPreview.Dock = DockStyle.Fill;
            tableLayoutPanel1.Controls.Add(tChartPreview, 0, 2);
        }

        /// <summary>
        /// Points sit at fractions of the box: x at 10, 30, 70 and 90 percent of width, y at 10
        /// (top) and 90 (bottom) percent of height. For the 54 by 26 boxes, the colored rising and
        /// falling edges are at x 16.2 and 37.8, spanning y 23.4 to 2.6. Horizontal segments are
        /// shifted by half the 4-pixel pen width where they join the vertical edges.
        /// </summary>
        private Bitmap CreateAmplitudePulseBitmap(Color color, int width, int height)
        {
            var amplitudePulse = new Bitmap(width, height);
            var penWidth = 4;

            using (var graphics = Graphics.FromImage(amplitudePulse))
            {
                using (var penBackground = new Pen(Color.LightGray, penWidth))
                {
                    penBackground.EndCap = LineCap.Square;
                    graphics.DrawLine(penBackground, 0.1f * width - penWidth / 2.0f, 0.9f * height - penWidth / 2.0f, 0.3f * width, 0.9f * height - penWidth / 2.0f);
                    graphics.DrawLine(penBackground, 0.3f * width - penWidth / 2.0f, 0.1f * height, 0.7f * width, 0.1f * height);
                    graphics.DrawLine(penBackground, 0.7f * width + penWidth / 2.0f, 0.9f * height - penWidth / 2.0f, 0.9f * width, 0.9f * height - penWidth / 2.0f);
                }

                using (var penForeground = new Pen(color, penWidth))
                {
                    penForeground.EndCap = LineCap.Square;
                    graphics.DrawLine(penForeground, 0.3f * width, 0.9f * height, 0.3f * width, 0.1f * height);
                    graphics.DrawLine(penForeground, 0.7f * width, 0.9f * height, 0.7f * width, 0.1f * height);
                }
            }

            return amplitudePulse;
        }

        /// <summary>
        /// Same gray pulse outline as the amplitude icon, with only the top plateau between 30 and
        /// 70 percent of the width in color.
        /// </summary>
        private Bitmap CreateDurationPulseBitmap(Color color, int width, int height)
        {
            var durationPulse = new Bitmap(width, height);
            var penWidth = 4;

            using (var graphics = Graphics.FromImage(durationPulse))
            {
                using (var penBackground = new Pen(Color.LightGray, penWidth))
                {
                    penBackground.EndCap = LineCap.Square;
                    graphics.DrawLine(penBackground, 0.1f * width - penWidth / 2.0f, 0.9f * height - penWidth / 2.0f, 0.3f * width, 0.9f * height - penWidth / 2.0f);
                    graphics.DrawLine(penBackground, 0.3f * width, 0.9f * height, 0.3f * width, 0.1f * height);
                    graphics.DrawLine(penBackground, 0.7f * width, 0.9f * height, 0.7f * width, 0.1f * height);
                    graphics.DrawLine(penBackground, 0.7f * width + penWidth / 2.0f, 0.9f * height - penWidth / 2.0f, 0.9f * width, 0.9f * height - penWidth / 2.0f);
                }

                using (var penForeground = new Pen(color, penWidth))
                {
                    penForeground.EndCap = LineCap.Square;
                    graphics.DrawLine(penForeground, 0.3f * width - penWidth / 2.0f, 0.1f * height, 0.7f * width, 0.1f * height);
                }
            }

            return durationPulse;
        }

        /// <summary>
        /// Colors only the baseline after the falling edge, from 70 to 90 percent of the width,
        /// marking the gap that follows a pulse.
        /// </summary>
        private Bitmap CreatePausePulseBitmap(Color color, int width, int height)
        {
            var pausePulse = new Bitmap(width, height);
            var penWidth = 4;

            using (var graphics = Graphics.FromImage(pausePulse))
            {
                using (var penBackground = new Pen(Color.LightGray, penWidth))
                {
                    penBackground.EndCap = LineCap.Square;
                    graphics.DrawLine(penBackground, 0.1f * width - penWidth / 2.0f, 0.9f * height - penWidth / 2.0f, 0.3f * width, 0.9f * height - penWidth / 2.0f);
                    graphics.DrawLine(penBackground, 0.3f * width, 0.1f * height, 0.7f * width, 0.1f * height);
                    graphics.DrawLine(penBackground, 0.3f * width, 0.9f * height, 0.3f * width, 0.1f * height);
                    graphics.DrawLine(penBackground, 0.7f * width, 0.9f * height, 0.7f * width, 0.1f * height);
                }

                using (var penForeground = new Pen(color, penWidth))
                {
                    penForeground.EndCap = LineCap.Square;
                    graphics.DrawLine(penForeground, 0.7f * width + penWidth / 2.0f, 0.9f * height - penWidth / 2.0f, 0.9f * width, 0.9f * height - penWidth / 2.0f);
                }
            }

            return pausePulse;
        }

        /// <summary>
        /// Here the pen named penForeground draws the gray pulse and penBackground draws the
        /// colored lead-in. The colored baseline stops one pen width short of the rising edge at 30
        /// percent width.
        /// </summary>
        private Bitmap CreateStartOffsetBitmap(Color color, int width, int height)
        {
            var startOffset = new Bitmap(width, height);
            var penWidth = 4;

            using (var graphics = Graphics.FromImage(startOffset))
            {
                using (var penForeground = new Pen(Color.LightGray, penWidth))
                {
                    penForeground.EndCap = LineCap.Square;
                    graphics.DrawLine(penForeground, 0.3f * width - penWidth / 2.0f, 0.1f * height, 0.7f * width, 0.1f * height);
                    graphics.DrawLine(penForeground, 0.3f * width, 0.9f * height, 0.3f * width, 0.1f * height);
                    graphics.DrawLine(penForeground, 0.7f * width, 0.9f * height, 0.7f * width, 0.1f * height);
                    graphics.DrawLine(penForeground, 0.7f * width + penWidth / 2.0f, 0.9f * height - penWidth / 2.0f, 0.9f * width, 0.9f * height - penWidth / 2.0f);
                }

                using (var penBackground = new Pen(color, penWidth))
                {
                    penBackground.EndCap = LineCap.Square;
                    graphics.DrawLine(penBackground, 0.1f * width - penWidth / 2.0f, 0.9f * height - penWidth / 2.0f, 0.3f * width - penWidth, 0.9f * height - penWidth / 2.0f);
                }
            }

            return startOffset;
        }

        /// <summary>
        /// pattern is the width of one pulse or gap: 2/15 of the box, 7.2 px for a 54 px box. Two
        /// gray pulses run from x 5.4 to 12.6 and from 19.8 to 27 (half the width), with a low gap
        /// between. The colored baseline from 27 to 48.6 marks the pause after the burst.
        /// </summary>
        private Bitmap CreateBurstPausePulseBitmap(Color color, int width, int height)
        {
            var burstPausePulse = new Bitmap(width, height);
            var penWidth = 4;

            var pattern = 2 * width / 15.0f;

            using (var graphics = Graphics.FromImage(burstPausePulse))
            {
                using (var penBackground = new Pen(Color.LightGray, penWidth))
                {
                    penBackground.EndCap = LineCap.Square;
                    graphics.DrawLine(penBackground, 0.1f * width - penWidth / 2.0f, 0.1f * height, 0.1f * width + pattern, 0.1f * height);
                    graphics.DrawLine(penBackground, 0.1f * width + 2 * pattern - penWidth / 2.0f, 0.1f * height, width * 0.5f, 0.1f * height);
                    graphics.DrawLine(penBackground, 0.1f * width, 0.9f * height, 0.1f * width, 0.1f * height);
                    graphics.DrawLine(penBackground, 0.1f * width + pattern, 0.9f * height, 0.1f * width + pattern, 0.1f * height);
                    graphics.DrawLine(penBackground, 0.1f * width + pattern - penWidth / 2.0f, 0.9f * height - penWidth / 2.0f, 0.1f * width + 2 * pattern, 0.9f * height - penWidth / 2.0f);
                    graphics.DrawLine(penBackground, 0.1f * width + 2 * pattern, 0.9f * height, 0.1f * width + 2 * pattern, 0.1f * height);
                    graphics.DrawLine(penBackground, 0.5f * width, 0.9f * height, 0.5f * width, 0.1f * height);
                }

                using (var penForeground = new Pen(color, penWidth))
                {
                    penForeground.EndCap = LineCap.Square;
                    graphics.DrawLine(penForeground, 0.5f * width + penWidth / 2.0f, 0.9f * height - penWidth / 2.0f, 0.9f * width, 0.9f * height - penWidth / 2.0f);
                }
            }

            return burstPausePulse;
        }

        /// <summary>
        /// Lays out tableLayoutPanel1 as a 60 px header row (LED name, Enable, Max. Current Mode),
        /// an 80 px 12-column grid of three icon/label/field/unit groups, and a fill row left for
        /// the chart. It also fixes the designer limits: duration 1 to 1000000 ms, pause, start
        /// offset and burst pause up to 1000000 ms, repeats 1 to 500, and intensity with two
        /// decimals and a 0.01 step. Handlers are attached after the initial values, so none fire
        /// during construction.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LedChannelSettingsDlg));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.labelLedName = new System.Windows.Forms.Label();
            this.checkBoxMaxCurrent = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanelInner = new System.Windows.Forms.TableLayoutPanel();
            this.pictureBoxDuration = new System.Windows.Forms.PictureBox();
            this.pictureBoxAmplitude = new System.Windows.Forms.PictureBox();
            this.labelIntensity = new System.Windows.Forms.Label();
            this.labelDuration = new System.Windows.Forms.Label();
            this.nudIntensity = new System.Windows.Forms.NumericUpDown();
            this.nudDuration = new System.Windows.Forms.NumericUpDown();
            this.labelIntensityUnit = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBoxStartOffset = new System.Windows.Forms.PictureBox();
            this.pictureBoxPause = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.labelPause = new System.Windows.Forms.Label();
            this.labelStartOffset = new System.Windows.Forms.Label();
            this.nudPause = new System.Windows.Forms.NumericUpDown();
            this.nudStartOffset = new System.Windows.Forms.NumericUpDown();
            this.pictureBoxRepeats = new System.Windows.Forms.PictureBox();
            this.pictureBoxBurstPause = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.nudRepeats = new System.Windows.Forms.NumericUpDown();
            this.nudBurstPause = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.checkBoxEnable = new System.Windows.Forms.CheckBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanelInner.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDuration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAmplitude)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudIntensity)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDuration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStartOffset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPause)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPause)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStartOffset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRepeats)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBurstPause)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudRepeats)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBurstPause)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanelInner, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(745, 396);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.BackColor = System.Drawing.Color.White;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Controls.Add(this.checkBoxMaxCurrent, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.labelLedName, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.checkBoxEnable, 1, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(739, 54);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // labelLedName
            // 
            this.labelLedName.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelLedName.AutoSize = true;
            this.labelLedName.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLedName.Location = new System.Drawing.Point(263, 4);
            this.labelLedName.Name = "labelLedName";
            this.labelLedName.Size = new System.Drawing.Size(103, 20);
            this.labelLedName.TabIndex = 0;
            this.labelLedName.Text = "LED (xyz nm)";
            // 
            // checkBoxMaxCurrent
            // 
            this.checkBoxMaxCurrent.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxMaxCurrent.AutoSize = true;
            this.checkBoxMaxCurrent.Location = new System.Drawing.Point(75, 34);
            this.checkBoxMaxCurrent.Margin = new System.Windows.Forms.Padding(75, 3, 3, 0);
            this.checkBoxMaxCurrent.Name = "checkBoxMaxCurrent";
            this.checkBoxMaxCurrent.Size = new System.Drawing.Size(116, 17);
            this.checkBoxMaxCurrent.TabIndex = 2;
            this.checkBoxMaxCurrent.Text = "Max. Current Mode";
            this.toolTip.SetToolTip(this.checkBoxMaxCurrent, resources.GetString("checkBoxMaxCurrent.ToolTip"));
            this.checkBoxMaxCurrent.UseVisualStyleBackColor = true;
            this.checkBoxMaxCurrent.CheckedChanged += new System.EventHandler(this.OnCheckBoxMaxCurrentCheckedChanged);
            // 
            // tableLayoutPanelInner
            // 
            this.tableLayoutPanelInner.BackColor = System.Drawing.Color.White;
            this.tableLayoutPanelInner.ColumnCount = 12;
            this.tableLayoutPanelInner.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 9.488717F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.91992F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.92469F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 9.488717F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.91992F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.92469F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 9.488717F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.91992F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 11.92469F));
            this.tableLayoutPanelInner.Controls.Add(this.pictureBoxDuration, 0, 1);
            this.tableLayoutPanelInner.Controls.Add(this.pictureBoxAmplitude, 0, 0);
            this.tableLayoutPanelInner.Controls.Add(this.labelIntensity, 1, 0);
            this.tableLayoutPanelInner.Controls.Add(this.labelDuration, 1, 1);
            this.tableLayoutPanelInner.Controls.Add(this.nudIntensity, 2, 0);
            this.tableLayoutPanelInner.Controls.Add(this.nudDuration, 2, 1);
            this.tableLayoutPanelInner.Controls.Add(this.labelIntensityUnit, 3, 0);
            this.tableLayoutPanelInner.Controls.Add(this.label3, 3, 1);
            this.tableLayoutPanelInner.Controls.Add(this.label1, 7, 0);
            this.tableLayoutPanelInner.Controls.Add(this.pictureBoxStartOffset, 4, 0);
            this.tableLayoutPanelInner.Controls.Add(this.pictureBoxPause, 4, 1);
            this.tableLayoutPanelInner.Controls.Add(this.label2, 7, 1);
            this.tableLayoutPanelInner.Controls.Add(this.labelPause, 5, 1);
            this.tableLayoutPanelInner.Controls.Add(this.labelStartOffset, 5, 0);
            this.tableLayoutPanelInner.Controls.Add(this.nudPause, 6, 1);
            this.tableLayoutPanelInner.Controls.Add(this.nudStartOffset, 6, 0);
            this.tableLayoutPanelInner.Controls.Add(this.pictureBoxRepeats, 8, 0);
            this.tableLayoutPanelInner.Controls.Add(this.pictureBoxBurstPause, 8, 1);
            this.tableLayoutPanelInner.Controls.Add(this.label4, 9, 0);
            this.tableLayoutPanelInner.Controls.Add(this.label5, 9, 1);
            this.tableLayoutPanelInner.Controls.Add(this.nudRepeats, 10, 0);
            this.tableLayoutPanelInner.Controls.Add(this.nudBurstPause, 10, 1);
            this.tableLayoutPanelInner.Controls.Add(this.label6, 11, 1);
            this.tableLayoutPanelInner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelInner.Location = new System.Drawing.Point(3, 63);
            this.tableLayoutPanelInner.Name = "tableLayoutPanelInner";
            this.tableLayoutPanelInner.RowCount = 2;
            this.tableLayoutPanelInner.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelInner.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelInner.Size = new System.Drawing.Size(739, 74);
            this.tableLayoutPanelInner.TabIndex = 1;
            // 
            // pictureBoxDuration
            // 
            this.pictureBoxDuration.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.pictureBoxDuration.Location = new System.Drawing.Point(3, 42);
            this.pictureBoxDuration.Name = "pictureBoxDuration";
            this.pictureBoxDuration.Size = new System.Drawing.Size(54, 26);
            this.pictureBoxDuration.TabIndex = 14;
            this.pictureBoxDuration.TabStop = false;
            // 
            // pictureBoxAmplitude
            // 
            this.pictureBoxAmplitude.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.pictureBoxAmplitude.Location = new System.Drawing.Point(3, 5);
            this.pictureBoxAmplitude.Name = "pictureBoxAmplitude";
            this.pictureBoxAmplitude.Size = new System.Drawing.Size(54, 26);
            this.pictureBoxAmplitude.TabIndex = 13;
            this.pictureBoxAmplitude.TabStop = false;
            // 
            // labelIntensity
            // 
            this.labelIntensity.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelIntensity.AutoSize = true;
            this.labelIntensity.Location = new System.Drawing.Point(64, 12);
            this.labelIntensity.Name = "labelIntensity";
            this.labelIntensity.Size = new System.Drawing.Size(46, 13);
            this.labelIntensity.TabIndex = 15;
            this.labelIntensity.Text = "Intensity";
            // 
            // labelDuration
            // 
            this.labelDuration.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelDuration.AutoSize = true;
            this.labelDuration.Location = new System.Drawing.Point(63, 49);
            this.labelDuration.Name = "labelDuration";
            this.labelDuration.Size = new System.Drawing.Size(47, 13);
            this.labelDuration.TabIndex = 16;
            this.labelDuration.Text = "Duration";
            // 
            // nudIntensity
            // 
            this.nudIntensity.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.nudIntensity.DecimalPlaces = 2;
            this.nudIntensity.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.nudIntensity.Location = new System.Drawing.Point(118, 8);
            this.nudIntensity.Name = "nudIntensity";
            this.nudIntensity.Size = new System.Drawing.Size(55, 20);
            this.nudIntensity.TabIndex = 17;
            this.toolTip.SetToolTip(this.nudIntensity, "Modify the pulse intensity");
            this.nudIntensity.ValueChanged += new System.EventHandler(this.OnNudIntensityValueChanged);
            // 
            // nudDuration
            // 
            this.nudDuration.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.nudDuration.Location = new System.Drawing.Point(118, 45);
            this.nudDuration.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.nudDuration.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudDuration.Name = "nudDuration";
            this.nudDuration.Size = new System.Drawing.Size(55, 20);
            this.nudDuration.TabIndex = 18;
            this.toolTip.SetToolTip(this.nudDuration, "Modify the pulse duration");
            this.nudDuration.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudDuration.ValueChanged += new System.EventHandler(this.OnNudDurationValueChanged);
            // 
            // labelIntensityUnit
            // 
            this.labelIntensityUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelIntensityUnit.AutoSize = true;
            this.labelIntensityUnit.Location = new System.Drawing.Point(182, 12);
            this.labelIntensityUnit.Name = "labelIntensityUnit";
            this.labelIntensityUnit.Size = new System.Drawing.Size(22, 13);
            this.labelIntensityUnit.TabIndex = 19;
            this.labelIntensityUnit.Text = "mA";
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(182, 49);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(20, 13);
            this.label3.TabIndex = 20;
            this.label3.Text = "ms";
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(427, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(20, 13);
            this.label1.TabIndex = 23;
            this.label1.Text = "ms";
            // 
            // pictureBoxStartOffset
            // 
            this.pictureBoxStartOffset.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.pictureBoxStartOffset.Location = new System.Drawing.Point(248, 5);
            this.pictureBoxStartOffset.Name = "pictureBoxStartOffset";
            this.pictureBoxStartOffset.Size = new System.Drawing.Size(54, 26);
            this.pictureBoxStartOffset.TabIndex = 24;
            this.pictureBoxStartOffset.TabStop = false;
            // 
            // pictureBoxPause
            // 
            this.pictureBoxPause.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.pictureBoxPause.Location = new System.Drawing.Point(248, 42);
            this.pictureBoxPause.Name = "pictureBoxPause";
            this.pictureBoxPause.Size = new System.Drawing.Size(54, 26);
            this.pictureBoxPause.TabIndex = 25;
            this.pictureBoxPause.TabStop = false;
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(427, 49);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 13);
            this.label2.TabIndex = 28;
            this.label2.Text = "ms";
            // 
            // labelPause
            // 
            this.labelPause.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelPause.AutoSize = true;
            this.labelPause.Location = new System.Drawing.Point(318, 49);
            this.labelPause.Name = "labelPause";
            this.labelPause.Size = new System.Drawing.Size(37, 13);
            this.labelPause.TabIndex = 21;
            this.labelPause.Text = "Pause";
            // 
            // labelStartOffset
            // 
            this.labelStartOffset.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelStartOffset.AutoSize = true;
            this.labelStartOffset.Location = new System.Drawing.Point(320, 5);
            this.labelStartOffset.Name = "labelStartOffset";
            this.labelStartOffset.Size = new System.Drawing.Size(35, 26);
            this.labelStartOffset.TabIndex = 26;
            this.labelStartOffset.Text = "Start Offset";
            // 
            // nudPause
            // 
            this.nudPause.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.nudPause.Location = new System.Drawing.Point(363, 45);
            this.nudPause.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.nudPause.Name = "nudPause";
            this.nudPause.Size = new System.Drawing.Size(55, 20);
            this.nudPause.TabIndex = 22;
            this.toolTip.SetToolTip(this.nudPause, "Modify the pause between pulses");
            this.nudPause.Value = new decimal(new int[] {
            200,
            0,
            0,
            0});
            this.nudPause.ValueChanged += new System.EventHandler(this.OnNudPauseValueChanged);
            // 
            // nudStartOffset
            // 
            this.nudStartOffset.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.nudStartOffset.Location = new System.Drawing.Point(363, 8);
            this.nudStartOffset.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.nudStartOffset.Name = "nudStartOffset";
            this.nudStartOffset.Size = new System.Drawing.Size(55, 20);
            this.nudStartOffset.TabIndex = 27;
            this.toolTip.SetToolTip(this.nudStartOffset, "Modify the time offset before starting the stimulus");
            this.nudStartOffset.ValueChanged += new System.EventHandler(this.OnNudStartOffsetValueChanged);
            // 
            // pictureBoxRepeats
            // 
            this.pictureBoxRepeats.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.pictureBoxRepeats.Location = new System.Drawing.Point(493, 5);
            this.pictureBoxRepeats.Name = "pictureBoxRepeats";
            this.pictureBoxRepeats.Size = new System.Drawing.Size(54, 26);
            this.pictureBoxRepeats.TabIndex = 29;
            this.pictureBoxRepeats.TabStop = false;
            // 
            // pictureBoxBurstPause
            // 
            this.pictureBoxBurstPause.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.pictureBoxBurstPause.Location = new System.Drawing.Point(493, 42);
            this.pictureBoxBurstPause.Name = "pictureBoxBurstPause";
            this.pictureBoxBurstPause.Size = new System.Drawing.Size(54, 26);
            this.pictureBoxBurstPause.TabIndex = 30;
            this.pictureBoxBurstPause.TabStop = false;
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(553, 12);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(47, 13);
            this.label4.TabIndex = 31;
            this.label4.Text = "Repeats";
            // 
            // label5
            // 
            this.label5.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(563, 49);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(37, 13);
            this.label5.TabIndex = 32;
            this.label5.Text = "Pause";
            // 
            // nudRepeats
            // 
            this.nudRepeats.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.nudRepeats.Location = new System.Drawing.Point(608, 8);
            this.nudRepeats.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.nudRepeats.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudRepeats.Name = "nudRepeats";
            this.nudRepeats.Size = new System.Drawing.Size(55, 20);
            this.nudRepeats.TabIndex = 33;
            this.toolTip.SetToolTip(this.nudRepeats, "Modify the number of pulse repeats for burst stimulation");
            this.nudRepeats.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudRepeats.ValueChanged += new System.EventHandler(this.OnNudRepeatsValueChanged);
            // 
            // nudBurstPause
            // 
            this.nudBurstPause.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.nudBurstPause.Location = new System.Drawing.Point(608, 45);
            this.nudBurstPause.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.nudBurstPause.Name = "nudBurstPause";
            this.nudBurstPause.Size = new System.Drawing.Size(55, 20);
            this.nudBurstPause.TabIndex = 34;
            this.toolTip.SetToolTip(this.nudBurstPause, "Modify the pause duration between ");
            this.nudBurstPause.Value = new decimal(new int[] {
            200,
            0,
            0,
            0});
            this.nudBurstPause.ValueChanged += new System.EventHandler(this.OnNudBurstPauseValueChanged);
            // 
            // label6
            // 
            this.label6.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(672, 49);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(20, 13);
            this.label6.TabIndex = 35;
            this.label6.Text = "ms";
            // 
            // checkBoxEnable
            // 
            this.checkBoxEnable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxEnable.AutoSize = true;
            this.checkBoxEnable.Checked = true;
            this.checkBoxEnable.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxEnable.Location = new System.Drawing.Point(372, 7);
            this.checkBoxEnable.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.checkBoxEnable.Name = "checkBoxEnable";
            this.checkBoxEnable.Size = new System.Drawing.Size(59, 17);
            this.checkBoxEnable.TabIndex = 1;
            this.checkBoxEnable.Text = "Enable";
            this.checkBoxEnable.UseVisualStyleBackColor = true;
            this.checkBoxEnable.CheckedChanged += new System.EventHandler(this.OnCheckBoxEnableCheckedChanged);
            // 
            // LedChannelSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "LedChannelSettingsDlg";
            this.Size = new System.Drawing.Size(745, 396);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanelInner.ResumeLayout(false);
            this.tableLayoutPanelInner.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDuration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAmplitude)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudIntensity)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDuration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStartOffset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPause)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPause)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStartOffset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRepeats)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBurstPause)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudRepeats)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBurstPause)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// mA back to nA, truncated to a whole number: 1.25 mA stores 1250000.
        /// </summary>
        private void OnNudIntensityValueChanged(object sender, EventArgs e)
        {
            stimulus.Amplitude = (long)(nudIntensity.Value * 1000000);
            SignalUpdate();
        }

        /// <summary>
        /// ms to µs: 3 ms stores 3000; any sub-millisecond part of the stored value is replaced
        /// once this runs.
        /// </summary>
        private void OnNudDurationValueChanged(object sender, EventArgs e)
        {
            stimulus.Duration = (long)(nudDuration.Value * 1000);
            SignalUpdate();
        }

        /// <summary>
        /// Pause in ms stored as µs, the same scale as duration.
        /// </summary>
        private void OnNudPauseValueChanged(object sender, EventArgs e)
        {
            stimulus.Pause = (long)(nudPause.Value * 1000);
            SignalUpdate();
        }

        /// <summary>
        /// Disabling the inner grid greys out every field of this LED; UpdateStimulusDisplay clears
        /// the preview when Enabled is false.
        /// </summary>
        private void OnCheckBoxEnableCheckedChanged(object sender, EventArgs e)
        {
            tableLayoutPanelInner.Enabled = checkBoxEnable.Checked;
            stimulus.Enabled = checkBoxEnable.Checked;
            SignalUpdate();
            EvtEnableChanged?.Invoke(this, new LedEnableChangedEventArgs(led.ID, stimulus.Enabled));
        }

        /// <summary>
        /// Every stored change ends here: the preview is redrawn before listeners are told, so they
        /// see an up-to-date panel.
        /// </summary>
        private void SignalUpdate()
        {
            UpdateStimulusDisplay();
            EvtSettingChanged?.Invoke(this, new SettingChangedEventArgs(led.ID));
        }

        /// <summary>
        /// Start offset in ms stored as µs.
        /// </summary>
        private void OnNudStartOffsetValueChanged(object sender, EventArgs e)
        {
            stimulus.StartOffsetDuration = (long)(nudStartOffset.Value * 1000);
            SignalUpdate();
        }

        /// <summary>
        /// A count of 1 turns burst mode off and disables the inter-burst pause; any other count
        /// turns it on, e.g. 3 means three pulses per burst.
        /// </summary>
        private void OnNudRepeatsValueChanged(object sender, EventArgs e)
        {
            stimulus.BurstPulseCount = (int)nudRepeats.Value;
            if (nudRepeats.Value == 1)
            {
                stimulus.BurstStimulationOn = false;
                nudBurstPause.Enabled = false;
            }
            else
            {
                stimulus.BurstStimulationOn = true;
                nudBurstPause.Enabled = true;
            }
            SignalUpdate();
        }

        /// <summary>
        /// Pause between bursts in ms stored as µs; the preview only uses it when burst mode is on.
        /// </summary>
        private void OnNudBurstPauseValueChanged(object sender, EventArgs e)
        {
            stimulus.InterBurstIntervalDuration = (long)(nudBurstPause.Value * 1000);
            SignalUpdate();
        }

        /// <summary>
        /// Draws one period up to the first repeat as a step line in ms. The axes get a 10 percent
        /// margin on each side, e.g. a 50 ms span shows -5 to 55 and 2 mA shows -0.2 to 2.2.
        /// </summary>
        private void UpdateStimulusDisplay()
        {
            // Skips until Populate has provided both the stimulus and the series.
            if (stimulus == null || previewLine == null)
            {
                return;
            }

            previewLine.Clear();

            if (!stimulus.Enabled)
            {
                return;
            }

            // The span is read in µs and scaled by 0.001 to the ms used on the time axis.
            double minFirstRepeatTimeStamp = stimulus.GetTotalDurationUntilFirstRepeat() * 0.001;

            double maxAmp = AmplitudeConverter(stimulus.Amplitude);

            tChartPreview.Axes.Bottom.Minimum = -minFirstRepeatTimeStamp / 10.0;
            tChartPreview.Axes.Bottom.Maximum = minFirstRepeatTimeStamp + minFirstRepeatTimeStamp / 10.0;
            tChartPreview.Axes.Left.Minimum = -maxAmp / 10.0;
            tChartPreview.Axes.Left.Maximum = maxAmp + maxAmp / 10.0;

            // Example with no offset, 1 ms pulses, a 2 ms pause and a 6 ms span: points (0,0),
            // (0,A), (1,A), (1,0), (3,0), (3,A), (4,A), (4,0), (6,0), then the closing (6,0).
            double time = 0;
            int burstPulseCount = 0;
            if (stimulus.Enabled)
            {
                // First sample
                previewLine.Add(time, 0);

                // Advance time if Start offset
                time += stimulus.StartOffsetDuration * 0.001;

                // Second sample at start
                if (stimulus.StartOffsetDuration > 0)
                {
                    previewLine.Add(time, 0);
                }

                while (time < minFirstRepeatTimeStamp)
                {
                    // Add a non-zero point
                    previewLine.Add(time, AmplitudeConverter(stimulus.Amplitude));

                    // Advance time by the pulse duration
                    time += stimulus.Duration * 0.001;
                    // Stops as soon as a pulse or gap would end past the span; the closing point
                    // at the span end then finishes the line.
                    if (time > minFirstRepeatTimeStamp)
                        break;

                    // Add a non-zero point
                    previewLine.Add(time, AmplitudeConverter(stimulus.Amplitude));

                    // Add a zero point
                    previewLine.Add(time, 0);

                    // Counts pulses in the current burst. After BurstPulseCount of them, the
                    // inter-burst interval takes the place of the normal pause. With 3 pulses, the
                    // first two are followed by Pause and the third by InterBurstIntervalDuration,
                    // then the count restarts.
                    burstPulseCount++;

                    if (stimulus.BurstStimulationOn && burstPulseCount >= stimulus.BurstPulseCount)
                    {
                        // Advance time by the pause
                        time += stimulus.InterBurstIntervalDuration * 0.001;
                        if (time > minFirstRepeatTimeStamp)
                            break;

                        // Add a zero point
                        previewLine.Add(time, 0);
                        burstPulseCount = 0;
                    }
                    else
                    {
                        // Advance time by the pause
                        time += stimulus.Pause * 0.001;
                        if (time > minFirstRepeatTimeStamp)
                            break;

                        // Add a zero point
                        previewLine.Add(time, 0);
                    }
                }
            }

            // Last sample at the end
            previewLine.Add(minFirstRepeatTimeStamp, 0);

            previewLine.Visible = stimulus.Enabled;
        }

        /// <summary>
        /// Recomputes limits when the user toggles the box. The call back into UpdateMaxCurrentMode
        /// sets Checked to its current value, so no further event fires.
        /// </summary>
        private void OnCheckBoxMaxCurrentCheckedChanged(object sender, EventArgs e)
        {
            UpdateMaxCurrentMode(checkBoxMaxCurrent.Checked);
        }

        /// <summary>
        /// In max current mode the pause must keep the duty cycle: minimum pause = max duration ×
        /// (100 / duty cycle − 1). For example, 10000 µs at 25 gives 10000 × 3 = 30000 µs, shown as
        /// 30 ms, and burst pause gets the same floor. Changing Maximum or Minimum clamps a field's
        /// Value when it falls outside, which raises its handler and rewrites the stimulus.
        /// </summary>
        private void UpdateMaxCurrentMode(bool modeEnabled)
        {
            if (modeEnabled)
            {
                nudIntensity.Maximum = led.MaxCurrent / 1000000.0m; // nA => mA
                nudDuration.Maximum = (long)(led.MaxDurationForMaxCurrent * 0.001); // us => ms
                nudPause.Minimum = (long)(led.MaxDurationForMaxCurrent * (100.0 / led.MaxDutyCycleForMaxCurrent - 1.0) * 0.001);
                nudBurstPause.Minimum = nudPause.Minimum;
            }
            else
            {
                nudIntensity.Maximum = led.MaxContinuousCurrent / 1000000.0m; // nA => mA
                nudPause.Minimum = 0;
                nudDuration.Maximum = 1000000;
                nudBurstPause.Minimum = 0;
            }
            checkBoxMaxCurrent.Checked = modeEnabled;
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// Edited in place by the handlers; null until Populate.
        /// </summary>
        private LedStimulusLedDefinition stimulus;
        /// <summary>
        /// Supplies the current limits and the ID sent with both events.
        /// </summary>
        private InfoLed led;

        /// <summary>
        /// Created in InitializeTChart rather than the designer.
        /// </summary>
        private Branelor.TChart.FastLine.TChartWithMutex tChartPreview;
        /// <summary>
        /// Null until Populate; UpdateStimulusDisplay skips while it is null.
        /// </summary>
        private Line previewLine;

        #endregion Fields

        private System.ComponentModel.IContainer components;

        #region UI

        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private Label labelLedName;
        private TableLayoutPanel tableLayoutPanelInner;
        private PictureBox pictureBoxDuration;
        private PictureBox pictureBoxAmplitude;
        private Label labelIntensity;
        private Label labelDuration;
        private NumericUpDown nudIntensity;
        private NumericUpDown nudDuration;
        private Label labelIntensityUnit;
        private Label label3;
        private Label labelPause;
        private NumericUpDown nudPause;
        private Label label1;
        private PictureBox pictureBoxStartOffset;
        private PictureBox pictureBoxPause;
        private Label label2;
        private Label labelStartOffset;
        private NumericUpDown nudStartOffset;
        private PictureBox pictureBoxRepeats;
        private PictureBox pictureBoxBurstPause;
        private Label label4;
        private Label label5;
        private NumericUpDown nudRepeats;
        private NumericUpDown nudBurstPause;
        private Label label6;
        private CheckBox checkBoxMaxCurrent;
        private CheckBox checkBoxEnable;
        private ToolTip toolTip;

        #endregion UI
    }

    #endregion Classes
}
