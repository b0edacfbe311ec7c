/*
 * Lets the user edit a ReportSheetSettings object in place. The constructor fills the controls
 * from the settings with Populate and hides options that do not apply to the application or to
 * analyzer mode. OK copies the control states back with ReadOut, closes the form and then raises
 * EvtSettingModified. Cancel only closes, so the controls' values are discarded. The "Generate
 * Report Sheet" check box gates most other inputs through EnableInternalControls, and the static
 * IsShowing flag follows the form's Load and FormClosed events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.GUI.Utils;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class ReportSheetSettingsDlg : Form
    {
        // private variables
        private ReportSheetSettings settings;
        /// <summary>
        /// Maps combo box item text to a display style. The keys must match the designer's item
        /// strings exactly, because Populate finds items by key and ReadOut looks up the combo's
        /// Text here.
        /// </summary>
        private Dictionary<string, DoseResponsePlotSettings.enDisplayStyle> comboBoxStyleStringToDisplayStyle = new Dictionary<string, DoseResponsePlotSettings.enDisplayStyle>();

        /// <summary>
        /// Raised only from OK, after ReadOut and Close, so handlers see the updated settings
        /// object.
        /// </summary>
        public event EventHandler<EventArgs> EvtSettingModified;

        /// <summary>
        /// Static, so it is shared by all instances. Load sets it true and FormClosed sets it
        /// false.
        /// </summary>
        public static bool IsShowing { get; private set; }

        public ReportSheetSettingsDlg(ReportSheetSettings set, MultiwellSettings.enApplication application, bool isAnalyzer)
        {
            // Manual start position is needed, or the form would ignore Location and not open at
            // the mouse cursor.
            StartPosition = FormStartPosition.Manual;
            Location = MousePosition;

            InitializeComponent();

            // Keeps a reference, not a copy, so ReadOut writes straight into the caller's object.
            settings = set;
            comboBoxStyleStringToDisplayStyle.Add("Mean", DoseResponsePlotSettings.enDisplayStyle.Mean);
            comboBoxStyleStringToDisplayStyle.Add("Mean +- StdDev", DoseResponsePlotSettings.enDisplayStyle.MeanStdDev);
            comboBoxStyleStringToDisplayStyle.Add("Mean +- SEM", DoseResponsePlotSettings.enDisplayStyle.MeanSEM);
            comboBoxStyleStringToDisplayStyle.Add("Mean + Scatter", DoseResponsePlotSettings.enDisplayStyle.MeanScatter);
            comboBoxStyleStringToDisplayStyle.Add("BoxPlot", DoseResponsePlotSettings.enDisplayStyle.BoxPlot);
            comboBoxStyleStringToDisplayStyle.Add("CV", DoseResponsePlotSettings.enDisplayStyle.CoefficientOfVariation);

            Populate();

            // Called explicitly because setting Checked in Populate raises CheckedChanged only
            // when the value differs from the designer default of true.
            EnableInternalControls(cbGenerateSheet.Checked);

            // Cardio-only options are hidden otherwise. ReadOut ANDs most of these with Visible,
            // so a hidden box writes false.
            cbNaPeak.Visible = application == MultiwellSettings.enApplication.Cardio;
            cbTDetection.Visible = application == MultiwellSettings.enApplication.Cardio;
            cbRawData.Visible = application == MultiwellSettings.enApplication.Cardio;
            cbInvertSlope.Visible = application == MultiwellSettings.enApplication.Cardio;
            cbShowMinMax.Visible = application == MultiwellSettings.enApplication.Cardio && isAnalyzer;
            cbShowPSTH.Visible = application == MultiwellSettings.enApplication.Neuro && isAnalyzer;
            // Clears ShowMinMax outside analyzer mode. This writes to the settings now, even if
            // the dialog is later cancelled.
            settings.ShowMinMax &= isAnalyzer;

            if (isAnalyzer)
            {
                Text = "Save Analysis Settings";
                toolTip1.SetToolTip(buttonOK, "Save analysis to a .mwa file and generate pdf report, if enabled");
                toolTip1.SetToolTip(buttonCancel, "Cancel saving the analysis");
            }
            else
            {
                Text = "Report Sheet Settings";
                toolTip1.SetToolTip(buttonOK, "Save pdf report sheet settings");
                toolTip1.SetToolTip(buttonCancel, "Cancel");
            }
        }

        private void Populate() {
            // Shows a stored path only if its directory still exists. Otherwise the box stays
            // empty, and an empty name is written back on OK.
            if (!string.IsNullOrEmpty(settings.FileName) && Directory.Exists(Path.GetDirectoryName(settings.FileName))) {
                textBoxFileName.Text = settings.FileName;
            }
            cbGenerateSheet.Checked = settings.Enabled;
            cbLogo.Checked = settings.LogoEnabled;
            if (!string.IsNullOrEmpty(settings.LogoFileName) && Directory.Exists(Path.GetDirectoryName(settings.LogoFileName))) {
                textBoxLogo.Text = settings.LogoFileName;
            }
            cbNaPeak.Checked = settings.ShowNaPeakPlots;
            cbTDetection.Checked = settings.ShowTDetectionPlots;
            cbRawData.Checked = settings.ShowTracePlots;
            cbResultTables.Checked = settings.ShowResultTables;
            // Reverse lookup by value: the first key with the stored style selects the combo item
            // with that exact text. If none matches, the selection is left unchanged.
            foreach (KeyValuePair<string, DoseResponsePlotSettings.enDisplayStyle> kvPair in comboBoxStyleStringToDisplayStyle) {
                if (kvPair.Value == settings.DoseResponsePlotStyle) {
                    comboBoxDoseResponsePlotStyle.SelectedIndex = comboBoxDoseResponsePlotStyle.FindStringExact(kvPair.Key);
                    break;
                }
            }

            cbInvertSlope.Checked = settings.InvertSlopeYAxis;
            cbShowMinMax.Checked = settings.ShowMinMax;
            cbShowPSTH.Checked = settings.ShowPSTH;
        }

        private void ReadOut() {
            settings.FileName = textBoxFileName.Text;
            settings.Enabled = cbGenerateSheet.Checked;
            settings.LogoEnabled = cbLogo.Checked;
            settings.LogoFileName = textBoxLogo.Text;
            // Hidden options are stored as false whatever their checked state.
            settings.ShowNaPeakPlots = cbNaPeak.Checked && cbNaPeak.Visible;
            settings.ShowTDetectionPlots = cbTDetection.Checked && cbTDetection.Visible;
            settings.ShowTracePlots = cbRawData.Checked && cbRawData.Visible;
            settings.ShowResultTables = cbResultTables.Checked;
            // For example, the item "Mean +- SEM" becomes enDisplayStyle.MeanSEM.
            settings.DoseResponsePlotStyle = comboBoxStyleStringToDisplayStyle[comboBoxDoseResponsePlotStyle.Text];
            settings.InvertSlopeYAxis = cbInvertSlope.Checked;
            settings.ShowMinMax = cbShowMinMax.Checked && cbShowMinMax.Visible;
            settings.ShowPSTH = cbShowPSTH.Checked;
        }

        delegate void DelegateEnable(bool enabled);

        /// <summary>
        /// May be called from another thread. The call is then re-posted to the UI thread with
        /// BeginInvoke and returns before the change is applied.
        /// </summary>
        public void EnableControls(bool enabled) {
            if (InvokeRequired) {
                BeginInvoke(new DelegateEnable(EnableControls), new object[] { enabled });
                return;
            }

            buttonOK.Enabled = enabled;
            cbGenerateSheet.Enabled = enabled;
            // Inner controls are enabled only if both flags hold. For example, enabled=true with
            // the sheet box unchecked leaves them disabled.
            EnableInternalControls(enabled && cbGenerateSheet.Checked);
        }

        /// <summary>
        /// The two path text boxes are never enabled here, so paths can only be set through the
        /// browse buttons.
        /// </summary>
        private void EnableInternalControls(bool enabled) {
            buttonSelectFileName.Enabled = enabled;
            labelFileName.Enabled = enabled;
            labelLogo.Enabled = enabled;
            buttonLogo.Enabled = enabled;
            cbLogo.Enabled = enabled;
            cbNaPeak.Enabled = enabled;
            cbRawData.Enabled = enabled;
            cbTDetection.Enabled = enabled;
            cbResultTables.Enabled = enabled;
            cbInvertSlope.Enabled = enabled;
            cbShowMinMax.Enabled = enabled;
            comboBoxDoseResponsePlotStyle.Enabled = enabled;
            labelDoseResponsePlotStyle.Enabled = enabled;
            cbShowPSTH.Enabled = enabled;
        }

        /// <summary>
        /// ReadOut runs before Close so the settings are updated when FormClosed clears IsShowing
        /// and handlers react.
        /// </summary>
        private void OnButtonOKClick(object sender, EventArgs e) {
            ReadOut();
            Close();
            EvtSettingModified?.Invoke(this, new EventArgs());
        }

        private void OnButtonCancelClick(object sender, EventArgs e) {
            Close();
        }

        private void OnReportSheetSettingsDlgLoad(object sender, EventArgs e) {
            IsShowing = true;
        }

        private void OnDataSourceSettingsDlgFormClosed(object sender, FormClosedEventArgs e) {
            IsShowing = false;
        }

        private void OnButtonSelectFileNameClick(object sender, EventArgs e) {
            using (SaveFileDialog d = new SaveFileDialog()) {
                // The dialog offers only .pdf files, and an extension check is attached to its
                // FileOk event.
                d.FileOk += SaveFileDialogExtensionChecker.CheckForExtension(".pdf");
                d.Title = "Location of report file";
                d.Filter = "PDF files (*.pdf)|*.pdf";
                if (d.ShowDialog(this) == DialogResult.OK) {
                    // An empty name leaves the previous text in place.
                    if (!string.IsNullOrEmpty(d.FileName)) {
                        textBoxFileName.Text = d.FileName;
                    }
                }
            }
        }

        private void OnCbGenerateSheetCheckedChanged(object sender, EventArgs e) {
            EnableInternalControls(cbGenerateSheet.Checked);
        }

        /// <summary>
        /// Only the label and the browse button follow the logo box. The text box stays disabled.
        /// </summary>
        private void OnCbLogoCheckedChanged(object sender, EventArgs e) {
            labelLogo.Enabled = cbLogo.Checked;
            buttonLogo.Enabled = cbLogo.Checked;
        }

        private void OnButtonLogoClick(object sender, EventArgs e) {
            using (OpenFileDialog d = new OpenFileDialog()) {
                d.Title = "Location of logo file";
                d.Filter = "Image files (*.bmp, *.gif, *.jpg, *.jpeg, *.png)|*.bmp;*.gif;*.jpg;*.jpeg;*.png";
                if (d.ShowDialog(this) == DialogResult.OK) {
                    textBoxLogo.Text = d.FileName;
                }
            }
        }
    }
}
