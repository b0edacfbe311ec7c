/*
 * Offers two drop-downs. Choosing an experiment refills the well list through FillWells. Choosing
 * a well sets SelectedWell from that experiment's Wells at the same index. The constructor's
 * preselection already fires these handlers, so SelectedExperiment and SelectedWell hold the
 * preselected items even if the dialog is cancelled.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.MultiwellAnalyzer.Dialogs
{
    /// <summary>
    /// Asks for the experiment and the well whose analysis settings are stored as template; the
    /// current ones are preselected.
    /// </summary>
    public class TemplateWellSelectionDlg : Form
    {
        private readonly AnalyzerSettingsCollection settings;
        private readonly ComboBox comboExperiment = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(100, 12), Width = 300 };
        private readonly ComboBox comboWell = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(100, 44), Width = 300 };

        public ExperimentIdentifier SelectedExperiment { get; private set; }

        public WellIdentifier SelectedWell { get; private set; }

        public TemplateWellSelectionDlg(AnalyzerSettingsCollection settings, ExperimentIdentifier currentExperiment, WellIdentifier currentWell)
        {
            this.settings = settings;
            SelectedExperiment = currentExperiment;
            SelectedWell = currentWell;

            Text = "Select Template Well";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(416, 120);

            Controls.Add(new Label { Text = "Experiment:", AutoSize = true, Location = new Point(12, 15) });
            Controls.Add(new Label { Text = "Well:", AutoSize = true, Location = new Point(12, 47) });
            Controls.Add(comboExperiment);
            Controls.Add(comboWell);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(244, 82), Size = new Size(75, 27) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(325, 82), Size = new Size(75, 27) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            // This list fixes the order: item i of comboExperiment stands for experiments[i], and
            // the handler maps the index back through it.
            var experiments = settings.Keys.ToList();
            comboExperiment.Items.AddRange(experiments.Select(x => (object)settings[x].FileNameInfos.ExperimentName).ToArray());
            // Subscribed before the preselection, so setting SelectedIndex fills the wells.
            comboExperiment.SelectedIndexChanged += (s, e) => FillWells(experiments[comboExperiment.SelectedIndex]);
            // FillWells sets SelectedExperiment before it fills comboWell, so the index refers to
            // that experiment's Wells.
            comboWell.SelectedIndexChanged += (s, e) => SelectedWell = settings[SelectedExperiment].Wells[comboWell.SelectedIndex];
            // With no experiments, OK is disabled and both properties keep the values passed in.
            ok.Enabled = experiments.Count > 0;
            // For example, if the current experiment is third in the list, index 2 is selected; if
            // it is missing, index 0 is selected.
            if (experiments.Count > 0)
                comboExperiment.SelectedIndex = experiments.Contains(currentExperiment) ? experiments.IndexOf(currentExperiment) : 0;
        }

        /// <summary>Lists the wells of the experiment by their plate label and selects the current well, else the first.</summary>
        private void FillWells(ExperimentIdentifier experiment)
        {
            // Saved first, because selecting a well in this method fires the handler that
            // overwrites SelectedWell.
            var current = SelectedWell;
            SelectedExperiment = experiment;
            var wells = settings[experiment].Wells;
            comboWell.Items.Clear();
            // Each label is looked up on the plate by the well's ID, and item i corresponds to
            // wells[i].
            comboWell.Items.AddRange(wells.Select(x => (object)settings[experiment].Plate.Wells[x.ID].Label).ToArray());
            // An experiment without wells leaves the combo empty, and SelectedWell keeps the well
            // chosen before.
            if (wells.Count > 0)
                comboWell.SelectedIndex = wells.Contains(current) ? wells.IndexOf(current) : 0;
        }
    }
}
