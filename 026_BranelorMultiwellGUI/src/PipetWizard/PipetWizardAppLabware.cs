/*
 * Shows the application labware from the pipetting settings so the user can confirm each item,
 * next to the resulting MEA plate layout, and swaps in a busy view while an upload runs. Populate
 * rebuilds the plate view and one LabwareView per labware slot, and each confirmation change
 * recomputes CanContinue. The upload methods switch between the layout table and busyView and
 * report progress. CanContinue is also written by EvaluateCanContinue from the door state and the
 * finished flag, and whichever path writes last decides the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    public partial class PipetWizardAppLabware : UserControl, IPipetWizardPage
    {
        /// <summary>
        /// Used with BeginInvoke to run the matching public method again on the UI thread when it
        /// is called from another thread.
        /// </summary>
        private delegate void DelegatePopulate(PipetAutomationSettings settings, InfoPlate plate);
        private delegate void DelegateUploadFinished(ResultTuple result);
        private delegate void DelegateUploadStarted();

        /// <summary>
        /// Replaced on every Populate; the previous instance is removed from the group box and
        /// disposed.
        /// </summary>
        private CompoundAllocationPanelAndList meaPlate;
        /// <summary>
        /// Holds one view per labware slot, whichever panel it is shown in; the confirmation checks
        /// run over this list.
        /// </summary>
        private List<LabwareView> labware = new List<LabwareView>();
        private PipetAutomationSettings settings;

        private bool canContinue;

        private bool isBusy;
        private ProtocolAnalysisView busyView;

        /// <summary>
        /// Current state of the door (open, closed, moving...), to decide when to allow for measurements
        /// </summary>
        private enDoorState currentDoorState;
        private bool hasSuccessfullyFinished;

        public Control Control => this;

        /// <summary>
        /// EvtCanContinue is raised only when the value actually changes, so writing the same value
        /// again sends no notification.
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
        /// Like CanContinue, EvtIsBusy fires only on a real change.
        /// </summary>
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
        /// A change of door state recomputes CanContinue at once.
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

        /// <summary>
        /// For example, a Closed door with HasSuccessfullyFinished true gives true; any other door
        /// state gives false, whatever the labware confirmations were.
        /// </summary>
        public void EvaluateCanContinue()
        {
            CanContinue = CurrentDoorState == enDoorState.Closed && HasSuccessfullyFinished;
        }

        public event EventHandler<WizardCanContinueEventArgs> EvtCanContinue;

        public event EventHandler<WizardIsBusyEventArgs> EvtIsBusy;

        public PipetWizardAppLabware()
        {
            InitializeComponent();
            this.CanContinue = false;

            busyView = new ProtocolAnalysisView
            {
                Dock = DockStyle.Fill
            };
            // The settings field has not been assigned yet here; Populate calls busyView.Populate
            // again once it has.
            busyView.Populate(settings, "Application");

            this.IsBusy = false;
        }

        public void Populate(PipetAutomationSettings settings, InfoPlate plate)
        {
            if (this.InvokeRequired)
            {
                // BeginInvoke returns at once, so the caller does not wait for the rebuild to
                // finish.
                this.BeginInvoke((DelegatePopulate)Populate, settings, plate);
                return;
            }
            this.settings = settings;

            // create compound view for application labware
            if (meaPlate != null)
            {
                // Removing it before disposing it means the group box no longer holds a disposed
                // control.
                groupBoxCompounds.Controls.Remove(meaPlate);
                meaPlate?.Dispose();
            }
            meaPlate = new CompoundAllocationPanelAndList(plate, settings);
            meaPlate.SetCompoundListWidth(3);
            meaPlate.Dock = DockStyle.Fill;
            groupBoxCompounds.Controls.Add(meaPlate);

            // create list of labware
            flowLayoutPanelTipRacks.Controls.Clear();
            flowLayoutPanelLabware.Controls.Clear();
            foreach (LabwareView view in this.labware)
            {
                // Unsubscribing before Dispose stops old views from calling back into this page.
                view.EvtConfirmedChanged -= this.OnLabwareConfirmedChanged;
                view.Dispose();
            }
            this.labware.Clear();
            // Ordering by slot key lists the views in slot order.
            foreach (KeyValuePair<int, InfoLabware> app_item in settings.ApplicationLabwareAllocation.OrderBy(x => x.Key))
            {
                LabwareView labware_view = new LabwareView();
                labware_view.Populate(app_item.Value);
                labware_view.EvtConfirmedChanged += this.OnLabwareConfirmedChanged;
                if (app_item.Value.Type == InfoLabware.enLabwareType.TipRack)
                {
                    flowLayoutPanelTipRacks.Controls.Add(labware_view);
                    // In 24-well mode with the multi-pipette, tip racks get a label suffix and the
                    // 24-well image so the user sets them up differently.
                    if (settings.MeaPlateWellCount == 24 && settings.UseMultiPipetteFor24Well)
                    {
                        labware_view.SetText(app_item.Value.Name + " (24 Well-Ready)");
                        labware_view.SetImage(LabwareView.GetSmallImageTipRack24Well());
                    }
                }
                else if (app_item.Value.Type == InfoLabware.enLabwareType.MixPlate)
                {
                    flowLayoutPanelLabware.Controls.Add(labware_view);
                    // For example, slot key 3 gives "<name> (Prep: Slot 3)".
                    labware_view.SetText(app_item.Value.Name + " (Prep: Slot " + app_item.Key + ")");
                }
                else
                {
                    flowLayoutPanelLabware.Controls.Add(labware_view);
                }
                labware.Add(labware_view);
            }

            busyView.Populate(settings, "Application");
            // Resets the busy view to 0 of 10 before any upload progress arrives.
            busyView.SetProgress(0, 10);

            // The new views start out unconfirmed, so the page cannot continue yet.
            this.CanContinue = false;
        }

        private void OnLabwareConfirmedChanged(object sender, EventArgs e)
        {
            // Only in 24-well multi-pipette mode does confirming a tip rack open an extra dialog;
            // Cancel undoes that confirmation and blocks continuing.
            if (settings.MeaPlateWellCount == 24 && settings.UseMultiPipetteFor24Well)
            {
                LabwareView view_sender = sender as LabwareView;
                if (view_sender != null && view_sender.Labware.Type == InfoLabware.enLabwareType.TipRack &&
                    view_sender.IsConfirmed)
                {
                    DialogResult dres = MessageBox.Show(
                        $"Please confirm that only every 2nd row of the tip rack contains tips, starting from row A",
                        "Confirm Tiprack is 24 Well-Ready", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    if (dres == DialogResult.Cancel)
                    {
                        view_sender.SetConfirmation(false);
                        CanContinue = false;
                        return;
                    }
                }
            }

            // With an empty labware list All returns true, so the page can continue.
            CanContinue = labware.All(x => x.IsConfirmed);
        }

        public void ShowUploadFinished(ResultTuple result)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((DelegateUploadFinished)ShowUploadFinished, result);
                return;
            }
            this.IsBusy = false;

            // On success the labware table replaces the busy view and CanContinue follows the
            // confirmations; on failure the busy view stays up and shows the error.
            if (result.IsOK())
            {
                this.SuspendLayout();
                this.Controls.Remove(busyView);
                this.Controls.Add(tableLayoutPanelOuter);
                this.ResumeLayout(true);
                CanContinue = labware.All(x => x.IsConfirmed);
            }
            else
            {
                busyView.ShowUploadError(result.Message);
                CanContinue = false;
            }
        }

        public void ShowUploadStarted()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((DelegateUploadStarted)ShowUploadStarted);
                return;
            }

            // Marks the page busy and blocks continuing before the layout table is swapped for the
            // busy view.
            this.IsBusy = true;
            this.CanContinue = false;
            this.SuspendLayout();
            this.Controls.Remove(tableLayoutPanelOuter);
            this.Controls.Add(busyView);
            this.ResumeLayout(true);
        }

        public void ShowUploadProgress(string stateMessage)
        {
            if (string.IsNullOrEmpty(stateMessage))
                return;

            // The pattern is not anchored, so it matches anywhere in the message; messages without
            // it leave the progress unchanged.
            Regex regex = new Regex(@"Finished dilution ([0-9]+)/([0-9]+)");
            Match m = regex.Match(stateMessage);
            if (m.Success)
            {
                if (Int32.TryParse(m.Groups[1].Value, out int finished_wells) &&
                    Int32.TryParse(m.Groups[2].Value, out int total_wells))
                {
                    // For example, "Finished dilution 3/12" gives SetProgress(3, 12).
                    busyView.SetProgress(finished_wells, total_wells);
                }
            }
        }
    }
}
