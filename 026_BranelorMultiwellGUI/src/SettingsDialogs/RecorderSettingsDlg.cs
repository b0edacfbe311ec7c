/*
 * A modal settings editor for a RecorderSettings object, keeping two copies of it. The constructor
 * clones the caller's object into a working copy and fills the controls from the caller's values.
 * While the dialog is open, the combo box and text box handlers write only into the working copy
 * and refresh the file-name preview through FileNameCreator. Only OK copies the control values
 * back into the caller's object and raises EvtSettingModified, so Cancel or closing the window
 * leaves it unchanged. A static flag reports whether a dialog is open: Load sets it and FormClosed
 * clears it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Settings;

// ReSharper disable once CheckNamespace
namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class RecorderSettingsDlg : Form
    {
        /// <summary>
        /// Static, so it is shared by every instance of the dialog. It is true from Load until
        /// FormClosed.
        /// </summary>
        public static bool IsShowing { get; private set; }

        /// <summary>
        /// The caller's object, changed in place only by ReadOut when OK is pressed.
        /// </summary>
        private RecorderSettings externalSettings;
        /// <summary>
        /// A working copy that feeds only the name preview. It is never written back, because
        /// ReadOut reads the controls rather than this object.
        /// </summary>
        private RecorderSettings internalSettings;
        private readonly bool isMultiplex;
        private readonly bool isMultiRecording;

        /// <summary>
        /// Raised only on OK, after ReadOut has written the new values into the caller's object.
        /// </summary>
        public event EventHandler<EventArgs> EvtSettingModified;

        #region construction and destruction

        /// <summary>
        /// The designer sets the checkbox text to "Averages", so any application other than Cardio
        /// or Neuro keeps that label.
        /// </summary>
        public RecorderSettingsDlg(RecorderSettings set, MultiwellSettings.enApplication application, bool isMultiplex, bool isMultiRecording)
        {
            StartPosition = FormStartPosition.Manual;
            Location = Control.MousePosition;
            // Must run before cbCutouts is touched, because InitializeComponent creates the
            // controls and wires their event handlers.
            InitializeComponent();
            if (application == MultiwellSettings.enApplication.Cardio)
            {
                cbCutouts.Text = "Averages";
            }
            else if (application == MultiwellSettings.enApplication.Neuro)
            {
                cbCutouts.Text = "Cutouts";
            }
          
            externalSettings = set;
            this.isMultiplex = isMultiplex;
            this.isMultiRecording = isMultiRecording;
            // The working copy must exist before Populate runs. Setting SelectedIndex and Text
            // there fires the change handlers, and those write into internalSettings.
            internalSettings = new RecorderSettings();
            internalSettings.Copy(externalSettings);
            Populate();

            IsShowing = false;
        }

        #endregion construction and destruction

        #region Methods

        public void EnableControls(bool enableState)
        {
            comboBoxCore.Enabled = enableState;
            comboBoxPrefix.Enabled = enableState;
            comboBoxSuffix.Enabled = enableState;
            // The name box is made read-only instead of disabled, so its text stays readable and
            // selectable.
            textBoxUserDefinedName.ReadOnly = !enableState;
            buttonSetPath.Enabled = enableState;
            buttonOK.Enabled = enableState;

            cbAux.Enabled = enableState;
            cbCutouts.Enabled = enableState;
            cbStimulator.Enabled = enableState;
            cbElectrodeData.Enabled = enableState;
            cbUnassignedWells.Enabled = enableState;
        }

        #endregion

        #region private methods

        private void Populate()
        {
            textBoxPath.Text = externalSettings.Path;

            // The list items match the enum member names. If no item matches, FindStringExact
            // returns -1 and the selection is cleared, which leaves Text empty.
            comboBoxPrefix.SelectedIndex = comboBoxPrefix.FindStringExact(externalSettings.AutoFileNamePrefix.ToString());
            comboBoxSuffix.SelectedIndex = comboBoxSuffix.FindStringExact(externalSettings.AutoFileNameSuffix.ToString());

            // The core list has no "None" entry: enAutoFileNameCore.None is shown as the "Custom"
            // item together with the free-text name box.
            if (externalSettings.AutoFileNameCore == RecorderSettings.enAutoFileNameCore.None)
            {
                comboBoxCore.SelectedIndex = comboBoxCore.FindStringExact("Custom");
                labelUserDefinedName.Visible = true;
                textBoxUserDefinedName.Visible = true;
                // Assigning Text fires OnTextBoxUserDefinedNameTextChanged, which also copies the
                // name into internalSettings.FileNameCore.
                textBoxUserDefinedName.Text = externalSettings.FileNameCore;
            }
            else
            {
                comboBoxCore.SelectedIndex = comboBoxCore.FindStringExact(externalSettings.AutoFileNameCore.ToString());
                labelUserDefinedName.Visible = false;
                textBoxUserDefinedName.Visible = false;
            }
            // By this point the handlers fired above have already copied the selections into
            // internalSettings, so the preview matches the controls.
            labelNamePreview.Text = FileNameCreator.GenerateFileNamePreview(internalSettings, isMultiplex, isMultiRecording);
            cbAux.Checked = externalSettings.RecordAuxiliary;
            cbStimulator.Checked = externalSettings.RecordSTG;
            cbCutouts.Checked = externalSettings.RecordCutouts;
            cbElectrodeData.Checked = externalSettings.RecordElectrodeData;
            cbUnassignedWells.Checked = externalSettings.RecordUnassignedWells;
            cbSaveHdf5.Checked = externalSettings.SaveHdf5File;
        }

        private void ReadOut()
        {
            externalSettings.Path = textBoxPath.Text;
            // Parses the visible item text back into the enum. With no selection the text is empty
            // and Enum.Parse throws.
            externalSettings.AutoFileNamePrefix = (RecorderSettings.enAutoFileNameAffix)Enum.Parse(typeof(RecorderSettings.enAutoFileNameAffix), comboBoxPrefix.Text);
            externalSettings.AutoFileNameSuffix = (RecorderSettings.enAutoFileNameAffix)Enum.Parse(typeof(RecorderSettings.enAutoFileNameAffix), comboBoxSuffix.Text);
            if (comboBoxCore.Text == "Custom")
            {
                externalSettings.AutoFileNameCore = RecorderSettings.enAutoFileNameCore.None;
                externalSettings.FileNameCore = textBoxUserDefinedName.Text;
            }
            else
            {
                externalSettings.AutoFileNameCore = (RecorderSettings.enAutoFileNameCore)Enum.Parse(typeof(RecorderSettings.enAutoFileNameCore), comboBoxCore.Text);
                // Choosing an automatic core clears the stored custom name. For example, switching
                // from Custom "MyRun" to CellLine saves an empty FileNameCore.
                externalSettings.FileNameCore = "";
            }
            externalSettings.RecordAuxiliary = cbAux.Checked;
            externalSettings.RecordSTG = cbStimulator.Checked;
            externalSettings.RecordCutouts = cbCutouts.Checked;
            externalSettings.RecordElectrodeData = cbElectrodeData.Checked;
            externalSettings.RecordUnassignedWells = cbUnassignedWells.Checked;
            externalSettings.SaveHdf5File = cbSaveHdf5.Checked;
        }

        #endregion private methods

        #region control event handling methods

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            // DialogResult is set before Close so that ShowDialog returns OK. ReadOut runs before
            // the event, so subscribers see the updated values.
            DialogResult = DialogResult.OK;
            ReadOut();
            EvtSettingModified?.Invoke(this, new EventArgs());
            Close();
        }

        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void OnButtonSetPathClick(object sender, EventArgs e)
        {
            // The using block disposes the folder browser when the handler ends.
            using (var dlg = new FolderBrowserDialog())
            {
                // The browser is preselected only with a non-empty path that exists. Otherwise it
                // opens at its default location.
                if (externalSettings.Path.Length > 0 && Directory.Exists(externalSettings.Path))
                {
                    dlg.SelectedPath = externalSettings.Path;
                }

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Only the text box changes here. The caller's Path is updated later, by
                    // ReadOut on OK.
                    textBoxPath.Text = dlg.SelectedPath;
                }
            }
        }

        private void OnComboBoxCoreSelectedIndexChanged(object sender, EventArgs e)
        {
            // The custom-name label and box are shown only while "Custom" is selected.
            if (comboBoxCore.SelectedIndex == comboBoxCore.FindStringExact("Custom"))
            {
                labelUserDefinedName.Visible = true;
                textBoxUserDefinedName.Visible = true;
            }
            else
            {
                labelUserDefinedName.Visible = false;
                textBoxUserDefinedName.Visible = false;
            }
            // Text is empty while nothing is selected, and then no parse is attempted.
            if (comboBoxCore.Text.Length > 0)
            {
                if (comboBoxCore.Text == "Custom")
                {
                    internalSettings.AutoFileNameCore = RecorderSettings.enAutoFileNameCore.None;
                }
                else
                {
                    internalSettings.AutoFileNameCore = (RecorderSettings.enAutoFileNameCore)Enum.Parse(typeof(RecorderSettings.enAutoFileNameCore), comboBoxCore.Text);
                }
                labelNamePreview.Text = FileNameCreator.GenerateFileNamePreview(internalSettings, isMultiplex, isMultiRecording);
            }
            labelNamePreview.Text = FileNameCreator.GenerateFileNamePreview(internalSettings, isMultiplex, isMultiRecording);
        }

        private void OnComboBoxPrefixSelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips the parse when the selection is cleared, for example after FindStringExact
            // returned -1 in Populate.
            if (comboBoxPrefix.Text.Length > 0)
            {
                internalSettings.AutoFileNamePrefix = (RecorderSettings.enAutoFileNameAffix)Enum.Parse(typeof(RecorderSettings.enAutoFileNameAffix), comboBoxPrefix.Text);
                labelNamePreview.Text = FileNameCreator.GenerateFileNamePreview(internalSettings, isMultiplex, isMultiRecording);
            }
        }

        private void OnComboBoxSuffixSelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxSuffix.Text.Length > 0)
            {
                internalSettings.AutoFileNameSuffix = (RecorderSettings.enAutoFileNameAffix)Enum.Parse(typeof(RecorderSettings.enAutoFileNameAffix), comboBoxSuffix.Text);
                labelNamePreview.Text = FileNameCreator.GenerateFileNamePreview(internalSettings, isMultiplex, isMultiRecording);
            }
        }

        /// <summary>
        /// Runs on every edit, so the preview follows each keystroke. Only the working copy
        /// changes.
        /// </summary>
        private void OnTextBoxUserDefinedNameTextChanged(object sender, EventArgs e)
        {
            internalSettings.FileNameCore = textBoxUserDefinedName.Text;
            labelNamePreview.Text = FileNameCreator.GenerateFileNamePreview(internalSettings, isMultiplex, isMultiRecording);
        }

        /// <summary>
        /// Load fires when the form is first shown, not when it is constructed.
        /// </summary>
        private void OnRecorderSettingsDlgLoad(object sender, EventArgs e)
        {
            IsShowing = true;
        }

        /// <summary>
        /// Clears the flag however the dialog closes, whether by OK, Cancel or the window's close
        /// box.
        /// </summary>
        private void OnRecorderSettingsDlgFormClosed(object sender, FormClosedEventArgs e)
        {
            IsShowing = false;
        }

        #endregion control event handling methods


    }
}
