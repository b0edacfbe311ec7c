/*
 * Hosts the spike-analysis settings: a fixed processing page plus a detection group box that shows
 * either a threshold or a slope sub-control, chosen by the combo box. The constructor builds the
 * three sub-controls once and passes their view models to this control's view model, whose
 * populate event sets the combo box. Each combo change swaps the shown sub-control and reports the
 * chosen type back to the view model. Enable and pending-edit calls reach all three sub-controls,
 * shown or not.
 */
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using static Branelor.NeuroTools.SpikeDetectorAlgorithm;
using System;
using System.Windows.Forms;


namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class NeuroAnalyzerSettingsDlg : UserControl
    {
        /// <summary>
        /// Kept for the control's lifetime; a sub-control detached from groupBoxDetection is not
        /// reached through the control tree, so the Dispose override disposes these directly.
        /// </summary>
        private SpikeDetectorSlopeSettingsDlg slopeControl;
        private SpikeDetectorThresholdSettingsDlg thresholdControl;
        private SpikeProcessingSettingsDlg analyzerControl;

        public NeuroAnalyzerSettingsViewModel ViewModel { get; }

        public NeuroAnalyzerSettingsDlg()
        {
            InitializeComponent();

            this.slopeControl = new SpikeDetectorSlopeSettingsDlg();
            this.slopeControl.Dock = DockStyle.Fill;
            this.thresholdControl = new SpikeDetectorThresholdSettingsDlg(true);
            this.thresholdControl.Dock = DockStyle.Fill;
            this.analyzerControl = new SpikeProcessingSettingsDlg();
            this.analyzerControl.Dock = DockStyle.Fill;
            this.tabPageSpikeProcessing.Controls.Add(analyzerControl);
            
            this.ViewModel = new NeuroAnalyzerSettingsViewModel();
            // Needs the sub-controls' view models, so the sub-controls must be created before this
            // call.
            this.ViewModel.InitializeViewModels(this.thresholdControl.ViewModel, this.slopeControl.ViewModel, this.analyzerControl.ViewModel);
            this.ViewModel.EvtPopulate += OnPopulate;
        }

        /// <summary>
        /// Only spike-detector populate events matter here; a null detection type is passed to the
        /// combo box as an empty string.
        /// </summary>
        void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            if (e.Instrument != enAnalysisInstrument.SpikeDetector)
                return;

            var detectionType = this.ViewModel.GetDetectionType();
            this.cbDetectionType.SetSelection(detectionType != null? detectionType.ToString() : string.Empty);
        }

        /// <summary>
        /// Matches the literal item texts added in the designer, so renaming an item without
        /// changing these strings makes its selection do nothing.
        /// </summary>
        private void OnCbDetectionTypeSelectedIndexChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.cbDetectionType.Text))
            {
                SetSpikeDetectorUndefinedMode();
                return;
            }

            if(this.cbDetectionType.Text == "Threshold")
            {
                SetSpikeDetectorThresholdMode();
                return;
            }

            if (this.cbDetectionType.Text == "Slope")
            {
                SetSpikeDetectorSlopeMode();
                return;
            }
        }

        private void SetSpikeDetectorUndefinedMode()
        {
            // Clearing first keeps at most one detection sub-control in the group box.
            this.groupBoxDetection.Controls.Clear();
            this.ViewModel.ProcessSpikeDetectorDetectionType(null);
        }

        private void SetSpikeDetectorThresholdMode()
        {
            this.groupBoxDetection.Controls.Clear();
            this.groupBoxDetection.Controls.Add(this.thresholdControl);
            this.ViewModel.ProcessSpikeDetectorDetectionType(enDetectionType.Threshold);
        }

        private void SetSpikeDetectorSlopeMode()
        {
            this.groupBoxDetection.Controls.Clear();
            this.groupBoxDetection.Controls.Add(this.slopeControl);
            this.ViewModel.ProcessSpikeDetectorDetectionType(enDetectionType.Slope);
        }

        public void EnableControls(bool enable)
        {
            this.cbDetectionType.Enabled = enable;
            // Hidden sub-controls are updated too, so switching mode later shows them in the
            // current enabled state.
            this.slopeControl.EnableControls(enable);
            this.thresholdControl.EnableControls(enable);
            this.analyzerControl.EnableControls(enable);
        }

        public void ApplyExperimentDefinition(ExperimentDefinitionSettings settings)
        {
            this.analyzerControl.ApplyExperimentDefinition(settings);
        }

        public void ProcessPendingNumericUpDownChanges()
        {
            this.slopeControl.ProcessPendingNumericUpDownChanges();
            this.thresholdControl.ProcessPendingNumericUpDownChanges();
            this.analyzerControl.ProcessPendingNumericUpDownChanges();
        }
    }
}
