/*
 * Edits the spike detector's threshold, timing and cutout settings by mirroring a
 * SpikeDetectorThresholdSettingsViewModel in a WinForms user control. When the view model raises
 * EvtPopulate for the spike detector, the control fills its numeric fields and edge check boxes
 * from the view model's getters. Edits flow back the other way. Value changes and Enter or Tab
 * keys go through ProcessNumericUpDownResult, which reads the sender and calls the matching
 * Process method. Check boxes and estimate buttons call the view model directly. Keys that were
 * typed but not yet committed are tracked in one field, so ProcessPendingNumericUpDownChanges can
 * push them before an estimation starts.
 */
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// The dialog to edit the spike threshold settings.
    /// </summary>
    public class SpikeDetectorThresholdSettingsDlg : UserControl
    {
        /// <summary>
        /// The numeric field that received typed keys since its last commit, or null when nothing
        /// is pending. OnNumericUpDownKeyPress sets it and ProcessNumericUpDownResult clears it.
        /// </summary>
        private NumericUpDown nudWithUnprocessedKeyPresses;

        /// <summary>
        /// showEstimateButtons only sets the visibility of both estimate buttons. The view model is
        /// created after InitializeComponent, so the designer's own initial values are never sent
        /// to it.
        /// </summary>
        public SpikeDetectorThresholdSettingsDlg(bool showEstimateButtons = true)
        {
            InitializeComponent();

            ViewModel = new SpikeDetectorThresholdSettingsViewModel();
            // Every later populate event for the spike detector rewrites all fields from the view
            // model.
            ViewModel.EvtPopulate += OnPopulate;

            this.buttonEstimate.Visible = showEstimateButtons;
            this.buttonEstimateAllWells.Visible = showEstimateButtons;
        }

        /// <summary>
        /// Exposed so the owner can trigger populate events and react to the Process and
        /// SignalEstimateWell calls this control makes.
        /// </summary>
        public SpikeDetectorThresholdSettingsViewModel ViewModel { get; }

        private void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            // Populate events for any other instrument are ignored.
            if (e.Instrument == enAnalysisInstrument.SpikeDetector)
                this.Populate();
        }

        private void Populate()
        {
            // The three time fields get their value and increment corrected through the view model
            // before the new values are written.
            this.CheckTimeNudAndTick(this.nudDeadTime);
            this.CheckTimeNudAndTick(this.nudPreTrigger);
            this.CheckTimeNudAndTick(this.nudPostTrigger);

            // Both factors and the segment count are written with an empty unit. The time fields
            // use µs, and the baseline duration uses ms.
            this.nudRising.WriteUnitValue(this.ViewModel.GetRisingStdDevFactor(), string.Empty, signalExponent:-12);
            this.nudFalling.WriteUnitValue(this.ViewModel.GetFallingStdDevFactor(), string.Empty, signalExponent: -12);
            this.nudDeadTime.WriteUnitValue(this.ViewModel.GetDeadTime(), "µs", signalExponent: -12);
            this.nudPreTrigger.WriteUnitValue(this.ViewModel.GetPreTrigger(), "µs", signalExponent: -12);
            this.nudPostTrigger.WriteUnitValue(this.ViewModel.GetPostTrigger(), "µs", signalExponent: -12);
            this.nudBaseline.WriteUnitValue(this.ViewModel.GetMeasureTime(), "ms", signalExponent: -12);
            this.nudNumberSegments.WriteUnitValue((long?)this.ViewModel.GetBaselineRepetitions(), string.Empty, signalExponent: -12);
            this.checkBoxRising.SetChecked(this.ViewModel.GetUseRisingEdge());
            this.checkBoxFalling.SetChecked(this.ViewModel.GetUseFallingEdge());
            // After the check boxes are set, each factor field's Enabled follows its box, and a
            // null check state counts as unchecked.
            var risingEdgeUsed = this.checkBoxRising.GetChecked() ?? false;
            this.nudRising.Enabled = risingEdgeUsed;
            var fallingEdgeUsed = this.checkBoxFalling.GetChecked() ?? false;
            this.nudFalling.Enabled = fallingEdgeUsed;
        }

        /// <summary>
        /// Takes the corrected value and increment from the view model. If the value differs,
        /// assigning it raises ValueChanged, which routes the value back to the view model through
        /// ProcessNumericUpDownResult.
        /// </summary>
        private void CheckTimeNudAndTick(NumericUpDown nud)
        {
            (decimal value, decimal increment) =
                ViewModel.CorrectValueAndIncrementForTick(nud.Value, nud.Increment);
            nud.Increment = increment;
            nud.Value = value;
        }

        /// <summary>
        /// Numeric fields become read-only rather than disabled, so their values stay readable. The
        /// two factor fields are an exception: their Enabled also follows their check box, while
        /// the check boxes and buttons are enabled or disabled outright.
        /// </summary>
        public void EnableControls(bool enable)
        {
            this.nudDeadTime.SetReadOnly(!enable);
            this.nudPostTrigger.SetReadOnly(!enable);
            this.nudPreTrigger.SetReadOnly(!enable);

            var risingEdgeUsed = this.checkBoxRising.GetChecked() ?? false;
            this.nudRising.Enabled = risingEdgeUsed;
            this.nudRising.SetReadOnly(!enable);

            var fallingEdgeUsed = this.checkBoxFalling.GetChecked() ?? false;
            this.nudFalling.Enabled = fallingEdgeUsed;
            this.nudFalling.SetReadOnly(!enable);

            this.nudBaseline.SetReadOnly(!enable);
            this.checkBoxFalling.Enabled = enable;
            this.checkBoxRising.Enabled = enable;
            this.buttonEstimate.Enabled = enable;
            this.buttonEstimateAllWells.Enabled = enable;
            this.nudNumberSegments.SetReadOnly(!enable);
        }

        /// <summary>
        /// The label, unit label and field for the rising edge switch together, and the nullable
        /// check state is passed to the view model unchanged.
        /// </summary>
        private void OnCheckBoxRisingCheckedChanged(object sender, EventArgs e)
        {
            var isChecked = this.checkBoxRising.GetChecked();
            this.labelRising.Enabled = isChecked ?? false;
            this.labelRisingUnit.Enabled = isChecked ?? false;
            this.nudRising.Enabled = isChecked ?? false;
            this.ViewModel.ProcessUseRisingEdge(isChecked);
        }

        /// <summary>
        /// Mirrors the rising-edge handler for the falling-edge controls.
        /// </summary>
        private void OnCheckBoxFallingCheckedChanged(object sender, EventArgs e)
        {
            var isChecked = this.checkBoxFalling.GetChecked();
            this.labelFalling.Enabled = isChecked ?? false;
            this.labelFallingUnit.Enabled = isChecked ?? false;
            this.nudFalling.Enabled = isChecked ?? false;
            this.ViewModel.ProcessUseFallingEdge(isChecked);
        }

        private void OnButtonEstimateClick(object sender, EventArgs e)
        {
            // false means the current well only; the all-wells button passes true.
            ViewModel.SignalEstimateWell(false);
        }

        private void OnButtonEstimateAllWellsClick(object sender, EventArgs e)
        {
            ViewModel.SignalEstimateWell(true);
        }

        private void OnNumericUpDownKeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter or Tab commits the field right away. Any other key only marks the field as
            // pending until its value changes or it is committed.
            if (e.KeyChar == '\r' || e.KeyChar == '\t')
            {
                ProcessNumericUpDownResult(sender);
            }
            else if (sender is NumericUpDown nud)
            {
                nudWithUnprocessedKeyPresses = nud;
            }
        }

        private void OnNumericUpDownValueChanged(object sender, EventArgs e)
        {
            ProcessNumericUpDownResult(sender);
        }

        private void ProcessNumericUpDownResult(object sender)
        {
            // Processing a field clears its pending mark, so the same edit is not pushed twice
            // through ProcessPendingNumericUpDownChanges.
            if (sender == nudWithUnprocessedKeyPresses)
                nudWithUnprocessedKeyPresses = null;

            if (sender is NumericUpDown nud)
            {
                // InitializeState is called on the sender before its value is read.
                nud.InitializeState();

                if (nud == this.nudDeadTime)
                {
                    var newValue = this.nudDeadTime.ReadValue("µs", signalExponent: -12);
                    this.ViewModel.ProcessDeadTimeResults(newValue);
                }
                else if (nud == this.nudFalling)
                {
                    // The edge factors are read as plain decimals without a unit, unlike the time
                    // fields above and below.
                    var newValue = this.nudFalling.ReadDecimalValue();
                    this.ViewModel.ProcessFallingEdgeResult(newValue);
                }
                else if (nud == this.nudRising)
                {
                    var newValue = this.nudRising.ReadDecimalValue();
                    this.ViewModel.ProcessRisingEdgeResult(newValue);
                }
                else if (nud == this.nudPreTrigger)
                {
                    var newValue = this.nudPreTrigger.ReadValue("µs", signalExponent: -12);
                    this.ViewModel.ProcessPreTriggerResult(newValue);
                }
                else if (nud == this.nudPostTrigger)
                {
                    var newValue = this.nudPostTrigger.ReadValue("µs", signalExponent: -12);
                    this.ViewModel.ProcessPostTriggerResult(newValue);
                }
                else if (nud == this.nudBaseline)
                {
                    var newValue = this.nudBaseline.ReadValue("ms", signalExponent: -12);
                    this.ViewModel.ProcessBaselineDurationResult(newValue);
                }
                else if (nud == this.nudNumberSegments)
                {
                    // The segment count is cast to a nullable int. The designer limits this field
                    // to 1 through 50.
                    int? newValue = (int?) this.nudNumberSegments.ReadValue(string.Empty, signalExponent: -12);
                    this.ViewModel.ProcessNumberSegmentsResults(newValue);
                }
            }
        }

        /// <summary>
        /// Clicking on spike threshold estimation leads to execution of the estimation before the key press processing.
        /// </summary>
        public void ProcessPendingNumericUpDownChanges()
        {
            // Pushes the last typed but uncommitted value to the view model. Callers should invoke
            // this before running an estimation, so the estimate uses what the user typed.
            if (nudWithUnprocessedKeyPresses != null)
            {
                ProcessNumericUpDownResult(nudWithUnprocessedKeyPresses);
            }
        }

        /// <summary>
        /// Disposes the designer's component container, which owns the tool tip, before the base
        /// control is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxEdge = new System.Windows.Forms.GroupBox();
            this.checkBoxFalling = new System.Windows.Forms.CheckBox();
            this.checkBoxRising = new System.Windows.Forms.CheckBox();
            this.groupBoxAutomatic = new System.Windows.Forms.GroupBox();
            this.nudNumberSegments = new System.Windows.Forms.NumericUpDown();
            this.labelNumberSegments = new System.Windows.Forms.Label();
            this.labelBaselineUnit = new System.Windows.Forms.Label();
            this.nudBaseline = new System.Windows.Forms.NumericUpDown();
            this.labelBaseline = new System.Windows.Forms.Label();
            this.buttonEstimate = new System.Windows.Forms.Button();
            this.buttonEstimateAllWells = new System.Windows.Forms.Button();
            this.labelFallingUnit = new System.Windows.Forms.Label();
            this.labelRisingUnit = new System.Windows.Forms.Label();
            this.nudFalling = new System.Windows.Forms.NumericUpDown();
            this.nudRising = new System.Windows.Forms.NumericUpDown();
            this.labelFalling = new System.Windows.Forms.Label();
            this.labelRising = new System.Windows.Forms.Label();
            this.groupBoxTiming = new System.Windows.Forms.GroupBox();
            this.labelDeadTime = new System.Windows.Forms.Label();
            this.labelDeadTimeUnit = new System.Windows.Forms.Label();
            this.nudDeadTime = new System.Windows.Forms.NumericUpDown();
            this.groupBoxCutout = new System.Windows.Forms.GroupBox();
            this.labelPostTrigger = new System.Windows.Forms.Label();
            this.labelPostUnit = new System.Windows.Forms.Label();
            this.nudPostTrigger = new System.Windows.Forms.NumericUpDown();
            this.labelPreTrigger = new System.Windows.Forms.Label();
            this.labelPreUnit = new System.Windows.Forms.Label();
            this.nudPreTrigger = new System.Windows.Forms.NumericUpDown();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel.SuspendLayout();
            this.groupBoxEdge.SuspendLayout();
            this.groupBoxAutomatic.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudNumberSegments)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBaseline)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudFalling)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudRising)).BeginInit();
            this.groupBoxTiming.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudDeadTime)).BeginInit();
            this.groupBoxCutout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPostTrigger)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPreTrigger)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.groupBoxEdge, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.groupBoxAutomatic, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.groupBoxTiming, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.groupBoxCutout, 0, 3);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Margin = new System.Windows.Forms.Padding(4);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 4;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25.12288F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 58.28507F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.59205F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 102F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(469, 498);
            this.tableLayoutPanel.TabIndex = 0;
            // 
            // groupBoxEdge
            // 
            this.groupBoxEdge.Controls.Add(this.checkBoxFalling);
            this.groupBoxEdge.Controls.Add(this.checkBoxRising);
            this.groupBoxEdge.Location = new System.Drawing.Point(4, 4);
            this.groupBoxEdge.Margin = new System.Windows.Forms.Padding(4);
            this.groupBoxEdge.Name = "groupBoxEdge";
            this.groupBoxEdge.Padding = new System.Windows.Forms.Padding(4);
            this.groupBoxEdge.Size = new System.Drawing.Size(461, 91);
            this.groupBoxEdge.TabIndex = 0;
            this.groupBoxEdge.TabStop = false;
            this.groupBoxEdge.Text = "Edge Selection";
            // 
            // checkBoxFalling
            // 
            this.checkBoxFalling.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxFalling.AutoSize = true;
            this.checkBoxFalling.Checked = true;
            this.checkBoxFalling.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxFalling.Location = new System.Drawing.Point(159, 60);
            this.checkBoxFalling.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxFalling.Name = "checkBoxFalling";
            this.checkBoxFalling.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBoxFalling.Size = new System.Drawing.Size(108, 21);
            this.checkBoxFalling.TabIndex = 1;
            this.checkBoxFalling.Text = "Falling Edge";
            this.toolTip.SetToolTip(this.checkBoxFalling, "Use falling edge threshold");
            this.checkBoxFalling.UseVisualStyleBackColor = true;
            this.checkBoxFalling.CheckedChanged += new System.EventHandler(this.OnCheckBoxFallingCheckedChanged);
            // 
            // checkBoxRising
            // 
            this.checkBoxRising.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxRising.AutoSize = true;
            this.checkBoxRising.Location = new System.Drawing.Point(160, 21);
            this.checkBoxRising.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxRising.Name = "checkBoxRising";
            this.checkBoxRising.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBoxRising.Size = new System.Drawing.Size(106, 21);
            this.checkBoxRising.TabIndex = 0;
            this.checkBoxRising.Text = "Rising Edge";
            this.toolTip.SetToolTip(this.checkBoxRising, "Use rising edge threshold");
            this.checkBoxRising.UseVisualStyleBackColor = true;
            this.checkBoxRising.CheckedChanged += new System.EventHandler(this.OnCheckBoxRisingCheckedChanged);
            // 
            // groupBoxAutomatic
            // 
            this.groupBoxAutomatic.Controls.Add(this.nudNumberSegments);
            this.groupBoxAutomatic.Controls.Add(this.labelNumberSegments);
            this.groupBoxAutomatic.Controls.Add(this.labelBaselineUnit);
            this.groupBoxAutomatic.Controls.Add(this.nudBaseline);
            this.groupBoxAutomatic.Controls.Add(this.labelBaseline);
            this.groupBoxAutomatic.Controls.Add(this.buttonEstimate);
            this.groupBoxAutomatic.Controls.Add(this.buttonEstimateAllWells);
            this.groupBoxAutomatic.Controls.Add(this.labelFallingUnit);
            this.groupBoxAutomatic.Controls.Add(this.labelRisingUnit);
            this.groupBoxAutomatic.Controls.Add(this.nudFalling);
            this.groupBoxAutomatic.Controls.Add(this.nudRising);
            this.groupBoxAutomatic.Controls.Add(this.labelFalling);
            this.groupBoxAutomatic.Controls.Add(this.labelRising);
            this.groupBoxAutomatic.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxAutomatic.Location = new System.Drawing.Point(4, 103);
            this.groupBoxAutomatic.Margin = new System.Windows.Forms.Padding(4);
            this.groupBoxAutomatic.Name = "groupBoxAutomatic";
            this.groupBoxAutomatic.Padding = new System.Windows.Forms.Padding(4);
            this.groupBoxAutomatic.Size = new System.Drawing.Size(461, 222);
            this.groupBoxAutomatic.TabIndex = 1;
            this.groupBoxAutomatic.TabStop = false;
            this.groupBoxAutomatic.Text = "Automatic Threshold Estimation";
            // 
            // nudNumberSegments
            // 
            this.nudNumberSegments.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudNumberSegments.Location = new System.Drawing.Point(247, 33);
            this.nudNumberSegments.Margin = new System.Windows.Forms.Padding(4);
            this.nudNumberSegments.Maximum = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.nudNumberSegments.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudNumberSegments.Name = "nudNumberSegments";
            this.nudNumberSegments.Size = new System.Drawing.Size(107, 22);
            this.nudNumberSegments.TabIndex = 1;
            this.toolTip.SetToolTip(this.nudNumberSegments, "Number of time segments for threshold estimation.\r\nEach segment has the duration" +
        " defined in Baseline Duration.\r\nThe minimum standard deviation over all segment" +
        "s is used\r\nfor threshold estimation.");
            this.nudNumberSegments.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudNumberSegments.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudNumberSegments.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelNumberSegments
            // 
            this.labelNumberSegments.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelNumberSegments.AutoSize = true;
            this.labelNumberSegments.Location = new System.Drawing.Point(93, 36);
            this.labelNumberSegments.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelNumberSegments.Name = "labelNumberSegments";
            this.labelNumberSegments.Size = new System.Drawing.Size(145, 17);
            this.labelNumberSegments.TabIndex = 11;
            this.labelNumberSegments.Text = "Number of Segments:";
            // 
            // labelBaselineUnit
            // 
            this.labelBaselineUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelBaselineUnit.AutoSize = true;
            this.labelBaselineUnit.Location = new System.Drawing.Point(357, 68);
            this.labelBaselineUnit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelBaselineUnit.Name = "labelBaselineUnit";
            this.labelBaselineUnit.Size = new System.Drawing.Size(26, 17);
            this.labelBaselineUnit.TabIndex = 10;
            this.labelBaselineUnit.Text = "ms";
            // 
            // nudBaseline
            // 
            this.nudBaseline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudBaseline.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudBaseline.Location = new System.Drawing.Point(247, 65);
            this.nudBaseline.Margin = new System.Windows.Forms.Padding(4);
            this.nudBaseline.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudBaseline.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudBaseline.Name = "nudBaseline";
            this.nudBaseline.Size = new System.Drawing.Size(107, 22);
            this.nudBaseline.TabIndex = 2;
            this.toolTip.SetToolTip(this.nudBaseline, "The duration of each signal segment used in the threshold estimation.\r\n");
            this.nudBaseline.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudBaseline.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudBaseline.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelBaseline
            // 
            this.labelBaseline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelBaseline.AutoSize = true;
            this.labelBaseline.Location = new System.Drawing.Point(111, 68);
            this.labelBaseline.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelBaseline.Name = "labelBaseline";
            this.labelBaseline.Size = new System.Drawing.Size(128, 17);
            this.labelBaseline.TabIndex = 8;
            this.labelBaseline.Text = "Baseline Duration: ";
            // 
            // buttonEstimate
            // 
            this.buttonEstimate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonEstimate.Location = new System.Drawing.Point(148, 173);
            this.buttonEstimate.Margin = new System.Windows.Forms.Padding(4);
            this.buttonEstimate.Name = "buttonEstimate";
            this.buttonEstimate.Size = new System.Drawing.Size(117, 38);
            this.buttonEstimate.TabIndex = 7;
            this.buttonEstimate.Text = "Estimate";
            this.toolTip.SetToolTip(this.buttonEstimate, "Estimate the spike thresholds for the current well.");
            this.buttonEstimate.UseVisualStyleBackColor = true;
            this.buttonEstimate.Click += new System.EventHandler(this.OnButtonEstimateClick);
            // 
            // buttonEstimateAllWells
            // 
            this.buttonEstimateAllWells.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonEstimateAllWells.Location = new System.Drawing.Point(273, 173);
            this.buttonEstimateAllWells.Margin = new System.Windows.Forms.Padding(4);
            this.buttonEstimateAllWells.Name = "buttonEstimateAllWells";
            this.buttonEstimateAllWells.Size = new System.Drawing.Size(157, 38);
            this.buttonEstimateAllWells.TabIndex = 6;
            this.buttonEstimateAllWells.Text = "Estimate For All";
            this.toolTip.SetToolTip(this.buttonEstimateAllWells, "Estimate the spike threshold for all wells.");
            this.buttonEstimateAllWells.UseVisualStyleBackColor = true;
            this.buttonEstimateAllWells.Click += new System.EventHandler(this.OnButtonEstimateAllWellsClick);
            // 
            // labelFallingUnit
            // 
            this.labelFallingUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelFallingUnit.AutoSize = true;
            this.labelFallingUnit.Location = new System.Drawing.Point(357, 132);
            this.labelFallingUnit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelFallingUnit.Name = "labelFallingUnit";
            this.labelFallingUnit.Size = new System.Drawing.Size(66, 17);
            this.labelFallingUnit.TabIndex = 5;
            this.labelFallingUnit.Text = "Std. Dev.";
            // 
            // labelRisingUnit
            // 
            this.labelRisingUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelRisingUnit.AutoSize = true;
            this.labelRisingUnit.Enabled = false;
            this.labelRisingUnit.Location = new System.Drawing.Point(357, 100);
            this.labelRisingUnit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelRisingUnit.Name = "labelRisingUnit";
            this.labelRisingUnit.Size = new System.Drawing.Size(66, 17);
            this.labelRisingUnit.TabIndex = 4;
            this.labelRisingUnit.Text = "Std. Dev.";
            // 
            // nudFalling
            // 
            this.nudFalling.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudFalling.DecimalPlaces = 1;
            this.nudFalling.Location = new System.Drawing.Point(247, 129);
            this.nudFalling.Margin = new System.Windows.Forms.Padding(4);
            this.nudFalling.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.nudFalling.Name = "nudFalling";
            this.nudFalling.Size = new System.Drawing.Size(107, 22);
            this.nudFalling.TabIndex = 4;
            this.toolTip.SetToolTip(this.nudFalling, "The standard deviation of the signal is multiplied by this factor for the falling" +
        " edge threshold.");
            this.nudFalling.Value = new decimal(new int[] {
            5,
            0,
            0,
            -2147483648});
            this.nudFalling.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudFalling.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nudRising
            // 
            this.nudRising.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudRising.DecimalPlaces = 1;
            this.nudRising.Enabled = false;
            this.nudRising.Location = new System.Drawing.Point(247, 97);
            this.nudRising.Margin = new System.Windows.Forms.Padding(4);
            this.nudRising.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.nudRising.Name = "nudRising";
            this.nudRising.Size = new System.Drawing.Size(107, 22);
            this.nudRising.TabIndex = 3;
            this.toolTip.SetToolTip(this.nudRising, "The standard deviation of the signal is multiplied by this factor for the rising " +
        "edge threshold.");
            this.nudRising.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.nudRising.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudRising.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelFalling
            // 
            this.labelFalling.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelFalling.AutoSize = true;
            this.labelFalling.Location = new System.Drawing.Point(144, 132);
            this.labelFalling.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelFalling.Name = "labelFalling";
            this.labelFalling.Size = new System.Drawing.Size(94, 17);
            this.labelFalling.TabIndex = 1;
            this.labelFalling.Text = "Falling Edge: ";
            // 
            // labelRising
            // 
            this.labelRising.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelRising.AutoSize = true;
            this.labelRising.Enabled = false;
            this.labelRising.Location = new System.Drawing.Point(145, 100);
            this.labelRising.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelRising.Name = "labelRising";
            this.labelRising.Size = new System.Drawing.Size(92, 17);
            this.labelRising.TabIndex = 0;
            this.labelRising.Text = "Rising Edge: ";
            // 
            // groupBoxTiming
            // 
            this.groupBoxTiming.Controls.Add(this.labelDeadTime);
            this.groupBoxTiming.Controls.Add(this.labelDeadTimeUnit);
            this.groupBoxTiming.Controls.Add(this.nudDeadTime);
            this.groupBoxTiming.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxTiming.Location = new System.Drawing.Point(4, 333);
            this.groupBoxTiming.Margin = new System.Windows.Forms.Padding(4);
            this.groupBoxTiming.Name = "groupBoxTiming";
            this.groupBoxTiming.Padding = new System.Windows.Forms.Padding(4);
            this.groupBoxTiming.Size = new System.Drawing.Size(461, 57);
            this.groupBoxTiming.TabIndex = 2;
            this.groupBoxTiming.TabStop = false;
            this.groupBoxTiming.Text = "Timing";
            // 
            // labelDeadTime
            // 
            this.labelDeadTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDeadTime.AutoSize = true;
            this.labelDeadTime.Location = new System.Drawing.Point(156, 27);
            this.labelDeadTime.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDeadTime.Name = "labelDeadTime";
            this.labelDeadTime.Size = new System.Drawing.Size(81, 17);
            this.labelDeadTime.TabIndex = 32;
            this.labelDeadTime.Text = "Dead Time:";
            // 
            // labelDeadTimeUnit
            // 
            this.labelDeadTimeUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDeadTimeUnit.AutoSize = true;
            this.labelDeadTimeUnit.Location = new System.Drawing.Point(361, 27);
            this.labelDeadTimeUnit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDeadTimeUnit.Name = "labelDeadTimeUnit";
            this.labelDeadTimeUnit.Size = new System.Drawing.Size(23, 17);
            this.labelDeadTimeUnit.TabIndex = 31;
            this.labelDeadTimeUnit.Text = "µs";
            // 
            // nudDeadTime
            // 
            this.nudDeadTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudDeadTime.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudDeadTime.Location = new System.Drawing.Point(247, 25);
            this.nudDeadTime.Margin = new System.Windows.Forms.Padding(4);
            this.nudDeadTime.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.nudDeadTime.Minimum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.nudDeadTime.Name = "nudDeadTime";
            this.nudDeadTime.Size = new System.Drawing.Size(107, 22);
            this.nudDeadTime.TabIndex = 30;
            this.toolTip.SetToolTip(this.nudDeadTime, "Amount of time after a detected spike where\r\nno further detection is performed");
            this.nudDeadTime.Value = new decimal(new int[] {
            3000,
            0,
            0,
            0});
            this.nudDeadTime.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudDeadTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // groupBoxCutout
            // 
            this.groupBoxCutout.Controls.Add(this.labelPostTrigger);
            this.groupBoxCutout.Controls.Add(this.labelPostUnit);
            this.groupBoxCutout.Controls.Add(this.nudPostTrigger);
            this.groupBoxCutout.Controls.Add(this.labelPreTrigger);
            this.groupBoxCutout.Controls.Add(this.labelPreUnit);
            this.groupBoxCutout.Controls.Add(this.nudPreTrigger);
            this.groupBoxCutout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxCutout.Location = new System.Drawing.Point(4, 398);
            this.groupBoxCutout.Margin = new System.Windows.Forms.Padding(4);
            this.groupBoxCutout.Name = "groupBoxCutout";
            this.groupBoxCutout.Padding = new System.Windows.Forms.Padding(4);
            this.groupBoxCutout.Size = new System.Drawing.Size(461, 96);
            this.groupBoxCutout.TabIndex = 3;
            this.groupBoxCutout.TabStop = false;
            this.groupBoxCutout.Text = "Cutouts";
            // 
            // labelPostTrigger
            // 
            this.labelPostTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPostTrigger.AutoSize = true;
            this.labelPostTrigger.Location = new System.Drawing.Point(149, 61);
            this.labelPostTrigger.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelPostTrigger.Name = "labelPostTrigger";
            this.labelPostTrigger.Size = new System.Drawing.Size(90, 17);
            this.labelPostTrigger.TabIndex = 50;
            this.labelPostTrigger.Text = "Post Trigger:";
            // 
            // labelPostUnit
            // 
            this.labelPostUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPostUnit.AutoSize = true;
            this.labelPostUnit.Location = new System.Drawing.Point(361, 61);
            this.labelPostUnit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelPostUnit.Name = "labelPostUnit";
            this.labelPostUnit.Size = new System.Drawing.Size(23, 17);
            this.labelPostUnit.TabIndex = 49;
            this.labelPostUnit.Text = "µs";
            // 
            // nudPostTrigger
            // 
            this.nudPostTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudPostTrigger.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudPostTrigger.Location = new System.Drawing.Point(247, 58);
            this.nudPostTrigger.Margin = new System.Windows.Forms.Padding(4);
            this.nudPostTrigger.Maximum = new decimal(new int[] {
            15000,
            0,
            0,
            0});
            this.nudPostTrigger.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudPostTrigger.Name = "nudPostTrigger";
            this.nudPostTrigger.Size = new System.Drawing.Size(107, 22);
            this.nudPostTrigger.TabIndex = 48;
            this.toolTip.SetToolTip(this.nudPostTrigger, "Length of the spike cutout after the detection time point.");
            this.nudPostTrigger.Value = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.nudPostTrigger.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudPostTrigger.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelPreTrigger
            // 
            this.labelPreTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPreTrigger.AutoSize = true;
            this.labelPreTrigger.Location = new System.Drawing.Point(156, 27);
            this.labelPreTrigger.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelPreTrigger.Name = "labelPreTrigger";
            this.labelPreTrigger.Size = new System.Drawing.Size(84, 17);
            this.labelPreTrigger.TabIndex = 47;
            this.labelPreTrigger.Text = "Pre Trigger:";
            // 
            // labelPreUnit
            // 
            this.labelPreUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPreUnit.AutoSize = true;
            this.labelPreUnit.Location = new System.Drawing.Point(361, 27);
            this.labelPreUnit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelPreUnit.Name = "labelPreUnit";
            this.labelPreUnit.Size = new System.Drawing.Size(23, 17);
            this.labelPreUnit.TabIndex = 46;
            this.labelPreUnit.Text = "µs";
            // 
            // nudPreTrigger
            // 
            this.nudPreTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudPreTrigger.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudPreTrigger.Location = new System.Drawing.Point(247, 25);
            this.nudPreTrigger.Margin = new System.Windows.Forms.Padding(4);
            this.nudPreTrigger.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.nudPreTrigger.Name = "nudPreTrigger";
            this.nudPreTrigger.Size = new System.Drawing.Size(107, 22);
            this.nudPreTrigger.TabIndex = 45;
            this.toolTip.SetToolTip(this.nudPreTrigger, "Length of the spike cutout before the detection time point.");
            this.nudPreTrigger.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudPreTrigger.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudPreTrigger.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // SpikeDetectorThresholdSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "SpikeDetectorThresholdSettingsDlg";
            this.Size = new System.Drawing.Size(469, 498);
            this.tableLayoutPanel.ResumeLayout(false);
            this.groupBoxEdge.ResumeLayout(false);
            this.groupBoxEdge.PerformLayout();
            this.groupBoxAutomatic.ResumeLayout(false);
            this.groupBoxAutomatic.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudNumberSegments)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBaseline)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudFalling)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudRising)).EndInit();
            this.groupBoxTiming.ResumeLayout(false);
            this.groupBoxTiming.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudDeadTime)).EndInit();
            this.groupBoxCutout.ResumeLayout(false);
            this.groupBoxCutout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPostTrigger)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPreTrigger)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Container created in InitializeComponent; the ToolTip is registered with it, so Dispose
        /// releases both.
        /// </summary>
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel;
        private GroupBox groupBoxEdge;
        private GroupBox groupBoxAutomatic;
        private CheckBox checkBoxFalling;
        private CheckBox checkBoxRising;
        private GroupBox groupBoxTiming;
        private Label labelFallingUnit;
        private Label labelRisingUnit;
        private NumericUpDown nudFalling;
        private NumericUpDown nudRising;
        private Label labelFalling;
        private Label labelRising;
        private Button buttonEstimate;
        private Button buttonEstimateAllWells;
        private GroupBox groupBoxCutout;
        private Label labelPostTrigger;
        private Label labelPostUnit;
        private NumericUpDown nudPostTrigger;
        private Label labelPreTrigger;
        private Label labelPreUnit;
        private NumericUpDown nudPreTrigger;
        private Label labelDeadTime;
        private Label labelDeadTimeUnit;
        /// <summary>
        /// Dead time field, limited by the designer to 500 through 5000 with a step of 100.
        /// CheckTimeNudAndTick corrects its value and step on each populate.
        /// </summary>
        private NumericUpDown nudDeadTime;
        private Label labelBaselineUnit;
        private NumericUpDown nudBaseline;
        private Label labelBaseline;
        private NumericUpDown nudNumberSegments;
        private Label labelNumberSegments;
        private ToolTip toolTip;
    }
}
