/*
 * Holds the spike-detector settings. A combo box chooses Threshold or Slope detection, and the
 * matching child settings control is swapped into the Detection group. A triggered spike-analysis
 * control sits permanently in the layout's third row. All three child controls are created once,
 * and their view models are handed to SpikeRunnerSettingsViewModel. When the view model raises
 * EvtPopulate for SpikeDetector, the combo box selection is restored, which triggers the mode
 * switch through SelectedIndexChanged.
 */
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using Branelor.NeuroTools;
using System;
using System.Windows.Forms;

#pragma warning disable SA1516
#pragma warning disable SA1201

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class SpikeRunnerSettingsDlg : UserControl, IRunnerSettingsDlg
    {
        private SpikeDetectorSlopeSettingsDlg slopeControl;
        private SpikeDetectorThresholdSettingsDlg thresholdControl;
        private SpikeAnalyzerSettingsDlg analyzerControl;

        public SpikeRunnerSettingsDlg()
        {
            InitializeComponent();

            ViewModel = new SpikeRunnerSettingsViewModel();
            ViewModel.EvtPopulate += OnPopulate;
            // Child controls are built here, after InitializeComponent, because they are added to
            // the table layout it creates.
            ForwardSettingChanges();
        }

        public SpikeRunnerSettingsViewModel ViewModel { get; }

        public Control Control => this;

#pragma warning disable SA1202 // Elements should be ordered by access

        bool IRunnerSettingsDlg.Enabled
        {
            get { return Enabled; }
            set { Enabled = value; }
        }
#pragma warning restore SA1202 // Elements should be ordered by access

        private void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            if (e.Instrument == enAnalysisInstrument.SpikeDetector)
            {
                Populate();
            }
        }

        private void ForwardSettingChanges()
        {
            // Both detector controls are kept for the control's whole lifetime, so switching modes
            // back and forth keeps their state.
            slopeControl = new SpikeDetectorSlopeSettingsDlg();
            slopeControl.Dock = DockStyle.Fill;
            slopeControl.EnableControls(true);

            thresholdControl = new SpikeDetectorThresholdSettingsDlg(false);
            thresholdControl.Dock = DockStyle.Fill;
            thresholdControl.EnableControls(true);

            analyzerControl = new SpikeAnalyzerSettingsDlg();
            analyzerControl.Dock = DockStyle.Fill;
            // The analyzer panel starts read-only until EnableTriggeredAnalysis(true) is called.
            analyzerControl.EnableControls(false);

            tableLayoutPanelDetector.Controls.Add(analyzerControl, 0, 2);
            ViewModel.InitializeViewModels(thresholdControl.ViewModel, slopeControl.ViewModel, analyzerControl.ViewModel);
        }

        private void Populate()
        {
            var detectionType = ViewModel.GetDetectionType();
            // With no stored detection type, an empty string is passed instead of a type name.
            cbDetectionType.SetSelection(
                detectionType.HasValue ? detectionType.Value.ToString() : string.Empty);
        }

        private void OnCbDetectionTypeSelectedIndexChanged(object sender, EventArgs e)
        {
            // The text is compared to the exact combo box entries, so "Threshold" and "Slope" must
            // match the designer's item strings; any other text changes nothing.
            if (string.IsNullOrEmpty(cbDetectionType.Text))
            {
                SetSpikeDetectorUndefinedMode();
            }
            else if (cbDetectionType.Text == "Threshold")
            {
                SetSpikeDetectorThresholdMode();
            }
            else if (cbDetectionType.Text == "Slope")
            {
                SetSpikeDetectorSlopeMode();
            }
        }

        private void SetSpikeDetectorUndefinedMode()
        {
            // Clearing only removes the current child from the group box without disposing it, so
            // it can be shown again later.
            groupBoxDetection.Controls.Clear();
            ViewModel.ProcessSpikeDetectorDetectionType(null);
        }

        private void SetSpikeDetectorThresholdMode()
        {
            groupBoxDetection.Controls.Clear();
            groupBoxDetection.Controls.Add(thresholdControl);
            ViewModel.ProcessSpikeDetectorDetectionType(SpikeDetectorAlgorithm.enDetectionType.Threshold);
        }

        private void SetSpikeDetectorSlopeMode()
        {
            groupBoxDetection.Controls.Clear();
            groupBoxDetection.Controls.Add(slopeControl);
            ViewModel.ProcessSpikeDetectorDetectionType(SpikeDetectorAlgorithm.enDetectionType.Slope);
        }

        public void EnableTriggeredAnalysis(bool enable)
        {
            // BeginInvoke queues the call on the UI thread and returns at once, so the change may
            // not be applied yet when this method returns.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateEnable(EnableTriggeredAnalysis), enable);
            }
            else
            {
                analyzerControl.EnableControls(enable);
            }
        }

        public void ProcessPendingNumericUpDownChanges()
        {
            // All three are flushed, including the detector control that is not currently shown.
            slopeControl.ProcessPendingNumericUpDownChanges();
            thresholdControl.ProcessPendingNumericUpDownChanges();
            analyzerControl.ProcessPendingNumericUpDownChanges();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                // The child controls are disposed here because a detector control that is not
                // shown has no parent, so disposing the form's controls would not reach it.
                analyzerControl?.Dispose();
                thresholdControl?.Dispose();
                slopeControl?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The delegate type used to marshal EnableTriggeredAnalysis onto the UI thread.
        /// </summary>
        private delegate void DelegateEnable(bool enable);
    }
}
