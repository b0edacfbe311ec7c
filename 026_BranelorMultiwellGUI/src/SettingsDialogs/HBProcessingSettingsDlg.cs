/*
 * Binds a panel of heartbeat-processing settings to an HBProcessingSettingsViewModel in both
 * directions. The view model raises EvtPopulate naming one instrument, and the matching Populate
 * method writes that group's values into the controls. Edits flow back through shared
 * ValueChanged, KeyPress and SelectedIndexChanged handlers that call the view model's Process
 * methods. A field remembers the last numeric box typed into without Enter or Tab, so the host can
 * push that value through ProcessPendingNumericUpDownChanges. The QT search offsets are bounded by
 * the averager's post interval, so populating either group recomputes those bounds.
 */
using Branelor.CardioTools;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class HBProcessingSettingsDlg : UserControl
    {
        /// <summary>
        /// The last numeric box that received keystrokes other than Enter or Tab and has not been
        /// processed since. Only one box is tracked, so typing in a second box replaces the first.
        /// </summary>
        private NumericUpDown nudWithUnprocessedKeyPresses;

        private IContainer components;
        private GroupBox groupBoxAverager;
        private GroupBox groupBoxHB2D;
        private GroupBox groupBoxQT;
        private NumericUpDown nudAveragerPre;
        private Label labelAveragerPre;
        private Label labelAveragerPost;
        private NumericUpDown nudAveragerPost;
        private Label label2DPropagationTime;
        private Label label2DMinClusterChannels;
        private NumericUpDown nud2DPropagationTime;
        private Label labelQTSearchIntervalStop;
        private Label labelQTSearchIntervalStart;
        private Label labelQTTDetectionTarget;
        private Label labelQTNoiseSuppression;
        private NumericUpDown nudQTStartOffset;
        private ComboBox comboBoxTDetectionTarget;
        private NumericUpDown nudQTStopOffset;
        private ToolTip toolTip;
        private NumericUpDown nud2DMinClusterChannels;
        private NumericUpDown nudQTNoiseSuppression;
        private Label labelDurationPostUnit;
        private Label labelDurationPreUnit;
        private Label labelPropagationTimeUnit;
        private Label labelSearchStopOffsetUnit;
        private Label labelSearchStartOffsetUnit;
        private Label labelNoiseSupressionUnit;
        private NumericUpDown nudQTPeakFactor;
        private Label labelQTPeakFactor;

        /// <summary>
        /// Created once in the constructor and kept for the control's lifetime; the Populate
        /// methods read from it and the handlers write to it.
        /// </summary>
        public HBProcessingSettingsViewModel ViewModel { get; }

        public HBProcessingSettingsDlg()
        {
            InitializeComponent();

            ViewModel = new HBProcessingSettingsViewModel();
            // Populate requests arrive per instrument, so the view model decides when each group
            // is refreshed.
            ViewModel.EvtPopulate += OnPopulate;
        }

        /// <summary>
        /// Instrument values other than the three listed are ignored.
        /// </summary>
        private void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            switch (e.Instrument)
            {
                case enAnalysisInstrument.Averager:
                    PopulateAverager();
                    break;
                case enAnalysisInstrument.HB2D:
                    Populate2D();
                    break;
                case enAnalysisInstrument.QTDetector:
                    PopulateQT();
                    break;
            }
        }

        /// <summary>
        /// Numeric boxes are switched to read-only, while the combo box is disabled instead.
        /// </summary>
        public void EnableControls(bool enable)
        {
            nud2DMinClusterChannels.SetReadOnly(!enable);
            nud2DPropagationTime.SetReadOnly(!enable);
            nudAveragerPost.SetReadOnly(!enable);
            nudAveragerPre.SetReadOnly(!enable);
            nudQTNoiseSuppression.SetReadOnly(!enable);
            nudQTPeakFactor.SetReadOnly(!enable);
            nudQTStartOffset.SetReadOnly(!enable);
            nudQTStopOffset.SetReadOnly(!enable);
            comboBoxTDetectionTarget.Enabled = enable;
        }

        private void PopulateAverager()
        {
            nudAveragerPre.WriteUnitValue(ViewModel.GetPreInterval(), "ms", -12);
            nudAveragerPost.WriteUnitValue(ViewModel.GetPostInterval(), "ms", -12);

            // The post interval caps the QT stop offset, so a changed averager value has to
            // rebuild the QT ranges.
            SetQTOffsetRange();
        }

        private void Populate2D()
        {
            // The maximum is set before the value is written, so the range reflects the current
            // channel limit when the value arrives.
            nud2DMinClusterChannels.Maximum = ViewModel.MaxClusterChannels;

            nud2DPropagationTime.WriteUnitValue(ViewModel.GetPropagationTime(), "ms", -12);
            nud2DMinClusterChannels.WriteUnitValue(ViewModel.GetMinimumClusterChannels(), "", -12);
        }

        private void PopulateQT()
        {
            nudQTStartOffset.WriteUnitValue(ViewModel.GetSearchIntervalStartOffset(), "ms", -12);
            nudQTStopOffset.WriteUnitValue(ViewModel.GetSearchIntervalStopOffset(), "ms", -12);
            SetQTOffsetRange();

            // The view model holds noise suppression as a count that is multiplied by the tick for
            // display; with a suppression of 5 and a tick of 2 the box shows 10.
            nudQTNoiseSuppression.WriteUnitValue(
                ViewModel.GetNoiseSuppression() * ViewModel.GetTick(),
                "ms",
                -12);

            nudQTPeakFactor.WriteUnitValue(ViewModel.GetPeakFactor(), string.Empty, -12);

            enTDetectionTarget? detectionMode = ViewModel.GetTDetectionMode();
            if (detectionMode == null)
            {
                // A null mode clears the selection rather than leaving the previous one shown.
                comboBoxTDetectionTarget.SelectedIndex = -1;
                return;
            }

            switch (detectionMode.Value)
            {
                case enTDetectionTarget.GlobalExtremum:
                    // The strings searched for must match the combo's items exactly; if one is not
                    // found, FindStringExact returns -1 and the selection is cleared. Setting
                    // SelectedIndex can raise SelectedIndexChanged, which sends the mode back to
                    // the view model.
                    comboBoxTDetectionTarget.SelectedIndex = comboBoxTDetectionTarget.FindStringExact("Global Extremum");
                    break;
                case enTDetectionTarget.GlobalMax:
                    comboBoxTDetectionTarget.SelectedIndex = comboBoxTDetectionTarget.FindStringExact("Global Maximum");
                    break;
                case enTDetectionTarget.GlobalMin:
                    comboBoxTDetectionTarget.SelectedIndex = comboBoxTDetectionTarget.FindStringExact("Global Minimum");
                    break;
                case enTDetectionTarget.LatestDetection:
                    comboBoxTDetectionTarget.SelectedIndex = comboBoxTDetectionTarget.FindStringExact("Latest Detection");
                    break;
                case enTDetectionTarget.LatestMax:
                    comboBoxTDetectionTarget.SelectedIndex = comboBoxTDetectionTarget.FindStringExact("Latest Maximum");
                    break;
                case enTDetectionTarget.LatestMin:
                    comboBoxTDetectionTarget.SelectedIndex = comboBoxTDetectionTarget.FindStringExact("Latest Minimum");
                    break;
            }
        }

        /// <summary>
        /// The steps build on each other and must stay in this order: stop maximum, then start
        /// maximum from it, then stop minimum from the start maximum. With a post interval of
        /// 600000, a stop offset of 500000 and a start offset of 50000, the stop maximum is 600,
        /// the start maximum min(600, 500) - 1 = 499, and the stop minimum min(499, 50) + 1 = 51.
        /// Each bound is left unchanged when its view-model value is null.
        /// </summary>
        private void SetQTOffsetRange()
        {
            long? postInterval = ViewModel.GetPostInterval();
            if (postInterval != null)
            {
                nudQTStopOffset.Maximum = postInterval.Value / 1000M;
            }

            long? searchIntervalStopOffset = ViewModel.GetSearchIntervalStopOffset();
            if (searchIntervalStopOffset != null)
            {
                nudQTStartOffset.Maximum = Math.Min(nudQTStopOffset.Maximum, searchIntervalStopOffset.Value / 1000M) - 1;
            }

            long? searchIntervalStartOffset = ViewModel.GetSearchIntervalStartOffset();
            if (searchIntervalStartOffset != null)
            {
                nudQTStopOffset.Minimum = Math.Min(nudQTStartOffset.Maximum, searchIntervalStartOffset.Value / 1000M) + 1;
            }
        }

        private void OnNumericUpDownValueChanged(object sender, EventArgs e)
        {
            ProcessNumericUpDownResult(sender);
        }

        private void OnNumericUpDownKeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter or Tab commits the typed value at once; any other key only marks the box as
            // pending.
            if ((e.KeyChar == '\r') || (e.KeyChar == '\t'))
            {
                ProcessNumericUpDownResult(sender);
            }
            else
            {
                if (sender is NumericUpDown nud)
                {
                    nudWithUnprocessedKeyPresses = nud;
                }
            }
        }

        /// <summary>
        /// Clears the pending marker only when it refers to this sender, so a different pending box
        /// stays queued. The three if chains are independent, one per settings group, and each box
        /// matches at most one branch.
        /// </summary>
        private void ProcessNumericUpDownResult(object sender)
        {
            if (sender == nudWithUnprocessedKeyPresses)
            {
                nudWithUnprocessedKeyPresses = null;
            }

            if (sender is NumericUpDown nudUpDown)
            {
                // InitializeState runs before any ReadValue call on the box.
                nudUpDown.InitializeState();

                if (nudUpDown == nudAveragerPre)
                {
                    ViewModel?.ProcessAveragerPreResult(nudAveragerPre.ReadValue("ms", -12));
                }
                else if (nudUpDown == nudAveragerPost)
                {
                    ViewModel?.ProcessAveragerPostResult(nudAveragerPost.ReadValue("ms", -12));
                }

                if (nudUpDown == nud2DPropagationTime)
                {
                    ViewModel?.Process2DPropagationTime(nud2DPropagationTime.ReadValue("ms", -12));
                }
                else if (nudUpDown == nud2DMinClusterChannels)
                {
                    ViewModel?.Process2DMinClusterChannels((int?)nud2DMinClusterChannels.ReadValue(string.Empty, -12));
                }

                if (nudUpDown == nudQTStartOffset)
                {
                    ViewModel?.ProcessQTStartOffset(nudQTStartOffset.ReadValue("ms", -12));
                }
                else if (nudUpDown == nudQTStopOffset)
                {
                    ViewModel?.ProcessQTStopOffset(nudQTStopOffset.ReadValue("ms", -12));
                }
                else if (nudUpDown == nudQTNoiseSuppression)
                {
                    // The displayed value is divided by the tick and cast to int, which truncates:
                    // with a tick of 2, an entry of 11 becomes 5. A null reading or a null tick
                    // gives null.
                    ViewModel?.ProcessQTNoiseSuppression((int?)(nudQTNoiseSuppression.ReadValue("ms", -12) / ViewModel?.GetTick()));
                }
                else if (nudUpDown == nudQTPeakFactor)
                {
                    ViewModel?.ProcessQTPeakFactor((int?)nudQTPeakFactor.ReadValue(string.Empty, -12));
                }
            }
        }

        private void OnComboBoxTDetectionTargetSelectedIndexChanged(object sender, EventArgs e)
        {
            ViewModel?.ProcessTDetectionTargetResult(GetDetectionTarget());
        }

        /// <summary>
        /// Inverse of the mapping in PopulateQT. No selection or empty text gives null, and any
        /// text not matched by an earlier case maps to LatestMin.
        /// </summary>
        private enTDetectionTarget? GetDetectionTarget()
        {
            if ((comboBoxTDetectionTarget.SelectedIndex == -1) || string.IsNullOrEmpty(comboBoxTDetectionTarget.Text))
            {
                return null;
            }

            switch (comboBoxTDetectionTarget.Text)
            {
                case "Global Extremum":
                    return enTDetectionTarget.GlobalExtremum;
                case "Global Maximum":
                    return enTDetectionTarget.GlobalMax;
                case "Global Minimum":
                    return enTDetectionTarget.GlobalMin;
                case "Latest Detection":
                    return enTDetectionTarget.LatestDetection;
                case "Latest Maximum":
                    return enTDetectionTarget.LatestMax;
                default:
                    return enTDetectionTarget.LatestMin;
            }
        }

        /// <summary>
        /// Lets the host apply a value that was typed but not yet committed by Enter, Tab or
        /// ValueChanged, for example before the settings are saved.
        /// </summary>
        public void ProcessPendingNumericUpDownChanges()
        {
            if (nudWithUnprocessedKeyPresses != null)
            {
                this.ProcessNumericUpDownResult(nudWithUnprocessedKeyPresses);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Every numeric box is wired to the same ValueChanged and KeyPress handlers, which tell
        /// boxes apart by reference. The combo's item strings must stay identical to those in
        /// PopulateQT and GetDetectionTarget, or selections will not round-trip.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(HBProcessingSettingsDlg));
            this.groupBoxAverager = new GroupBox();
            this.labelDurationPostUnit = new Label();
            this.labelDurationPreUnit = new Label();
            this.nudAveragerPost = new NumericUpDown();
            this.nudAveragerPre = new NumericUpDown();
            this.labelAveragerPre = new Label();
            this.labelAveragerPost = new Label();
            this.groupBoxHB2D = new GroupBox();
            this.labelPropagationTimeUnit = new Label();
            this.nud2DMinClusterChannels = new NumericUpDown();
            this.nud2DPropagationTime = new NumericUpDown();
            this.label2DMinClusterChannels = new Label();
            this.label2DPropagationTime = new Label();
            this.groupBoxQT = new GroupBox();
            this.labelNoiseSupressionUnit = new Label();
            this.labelSearchStopOffsetUnit = new Label();
            this.labelSearchStartOffsetUnit = new Label();
            this.nudQTNoiseSuppression = new NumericUpDown();
            this.nudQTStopOffset = new NumericUpDown();
            this.nudQTStartOffset = new NumericUpDown();
            this.comboBoxTDetectionTarget = new ComboBox();
            this.labelQTNoiseSuppression = new Label();
            this.labelQTTDetectionTarget = new Label();
            this.labelQTSearchIntervalStop = new Label();
            this.labelQTSearchIntervalStart = new Label();
            this.toolTip = new ToolTip(this.components);
            this.nudQTPeakFactor = new NumericUpDown();
            this.labelQTPeakFactor = new Label();
            this.groupBoxAverager.SuspendLayout();
            ((ISupportInitialize)this.nudAveragerPost).BeginInit();
            ((ISupportInitialize)this.nudAveragerPre).BeginInit();
            this.groupBoxHB2D.SuspendLayout();
            ((ISupportInitialize)this.nud2DMinClusterChannels).BeginInit();
            ((ISupportInitialize)this.nud2DPropagationTime).BeginInit();
            this.groupBoxQT.SuspendLayout();
            ((ISupportInitialize)this.nudQTNoiseSuppression).BeginInit();
            ((ISupportInitialize)this.nudQTStopOffset).BeginInit();
            ((ISupportInitialize)this.nudQTStartOffset).BeginInit();
            ((ISupportInitialize)this.nudQTPeakFactor).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxAverager
            // 
            this.groupBoxAverager.Controls.Add(this.labelDurationPostUnit);
            this.groupBoxAverager.Controls.Add(this.labelDurationPreUnit);
            this.groupBoxAverager.Controls.Add(this.nudAveragerPost);
            this.groupBoxAverager.Controls.Add(this.nudAveragerPre);
            this.groupBoxAverager.Controls.Add(this.labelAveragerPre);
            this.groupBoxAverager.Controls.Add(this.labelAveragerPost);
            this.groupBoxAverager.Dock = DockStyle.Top;
            this.groupBoxAverager.Location = new Point(0, 0);
            this.groupBoxAverager.Name = "groupBoxAverager";
            this.groupBoxAverager.Size = new Size(305, 100);
            this.groupBoxAverager.TabIndex = 0;
            this.groupBoxAverager.TabStop = false;
            this.groupBoxAverager.Text = "Heartbeat Averager";
            // 
            // labelDurationPostUnit
            // 
            this.labelDurationPostUnit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelDurationPostUnit.AutoSize = true;
            this.labelDurationPostUnit.Location = new Point(274, 60);
            this.labelDurationPostUnit.Name = "labelDurationPostUnit";
            this.labelDurationPostUnit.Size = new Size(20, 13);
            this.labelDurationPostUnit.TabIndex = 16;
            this.labelDurationPostUnit.Text = "ms";
            // 
            // labelDurationPreUnit
            // 
            this.labelDurationPreUnit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelDurationPreUnit.AutoSize = true;
            this.labelDurationPreUnit.Location = new Point(274, 29);
            this.labelDurationPreUnit.Name = "labelDurationPreUnit";
            this.labelDurationPreUnit.Size = new Size(20, 13);
            this.labelDurationPreUnit.TabIndex = 15;
            this.labelDurationPreUnit.Text = "ms";
            // 
            // nudAveragerPost
            // 
            this.nudAveragerPost.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.nudAveragerPost.Location = new Point(179, 58);
            this.nudAveragerPost.Maximum = new decimal(new int[] { 3000, 0, 0, 0 });
            this.nudAveragerPost.Name = "nudAveragerPost";
            this.nudAveragerPost.Size = new Size(94, 20);
            this.nudAveragerPost.TabIndex = 2;
            this.toolTip.SetToolTip(this.nudAveragerPost, "Specify the amount of time after the detected Na peak \r\nwhich is included in the average, e.g. 500 ms.\r\n");
            this.nudAveragerPost.Value = new decimal(new int[] { 500, 0, 0, 0 });
            this.nudAveragerPost.ValueChanged += new EventHandler(this.OnNumericUpDownValueChanged);
            this.nudAveragerPost.KeyPress += new KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nudAveragerPre
            // 
            this.nudAveragerPre.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.nudAveragerPre.Location = new Point(179, 27);
            this.nudAveragerPre.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudAveragerPre.Name = "nudAveragerPre";
            this.nudAveragerPre.Size = new Size(94, 20);
            this.nudAveragerPre.TabIndex = 1;
            this.toolTip.SetToolTip(this.nudAveragerPre, "Specify the amount of time before the detected Na peak \r\nwhich is included in the average, e.g. 10 ms.\r\n");
            this.nudAveragerPre.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudAveragerPre.ValueChanged += new EventHandler(this.OnNumericUpDownValueChanged);
            this.nudAveragerPre.KeyPress += new KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelAveragerPre
            // 
            this.labelAveragerPre.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelAveragerPre.AutoSize = true;
            this.labelAveragerPre.Location = new Point(91, 27);
            this.labelAveragerPre.Name = "labelAveragerPre";
            this.labelAveragerPre.Size = new Size(68, 13);
            this.labelAveragerPre.TabIndex = 9;
            this.labelAveragerPre.Text = "Duration pre:";
            this.toolTip.SetToolTip(this.labelAveragerPre, "Specify the amount of time before the detected Na peak \r\nwhich is included in the average, e.g. 10 ms.\r\n");
            // 
            // labelAveragerPost
            // 
            this.labelAveragerPost.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelAveragerPost.AutoSize = true;
            this.labelAveragerPost.Location = new Point(86, 60);
            this.labelAveragerPost.Name = "labelAveragerPost";
            this.labelAveragerPost.Size = new Size(73, 13);
            this.labelAveragerPost.TabIndex = 10;
            this.labelAveragerPost.Text = "Duration post:";
            this.toolTip.SetToolTip(this.labelAveragerPost, "Specify the amount of time after the detected Na peak \r\nwhich is included in the average, e.g. 500 ms.\r\n");
            // 
            // groupBoxHB2D
            // 
            this.groupBoxHB2D.Controls.Add(this.labelPropagationTimeUnit);
            this.groupBoxHB2D.Controls.Add(this.nud2DMinClusterChannels);
            this.groupBoxHB2D.Controls.Add(this.nud2DPropagationTime);
            this.groupBoxHB2D.Controls.Add(this.label2DMinClusterChannels);
            this.groupBoxHB2D.Controls.Add(this.label2DPropagationTime);
            this.groupBoxHB2D.Dock = DockStyle.Top;
            this.groupBoxHB2D.Location = new Point(0, 100);
            this.groupBoxHB2D.Name = "groupBoxHB2D";
            this.groupBoxHB2D.Size = new Size(305, 100);
            this.groupBoxHB2D.TabIndex = 1;
            this.groupBoxHB2D.TabStop = false;
            this.groupBoxHB2D.Text = "Heartbeat 2D Analyzer";
            // 
            // labelPropagationTimeUnit
            // 
            this.labelPropagationTimeUnit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelPropagationTimeUnit.AutoSize = true;
            this.labelPropagationTimeUnit.Location = new Point(274, 39);
            this.labelPropagationTimeUnit.Name = "labelPropagationTimeUnit";
            this.labelPropagationTimeUnit.Size = new Size(20, 13);
            this.labelPropagationTimeUnit.TabIndex = 17;
            this.labelPropagationTimeUnit.Text = "ms";
            // 
            // nud2DMinClusterChannels
            // 
            this.nud2DMinClusterChannels.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.nud2DMinClusterChannels.Location = new Point(179, 68);
            this.nud2DMinClusterChannels.Maximum = new decimal(new int[] { 12, 0, 0, 0 });
            this.nud2DMinClusterChannels.Name = "nud2DMinClusterChannels";
            this.nud2DMinClusterChannels.Size = new Size(94, 20);
            this.nud2DMinClusterChannels.TabIndex = 4;
            this.toolTip.SetToolTip(this.nud2DMinClusterChannels, "Specify the minimum amount of channels needed to form\r\na cluster. At least this many channels need to have a heartbeat\r\nwithin the propagation time. Default: 9.");
            this.nud2DMinClusterChannels.Value = new decimal(new int[] { 9, 0, 0, 0 });
            this.nud2DMinClusterChannels.ValueChanged += new EventHandler(this.OnNumericUpDownValueChanged);
            this.nud2DMinClusterChannels.KeyPress += new KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nud2DPropagationTime
            // 
            this.nud2DPropagationTime.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.nud2DPropagationTime.Location = new Point(179, 37);
            this.nud2DPropagationTime.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nud2DPropagationTime.Name = "nud2DPropagationTime";
            this.nud2DPropagationTime.Size = new Size(94, 20);
            this.nud2DPropagationTime.TabIndex = 3;
            this.toolTip.SetToolTip(this.nud2DPropagationTime, "Specify the maximum latency for a Na peak to be included\r\nin the same heartbeat cluster, e.g. 10 ms.\r\n");
            this.nud2DPropagationTime.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.nud2DPropagationTime.ValueChanged += new EventHandler(this.OnNumericUpDownValueChanged);
            this.nud2DPropagationTime.KeyPress += new KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // label2DMinClusterChannels
            // 
            this.label2DMinClusterChannels.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.label2DMinClusterChannels.AutoSize = true;
            this.label2DMinClusterChannels.Location = new Point(47, 70);
            this.label2DMinClusterChannels.Name = "label2DMinClusterChannels";
            this.label2DMinClusterChannels.Size = new Size(112, 13);
            this.label2DMinClusterChannels.TabIndex = 15;
            this.label2DMinClusterChannels.Text = "Min. Cluster Channels:";
            this.toolTip.SetToolTip(this.label2DMinClusterChannels, "Specify the minimum amount of channels needed to form\r\na cluster. At least this many channels need to have a heartbeat\r\nwithin the propagation time. Default: 9.\r\n");
            // 
            // label2DPropagationTime
            // 
            this.label2DPropagationTime.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.label2DPropagationTime.AutoSize = true;
            this.label2DPropagationTime.Location = new Point(66, 39);
            this.label2DPropagationTime.Name = "label2DPropagationTime";
            this.label2DPropagationTime.Size = new Size(93, 13);
            this.label2DPropagationTime.TabIndex = 11;
            this.label2DPropagationTime.Text = "Propagation Time:";
            this.toolTip.SetToolTip(this.label2DPropagationTime, "Specify the maximum latency for a Na peak to be included\r\nin the same heartbeat cluster, e.g. 10 ms.\r\n");
            // 
            // groupBoxQT
            // 
            this.groupBoxQT.Controls.Add(this.nudQTPeakFactor);
            this.groupBoxQT.Controls.Add(this.labelQTPeakFactor);
            this.groupBoxQT.Controls.Add(this.labelNoiseSupressionUnit);
            this.groupBoxQT.Controls.Add(this.labelSearchStopOffsetUnit);
            this.groupBoxQT.Controls.Add(this.labelSearchStartOffsetUnit);
            this.groupBoxQT.Controls.Add(this.nudQTNoiseSuppression);
            this.groupBoxQT.Controls.Add(this.nudQTStopOffset);
            this.groupBoxQT.Controls.Add(this.nudQTStartOffset);
            this.groupBoxQT.Controls.Add(this.comboBoxTDetectionTarget);
            this.groupBoxQT.Controls.Add(this.labelQTNoiseSuppression);
            this.groupBoxQT.Controls.Add(this.labelQTTDetectionTarget);
            this.groupBoxQT.Controls.Add(this.labelQTSearchIntervalStop);
            this.groupBoxQT.Controls.Add(this.labelQTSearchIntervalStart);
            this.groupBoxQT.Dock = DockStyle.Fill;
            this.groupBoxQT.Location = new Point(0, 200);
            this.groupBoxQT.Name = "groupBoxQT";
            this.groupBoxQT.Size = new Size(305, 223);
            this.groupBoxQT.TabIndex = 2;
            this.groupBoxQT.TabStop = false;
            this.groupBoxQT.Text = "QT Detector";
            // 
            // labelNoiseSupressionUnit
            // 
            this.labelNoiseSupressionUnit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelNoiseSupressionUnit.AutoSize = true;
            this.labelNoiseSupressionUnit.Location = new Point(274, 91);
            this.labelNoiseSupressionUnit.Name = "labelNoiseSupressionUnit";
            this.labelNoiseSupressionUnit.Size = new Size(20, 13);
            this.labelNoiseSupressionUnit.TabIndex = 27;
            this.labelNoiseSupressionUnit.Text = "ms";
            // 
            // labelSearchStopOffsetUnit
            // 
            this.labelSearchStopOffsetUnit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelSearchStopOffsetUnit.AutoSize = true;
            this.labelSearchStopOffsetUnit.Location = new Point(274, 60);
            this.labelSearchStopOffsetUnit.Name = "labelSearchStopOffsetUnit";
            this.labelSearchStopOffsetUnit.Size = new Size(20, 13);
            this.labelSearchStopOffsetUnit.TabIndex = 26;
            this.labelSearchStopOffsetUnit.Text = "ms";
            // 
            // labelSearchStartOffsetUnit
            // 
            this.labelSearchStartOffsetUnit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelSearchStartOffsetUnit.AutoSize = true;
            this.labelSearchStartOffsetUnit.Location = new Point(274, 29);
            this.labelSearchStartOffsetUnit.Name = "labelSearchStartOffsetUnit";
            this.labelSearchStartOffsetUnit.Size = new Size(20, 13);
            this.labelSearchStartOffsetUnit.TabIndex = 25;
            this.labelSearchStartOffsetUnit.Text = "ms";
            // 
            // nudQTNoiseSuppression
            // 
            this.nudQTNoiseSuppression.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.nudQTNoiseSuppression.Location = new Point(179, 89);
            this.nudQTNoiseSuppression.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudQTNoiseSuppression.Name = "nudQTNoiseSuppression";
            this.nudQTNoiseSuppression.Size = new Size(94, 20);
            this.nudQTNoiseSuppression.TabIndex = 7;
            this.toolTip.SetToolTip(this.nudQTNoiseSuppression, resources.GetString("nudQTNoiseSuppression.ToolTip"));
            this.nudQTNoiseSuppression.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudQTNoiseSuppression.ValueChanged += new EventHandler(this.OnNumericUpDownValueChanged);
            this.nudQTNoiseSuppression.KeyPress += new KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nudQTStopOffset
            // 
            this.nudQTStopOffset.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.nudQTStopOffset.Location = new Point(179, 58);
            this.nudQTStopOffset.Maximum = new decimal(new int[] { 3000, 0, 0, 0 });
            this.nudQTStopOffset.Name = "nudQTStopOffset";
            this.nudQTStopOffset.Size = new Size(94, 20);
            this.nudQTStopOffset.TabIndex = 6;
            this.toolTip.SetToolTip(this.nudQTStopOffset, "Specify, when after the Na peak to stop with the\r\nT detection, e.g. 500 ms.\r\n");
            this.nudQTStopOffset.Value = new decimal(new int[] { 500, 0, 0, 0 });
            this.nudQTStopOffset.ValueChanged += new EventHandler(this.OnNumericUpDownValueChanged);
            this.nudQTStopOffset.KeyPress += new KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nudQTStartOffset
            // 
            this.nudQTStartOffset.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.nudQTStartOffset.Location = new Point(179, 27);
            this.nudQTStartOffset.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudQTStartOffset.Name = "nudQTStartOffset";
            this.nudQTStartOffset.Size = new Size(94, 20);
            this.nudQTStartOffset.TabIndex = 5;
            this.toolTip.SetToolTip(this.nudQTStartOffset, "Specify, when after the Na peak to start with the\r\nT detection, e.g. 50 ms.\r\n");
            this.nudQTStartOffset.Value = new decimal(new int[] { 50, 0, 0, 0 });
            this.nudQTStartOffset.ValueChanged += new EventHandler(this.OnNumericUpDownValueChanged);
            this.nudQTStartOffset.KeyPress += new KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // comboBoxTDetectionTarget
            // 
            this.comboBoxTDetectionTarget.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.comboBoxTDetectionTarget.FormattingEnabled = true;
            this.comboBoxTDetectionTarget.Items.AddRange(new object[] {
            "Global Extremum",
            "Global Maximum",
            "Global Minimum",
            "Latest Detection",
            "Latest Maximum",
            "Latest Minimum"});
            this.comboBoxTDetectionTarget.Location = new Point(177, 150);
            this.comboBoxTDetectionTarget.Name = "comboBoxTDetectionTarget";
            this.comboBoxTDetectionTarget.Size = new Size(122, 21);
            this.comboBoxTDetectionTarget.TabIndex = 8;
            this.comboBoxTDetectionTarget.DropDownStyle = ComboBoxStyle.DropDownList;
            this.toolTip.SetToolTip(this.comboBoxTDetectionTarget, "Specify which peak to detect as the T wave in\r\nthe case of multiple peaks");
            this.comboBoxTDetectionTarget.SelectedIndexChanged += new EventHandler(this.OnComboBoxTDetectionTargetSelectedIndexChanged);
            // 
            // labelQTNoiseSuppression
            // 
            this.labelQTNoiseSuppression.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelQTNoiseSuppression.AutoSize = true;
            this.labelQTNoiseSuppression.Location = new Point(61, 91);
            this.labelQTNoiseSuppression.Name = "labelQTNoiseSuppression";
            this.labelQTNoiseSuppression.Size = new Size(98, 13);
            this.labelQTNoiseSuppression.TabIndex = 24;
            this.labelQTNoiseSuppression.Text = "Noise Suppression:";
            this.toolTip.SetToolTip(this.labelQTNoiseSuppression, resources.GetString("labelQTNoiseSuppression.ToolTip"));
            // 
            // labelQTTDetectionTarget
            // 
            this.labelQTTDetectionTarget.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelQTTDetectionTarget.AutoSize = true;
            this.labelQTTDetectionTarget.Location = new Point(59, 153);
            this.labelQTTDetectionTarget.Name = "labelQTTDetectionTarget";
            this.labelQTTDetectionTarget.Size = new Size(100, 13);
            this.labelQTTDetectionTarget.TabIndex = 23;
            this.labelQTTDetectionTarget.Text = "T Detection Target:";
            this.toolTip.SetToolTip(this.labelQTTDetectionTarget, "Specify which peak to detect as the T wave in\r\nthe case of multiple peaks");
            // 
            // labelQTSearchIntervalStop
            // 
            this.labelQTSearchIntervalStop.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelQTSearchIntervalStop.AutoSize = true;
            this.labelQTSearchIntervalStop.Location = new Point(58, 60);
            this.labelQTSearchIntervalStop.Name = "labelQTSearchIntervalStop";
            this.labelQTSearchIntervalStop.Size = new Size(100, 13);
            this.labelQTSearchIntervalStop.TabIndex = 14;
            this.labelQTSearchIntervalStop.Text = "Search Stop Offset:";
            this.toolTip.SetToolTip(this.labelQTSearchIntervalStop, "Specify, when after the Na peak to stop with the\r\nT detection, e.g. 500 ms.\r\n");
            // 
            // labelQTSearchIntervalStart
            // 
            this.labelQTSearchIntervalStart.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelQTSearchIntervalStart.AutoSize = true;
            this.labelQTSearchIntervalStart.Location = new Point(59, 29);
            this.labelQTSearchIntervalStart.Name = "labelQTSearchIntervalStart";
            this.labelQTSearchIntervalStart.Size = new Size(100, 13);
            this.labelQTSearchIntervalStart.TabIndex = 13;
            this.labelQTSearchIntervalStart.Text = "Search Start Offset:";
            this.toolTip.SetToolTip(this.labelQTSearchIntervalStart, "Specify, when after the Na peak to start with the\r\nT detection, e.g. 50 ms.\r\n");
            // 
            // nudQTPeakFactor
            // 
            this.nudQTPeakFactor.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.nudQTPeakFactor.Increment = new decimal(new int[] { 100, 0, 0, 0 });
            this.nudQTPeakFactor.Location = new Point(179, 120);
            this.nudQTPeakFactor.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.nudQTPeakFactor.Name = "nudQTPeakFactor";
            this.nudQTPeakFactor.Size = new Size(94, 20);
            this.nudQTPeakFactor.TabIndex = 28;
            this.toolTip.SetToolTip(this.nudQTPeakFactor, resources.GetString("nudQTPeakFactor.ToolTip"));
            this.nudQTPeakFactor.Value = new decimal(new int[] { 300, 0, 0, 0 });
            this.nudQTPeakFactor.ValueChanged += new EventHandler(this.OnNumericUpDownValueChanged);
            this.nudQTPeakFactor.KeyPress += new KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelQTPeakFactor
            // 
            this.labelQTPeakFactor.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelQTPeakFactor.AutoSize = true;
            this.labelQTPeakFactor.Location = new Point(90, 122);
            this.labelQTPeakFactor.Name = "labelQTPeakFactor";
            this.labelQTPeakFactor.Size = new Size(68, 13);
            this.labelQTPeakFactor.TabIndex = 29;
            this.labelQTPeakFactor.Text = "Peak Factor:";
            this.toolTip.SetToolTip(this.labelQTPeakFactor, resources.GetString("labelQTPeakFactor.ToolTip"));
            // 
            // HBProcessingSettingsDlg
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxQT);
            this.Controls.Add(this.groupBoxHB2D);
            this.Controls.Add(this.groupBoxAverager);
            this.Name = "HBProcessingSettingsDlg";
            this.Size = new Size(305, 423);
            this.groupBoxAverager.ResumeLayout(false);
            this.groupBoxAverager.PerformLayout();
            ((ISupportInitialize)this.nudAveragerPost).EndInit();
            ((ISupportInitialize)this.nudAveragerPre).EndInit();
            this.groupBoxHB2D.ResumeLayout(false);
            this.groupBoxHB2D.PerformLayout();
            ((ISupportInitialize)this.nud2DMinClusterChannels).EndInit();
            ((ISupportInitialize)this.nud2DPropagationTime).EndInit();
            this.groupBoxQT.ResumeLayout(false);
            this.groupBoxQT.PerformLayout();
            ((ISupportInitialize)this.nudQTNoiseSuppression).EndInit();
            ((ISupportInitialize)this.nudQTStopOffset).EndInit();
            ((ISupportInitialize)this.nudQTStartOffset).EndInit();
            ((ISupportInitialize)this.nudQTPeakFactor).EndInit();
            this.ResumeLayout(false);
        }
    }
}
