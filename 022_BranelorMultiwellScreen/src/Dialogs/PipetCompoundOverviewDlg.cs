/*
 * Keeps the plate and experiment settings given at construction. Each Initialize call rebuilds the
 * list for one zero-based dose index. For each well it takes the first compound whose WellIDs
 * contain that well, and skips wells without a real compound. It shows the well label, the
 * compound name or ID, and the dose label for that index. The finish button hides the form before
 * raising the event, and Finish empties the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.MultiwellScreen.Dialogs
{
    /// <summary>
    /// Manual pipetting: lists, for the current dose, which compound and dose go into which well.
    /// "Pipetting Finished" hides the list and raises EvtPipettingFinishedClicked; it is shown again
    /// for the next dose. The program, not the user, closes it (after Finish).
    /// </summary>
    public class PipetCompoundOverviewDlg : Form
    {
        private readonly InfoPlate plate;
        private readonly ExperimentSettings settings;

        private Label labelDose;
        private ListView listViewWells;
        private Button buttonFinished;

        public event EventHandler EvtPipettingFinishedClicked;

        public PipetCompoundOverviewDlg(InfoPlate plate, ExperimentSettings settings)
        {
            this.plate = plate;
            this.settings = settings;
            InitializeComponent();
        }

        /// <summary>
        /// availableWells null means all wells of the plate.
        /// </summary>
        public void Initialize(int currentDoseIndex, List<int> availableWells)
        {
            // The index is zero-based, so index 0 is shown to the user as dose 1.
            labelDose.Text = $"Please pipette dose {currentDoseIndex + 1} into the wells below.";
            listViewWells.Items.Clear();
            foreach (int wellID in availableWells ?? plate.Wells.Keys.ToList())
            {
                // A well listed under several compounds takes the first of them.
                Compound compound = settings.Compounds.FirstOrDefault(c => c.WellIDs.Contains(wellID));
                // Wells without a compound, or holding the unassigned placeholder, get no row.
                if (compound == null || compound.InternalCompoundID == Compound.UnassignedCompoundID)
                {
                    continue;
                }

                DilutionSeries series = compound.WellSeries(wellID);
                // For example, a series of three doses at index 3 shows "-", as does a well
                // without a series.
                string dose = series != null && series.Count > currentDoseIndex ? series.DoseAtIndex(currentDoseIndex).Label : "-";
                // A well ID from availableWells that is not on the plate is shown by its number.
                string well = plate.Wells.TryGetValue(wellID, out InfoWell info) ? info.Label : wellID.ToString();
                // The compound ID is shown when the name is empty.
                listViewWells.Items.Add(new ListViewItem(new[] { well, string.IsNullOrEmpty(compound.CompoundName) ? compound.CompoundID : compound.CompoundName, dose }));
            }
        }

        /// <summary>
        /// Ends the manual pipetting of the experiment: the list is emptied.
        /// </summary>
        public void Finish()
        {
            listViewWells.Items.Clear();
        }

        private void OnButtonFinishedClick(object sender, EventArgs e)
        {
            Hide();
            // Raised after Hide, so a handler that shows the form again leaves it visible.
            EvtPipettingFinishedClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// ControlBox is off, so the user has no close button and only the program closes the form.
        /// </summary>
        private void InitializeComponent()
        {
            labelDose = new Label();
            listViewWells = new ListView();
            buttonFinished = new Button();
            SuspendLayout();
            // 
            // labelDose
            // 
            labelDose.Location = new Point(12, 12);
            labelDose.Name = "labelDose";
            labelDose.Size = new Size(400, 20);
            // 
            // listViewWells
            // 
            listViewWells.Columns.Add("Well", 60);
            listViewWells.Columns.Add("Compound", 220);
            listViewWells.Columns.Add("Dose", 110);
            listViewWells.FullRowSelect = true;
            listViewWells.Location = new Point(12, 38);
            listViewWells.Name = "listViewWells";
            listViewWells.Size = new Size(400, 300);
            listViewWells.View = View.Details;
            // 
            // buttonFinished
            // 
            buttonFinished.Location = new Point(282, 348);
            buttonFinished.Name = "buttonFinished";
            buttonFinished.Size = new Size(130, 28);
            buttonFinished.Text = "Pipetting Finished";
            buttonFinished.Click += OnButtonFinishedClick;
            // 
            // PipetCompoundOverviewDlg
            // 
            ClientSize = new Size(424, 388);
            ControlBox = false;
            Controls.Add(labelDose);
            Controls.Add(listViewWells);
            Controls.Add(buttonFinished);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "PipetCompoundOverviewDlg";
            Text = "Pipetting";
            ResumeLayout(false);
        }
    }
}
