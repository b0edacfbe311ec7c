/*
 * Lists each experiment's name beside the dilution series of its first compound, and shows the
 * merged series below them. The merged series comes from the caller and is stored unchanged, so
 * the dialog's result only tells whether to use it.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.MultiwellAnalyzer.Dialogs
{
    /// <summary>
    /// Shows the dilution series of each loaded experiment and the merged series that the results
    /// will use; OK takes the merged series.
    /// </summary>
    public class DilutionSeriesMergeDlg : Form
    {
        public DilutionSeries MergedDilutionSeries { get; }

        public DilutionSeriesMergeDlg(AnalyzerSettingsCollection settings, DilutionSeries merged)
        {
            MergedDilutionSeries = merged;

            Text = "Merge Dilution Series";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(560, 300);

            var list = new ListView { View = View.Details, FullRowSelect = true, Location = new Point(12, 36), Size = new Size(536, 180) };
            list.Columns.Add("Experiment", 200);
            list.Columns.Add("Dilution Series", 330);
            foreach (var experiment in settings.Values)
                list.Items.Add(new ListViewItem(new[] { experiment.FileNameInfos.ExperimentName, experiment.ExperimentSettings.Compounds.First().DilutionSeries.ToString() }));

            Controls.Add(new Label { Text = "The experiments use different dilution series. They are merged into one series:", AutoSize = true, Location = new Point(12, 12) });
            Controls.Add(list);
            // The concatenation uses the series' ToString; a null merged series gives just
            // "Merged: ".
            Controls.Add(new Label { Text = "Merged: " + merged, AutoSize = true, Location = new Point(12, 228) });
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(392, 260), Size = new Size(75, 27) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(473, 260), Size = new Size(75, 27) };
            Controls.Add(ok);
            Controls.Add(cancel);
            // These make Enter and Escape act as OK and Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
