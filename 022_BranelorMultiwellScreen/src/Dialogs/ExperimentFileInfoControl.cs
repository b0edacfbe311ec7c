/*
 * Shows the facts of one recorded experiment as two-column property/value rows, built from the
 * file on disk and its MultiwellSettings. Each Populate call rebuilds the list.
 */
using System.IO;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Converter;
using Branelor.Multiwell.Settings;
using GalmeNex;

namespace Branelor.MultiwellScreen.Dialogs
{
    /// <summary>
    /// Read-only facts of a recorded experiment, read from its settings file: file, date,
    /// application, experiment, plate and the lab book entries that identify the recording.
    /// </summary>
    public class ExperimentFileInfoControl : UserControl
    {
        private readonly ListView listView;

        public ExperimentFileInfoControl()
        {
            // The details view without a header gives a plain two-column table of names and
            // values.
            listView = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                HeaderStyle = ColumnHeaderStyle.None,
                FullRowSelect = true
            };
            listView.Columns.Add("Property", 120);
            listView.Columns.Add("Value", 300);
            Controls.Add(listView);
        }

        public void Populate(string path, MultiwellSettings settings)
        {
            // Old rows are cleared first, so showing another experiment replaces its rows rather
            // than appending to them.
            listView.Items.Clear();
            Add("File", Path.GetFileNameWithoutExtension(path));
            Add("Folder", Path.GetDirectoryName(path));
            // The date is the file's last write time on disk, in the current culture's short date
            // and time format.
            Add("Date", File.GetLastWriteTime(path).ToString("g"));
            Add("Application", settings.Application.ToString());
            // The experiment and lab book rows are left out when their settings are null, so the
            // number of rows varies.
            if (settings.ExperimentDefinition != null)
            {
                Add("Experiment", ExperimentSettingsConverter.ExperimentToString(settings.ExperimentDefinition.Experiment));
            }
            Add("Plate", InfoPlate.GetLayoutString(settings.Plate.PlateLayout));
            if (settings.LabBook != null)
            {
                Add("Experiment ID", settings.LabBook.ExperimentID);
                Add("Plate ID", settings.LabBook.PlateID);
                Add("Headstage ID", settings.LabBook.HeadStageID);
                Add("Operator", settings.LabBook.Operator);
            }
        }

        private void Add(string property, string value)
        {
            // A null value becomes an empty cell.
            listView.Items.Add(new ListViewItem(new[] { property, value ?? string.Empty }));
        }
    }
}
