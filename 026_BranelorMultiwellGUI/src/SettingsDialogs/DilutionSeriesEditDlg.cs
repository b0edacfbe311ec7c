/*
 * A dialog that opens at the mouse pointer and lets the user either keep the default dilution
 * series or type one for a compound. Its result is held in DilutionSeries, a working instance
 * filled from the passed series by Copy and replaced each time the embedded text box reports a new
 * series. After OK, the caller reads that property together with UseDefaultSeries.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using System;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class DilutionSeriesEditDlg : Form
    {
        private readonly DilutionSeries defaultSeries;
        private IDilutionSeriesTextBox dilutionSeriesTextBox;

        public DilutionSeries DilutionSeries { get; private set; }

        public bool UseDefaultSeries
        {
            get { return this.checkBoxUseDefaultSeries.Checked; }
        }

        public DilutionSeriesEditDlg(DilutionSeries series, DilutionSeries defaultSeries, string compoundID, bool useDefaultSeries, ExperimentAlias aliases)
        {
            this.StartPosition = FormStartPosition.Manual;
            this.Location = Control.MousePosition;
            this.defaultSeries = defaultSeries;
            this.InitializeComponent();
            // This must be created before the check box is set below. Changing Checked from its
            // designer default of true fires OnCheckBoxUseDefaultSeriesCheckedChanged, which uses
            // this text box.
            this.dilutionSeriesTextBox = DilutionSeriesTextBoxFactory.Create(aliases.Experiment);
            this.dilutionSeriesTextBox.Control.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Controls.Add(this.dilutionSeriesTextBox.Control, 1, 1);
            this.DilutionSeries = new DilutionSeries(DilutionSeries.enSeriesType.Numeric);
            this.DilutionSeries.Copy(series);
            // When useDefaultSeries is true, no change event fires here, so the text box shows the
            // copy of series and not defaultSeries.
            this.checkBoxUseDefaultSeries.Checked = useDefaultSeries;
            this.dilutionSeriesTextBox.Control.Enabled = !useDefaultSeries;
            // Subscribed before SetDilutionSeries, so any event raised by that call already
            // reaches OnDilutionSeries.
            this.dilutionSeriesTextBox.EvtDilutionSeries += this.OnDilutionSeries;
            this.dilutionSeriesTextBox.SetDilutionSeries(this.DilutionSeries, true);

            if (!useDefaultSeries)
            {
                this.dilutionSeriesTextBox.SetFocusToTextBox();
            }

            this.Text = "Define " + aliases.SeriesSingular + " for " + compoundID;
            this.labelSeries.Text = aliases.SeriesShortSingular + ":";
            this.checkBoxUseDefaultSeries.Text = "Use Default " + aliases.SeriesShortPlural;
        }

        private void OnDilutionSeries(object sender, DilutionSeriesTextBox.DilutionSeriesEventArgs e)
        {
            this.DilutionSeries = e.DilutionSeries;
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void OnCheckBoxUseDefaultSeriesCheckedChanged(object sender, EventArgs e)
        {
            this.dilutionSeriesTextBox.Control.Enabled = !this.checkBoxUseDefaultSeries.Checked;

            // Checking the box loads defaultSeries into the now disabled text box. Unchecking
            // keeps whatever the box shows and only moves focus there for editing.
            if (this.checkBoxUseDefaultSeries.Checked)
            {
                this.dilutionSeriesTextBox.SetDilutionSeries(this.defaultSeries, true);
            }
            else
            {
                this.dilutionSeriesTextBox.SetFocusToTextBox();
            }
        }
    }
}
