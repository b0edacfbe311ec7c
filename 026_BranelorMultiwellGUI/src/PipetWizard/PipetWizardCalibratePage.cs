/*
 * Hosts a calibration overview and, on request, swaps it for one of four calibration sub-wizards
 * (pipette, tip rack, general labware, MEA plate). Populate connects the overview's events to this
 * page's handlers. Each handler removes the overview, shows and centers a sub-wizard, awaits its
 * Calibrate call, shows any error, reports the result back to the overview and puts the overview
 * back. The wizard's permission to continue is derived from two pieces of state, the door state
 * and a finished flag. IsBusy and CanContinue raise their events only when their value actually
 * changes.
 */
using Branelor.Multiwell.Settings.Pipetting;
using GalmeNex;
using Branelor.Multiwell.Pipet.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet.Calibration;
using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Tools;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// Handlers use calibrationManager without a null check, so Populate must run before the
    /// overview can raise any calibration event.
    /// </summary>
    public class PipetWizardCalibratePage : UserControl, IPipetWizardPage
    {
        private bool canContinue;
        private bool isBusy;
        /// <summary>
        /// Stored by Populate; a true value disables the 24-well special case in CalibrateTipRack.
        /// </summary>
        private bool isPreparationPhase;
        private enDoorState currentDoorState;
        private PipetAutomationSettings settings;
        private TipRackCalibrationWizard tipRackWizard;
        private LabwareCalibrationWizard labwareWizard;
        private MEAPlateCalibrationWizard meaPlateWizard;
        private PipetteCalibrationWizard pipetteWizard;
        private PipetWizardCalibrationOverview calibrationOverview;
        private CalibrationManager calibrationManager;
        /// <summary>
        /// Cleared whenever a new calibration starts and set again by labware completion or
        /// confirmed placement; it is one of the two inputs to CanContinue.
        /// </summary>
        private bool hasSuccessfullyFinished;
        private IContainer components;

        public Control Control
        {
            get { return this; }
        }

        /// <summary>
        /// The setter compares before assigning, so repeated writes of the same value raise
        /// EvtCanContinue only once.
        /// </summary>
        public bool CanContinue
        {
            get { return canContinue; }
            private set
            {
                if (canContinue != value)
                {
                    canContinue = value;
                    EvtCanContinue?.Invoke(this, new WizardCanContinueEventArgs(canContinue));
                }
            }
        }

        /// <summary>
        /// Runs from both the CurrentDoorState and HasSuccessfullyFinished setters, so either
        /// change re-derives CanContinue immediately.
        /// </summary>
        public void EvaluateCanContinue()
        {
            // Both conditions are required. A finished calibration with the door open, or a
            // closed door without a finished step, keeps the page blocked.
            CanContinue = CurrentDoorState == enDoorState.Closed && HasSuccessfullyFinished;
        }

        public event EventHandler<WizardCanContinueEventArgs> EvtCanContinue;

        public bool IsBusy
        {
            get { return isBusy; }
            private set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    EvtIsBusy?.Invoke(this, new WizardIsBusyEventArgs(isBusy));
                }
            }
        }

        /// <summary>
        /// A real change is pushed to the pipette, labware and tip rack wizards. The MEA plate
        /// wizard is not updated here. Writing the current value again does nothing, including no
        /// propagation.
        /// </summary>
        public enDoorState CurrentDoorState
        {
            get { return currentDoorState; }
            set
            {
                if (value != currentDoorState)
                {
                    currentDoorState = value;
                    EvaluateCanContinue();
                    if (pipetteWizard != null)
                    {
                        pipetteWizard.CurrentDoorState = value;
                    }

                    if (labwareWizard != null)
                    {
                        labwareWizard.CurrentDoorState = value;
                    }

                    if (tipRackWizard != null)
                    {
                        tipRackWizard.CurrentDoorState = value;
                    }
                }
            }
        }

        public bool HasSuccessfullyFinished
        {
            get { return hasSuccessfullyFinished; }
            set
            {
                if (value != hasSuccessfullyFinished)
                {
                    hasSuccessfullyFinished = value;
                    EvaluateCanContinue();
                }
            }
        }

        public event EventHandler<WizardIsBusyEventArgs> EvtIsBusy;
        public event EventHandler EvtEjectInsertPlate;
        public event EventHandler EvtRequestCalibrationData;
        public event EventHandler<CalibrationDataView.CalibrationResetEventArgs> EvtCalibrationOffsetsReset;

        /// <summary>
        /// Each sub-wizard is created once and reused for every calibration. Dock is None so
        /// CenterCalibrationWizard can place them by hand, while the overview fills the page. The
        /// MEA plate wizard's eject request is re-raised with this page as sender.
        /// </summary>
        public PipetWizardCalibratePage()
        {
            InitializeComponent();
            labwareWizard = new LabwareCalibrationWizard();
            labwareWizard.Margin = new Padding(30);
            labwareWizard.Dock = DockStyle.None;
            tipRackWizard = new TipRackCalibrationWizard();
            tipRackWizard.Margin = new Padding(30);
            tipRackWizard.Dock = DockStyle.None;
            meaPlateWizard = new MEAPlateCalibrationWizard();
            meaPlateWizard.Margin = new Padding(30);
            meaPlateWizard.Dock = DockStyle.None;
            meaPlateWizard.EvtEjectInsertPlate += (s, e) => EvtEjectInsertPlate?.Invoke(this, EventArgs.Empty);
            pipetteWizard = new PipetteCalibrationWizard();
            pipetteWizard.Margin = new Padding(30);
            pipetteWizard.Dock = DockStyle.None;
            pipetteWizard.Anchor = AnchorStyles.None;
            calibrationOverview = new PipetWizardCalibrationOverview();
            calibrationOverview.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Clearing HasSuccessfullyFinished also forces CanContinue to false. Handlers are detached
        /// first whenever a manager was already stored, so calling Populate again does not attach
        /// the same handler twice. The overview receives the third item of each AvailablePipettes
        /// tuple. The final event asks the owner to supply data through SetCalibrationData.
        /// </summary>
        public void Populate(PipetAutomationSettings set, CalibrationManager calibrationManager, bool isPrep)
        {
            settings = set;
            isPreparationPhase = isPrep;
            HasSuccessfullyFinished = false;
            if (this.calibrationManager != null)
            {
                calibrationOverview.EvtPipetteCalibration -= OnPipetteCalibration;
                calibrationOverview.EvtLabwareCalibration -= OnLabwareCalibration;
                calibrationOverview.EvtPipettesCalibratedOrSkipped -= OnPipetteCalibrationFinishedOrSkipped;
                calibrationOverview.EvtCalibrationOffsetsReset -= OnLabwareCalibrationReset;
                calibrationOverview.EvtConfirmedPlacement -= OnConfirmedPlacement;
            }

            this.calibrationManager = calibrationManager;
            calibrationOverview.Populate(set, calibrationManager.AvailablePipettes.Select(x => x.Item3).ToList(), isPrep);
            calibrationOverview.EvtPipetteCalibration += OnPipetteCalibration;
            calibrationOverview.EvtLabwareCalibration += OnLabwareCalibration;
            calibrationOverview.EvtPipettesCalibratedOrSkipped += OnPipetteCalibrationFinishedOrSkipped;
            calibrationOverview.EvtCalibrationOffsetsReset += OnLabwareCalibrationReset;
            calibrationOverview.EvtConfirmedPlacement += OnConfirmedPlacement;
            Controls.Add(calibrationOverview);
            EvtRequestCalibrationData?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Marks the page finished and idle. With the door closed, this makes CanContinue true.
        /// </summary>
        private void OnConfirmedPlacement(object sender, EventArgs e)
        {
            HasSuccessfullyFinished = true;
            IsBusy = false;
        }

        /// <summary>
        /// IsBusy is set to true here and is not cleared in this method; it stays true until, for
        /// example, OnConfirmedPlacement resets it. The pipettes are homed only when at least one
        /// pipette was not skipped.
        /// </summary>
        private async void OnPipetteCalibrationFinishedOrSkipped(object sender, PipetWizardCalibrationOverview.CalibratedOrSkippedEventArgs e)
        {
            IsBusy = true;
            if (!e.AllSkipped)
            {
                await calibrationManager.HomePipettes();
            }
        }

        /// <summary>
        /// The pipette is switched by comparing mounts, and only when the current one differs. Tip
        /// racks take the wizard's door state before calibrating, whereas general labware takes it
        /// after. Completion is flagged once the chosen calibration returns, whatever result it
        /// reported.
        /// </summary>
        private async void OnLabwareCalibration(object sender, LabwareCalibrationOverview.LabwareCalibrationEventArgs e)
        {
            HasSuccessfullyFinished = false;
            bool isTipRack = e.Calibration.Labware.Type == InfoLabware.enLabwareType.TipRack;
            bool isMeaPlate = e.Calibration.Labware.Type == InfoLabware.enLabwareType.MeaPlate;
            if (calibrationManager.CurrentPipetteHandler.Pipette.Mount != e.Calibration.Pipette.Mount)
            {
                calibrationManager.ChangePipette(e.Calibration.Pipette.Mount);
            }

            IsBusy = true;

            if (isMeaPlate)
            {
                await CalibrateMeaPlate(e.Calibration);
            }
            else if (isTipRack)
            {
                CurrentDoorState = tipRackWizard.CurrentDoorState;
                await CalibrateTipRack(e.Calibration);
            }
            else
            {
                await CalibrateLabware(e.Calibration);
                CurrentDoorState = labwareWizard.CurrentDoorState;
            }
          
            IsBusy = false;
            HasSuccessfullyFinished = true;
        }

        /// <summary>
        /// The slot lookup with First throws InvalidOperationException when AvailableLabware has no
        /// entry for the slot. The wizard is added before centering because CenterCalibrationWizard
        /// ignores controls that are not on the page.
        /// </summary>
        private async Task CalibrateLabware(InfoSlotCalibration infoCalibration)
        {
            var handler = calibrationManager.CurrentLabwareHandler.GetNonTipRackCalibrationHandler(infoCalibration.Slot);
            var handlerMeaPlate = calibrationManager.AvailableLabware.First(x => x.Slot == infoCalibration.Slot);
            
            Controls.Remove(calibrationOverview);
            Controls.Add(labwareWizard);
            CenterCalibrationWizard(labwareWizard);
            calibrationManager.SelectLabware(handlerMeaPlate);
            ResultTuple result = await labwareWizard.Calibrate(handler, handlerMeaPlate);
            if (!result.IsOK())
            {
                MessageBox.Show(result.Message, "Error Calibrating Labware", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            calibrationOverview.SetCalibrationResult(infoCalibration.Slot, result.IsOK());
            Controls.Remove(labwareWizard);
            Controls.Add(calibrationOverview);
        }

        private async Task CalibrateTipRack(InfoSlotCalibration infoCalibration)
        {
            var handler = calibrationManager.CurrentLabwareHandler.GetTipRackCalibrationHandler(infoCalibration.Slot);
            var handlerMeaPlate = calibrationManager.AvailableTipRacks.First(x => x.Slot == infoCalibration.Slot);

            Controls.Remove(calibrationOverview);
            Controls.Add(tipRackWizard);
            CenterCalibrationWizard(tipRackWizard);
            calibrationManager.SelectLabware(handlerMeaPlate);
            // Example: outside the preparation phase, with MeaPlateWellCount 24 and
            // UseMultiPipetteFor24Well true, this is true. During preparation, or with any other
            // well count, it is false.
            bool calibrate24WellDifferently = !isPreparationPhase && settings.MeaPlateWellCount == 24 && settings.UseMultiPipetteFor24Well;
            ResultTuple result = await tipRackWizard.Calibrate(handler, handlerMeaPlate, calibrate24WellDifferently);
            if (!result.IsOK())
            {
                MessageBox.Show(result.Message, "Error Calibrating Tip Rack", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            calibrationOverview.SetCalibrationResult(infoCalibration.Slot, result.IsOK());
            // Labware calibration in the overview is enabled only by a successful tip rack result.
            // On success, the calibrated pipette is also selected in the overview.
            calibrationOverview.EnableLabwareCalibration(result.IsOK());
            if (result.IsOK())
            {
                calibrationOverview.SelectPipette(infoCalibration.Pipette);
            }

            Controls.Remove(tipRackWizard);
            Controls.Add(calibrationOverview);
        }

        /// <summary>
        /// When no MEA plate handler is available, nothing is shown or reported and the overview
        /// stays in place.
        /// </summary>
        private async Task CalibrateMeaPlate(InfoSlotCalibration infoCalibration)
        {
            var handler = calibrationManager.CurrentLabwareHandler.GetMeaPlateCalibrationHandler();
            if (handler != null)
            {
                var handlerMeaPlate = calibrationManager.AvailableLabware.First(x => x.Slot == infoCalibration.Slot);
                Controls.Remove(calibrationOverview);
                Controls.Add(meaPlateWizard);
                CenterCalibrationWizard(meaPlateWizard);
                calibrationManager.SelectLabware(handlerMeaPlate);
                ResultTuple result = await meaPlateWizard.Calibrate(handler, handlerMeaPlate);
                if (!result.IsOK())
                {
                    MessageBox.Show(result.Message, "Error Calibrating MEA Plate", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                calibrationOverview.SetCalibrationResult(infoCalibration.Slot, result.IsOK());
                calibrationOverview.EnableLabwareCalibration(result.IsOK());
                Controls.Remove(meaPlateWizard);
                Controls.Add(calibrationOverview);
            }
        }

        /// <summary>
        /// Unlike the labware handler, this compares whole pipette objects with != before switching
        /// by mount. HasSuccessfullyFinished is left false afterwards, so a pipette calibration
        /// alone never unblocks the page.
        /// </summary>
        private async void OnPipetteCalibration(object sender, PipetteCalibrationInterface.PipetteCalibrationEventArgs e)
        {
            HasSuccessfullyFinished = false;
            IsBusy = true;
            if (calibrationManager.CurrentPipetteHandler.Pipette != e.Pipette)
            {
                calibrationManager.ChangePipette(e.Pipette.Mount);
            }

            var handler = calibrationManager.CurrentPipetteHandler;
            Controls.Remove(calibrationOverview);
            Controls.Add(pipetteWizard);
            CenterCalibrationWizard(pipetteWizard);
            // The page adopts the pipette wizard's door state before calibrating. Since the setter
            // pushes the value back to all three door-aware wizards, they start in agreement.
            CurrentDoorState = pipetteWizard.CurrentDoorState;
            ResultTuple result = await pipetteWizard.Calibrate(handler, e.Pipette.Mount);
            if (!result.IsOK())
            {
                MessageBox.Show(result.Message, "Error Calibrating Pipette", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // The overview records the outcome against the pipette, not a slot, so the pipette
            // list reflects it.
            calibrationOverview.SetCalibrationResult(e.Pipette, result.IsOK());
            Controls.Remove(pipetteWizard);
            Controls.Add(calibrationOverview);
            IsBusy = false;
        }

        /// <summary>
        /// Fires whenever the page is resized so that the visible sub-wizard stays centered.
        /// </summary>
        private void OnPipetWizardCalibratePageSizeChanged(object sender, EventArgs e)
        {
            CenterCalibrationWizards();
        }

        /// <summary>
        /// All four are passed in, but only the one currently on the page is moved because of the
        /// Contains check.
        /// </summary>
        private void CenterCalibrationWizards()
        {
            CenterCalibrationWizard(pipetteWizard);
            CenterCalibrationWizard(tipRackWizard);
            CenterCalibrationWizard(labwareWizard);
            CenterCalibrationWizard(meaPlateWizard);
        }

        /// <summary>
        /// Integer division is used for both axes. Example: a 640x443 page and a 400x300 wizard
        /// give x = 320 - 200 = 120 and y = 221 - 150 = 71. A wizard larger than the page gets
        /// negative coordinates.
        /// </summary>
        private void CenterCalibrationWizard(Control control)
        {
            if (Controls.Contains(control))
            {
                int x = (Width / 2) - (control.Width / 2);
                int y = (Height / 2) - (control.Height / 2);
                control.Left = x;
                control.Top = y;
            }
        }

        /// <summary>
        /// Delegates to the manager given in Populate, so it cannot be called before Populate.
        /// </summary>
        public async Task FinishCalibration()
        {
            await calibrationManager.FinishCalibration();
        }

        /// <summary>
        /// Only the MEA plate wizard is told about plate insertion and its layout.
        /// </summary>
        public void SetMeaPlateInserted(bool inserted, InfoPlate.enPlateLayout layout)
        {
            meaPlateWizard.SetIsInserted(inserted, layout);
        }

        /// <summary>
        /// Intended as the reply to EvtRequestCalibrationData; the data goes straight to the
        /// overview.
        /// </summary>
        public void SetCalibrationData(Dictionary<string, LabwareCalibrationInfo> data)
        {
            calibrationOverview.SetCalibrationData(data);
        }

        /// <summary>
        /// Re-raises the overview's reset with this page as sender, keeping the original event
        /// arguments.
        /// </summary>
        private void OnLabwareCalibrationReset(object sender, CalibrationDataView.CalibrationResetEventArgs e)
        {
            EvtCalibrationOffsetsReset?.Invoke(this, e);
        }

        /// <summary>
        /// Checked in the order labware, tip rack, MEA plate; the first wizard found on the page
        /// handles the key. The pipette wizard is never consulted. While the overview or the
        /// pipette wizard is shown, this returns false.
        /// </summary>
        public bool HandleKeyDown(Keys keys)
        {
            if (Controls.Contains(labwareWizard))
            {
                return labwareWizard.HandleKeyDown(keys);
            }

            if (Controls.Contains(tipRackWizard))
            {
                return tipRackWizard.HandleKeyDown(keys);
            }

            if (Controls.Contains(meaPlateWizard))
            {
                return meaPlateWizard.HandleKeyDown(keys);
            }

            return false;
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
        /// Sets the default 640x443 size and wires SizeChanged to the re-centering handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PipetWizardCalibratePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Name = "PipetWizardCalibratePage";
            this.Size = new System.Drawing.Size(640, 443);
            this.SizeChanged += new EventHandler(this.OnPipetWizardCalibratePageSizeChanged);
            this.ResumeLayout(false);
        }
    }
}
