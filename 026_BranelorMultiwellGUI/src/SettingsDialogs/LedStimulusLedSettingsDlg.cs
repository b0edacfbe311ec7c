/*
 * A WinForms user control that edits one LED's entry in a stimulus sequence: intensity, pulse
 * duration, pause and an enable flag. Populate loads an InfoLed and its
 * LedStimulusLedSequenceElement, converts the stored values for display (amplitude divided by
 * 1,000,000, times from microseconds to milliseconds) and draws three pulse icons in the LED's
 * colour. Each later edit converts the box value back, writes it into that same element object and
 * raises EvtSettingChanged with the LED ID. The enable box and the two arrow buttons raise their
 * own events and leave any reordering to the owner, which also sets arrow availability through
 * MoveLeftEnabled, MoveRightEnabled and EnableControls.
 */
namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    using Branelor.Multiwell.GUI.Properties;
    using Branelor.Multiwell.GUI.Utils;
    using Branelor.Multiwell.Settings.Stimulator;
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using GalmeNex;
    using Svg;

    public class LedStimulusLedSettingsDlg : UserControl
    {
        /// <summary>
        /// Lets UpdateMoveButtons re-queue itself on the UI thread through BeginInvoke.
        /// </summary>
        private delegate void DelegateUpdateMoveButtons();

        /// <summary>
        /// Edited in place by every handler, which also reads led.ID, so Populate must run before
        /// any user input reaches a handler.
        /// </summary>
        private LedStimulusLedSequenceElement stimulus = null;
        private InfoLed led;

        /// <summary>
        /// Intensity is kept in display units (stored Amplitude / 1,000,000); duration and pause
        /// are kept in microseconds, as stored in the element.
        /// </summary>
        private decimal currentIntensity;
        private long currentDuration;
        private long currentPause;

        /// <summary>
        /// Desired arrow states; they are applied to the buttons only through UpdateMoveButtons.
        /// </summary>
        private bool moveLeftEnabled;
        private bool moveRightEnabled;

        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableLayoutPanelOuter;
        private TableLayoutPanel tableLayoutPanelInner;
        private Label labelIntensity;
        private Label labelDuration;
        private NumericUpDown nudIntensity;
        private NumericUpDown nudDuration;
        private Label labelIntensityUnit;
        private Label label3;
        private NumericUpDown nudPause;
        private Label labelPause;
        private Label label1;
        private TableLayoutPanel tableLayoutPanelLed;
        private Label labelLedName;
        private CheckBox checkBoxEnable;
        private Button buttonMoveLeft;
        private Button buttonMoveRight;
        private ToolTip toolTip1;
        private PictureBox pictureBoxPause;
        private PictureBox pictureBoxDuration;
        private PictureBox pictureBoxAmplitude;

        /// <summary>
        /// Type class for event argument
        /// </summary>
        public class SettingChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Carries the InfoLed.ID of the LED this control was populated with.
            /// </summary>
            public int LED { get; set; }
            public SettingChangedEventArgs(int led)
            {
                this.LED = led;
            }
        }

        /// <summary>
        /// Shared by EvtMoveLeft and EvtMoveRight; only the event raised tells the direction.
        /// </summary>
        public class PositionChangedEventArgs : EventArgs
        {
            public int LED { get; set; }
            public PositionChangedEventArgs(int led)
            {
                this.LED = led;
            }
        }

        /// <summary>
        /// Event triggered by value update in the user control
        /// </summary>
        public event EventHandler<SettingChangedEventArgs> EvtSettingChanged;
        /// <summary>
        /// Raised after EvtSettingChanged for the same checkbox change, carrying the element's new
        /// Enabled value.
        /// </summary>
        public event EventHandler<LedEnableChangedEventArgs> EvtEnableChanged;
        public event EventHandler<PositionChangedEventArgs> EvtMoveLeft;
        public event EventHandler<PositionChangedEventArgs> EvtMoveRight;

        public bool MoveLeftEnabled
        {
            get { return this.moveLeftEnabled; }
            set
            {
                this.moveLeftEnabled = value;
                UpdateMoveButtons();
            }
        }

        public bool MoveRightEnabled
        {
            get { return this.moveRightEnabled; }
            set
            {
                this.moveRightEnabled = value;
                UpdateMoveButtons();
            }
        }

        /// <summary>
        /// Both arrows start as allowed, matching the designer, where both buttons are enabled.
        /// </summary>
        public LedStimulusLedSettingsDlg()
        {
            InitializeComponent();
            this.moveLeftEnabled = true;
            this.moveRightEnabled = true;
        }

        /// <summary>
        /// Needs led to be set, so it is called at the end of Populate; icons are sized to the
        /// picture boxes at that moment and are not redrawn on resize.
        /// </summary>
        private void InitializePulseSvg()
        {
            Color ledColor = LedColorCreator.GetLedColor(this.led);
            this.pictureBoxAmplitude.Image = CreateAmplitudePulseBitmap(ledColor, this.pictureBoxAmplitude.Width, this.pictureBoxAmplitude.Height);
            this.pictureBoxDuration.Image = CreateDurationPulseBitmap(ledColor, this.pictureBoxDuration.Width, this.pictureBoxDuration.Height);
            this.pictureBoxPause.Image = CreatePausePulseBitmap(ledColor, this.pictureBoxPause.Width, this.pictureBoxPause.Height);
        }

        /// <summary>
        /// Draws a pulse outline whose vertical edges, at 10% and 50% of the width, are in the LED
        /// colour, while the top and bottom lines are light gray. The horizontal lines are shifted
        /// by half the pen width (2 px) so their ends meet the edges at the corners; for a 54×26
        /// box the edges sit at x 5.4 and 27, the top at y 2.6 and the bottom at y 21.4.
        /// </summary>
        private Bitmap CreateAmplitudePulseBitmap(Color color, int width, int height)
        {
            Bitmap newBitmap = new Bitmap(width, height);
            int penWidth = 4;
            using (Graphics newGraphics = Graphics.FromImage(newBitmap))
            {
                using (Pen newPen = new Pen(Color.LightGray, penWidth))
                {
                    newPen.EndCap = LineCap.Square;
                    newGraphics.DrawLine(newPen, 0.1f * width- penWidth/2, 0.1f * height, 0.5f * width, 0.1f * height);
                    newGraphics.DrawLine(newPen, 0.5f * width+ penWidth/2, 0.9f * height- penWidth/2, 0.9f * width, 0.9f * height - penWidth / 2);
                }
                using (Pen newPen = new Pen(color, penWidth))
                {
                    newPen.EndCap = LineCap.Square;
                    newGraphics.DrawLine(newPen, 0.1f * width, 0.9f * height, 0.1f * width, 0.1f * height);
                    newGraphics.DrawLine(newPen, 0.5f * width, 0.9f * height, 0.5f * width, 0.1f * height);
                }
            }
            return newBitmap;
        }

        /// <summary>
        /// Same outline as the amplitude icon, but only the top line from 10% to 50% of the width
        /// is coloured; the edges and the bottom line are gray.
        /// </summary>
        private Bitmap CreateDurationPulseBitmap(Color color, int width, int height)
        {
            Bitmap newBitmap = new Bitmap(width, height);
            int penWidth = 4;
            using (Graphics newGraphics = Graphics.FromImage(newBitmap))
            {
                using (Pen newPen = new Pen(Color.LightGray, penWidth))
                {
                    newPen.EndCap = LineCap.Square;
                    newGraphics.DrawLine(newPen, 0.1f * width, 0.9f * height, 0.1f * width, 0.1f * height);
                    newGraphics.DrawLine(newPen, 0.5f * width, 0.9f * height, 0.5f * width, 0.1f * height);
                    newGraphics.DrawLine(newPen, 0.5f * width+ penWidth / 2, 0.9f * height - penWidth / 2, 0.9f * width, 0.9f * height - penWidth / 2);
                }
                using (Pen newPen = new Pen(color, penWidth))
                {
                    newPen.EndCap = LineCap.Square;
                    newGraphics.DrawLine(newPen, 0.1f * width - penWidth / 2, 0.1f * height, 0.5f * width, 0.1f * height);
                }
            }
            return newBitmap;
        }
        
        /// <summary>
        /// Same outline again; only the bottom line from 50% to 90% of the width, after the second
        /// edge, is coloured.
        /// </summary>
        private Bitmap CreatePausePulseBitmap(Color color, int width, int height)
        {
            Bitmap newBitmap = new Bitmap(width, height);
            int penWidth = 4;
            using (Graphics newGraphics = Graphics.FromImage(newBitmap))
            {
                using (Pen newPen = new Pen(Color.LightGray, penWidth))
                {
                    newPen.EndCap = LineCap.Square;
                    newGraphics.DrawLine(newPen, 0.1f * width - penWidth / 2, 0.1f * height, 0.5f * width, 0.1f * height);
                    newGraphics.DrawLine(newPen, 0.1f * width, 0.9f * height, 0.1f * width, 0.1f * height);
                    newGraphics.DrawLine(newPen, 0.5f * width, 0.9f * height, 0.5f * width, 0.1f * height);
                }
                using (Pen newPen = new Pen(color, penWidth))
                {
                    newPen.EndCap = LineCap.Square;
                    newGraphics.DrawLine(newPen, 0.5f * width + penWidth / 2, 0.9f * height - penWidth / 2, 0.9f * width, 0.9f * height - penWidth / 2);
                }
            }
            return newBitmap;
        }

        /// <summary>
        /// led must not be null even when stimulus is given, since its ID, name and wavelength are
        /// read. Intensity is clamped to maxIntensity: an Amplitude of 25,000,000 with maxIntensity
        /// 20 becomes 25, then 20.
        /// </summary>
        public void Populate(GalmeNex.InfoLed led, LedStimulusLedSequenceElement stimulus, long minimumPause, double maxIntensity)
        {
            this.stimulus = stimulus ?? new LedStimulusLedSequenceElement(led.ID);
            this.led = led;
            this.labelLedName.Text = led.Name + " (" + led.Wavelength.ToString() + " nm)";
            this.currentIntensity = Math.Min((decimal)maxIntensity, (decimal)this.stimulus.Amplitude / 1000000); // [nA]
            this.currentDuration = this.stimulus.Duration;  // [µs]
            this.currentPause = this.stimulus.Pause;        // [µs]

            // Duration is truncated to whole milliseconds for display. For example, 2500 µs shows
            // as 2. The designer Minimum of 1 applies, so values under 1000 µs show as 1.
            this.nudDuration.ValueChanged -= this.OnNudDurationValueChanged;
            this.nudDuration.Value = Math.Max(this.nudDuration.Minimum, (long)(currentDuration * 0.001));   // [ms]
            // Reattached only after the value is set, so loading does not write the truncated
            // display value back into stimulus.Duration.
            this.nudDuration.ValueChanged += this.OnNudDurationValueChanged;
            // Maximum is set before Value, and currentIntensity is already clamped to it, so the
            // assignment stays within range.
            this.nudIntensity.Maximum = (decimal)maxIntensity;
            // This handler stays attached: when the value differs from what the box shows,
            // OnNudIntensityValueChanged stores it in Amplitude and raises EvtSettingChanged
            // during loading.
            this.nudIntensity.Value = currentIntensity;
            this.nudPause.ValueChanged -= this.OnNudPauseValueChanged;
            // Changed while the pause handler is detached, so neither this nor the next line
            // writes to the element. For example, minimumPause 1500 µs gives a minimum of 1 ms.
            this.nudPause.Minimum = (long)(minimumPause * 0.001);       // [ms]
            // A stored pause below the minimum is shown raised to it, e.g. 100,000 µs with a 200
            // ms minimum shows 200, but stimulus.Pause keeps 100,000 until the user edits the box.
            this.nudPause.Value = Math.Max(this.nudPause.Minimum, (long)(this.stimulus.Pause * 0.001));  // [ms]
            this.nudPause.ValueChanged += this.OnNudPauseValueChanged;

            // Raises CheckedChanged only if this differs from the current state, which then runs
            // the full enable handler, including both events.
            this.checkBoxEnable.Checked = this.stimulus.Enabled;
            InitializePulseSvg();
        }

        /// <summary>
        /// The box only changes after Populate, so stimulus is set here.
        /// </summary>
        private void OnNudIntensityValueChanged(object sender, EventArgs e)
        {
            this.currentIntensity = this.nudIntensity.Value;
            SetIntensity();
        }

        /// <summary>
        /// Amplitude is truncated to a whole number, e.g. 1.25 becomes 1,250,000. Writing back the
        /// same box value raises no new ValueChanged, so there is no loop.
        /// </summary>
        private void SetIntensity()
        {
            this.stimulus.Amplitude = (long)(this.currentIntensity * 1000000);     // [nA]
            this.nudIntensity.Value = currentIntensity;
            SignalUpdate();
        }

        private void OnNudDurationValueChanged(object sender, EventArgs e)
        {
            this.currentDuration = (long)(this.nudDuration.Value * 1000);      // [µs]
            SetDuration();
        }

        /// <summary>
        /// Round trip 5 ms → 5000 µs → 5 leaves the box value unchanged, so setting it raises no
        /// second ValueChanged.
        /// </summary>
        private void SetDuration()
        {
            long durationInUs = this.currentDuration;
            this.stimulus.Duration = durationInUs;
            this.nudDuration.Value = (long)(durationInUs * 0.001);             // [ms]
            SignalUpdate();
        }

        private void OnNudPauseValueChanged(object sender, EventArgs e)
        {
            // Pause is written straight into the element without the write-back step used for
            // intensity and duration.
            this.currentPause = (long)(this.nudPause.Value * 1000);            // [µs]
            this.stimulus.Pause = this.currentPause;
            SignalUpdate();
        }

        /// <summary>
        /// Disabling the inner panel greys out all three numeric boxes while the LED is off; the
        /// header row stays usable.
        /// </summary>
        private void OnCheckBoxEnableCheckedChanged(object sender, EventArgs e)
        {
            bool enabled = this.checkBoxEnable.Checked;
            this.tableLayoutPanelInner.Enabled = enabled;
            this.stimulus.Enabled = enabled;
            SignalUpdate();
            this.EvtEnableChanged?.Invoke(this, new LedEnableChangedEventArgs(this.led.ID, this.stimulus.Enabled));
        }

        /// <summary>
        /// Forward user control change to the owning windows
        /// </summary>
        private void SignalUpdate()
        {
            // Carries only the LED ID; the new values are in the element passed to Populate, which
            // this control edits in place.
            this.EvtSettingChanged?.Invoke(this, new SettingChangedEventArgs(this.led.ID));
        }

        /// <summary>
        /// Only raises the event; the control changes neither its position nor MoveLeftEnabled
        /// itself.
        /// </summary>
        private void OnButtonMoveLeftClick(object sender, EventArgs e)
        {
            this.EvtMoveLeft?.Invoke(this, new PositionChangedEventArgs(this.led.ID));
        }

        private void OnButtonMoveRightClick(object sender, EventArgs e)
        {
            this.EvtMoveRight?.Invoke(this, new PositionChangedEventArgs(this.led.ID));
        }

        /// <summary>
        /// When called off the UI thread it queues itself and returns; the queued call reads the
        /// properties when it runs, so the latest flags are applied.
        /// </summary>
        private void UpdateMoveButtons()
        {
            if (this.InvokeRequired == true)
            {
                this.BeginInvoke(new DelegateUpdateMoveButtons(UpdateMoveButtons));
            }
            else
            {
                this.buttonMoveLeft.Enabled = MoveLeftEnabled;
                this.buttonMoveRight.Enabled = MoveRightEnabled;
            }
        }

        /// <summary>
        /// Enables or disables all control in the user control
        /// </summary>
        /// <param name="enable">Enables/disbale all controls</param>
        public void EnableControls(bool enable)
        {
            // Leaves tableLayoutPanelInner.Enabled, which the enable checkbox sets, as it is.
            this.checkBoxEnable.Enabled = enable;
            // Passing true enables both arrows regardless of MoveLeftEnabled and MoveRightEnabled;
            // those flags are applied again only when one of them is next set.
            this.buttonMoveLeft.Enabled = enable;
            this.buttonMoveRight.Enabled = enable;
            this.nudDuration.SetReadOnly(!enable);
            this.nudIntensity.SetReadOnly(!enable);
            this.nudPause.SetReadOnly(!enable);
        }

        /// <summary>
        /// The components container owns toolTip1; base.Dispose then releases the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a header row (LED name, enable box, two arrows) above a three-row grid for
        /// amplitude, duration and pause, each with icon, label, numeric box and unit. The pause
        /// minimum of 200 set here is replaced in Populate.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableLayoutPanelOuter = new TableLayoutPanel();
            this.tableLayoutPanelInner = new TableLayoutPanel();
            this.labelIntensity = new Label();
            this.labelDuration = new Label();
            this.nudIntensity = new NumericUpDown();
            this.nudDuration = new NumericUpDown();
            this.labelIntensityUnit = new Label();
            this.label3 = new Label();
            this.label1 = new Label();
            this.nudPause = new NumericUpDown();
            this.labelPause = new Label();
            this.tableLayoutPanelLed = new TableLayoutPanel();
            this.labelLedName = new Label();
            this.checkBoxEnable = new CheckBox();
            this.toolTip1 = new ToolTip(this.components);
            this.pictureBoxPause = new PictureBox();
            this.pictureBoxDuration = new PictureBox();
            this.pictureBoxAmplitude = new PictureBox();
            this.buttonMoveLeft = new Button();
            this.buttonMoveRight = new Button();
            this.tableLayoutPanelOuter.SuspendLayout();
            this.tableLayoutPanelInner.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudIntensity)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDuration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPause)).BeginInit();
            this.tableLayoutPanelLed.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPause)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDuration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAmplitude)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanelOuter
            // 
            this.tableLayoutPanelOuter.ColumnCount = 1;
            this.tableLayoutPanelOuter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelOuter.Controls.Add(this.tableLayoutPanelInner, 0, 1);
            this.tableLayoutPanelOuter.Controls.Add(this.tableLayoutPanelLed, 0, 0);
            this.tableLayoutPanelOuter.Dock = DockStyle.Fill;
            this.tableLayoutPanelOuter.Location = new Point(0, 0);
            this.tableLayoutPanelOuter.Name = "tableLayoutPanelOuter";
            this.tableLayoutPanelOuter.RowCount = 2;
            this.tableLayoutPanelOuter.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanelOuter.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelOuter.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelOuter.Size = new Size(242, 135);
            this.tableLayoutPanelOuter.TabIndex = 0;
            // 
            // tableLayoutPanelInner
            // 
            this.tableLayoutPanelInner.ColumnCount = 4;
            this.tableLayoutPanelInner.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelInner.Controls.Add(this.pictureBoxPause, 0, 2);
            this.tableLayoutPanelInner.Controls.Add(this.pictureBoxDuration, 0, 1);
            this.tableLayoutPanelInner.Controls.Add(this.labelIntensity, 1, 0);
            this.tableLayoutPanelInner.Controls.Add(this.labelDuration, 1, 1);
            this.tableLayoutPanelInner.Controls.Add(this.nudIntensity, 2, 0);
            this.tableLayoutPanelInner.Controls.Add(this.nudDuration, 2, 1);
            this.tableLayoutPanelInner.Controls.Add(this.labelIntensityUnit, 3, 0);
            this.tableLayoutPanelInner.Controls.Add(this.label3, 3, 1);
            this.tableLayoutPanelInner.Controls.Add(this.label1, 3, 2);
            this.tableLayoutPanelInner.Controls.Add(this.pictureBoxAmplitude, 0, 0);
            this.tableLayoutPanelInner.Controls.Add(this.nudPause, 2, 2);
            this.tableLayoutPanelInner.Controls.Add(this.labelPause, 1, 2);
            this.tableLayoutPanelInner.Dock = DockStyle.Fill;
            this.tableLayoutPanelInner.Location = new Point(3, 33);
            this.tableLayoutPanelInner.Name = "tableLayoutPanelInner";
            this.tableLayoutPanelInner.RowCount = 3;
            this.tableLayoutPanelInner.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanelInner.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanelInner.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanelInner.Size = new Size(236, 99);
            this.tableLayoutPanelInner.TabIndex = 1;
            // 
            // labelIntensity
            // 
            this.labelIntensity.Anchor = AnchorStyles.Right;
            this.labelIntensity.AutoSize = true;
            this.labelIntensity.Location = new Point(64, 10);
            this.labelIntensity.Name = "labelIntensity";
            this.labelIntensity.Size = new Size(46, 13);
            this.labelIntensity.TabIndex = 1;
            this.labelIntensity.Text = "Intensity";
            // 
            // labelDuration
            // 
            this.labelDuration.Anchor = AnchorStyles.Right;
            this.labelDuration.AutoSize = true;
            this.labelDuration.Location = new Point(63, 43);
            this.labelDuration.Name = "labelDuration";
            this.labelDuration.Size = new Size(47, 13);
            this.labelDuration.TabIndex = 2;
            this.labelDuration.Text = "Duration";
            // 
            // nudIntensity
            // 
            this.nudIntensity.Anchor = AnchorStyles.None;
            this.nudIntensity.DecimalPlaces = 2;
            this.nudIntensity.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            this.nudIntensity.Location = new Point(116, 6);
            this.nudIntensity.Name = "nudIntensity";
            this.nudIntensity.Size = new Size(64, 20);
            this.nudIntensity.TabIndex = 4;
            this.nudIntensity.ValueChanged += new EventHandler(this.OnNudIntensityValueChanged);
            // 
            // nudDuration
            // 
            this.nudDuration.Anchor = AnchorStyles.None;
            this.nudDuration.Location = new Point(116, 39);
            this.nudDuration.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.nudDuration.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudDuration.Name = "nudDuration";
            this.nudDuration.Size = new Size(64, 20);
            this.nudDuration.TabIndex = 5;
            this.nudDuration.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudDuration.ValueChanged += new EventHandler(this.OnNudDurationValueChanged);
            // 
            // labelIntensityUnit
            // 
            this.labelIntensityUnit.Anchor = AnchorStyles.Left;
            this.labelIntensityUnit.AutoSize = true;
            this.labelIntensityUnit.Location = new Point(186, 10);
            this.labelIntensityUnit.Name = "labelIntensityUnit";
            this.labelIntensityUnit.Size = new Size(22, 13);
            this.labelIntensityUnit.TabIndex = 7;
            this.labelIntensityUnit.Text = "mA";
            // 
            // label3
            // 
            this.label3.Anchor = AnchorStyles.Left;
            this.label3.AutoSize = true;
            this.label3.Location = new Point(186, 43);
            this.label3.Name = "label3";
            this.label3.Size = new Size(20, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "ms";
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(186, 76);
            this.label1.Name = "label1";
            this.label1.Size = new Size(20, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "ms";
            // 
            // nudPause
            // 
            this.nudPause.Anchor = AnchorStyles.None;
            this.nudPause.Location = new Point(116, 72);
            this.nudPause.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.nudPause.Minimum = new decimal(new int[] { 200, 0, 0, 0 });
            this.nudPause.Name = "nudPause";
            this.nudPause.Size = new Size(64, 20);
            this.nudPause.TabIndex = 11;
            this.nudPause.Value = new decimal(new int[] { 200, 0, 0, 0 });
            this.nudPause.ValueChanged += new EventHandler(this.OnNudPauseValueChanged);
            // 
            // labelPause
            // 
            this.labelPause.Anchor = AnchorStyles.Right;
            this.labelPause.AutoSize = true;
            this.labelPause.Location = new Point(73, 76);
            this.labelPause.Name = "labelPause";
            this.labelPause.Size = new Size(37, 13);
            this.labelPause.TabIndex = 9;
            this.labelPause.Text = "Pause";
            // 
            // tableLayoutPanelLed
            // 
            this.tableLayoutPanelLed.ColumnCount = 4;
            this.tableLayoutPanelLed.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 65.24064F));
            this.tableLayoutPanelLed.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 34.75936F));
            this.tableLayoutPanelLed.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelLed.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 27F));
            this.tableLayoutPanelLed.Controls.Add(this.labelLedName, 0, 0);
            this.tableLayoutPanelLed.Controls.Add(this.checkBoxEnable, 1, 0);
            this.tableLayoutPanelLed.Controls.Add(this.buttonMoveLeft, 2, 0);
            this.tableLayoutPanelLed.Controls.Add(this.buttonMoveRight, 3, 0);
            this.tableLayoutPanelLed.Dock = DockStyle.Fill;
            this.tableLayoutPanelLed.Location = new Point(3, 3);
            this.tableLayoutPanelLed.Name = "tableLayoutPanelLed";
            this.tableLayoutPanelLed.RowCount = 1;
            this.tableLayoutPanelLed.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelLed.Size = new Size(236, 24);
            this.tableLayoutPanelLed.TabIndex = 2;
            // 
            // labelLedName
            // 
            this.labelLedName.Anchor = AnchorStyles.Left;
            this.labelLedName.AutoSize = true;
            this.labelLedName.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelLedName.Location = new Point(3, 2);
            this.labelLedName.Name = "labelLedName";
            this.labelLedName.Size = new Size(103, 20);
            this.labelLedName.TabIndex = 1;
            this.labelLedName.Text = "LED (xyz nm)";
            // 
            // checkBoxEnable
            // 
            this.checkBoxEnable.Anchor = AnchorStyles.Left;
            this.checkBoxEnable.AutoSize = true;
            this.checkBoxEnable.Checked = true;
            this.checkBoxEnable.CheckState = CheckState.Checked;
            this.checkBoxEnable.Location = new Point(126, 3);
            this.checkBoxEnable.Name = "checkBoxEnable";
            this.checkBoxEnable.Size = new Size(59, 17);
            this.checkBoxEnable.TabIndex = 2;
            this.checkBoxEnable.Text = "Enable";
            this.checkBoxEnable.UseVisualStyleBackColor = true;
            this.checkBoxEnable.CheckedChanged += new EventHandler(this.OnCheckBoxEnableCheckedChanged);
            // 
            // pictureBoxPause
            // 
            this.pictureBoxPause.Anchor = AnchorStyles.Right;
            this.pictureBoxPause.Location = new Point(3, 69);
            this.pictureBoxPause.Name = "pictureBoxPause";
            this.pictureBoxPause.Size = new Size(54, 26);
            this.pictureBoxPause.TabIndex = 14;
            this.pictureBoxPause.TabStop = false;
            // 
            // pictureBoxDuration
            // 
            this.pictureBoxDuration.Anchor = AnchorStyles.Right;
            this.pictureBoxDuration.Location = new Point(3, 36);
            this.pictureBoxDuration.Name = "pictureBoxDuration";
            this.pictureBoxDuration.Size = new Size(54, 26);
            this.pictureBoxDuration.TabIndex = 13;
            this.pictureBoxDuration.TabStop = false;
            // 
            // pictureBoxAmplitude
            // 
            this.pictureBoxAmplitude.Anchor = AnchorStyles.Right;
            this.pictureBoxAmplitude.Location = new Point(3, 3);
            this.pictureBoxAmplitude.Name = "pictureBoxAmplitude";
            this.pictureBoxAmplitude.Size = new Size(54, 26);
            this.pictureBoxAmplitude.TabIndex = 12;
            this.pictureBoxAmplitude.TabStop = false;
            // 
            // buttonMoveLeft
            // 
            this.buttonMoveLeft.Image = Resources.Multiwell_chevron_left;
            this.buttonMoveLeft.Location = new Point(192, 3);
            this.buttonMoveLeft.Name = "buttonMoveLeft";
            this.buttonMoveLeft.Size = new Size(14, 18);
            this.buttonMoveLeft.TabIndex = 3;
            this.buttonMoveLeft.UseVisualStyleBackColor = true;
            this.buttonMoveLeft.Click += new EventHandler(this.OnButtonMoveLeftClick);
            // 
            // buttonMoveRight
            // 
            this.buttonMoveRight.Image = Resources.Multiwell_chevron_right;
            this.buttonMoveRight.Location = new Point(212, 3);
            this.buttonMoveRight.Name = "buttonMoveRight";
            this.buttonMoveRight.Size = new Size(15, 18);
            this.buttonMoveRight.TabIndex = 4;
            this.buttonMoveRight.UseVisualStyleBackColor = true;
            this.buttonMoveRight.Click += new EventHandler(this.OnButtonMoveRightClick);
            // 
            // LedStimulusLedSettingsDlg
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanelOuter);
            this.Name = "LedStimulusLedSettingsDlg";
            this.Size = new Size(242, 135);
            this.tableLayoutPanelOuter.ResumeLayout(false);
            this.tableLayoutPanelInner.ResumeLayout(false);
            this.tableLayoutPanelInner.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudIntensity)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDuration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPause)).EndInit();
            this.tableLayoutPanelLed.ResumeLayout(false);
            this.tableLayoutPanelLed.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPause)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDuration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAmplitude)).EndInit();
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Type class for event argument
    /// </summary>
    public class LedEnableChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Set from InfoLed.ID, as in the other event argument types.
        /// </summary>
        public int LED { get; set; }
        public bool NewEnableState { get; set; }

        /// <summary>
        /// Built by the checkbox handler from the element's Enabled value after it has been
        /// updated.
        /// </summary>
        public LedEnableChangedEventArgs(int led, bool newEnableState)
        {
            this.LED = led;
            this.NewEnableState = newEnableState;
        }
    }
}
