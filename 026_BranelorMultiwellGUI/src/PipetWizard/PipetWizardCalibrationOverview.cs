/*
 * A wizard step that first shows one or two pipette calibration panels and, once they are
 * calibrated or skipped, swaps its content for a labware calibration overview. Populate rebuilds
 * the pipette panels and brings the pipette view back. A skip, or a successful result passed to
 * SetCalibrationResult, moves from the Left panel to the Right panel and then to the labware view.
 * Events from child controls are re-raised to the owner, and the owner's calls are passed down to
 * the children. Populate must run before the pipette result setter, because the panel dictionary
 * is empty until then.
 */
using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Multiwell.Settings.Pipetting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.PipetWizard {
    #region PipetWizardCalibrationOverview

    public partial class PipetWizardCalibrationOverview : UserControl {

        #region Constructor

        public PipetWizardCalibrationOverview() {
            this.InitializeComponent();

            // Created here but not added to Controls; EnableNextStepAfterPipetteCalibration swaps
            // it in later in place of tableLayoutPanelOuter.
            this.labwareOverview = new LabwareCalibrationOverview();
            this.labwareOverview.Dock = DockStyle.Fill;
            this.labwareOverview.EvtLabwareCalibrate += this.OnLabwareCalibrate;
            this.labwareOverview.EvtCalibrationOffsetsReset += this.OnLabwareCalibrationOffsetsReset;
            this.labwareOverview.EvtConfirmedPlacement += this.OnConfirmedPlacement;

            // Keyed by mount, so results and skips can find their panel through pipette.Mount.
            this.pipetteInterfaces = new Dictionary<InfoPipettor.enMount, PipetteCalibrationInterface>();
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Can be called again on the same control: old panels are unhooked and disposed first, so
        /// their events no longer reach this control.
        /// </summary>
        public void Populate(PipetAutomationSettings settings, List<InfoPipetteCalibration> pipetteCalibrations, bool isPrep) {
            this.labwareOverview.Populate(settings, pipetteCalibrations, isPrep);

            foreach (var pipetteInterface in this.pipetteInterfaces.Values) {
                pipetteInterface.EvtCalibrate -= this.OnPipetteCalibrate;
                pipetteInterface.EvtSkip -= this.OnPipetteSkip;
                pipetteInterface.Dispose();
            }

            this.pipetteInterfaces.Clear();
            this.tableLayoutPanelPipettes.Controls.Clear();

            // The Left-mount pipette takes row 0 and is preselected; with no Left entry the first
            // element is used, and an empty list throws at the indexer.
            var calibrationForCentralPipette = pipetteCalibrations.FirstOrDefault(x => x.Pipette.Mount == InfoPipettor.enMount.Left) ?? pipetteCalibrations[0];

            var centralPipetteInterface = new PipetteCalibrationInterface();
            centralPipetteInterface.Populate(calibrationForCentralPipette.Pipette, preselected: true);
            centralPipetteInterface.EvtCalibrate += this.OnPipetteCalibrate;
            centralPipetteInterface.EvtSkip += this.OnPipetteSkip;
            this.pipetteInterfaces.Add(calibrationForCentralPipette.Pipette.Mount, centralPipetteInterface);
            this.tableLayoutPanelPipettes.Controls.Add(centralPipetteInterface, 0, 0);

            // The second panel needs a Right-mount entry: with two entries and none on Right,
            // First throws, and two Right entries give a duplicate key in Add.
            if (pipetteCalibrations.Count > 1) {
                // Starts unselected; EnableNextStepAfterPipetteCalibration enables its calibration
                // once the Left pipette is done.
                var calibrationForOuterPipette = pipetteCalibrations.First(x => x.Pipette.Mount == InfoPipettor.enMount.Right);
                var outerPipetteInterface = new PipetteCalibrationInterface();
                outerPipetteInterface.Populate(calibrationForOuterPipette.Pipette, preselected: false);
                outerPipetteInterface.EvtCalibrate += this.OnPipetteCalibrate;
                outerPipetteInterface.EvtSkip += this.OnPipetteSkip;
                this.pipetteInterfaces.Add(calibrationForOuterPipette.Pipette.Mount, outerPipetteInterface);
                this.tableLayoutPanelPipettes.Controls.Add(outerPipetteInterface, 0, 1);
            }

            // Undoes an earlier swap to the labware view, so a repeat Populate shows the pipette
            // step again.
            if (this.Controls.Contains(this.labwareOverview)) {
                this.Controls.Remove(this.labwareOverview);
                this.Controls.Add(this.tableLayoutPanelOuter);
            }
        }

        private void OnPipetteSkip(object sender, PipetteCalibrationInterface.PipetteCalibrationEventArgs e) {
            this.EnableNextStepAfterPipetteCalibration(e.Pipette);
        }

        private void OnConfirmedPlacement(object sender, EventArgs e) {
            this.EvtConfirmedPlacement?.Invoke(this, EventArgs.Empty);
        }

        private void EnableNextStepAfterPipetteCalibration(InfoPipette pipette) {
            // With two panels, finishing Left only enables Right. Finishing Right, or the only
            // panel on either mount, ends the pipette step. For example, a single Right-mount
            // pipette goes straight to the labware view.
            if (this.pipetteInterfaces.Count == 2 && pipette.Mount == InfoPipettor.enMount.Left) {

                    // Enable next calibration
                    this.pipetteInterfaces[InfoPipettor.enMount.Right].EnableCalibrate(true);
            } else {
                this.Controls.Remove(this.tableLayoutPanelOuter);
                this.Controls.Add(this.labwareOverview);

                // True only if every panel reports Skipped, so one calibrated pipette makes it
                // false.
                bool allSkipped = this.pipetteInterfaces.All(x => x.Value.Skipped);
                this.EvtPipettesCalibratedOrSkipped?.Invoke(this, new CalibratedOrSkippedEventArgs(allSkipped: allSkipped));
            }
        }

        private void OnPipetteCalibrate(object sender, PipetteCalibrationInterface.PipetteCalibrationEventArgs e) {
            this.EvtPipetteCalibration?.Invoke(this, e);
        }

        private void OnLabwareCalibrate(object sender, LabwareCalibrationOverview.LabwareCalibrationEventArgs e) {
            this.EvtLabwareCalibration?.Invoke(this, e);
        }

        /// <summary>
        /// A failed result only updates the panel; the wizard stays on the same pipette.
        /// </summary>
        public void SetCalibrationResult(InfoPipette pipette, bool success) {
            this.pipetteInterfaces[pipette.Mount].SetCalibrationResult(success);

            if (success) {
                this.EnableNextStepAfterPipetteCalibration(pipette);
            }
        }

        /// <summary>
        /// Slot overload is for labware results and leaves the pipette panels untouched.
        /// </summary>
        public void SetCalibrationResult(int slot, bool success) {
            this.labwareOverview.SetCalibrationResult(slot, success);
        }

        public void EnableLabwareCalibration(bool enable) {
            this.labwareOverview.EnableLabwareCalibration(enable);
        }

        public void SelectPipette(InfoPipette pipette) {
            this.labwareOverview.SelectPipette(pipette);
        }

        public void SetCalibrationData(Dictionary<string, LabwareCalibrationInfo> data) {
            this.labwareOverview.SetCalibrationData(data);
        }

        private void OnLabwareCalibrationOffsetsReset(object sender, CalibrationDataView.CalibrationResetEventArgs e) {
            this.EvtCalibrationOffsetsReset?.Invoke(this, e);
        }

        #endregion Methods

        #region Events

        public event EventHandler<PipetteCalibrationInterface.PipetteCalibrationEventArgs> EvtPipetteCalibration;

        public event EventHandler<LabwareCalibrationOverview.LabwareCalibrationEventArgs> EvtLabwareCalibration;

        /// <summary>
        /// Raised once the pipette step ends and the labware view is shown.
        /// </summary>
        public event EventHandler<CalibratedOrSkippedEventArgs> EvtPipettesCalibratedOrSkipped;

        public event EventHandler<CalibrationDataView.CalibrationResetEventArgs> EvtCalibrationOffsetsReset;

        public event EventHandler EvtConfirmedPlacement;

        #endregion Events

        #region Fields

        /// <summary>
        /// Not in Controls at first; it is swapped with tableLayoutPanelOuter so only one of them
        /// is shown at a time.
        /// </summary>
        private readonly LabwareCalibrationOverview labwareOverview;
        private readonly Dictionary<InfoPipettor.enMount, PipetteCalibrationInterface> pipetteInterfaces;

        #endregion Fields

        #region EventArgs

        public class CalibratedOrSkippedEventArgs : EventArgs {

            public bool AllSkipped { get; }

            public CalibratedOrSkippedEventArgs(bool allSkipped) {
                this.AllSkipped = allSkipped;
            }
        }
        #endregion EventArgs
    }
    #endregion PipetWizardCalibrationOverview
}
