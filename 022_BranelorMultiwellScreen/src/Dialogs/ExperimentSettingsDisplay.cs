/*
 * Shows an experiment definition as a two-column table of icons and texts. The constructor builds
 * the table, with a fixed 30-pixel icon column, a text column filling the rest, and one 30-pixel
 * row per element of labels. Populate maps five settings of the experiment through the converter
 * to an image and a text and writes them into fixed rows through SetRow. The order of the SetRow
 * calls therefore fixes which setting appears in which row.
 */
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Converter;
using Branelor.Multiwell.Settings;

namespace Branelor.MultiwellScreen.Dialogs
{
    /// <summary>
    /// Read-only summary of an experiment definition: one row with icon and text each for
    /// stimulation, dosing, pipetting, recording and reporting.
    /// </summary>
    public class ExperimentSettingsDisplay : UserControl
    {
        private readonly TableLayoutPanel table;
        /// <summary>
        /// Both arrays must have the same length; the row count comes from labels.Length, and
        /// Populate writes indices 0 to 4.
        /// </summary>
        private readonly Label[] labels = new Label[5];
        private readonly PictureBox[] pictures = new PictureBox[5];

        public ExperimentSettingsDisplay()
        {
            table = new TableLayoutPanel { ColumnCount = 2, RowCount = labels.Length, Dock = DockStyle.Fill };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30F));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            for (int i = 0; i < labels.Length; i++)
            {
                table.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
                // CenterImage does not scale, so an image larger than 24 pixels is clipped at the
                // edges.
                pictures[i] = new PictureBox { Size = new Size(24, 24), SizeMode = PictureBoxSizeMode.CenterImage };
                // With AutoSize and only a left anchor, each label keeps its own width and sits
                // centred vertically in its cell.
                labels[i] = new Label { AutoSize = true, Anchor = AnchorStyles.Left };
                table.Controls.Add(pictures[i], 0, i);
                table.Controls.Add(labels[i], 1, i);
            }
            Controls.Add(table);
        }

        /// <summary>
        /// Can be called again at any time and overwrites all five rows; experiment must not be
        /// null, since its members are read directly.
        /// </summary>
        public void Populate(ExperimentDefinitionSettings experiment)
        {
            SetRow(0, ExperimentSettingsConverter.StimulationToImage(experiment.Stimulation), ExperimentSettingsConverter.StimulationToString(experiment.Stimulation));
            SetRow(1, ExperimentSettingsConverter.DosingToImage(experiment.DosingProtocol), ExperimentSettingsConverter.DosingToString(experiment.DosingProtocol));
            SetRow(2, ExperimentSettingsConverter.PipettingToImage(experiment.Pipetting), ExperimentSettingsConverter.PipettingToString(experiment.Pipetting));
            SetRow(3, ExperimentSettingsConverter.RecordingToImage(experiment.Recording), ExperimentSettingsConverter.RecordingToString(experiment.Recording));
            SetRow(4, ExperimentSettingsConverter.ReportingToImage(experiment.Reporting), ExperimentSettingsConverter.ReportingToString(experiment.Reporting));
        }

        /// <summary>
        /// row must lie within 0 to 4, or the array access throws.
        /// </summary>
        private void SetRow(int row, Image image, string text)
        {
            pictures[row].Image = image;
            labels[row].Text = text;
        }
    }
}
