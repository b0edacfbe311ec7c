/*
 * Edits the QT analysis runner settings through a QTRunnerSettingsViewModel that the control
 * creates itself. When the view model raises EvtPopulate for the QT detector instrument, the
 * stored values are written into the checkbox and the numeric fields. Edits go the other way: a
 * value change, or Enter or Tab in a field, sends that field's value to the matching Process
 * method on the view model. A field that has typed keys which have not been committed yet is
 * remembered, so that ProcessPendingNumericUpDownChanges can push its value on request.
 */
using System;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class QTRunnerSettingsDlg : UserControl, IRunnerSettingsDlg
    {
        /// <summary>
        /// Last numeric field that got a key other than Enter or Tab and has not been processed
        /// since; null when nothing is pending.
        /// </summary>
        private NumericUpDown nudWithUnprocessedKeyPresses;
        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Panel panel1;
        private GroupBox groupBoxRunner;
        private CheckBox cbOverwriteManualQT;
        private GroupBox groupBoxDetector;
        private Label labelSearchStopOffsetUnit;
        private Label labelSearchStartOffsetUnit;
        private NumericUpDown nudQTStopOffset;
        private NumericUpDown nudQTStartOffset;
        private Label labelQTSearchIntervalStop;
        private Label labelQTSearchIntervalStart;
        private GroupBox groupBoxPeakDetection;
        private NumericUpDown nudPeakFactor;
        private Label labelPeakFactor;
        private Label labelQTNoiseSuppression;
        private NumericUpDown nudQTNoiseSuppression;
        private Label labelNoiseSupressionUnit;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBoxRunner = new System.Windows.Forms.GroupBox();
            this.cbOverwriteManualQT = new System.Windows.Forms.CheckBox();
            this.groupBoxPeakDetection = new System.Windows.Forms.GroupBox();
            this.nudPeakFactor = new System.Windows.Forms.NumericUpDown();
            this.labelPeakFactor = new System.Windows.Forms.Label();
            this.labelNoiseSupressionUnit = new System.Windows.Forms.Label();
            this.nudQTNoiseSuppression = new System.Windows.Forms.NumericUpDown();
            this.labelQTNoiseSuppression = new System.Windows.Forms.Label();
            this.groupBoxDetector = new System.Windows.Forms.GroupBox();
            this.labelSearchStopOffsetUnit = new System.Windows.Forms.Label();
            this.labelSearchStartOffsetUnit = new System.Windows.Forms.Label();
            this.nudQTStopOffset = new System.Windows.Forms.NumericUpDown();
            this.nudQTStartOffset = new System.Windows.Forms.NumericUpDown();
            this.labelQTSearchIntervalStop = new System.Windows.Forms.Label();
            this.labelQTSearchIntervalStart = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.groupBoxRunner.SuspendLayout();
            this.groupBoxPeakDetection.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPeakFactor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudQTNoiseSuppression)).BeginInit();
            this.groupBoxDetector.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudQTStopOffset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudQTStartOffset)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.groupBoxRunner);
            this.panel1.Controls.Add(this.groupBoxPeakDetection);
            this.panel1.Controls.Add(this.groupBoxDetector);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(295, 400);
            this.panel1.TabIndex = 1;
            // 
            // groupBoxRunner
            // 
            this.groupBoxRunner.Controls.Add(this.cbOverwriteManualQT);
            this.groupBoxRunner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxRunner.Location = new System.Drawing.Point(0, 208);
            this.groupBoxRunner.Name = "groupBoxRunner";
            this.groupBoxRunner.Size = new System.Drawing.Size(295, 192);
            this.groupBoxRunner.TabIndex = 1;
            this.groupBoxRunner.TabStop = false;
            this.groupBoxRunner.Text = "QT Analysis Runner";
            // 
            // cbOverwriteManualQT
            // 
            this.cbOverwriteManualQT.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbOverwriteManualQT.AutoSize = true;
            this.cbOverwriteManualQT.Location = new System.Drawing.Point(38, 30);
            this.cbOverwriteManualQT.Name = "cbOverwriteManualQT";
            this.cbOverwriteManualQT.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbOverwriteManualQT.Size = new System.Drawing.Size(170, 17);
            this.cbOverwriteManualQT.TabIndex = 0;
            this.cbOverwriteManualQT.Text = "Overwrite Manual QT Intervals";
            this.cbOverwriteManualQT.UseVisualStyleBackColor = true;
            this.cbOverwriteManualQT.CheckedChanged += new System.EventHandler(this.OnCbOverwriteManualQTCheckedChanged);
            // 
            // groupBoxPeakDetection
            // 
            this.groupBoxPeakDetection.Controls.Add(this.nudPeakFactor);
            this.groupBoxPeakDetection.Controls.Add(this.labelPeakFactor);
            this.groupBoxPeakDetection.Controls.Add(this.labelNoiseSupressionUnit);
            this.groupBoxPeakDetection.Controls.Add(this.nudQTNoiseSuppression);
            this.groupBoxPeakDetection.Controls.Add(this.labelQTNoiseSuppression);
            this.groupBoxPeakDetection.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxPeakDetection.Location = new System.Drawing.Point(0, 108);
            this.groupBoxPeakDetection.Name = "groupBoxPeakDetection";
            this.groupBoxPeakDetection.Size = new System.Drawing.Size(295, 100);
            this.groupBoxPeakDetection.TabIndex = 2;
            this.groupBoxPeakDetection.TabStop = false;
            this.groupBoxPeakDetection.Text = "Peak Detection";
            // 
            // nudPeakFactor
            // 
            this.nudPeakFactor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudPeakFactor.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudPeakFactor.Location = new System.Drawing.Point(155, 60);
            this.nudPeakFactor.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudPeakFactor.Name = "nudPeakFactor";
            this.nudPeakFactor.Size = new System.Drawing.Size(94, 20);
            this.nudPeakFactor.TabIndex = 44;
            this.nudPeakFactor.Value = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.nudPeakFactor.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudPeakFactor.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelPeakFactor
            // 
            this.labelPeakFactor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPeakFactor.AutoSize = true;
            this.labelPeakFactor.Location = new System.Drawing.Point(37, 62);
            this.labelPeakFactor.Name = "labelPeakFactor";
            this.labelPeakFactor.Size = new System.Drawing.Size(68, 13);
            this.labelPeakFactor.TabIndex = 45;
            this.labelPeakFactor.Text = "Peak Factor:";
            // 
            // labelNoiseSupressionUnit
            // 
            this.labelNoiseSupressionUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelNoiseSupressionUnit.AutoSize = true;
            this.labelNoiseSupressionUnit.Location = new System.Drawing.Point(250, 32);
            this.labelNoiseSupressionUnit.Name = "labelNoiseSupressionUnit";
            this.labelNoiseSupressionUnit.Size = new System.Drawing.Size(20, 13);
            this.labelNoiseSupressionUnit.TabIndex = 43;
            this.labelNoiseSupressionUnit.Text = "ms";
            // 
            // nudQTNoiseSuppression
            // 
            this.nudQTNoiseSuppression.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudQTNoiseSuppression.Location = new System.Drawing.Point(155, 30);
            this.nudQTNoiseSuppression.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudQTNoiseSuppression.Name = "nudQTNoiseSuppression";
            this.nudQTNoiseSuppression.Size = new System.Drawing.Size(94, 20);
            this.nudQTNoiseSuppression.TabIndex = 41;
            this.nudQTNoiseSuppression.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudQTNoiseSuppression.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudQTNoiseSuppression.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelQTNoiseSuppression
            // 
            this.labelQTNoiseSuppression.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelQTNoiseSuppression.AutoSize = true;
            this.labelQTNoiseSuppression.Location = new System.Drawing.Point(37, 32);
            this.labelQTNoiseSuppression.Name = "labelQTNoiseSuppression";
            this.labelQTNoiseSuppression.Size = new System.Drawing.Size(98, 13);
            this.labelQTNoiseSuppression.TabIndex = 42;
            this.labelQTNoiseSuppression.Text = "Noise Suppression:";
            // 
            // groupBoxDetector
            // 
            this.groupBoxDetector.Controls.Add(this.labelSearchStopOffsetUnit);
            this.groupBoxDetector.Controls.Add(this.labelSearchStartOffsetUnit);
            this.groupBoxDetector.Controls.Add(this.nudQTStopOffset);
            this.groupBoxDetector.Controls.Add(this.nudQTStartOffset);
            this.groupBoxDetector.Controls.Add(this.labelQTSearchIntervalStop);
            this.groupBoxDetector.Controls.Add(this.labelQTSearchIntervalStart);
            this.groupBoxDetector.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxDetector.Location = new System.Drawing.Point(0, 0);
            this.groupBoxDetector.Name = "groupBoxDetector";
            this.groupBoxDetector.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.groupBoxDetector.Size = new System.Drawing.Size(295, 108);
            this.groupBoxDetector.TabIndex = 0;
            this.groupBoxDetector.TabStop = false;
            this.groupBoxDetector.Text = "Analysis Segment";
            // 
            // labelSearchStopOffsetUnit
            // 
            this.labelSearchStopOffsetUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSearchStopOffsetUnit.AutoSize = true;
            this.labelSearchStopOffsetUnit.Location = new System.Drawing.Point(250, 58);
            this.labelSearchStopOffsetUnit.Name = "labelSearchStopOffsetUnit";
            this.labelSearchStopOffsetUnit.Size = new System.Drawing.Size(20, 13);
            this.labelSearchStopOffsetUnit.TabIndex = 37;
            this.labelSearchStopOffsetUnit.Text = "ms";
            // 
            // labelSearchStartOffsetUnit
            // 
            this.labelSearchStartOffsetUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSearchStartOffsetUnit.AutoSize = true;
            this.labelSearchStartOffsetUnit.Location = new System.Drawing.Point(250, 26);
            this.labelSearchStartOffsetUnit.Name = "labelSearchStartOffsetUnit";
            this.labelSearchStartOffsetUnit.Size = new System.Drawing.Size(20, 13);
            this.labelSearchStartOffsetUnit.TabIndex = 36;
            this.labelSearchStartOffsetUnit.Text = "ms";
            // 
            // nudQTStopOffset
            // 
            this.nudQTStopOffset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudQTStopOffset.Location = new System.Drawing.Point(155, 56);
            this.nudQTStopOffset.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudQTStopOffset.Name = "nudQTStopOffset";
            this.nudQTStopOffset.Size = new System.Drawing.Size(94, 20);
            this.nudQTStopOffset.TabIndex = 29;
            this.nudQTStopOffset.Value = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.nudQTStopOffset.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudQTStopOffset.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nudQTStartOffset
            // 
            this.nudQTStartOffset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudQTStartOffset.Location = new System.Drawing.Point(155, 24);
            this.nudQTStartOffset.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudQTStartOffset.Name = "nudQTStartOffset";
            this.nudQTStartOffset.Size = new System.Drawing.Size(94, 20);
            this.nudQTStartOffset.TabIndex = 28;
            this.nudQTStartOffset.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.nudQTStartOffset.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudQTStartOffset.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelQTSearchIntervalStop
            // 
            this.labelQTSearchIntervalStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelQTSearchIntervalStop.AutoSize = true;
            this.labelQTSearchIntervalStop.Location = new System.Drawing.Point(34, 58);
            this.labelQTSearchIntervalStop.Name = "labelQTSearchIntervalStop";
            this.labelQTSearchIntervalStop.Size = new System.Drawing.Size(100, 13);
            this.labelQTSearchIntervalStop.TabIndex = 33;
            this.labelQTSearchIntervalStop.Text = "Search Stop Offset:";
            // 
            // labelQTSearchIntervalStart
            // 
            this.labelQTSearchIntervalStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelQTSearchIntervalStart.AutoSize = true;
            this.labelQTSearchIntervalStart.Location = new System.Drawing.Point(35, 26);
            this.labelQTSearchIntervalStart.Name = "labelQTSearchIntervalStart";
            this.labelQTSearchIntervalStart.Size = new System.Drawing.Size(100, 13);
            this.labelQTSearchIntervalStart.TabIndex = 32;
            this.labelQTSearchIntervalStart.Text = "Search Start Offset:";
            // 
            // QTRunnerSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Name = "QTRunnerSettingsDlg";
            this.Size = new System.Drawing.Size(295, 400);
            this.panel1.ResumeLayout(false);
            this.groupBoxRunner.ResumeLayout(false);
            this.groupBoxRunner.PerformLayout();
            this.groupBoxPeakDetection.ResumeLayout(false);
            this.groupBoxPeakDetection.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPeakFactor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudQTNoiseSuppression)).EndInit();
            this.groupBoxDetector.ResumeLayout(false);
            this.groupBoxDetector.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudQTStopOffset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudQTStartOffset)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        public QTRunnerSettingsDlg()
        {
            // Controls must exist before the view model can raise EvtPopulate, because Populate
            // writes straight into them.
            InitializeComponent();

            ViewModel = new QTRunnerSettingsViewModel();
            ViewModel.EvtPopulate += OnPopulate;
        }

        public QTRunnerSettingsViewModel ViewModel { get; }

        public Control Control => this;

        private void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            // Populate events for any other instrument are ignored, so the fields keep their
            // current contents.
            if (e.Instrument == enAnalysisInstrument.QTDetector)
                Populate();
        }

        private void Populate()
        {            
            cbOverwriteManualQT.SetChecked(ViewModel.GetOverwriteManualQT());

            // The start offset is written before SetQTOffsetRange changes the bounds, and the stop
            // offset only after them, so the stop value is written into its updated Minimum and
            // Maximum.
            nudQTStartOffset.WriteUnitValue(ViewModel.GetSearchIntervalStartOffset(), "ms", -12);
            SetQTOffsetRange();

            nudQTStopOffset.WriteUnitValue(ViewModel.GetSearchIntervalStopOffset(), "ms", -12);
            
            var noiseSupp = ViewModel.GetNoiseSuppression();
            // Noise suppression is stored in ticks and shown in ms, so it is multiplied by Tick
            // for display.
            nudQTNoiseSuppression.WriteUnitValue(noiseSupp * ViewModel.Tick, "ms", -12);

            nudPeakFactor.WriteUnitValue(ViewModel.GetPeakFactor(), string.Empty, -12);
        }
        
        /// <summary>
        /// Divides stored values by 1000 for the fields and keeps start strictly below stop. For
        /// example, OffsetMaximum 600000 gives a stop Maximum of 600; a stop offset of 500000 gives
        /// a start Maximum of min(600, 500) - 1 = 499; a start offset of 50000 then gives a stop
        /// Minimum of min(499, 50) + 1 = 51. A null offset leaves the bound it would set unchanged.
        /// </summary>
        private void SetQTOffsetRange()
        {
            nudQTStopOffset.Maximum = (decimal)ViewModel.OffsetMaximum / 1000;
            var stopOffset = ViewModel.GetSearchIntervalStopOffset();
            if (stopOffset != null)
                nudQTStartOffset.Maximum = Math.Min(nudQTStopOffset.Maximum, (decimal)stopOffset.Value / 1000) - 1;
            var startOffset = ViewModel.GetSearchIntervalStartOffset();
            if (startOffset != null)
                nudQTStopOffset.Minimum = Math.Min(nudQTStartOffset.Maximum, (decimal)startOffset.Value / 1000) + 1;
        }

        private void OnNumericUpDownValueChanged(object sender, EventArgs e)
        {
            ProcessNumericUpDownResult(sender);
        }

        private void OnNumericUpDownKeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter and Tab commit the typed value at once; any other key only marks the field as
            // pending.
            if (e.KeyChar == '\r' || e.KeyChar == '\t')
            {
                ProcessNumericUpDownResult(sender);
            }
            else if (sender is NumericUpDown nud)
            {
                nudWithUnprocessedKeyPresses = nud;
            }
        }

        private void ProcessNumericUpDownResult(object sender)
        {
            // Clears the pending marker only when this field is the one that holds it, so a
            // pending edit in another field is kept.
            if (ReferenceEquals(sender, nudWithUnprocessedKeyPresses))
            {
                nudWithUnprocessedKeyPresses = null;
            }
            if (sender is NumericUpDown nud)
            {
                nud.InitializeState();
                if (ReferenceEquals(nud, nudQTStartOffset))
                {
                    ViewModel.ProcessQTStartOffset(nudQTStartOffset.ReadValue("ms", -12));                    
                }
                else if (ReferenceEquals(nud, nudQTStopOffset))
                {
                    ViewModel.ProcessQTStopOffset(nudQTStopOffset.ReadValue("ms", -12));
                }
                else if (ReferenceEquals(nud, nudQTNoiseSuppression))
                {
                    // The local named ticks holds the millisecond reading. It is divided by Tick
                    // and cast to int to get ticks, so any fraction is dropped: 10 ms with a Tick
                    // of 2 gives 5. An empty read passes null.
                    int? ticks = (int?)nudQTNoiseSuppression.ReadValue("ms", -12);
                    if (ticks != null)
                    {
                        ViewModel.ProcessQTNoiseSuppression((int)(ticks.Value / ViewModel.Tick));
                    }
                    else
                    {
                        ViewModel.ProcessQTNoiseSuppression(null);
                    }
                }
                else if (ReferenceEquals(nud, nudPeakFactor))
                {
                    ViewModel.ProcessQTPeakFactor((int?)nudPeakFactor.ReadValue(string.Empty, -12));
                }
            }
        }

        private void OnCbOverwriteManualQTCheckedChanged(object sender, EventArgs e)
        {
            ViewModel.ProcessManualOverwrite(cbOverwriteManualQT.Checked);
        }

        /// <summary>
        /// Commits a typed but unconfirmed value, for example when the owner needs the settings
        /// before the field has lost focus or fired ValueChanged.
        /// </summary>
        public void ProcessPendingNumericUpDownChanges()
        {
            if (nudWithUnprocessedKeyPresses != null)
            {
                ProcessNumericUpDownResult(nudWithUnprocessedKeyPresses);
            }
        }

        /// <summary>
        /// Implemented explicitly, so calls through IRunnerSettingsDlg read and set this control's
        /// own Enabled property.
        /// </summary>
        bool IRunnerSettingsDlg.Enabled
        {
            get => Enabled;
            set => Enabled = value;
        }
    }
}
