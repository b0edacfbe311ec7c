/*
 * Binds the wizard's settings object to the page's controls. Populate copies values into the
 * controls while isPopulating is set, and the change handlers write user edits straight back into
 * the same settings object. Three paths lead outward. The prepare/apply check boxes raise
 * EvtPrepareApplyConfig and decide CanContinue. The load button raises EvtLoadSettings, and its
 * result is shown later through ShowPipetSettingsLoadResult. Snippet edits go to the snippet
 * handler. Populate must run before the user edits anything, since most handlers write into
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using VelvaVia.Utilities;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// First page of the wizard: what the wizard shall do (prepare the dilution series, apply it to
    /// the MEA plate), the labware and volumes, loading earlier settings, and in advanced mode the
    /// script snippets the protocols are built from.
    /// </summary>
    public class PipetWizardSettingsPage : UserControl, IPipetWizardPage
    {
        public class PrepareApplyConfigEventArgs : EventArgs
        {
            public bool DoPrepare { get; }
            public bool DoApply { get; }

            public PrepareApplyConfigEventArgs(bool doPrepare, bool doApply)
            {
                DoPrepare = doPrepare;
                DoApply = doApply;
            }
        }

        public event EventHandler EvtLoadSettings;
        public event EventHandler<PrepareApplyConfigEventArgs> EvtPrepareApplyConfig;
        public event EventHandler<WizardCanContinueEventArgs> EvtCanContinue;
        public event EventHandler<WizardIsBusyEventArgs> EvtIsBusy;

        /// <summary>
        /// Shared with the caller: every accepted edit changes this object in place.
        /// </summary>
        private PipetAutomationSettings settings;
        private PipetScriptSnippetHandler snippetHandler;
        private bool canContinue;
        private bool hasSuccessfullyFinished;
        /// <summary>
        /// Set only while Populate fills the controls, so the labware and check box handlers do not
        /// write those values back into settings.
        /// </summary>
        private bool isPopulating;

        private readonly CheckBox checkBoxPrepare;
        private readonly CheckBox checkBoxApply;
        private readonly Label labelLoadResult;
        private readonly Label labelPlate;
        private readonly ComboBox comboBoxCompoundHolder;
        private readonly ComboBox comboBoxMixingPlate;
        private readonly ComboBox comboBoxReservoir;
        private readonly ComboBox comboBoxTipRack;
        private readonly NumericUpDown nudTransferVolume;
        private readonly NumericUpDown nudTargetVolume;
        private readonly CheckBox checkBoxMultiPipette24;
        private readonly CheckBox checkBoxLid;
        private readonly GroupBox groupBoxSnippets;
        private readonly ComboBox comboBoxSnippet;
        private readonly ScintillaNET.Scintilla scintilla;

        public Control Control => this;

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

        public bool IsBusy => false;

        public enDoorState CurrentDoorState { get; set; }

        public bool HasSuccessfullyFinished
        {
            get { return hasSuccessfullyFinished; }
            set
            {
                // Unlike the CanContinue setter, this stores and re-evaluates on every assignment;
                // the result still depends only on the two task check boxes.
                hasSuccessfullyFinished = value;
                EvaluateCanContinue();
            }
        }

        /// <summary>
        /// The wizard can go on once it has something to do: prepare, apply or both.
        /// </summary>
        public void EvaluateCanContinue()
        {
            // Example: prepare off and apply on gives true; clearing both gives false, and
            // EvtCanContinue fires once on that change.
            CanContinue = checkBoxPrepare.Checked || checkBoxApply.Checked;
        }

        public PipetWizardSettingsPage()
        {
            // Two columns split 45 to 55 percent: settings on the left, the snippet editor on the
            // right.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, AutoScroll = true };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45F));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55F));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

            var left = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            var groupTask = new GroupBox { Text = "Tasks of the Wizard", Size = new Size(420, 120) };
            checkBoxPrepare = new CheckBox { Text = "Prepare the dilution series with the liquid handler", Location = new Point(12, 22), AutoSize = true };
            checkBoxApply = new CheckBox { Text = "Apply the compounds to the MEA plate", Location = new Point(12, 48), AutoSize = true };
            checkBoxPrepare.CheckedChanged += OnPrepareApplyChanged;
            checkBoxApply.CheckedChanged += OnPrepareApplyChanged;
            var buttonLoad = new Button { Text = "Load Earlier Settings...", Location = new Point(12, 78), Size = new Size(160, 28) };
            buttonLoad.Click += (s, e) => EvtLoadSettings?.Invoke(this, EventArgs.Empty);
            labelLoadResult = new Label { Location = new Point(180, 78), Size = new Size(230, 36) };
            groupTask.Controls.AddRange(new Control[] { checkBoxPrepare, checkBoxApply, buttonLoad, labelLoadResult });

            var groupLabware = new GroupBox { Text = "Labware and Volumes", Size = new Size(420, 290) };
            labelPlate = new Label { Location = new Point(12, 22), Size = new Size(400, 20) };
            comboBoxCompoundHolder = AddLabwareCombo(groupLabware, "Compound Holder:", 48);
            comboBoxMixingPlate = AddLabwareCombo(groupLabware, "Mixing Plate:", 78);
            comboBoxReservoir = AddLabwareCombo(groupLabware, "Reservoir:", 108);
            comboBoxTipRack = AddLabwareCombo(groupLabware, "Tip Rack:", 138);
            nudTransferVolume = AddVolume(groupLabware, "Volume added to MEA well (µl):", 170);
            nudTargetVolume = AddVolume(groupLabware, "Volume in MEA well (µl):", 200);
            checkBoxMultiPipette24 = new CheckBox { Text = "Use the multi-channel pipette for 24-well plates", Location = new Point(12, 232), AutoSize = true };
            checkBoxLid = new CheckBox { Text = "Use the pipetting lid", Location = new Point(12, 258), AutoSize = true };
            // These write to settings on every user change, but not while Populate sets them from
            // settings.
            checkBoxMultiPipette24.CheckedChanged += (s, e) => { if (!isPopulating) settings.UseMultiPipetteFor24Well = checkBoxMultiPipette24.Checked; };
            checkBoxLid.CheckedChanged += (s, e) => { if (!isPopulating) settings.UsePipettingLid = checkBoxLid.Checked; };
            groupLabware.Controls.AddRange(new Control[] { labelPlate, checkBoxMultiPipette24, checkBoxLid });

            left.Controls.Add(groupTask);
            left.Controls.Add(groupLabware);

            groupBoxSnippets = new GroupBox { Text = "Script Snippets (Advanced Mode)", Dock = DockStyle.Fill };
            comboBoxSnippet = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
            comboBoxSnippet.SelectedIndexChanged += OnSnippetSelected;
            var buttonRevert = new Button { Text = "Revert to Default", Dock = DockStyle.Bottom, Height = 28 };
            buttonRevert.Click += OnButtonRevertClick;
            scintilla = new ScintillaNET.Scintilla { Dock = DockStyle.Fill };
            scintilla.TextChanged += OnSnippetTextChanged;
            groupBoxSnippets.Controls.Add(scintilla);
            groupBoxSnippets.Controls.Add(comboBoxSnippet);
            // The combo box and the button are added after the editor, so docking gives them the
            // top and bottom strips first and the editor fills the middle.
            groupBoxSnippets.Controls.Add(buttonRevert);

            layout.Controls.Add(left, 0, 0);
            layout.Controls.Add(groupBoxSnippets, 1, 0);
            Controls.Add(layout);
            BackColor = Color.Transparent;
            Size = new Size(1000, 480);
        }

        private static ComboBox AddLabwareCombo(GroupBox group, string caption, int top)
        {
            var combo = new ComboBox { Location = new Point(130, top), Size = new Size(280, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            // The caption sits 3 px lower than the combo so its text lines up with the combo's
            // text.
            group.Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), AutoSize = true });
            group.Controls.Add(combo);
            return combo;
        }

        private static NumericUpDown AddVolume(GroupBox group, string caption, int top)
        {
            // Values run from the NumericUpDown default minimum of 0 up to 10000.
            var nud = new NumericUpDown { Location = new Point(230, top), Size = new Size(80, 20), Maximum = 10000 };
            group.Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), AutoSize = true });
            group.Controls.Add(nud);
            return nud;
        }

        public void Populate(PipetAutomationSettings set, List<string> editorKeywords, bool allowApply, PipetScriptSnippetHandler snippets)
        {
            isPopulating = true;
            settings = set;
            snippetHandler = snippets;

            // When applying is not allowed, the box is disabled and unchecked. Unchecking a
            // checked box fires OnPrepareApplyChanged, which raises EvtPrepareApplyConfig even
            // though isPopulating is set.
            checkBoxApply.Enabled = allowApply;
            if (!allowApply)
            {
                checkBoxApply.Checked = false;
            }

            labelPlate.Text = "MEA Plate: " + set.MeaPlateWellCount + " Wells, " +
                (set.CumulativeDilutionSeries ? "Cumulative Dosing" : "Non-Cumulative Dosing");
            // Each setter lambda is stored in the combo's Tag, so one OnLabwareSelected handler
            // writes the right property for all four combos.
            FillLabwareCombo(comboBoxCompoundHolder, InfoLabware.enLabwareType.CompoundHolder, set.CompoundHolder, x => set.CompoundHolder = x);
            FillLabwareCombo(comboBoxMixingPlate, InfoLabware.enLabwareType.MixPlate, set.MixingPlate, x => set.MixingPlate = x);
            FillLabwareCombo(comboBoxReservoir, InfoLabware.enLabwareType.Reservoir, set.Reservoir, x => set.Reservoir = x);
            FillLabwareCombo(comboBoxTipRack, InfoLabware.enLabwareType.TipRack, set.TipRack, x => set.TipRack = x);

            // The handlers are detached because OnVolumeChanged writes both values and ignores
            // isPopulating. Setting the transfer volume first would otherwise copy the target
            // control's old value into TargetVolumePerMeaWell before the next line reads it.
            nudTransferVolume.ValueChanged -= OnVolumeChanged;
            nudTargetVolume.ValueChanged -= OnVolumeChanged;
            // Clamps to the control's limit instead of passing a larger value. A stored 12000
            // shows as 10000, and settings keep 12000 until the user edits either volume.
            nudTransferVolume.Value = Math.Min(nudTransferVolume.Maximum, set.TransferVolumeToMeaWell);
            nudTargetVolume.Value = Math.Min(nudTargetVolume.Maximum, set.TargetVolumePerMeaWell);
            nudTransferVolume.ValueChanged += OnVolumeChanged;
            nudTargetVolume.ValueChanged += OnVolumeChanged;

            checkBoxMultiPipette24.Checked = set.UseMultiPipetteFor24Well;
            // The multi-channel option applies only to 24-well plates, so it is hidden for other
            // plates but keeps its stored value.
            checkBoxMultiPipette24.Visible = set.MeaPlateWellCount == 24;
            checkBoxLid.Checked = set.UsePipettingLid;

            EditorHelper.ConfigurePython(scintilla, editorKeywords);
            // Cleared first so repeated Populate calls do not duplicate categories.
            comboBoxSnippet.Items.Clear();
            if (snippetHandler != null)
            {
                foreach (var category in snippetHandler.Snippets.Keys)
                {
                    comboBoxSnippet.Items.Add(category);
                }
                if (comboBoxSnippet.Items.Count > 0)
                {
                    // Selecting the first category fires OnSnippetSelected, which loads that
                    // category's text into the editor.
                    comboBoxSnippet.SelectedIndex = 0;
                }
            }
            isPopulating = false;

            // Runs after isPopulating is cleared. EvaluateCanContinue runs even when no check box
            // changed, so CanContinue matches the boxes after every Populate.
            UpdateAdvancedMode();
            EvaluateCanContinue();
        }

        private void FillLabwareCombo(ComboBox combo, InfoLabware.enLabwareType type, InfoLabware selected, Action<InfoLabware> setter)
        {
            // Detached while refilling, so clearing and reselecting do not invoke the setter, on
            // top of the isPopulating guard.
            combo.SelectedIndexChanged -= OnLabwareSelected;
            combo.Items.Clear();
            foreach (var labware in settings.Pipettor.AvailableLabware[type])
            {
                combo.Items.Add(labware);
            }
            // Matched by OpentronsID rather than by reference, so the stored labware selects the
            // list entry with the same ID. With no match the combo stays unselected and the
            // setting is left as it was.
            var current = settings.Pipettor.AvailableLabware[type].FirstOrDefault(x => x.OpentronsID == selected?.OpentronsID);
            if (current != null)
            {
                combo.SelectedItem = current;
            }
            combo.Tag = setter;
            combo.SelectedIndexChanged += OnLabwareSelected;
        }

        private void OnLabwareSelected(object sender, EventArgs e)
        {
            var combo = (ComboBox)sender;
            // An empty selection is ignored, so the setting cannot become null through this path.
            if (!isPopulating && combo.SelectedItem is InfoLabware labware)
            {
                ((Action<InfoLabware>)combo.Tag)(labware);
            }
        }

        private void OnVolumeChanged(object sender, EventArgs e)
        {
            // Both values are written whichever control changed.
            settings.TransferVolumeToMeaWell = (long)nudTransferVolume.Value;
            settings.TargetVolumePerMeaWell = (long)nudTargetVolume.Value;
        }

        private void OnPrepareApplyChanged(object sender, EventArgs e)
        {
            // Fires for every change of either box, including changes made during Populate.
            EvtPrepareApplyConfig?.Invoke(this, new PrepareApplyConfigEventArgs(checkBoxPrepare.Checked, checkBoxApply.Checked));
            EvaluateCanContinue();
        }

        private void OnSnippetSelected(object sender, EventArgs e)
        {
            if (comboBoxSnippet.SelectedItem is PipetScriptSnippet.enSnippetCategory category)
            {
                // Detached so that loading a category's text does not call UpdateSnippet with the
                // text just read.
                scintilla.TextChanged -= OnSnippetTextChanged;
                // Reached only when the combo holds a category, and Populate adds categories only
                // when a snippet handler is present.
                scintilla.Text = snippetHandler.Snippets[category].Snippet;
                scintilla.TextChanged += OnSnippetTextChanged;
            }
        }

        private void OnSnippetTextChanged(object sender, EventArgs e)
        {
            if (snippetHandler != null && comboBoxSnippet.SelectedItem is PipetScriptSnippet.enSnippetCategory category)
            {
                // Every keystroke updates the handler; storing the snippets happens separately in
                // SaveCustomSnippets.
                snippetHandler.UpdateSnippet(category, scintilla.Text);
            }
        }

        private void OnButtonRevertClick(object sender, EventArgs e)
        {
            if (snippetHandler != null && comboBoxSnippet.SelectedItem is PipetScriptSnippet.enSnippetCategory category)
            {
                snippetHandler.RevertToDefaultSnippet(category);
                // Reloads the editor from the handler so it shows the default text just restored.
                OnSnippetSelected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stores the snippets the user edited, so the next session starts with them.
        /// </summary>
        public void SaveCustomSnippets()
        {
            snippetHandler?.SaveCustomSnippets();
        }

        /// <summary>
        /// The snippet editor is shown in advanced mode only.
        /// </summary>
        public void UpdateAdvancedMode()
        {
            // Hidden before the first Populate, while settings is still null.
            groupBoxSnippets.Visible = settings != null && settings.AdvancedMode;
        }

        public void ShowPipetSettingsLoadResult(string path, ResultTuple result)
        {
            if (result.IsOK())
            {
                labelLoadResult.ForeColor = Color.DarkGreen;
                // Only the file name is shown; for example, a path ending in runs\plate1.xml shows
                // as "Loaded plate1.xml".
                labelLoadResult.Text = "Loaded " + System.IO.Path.GetFileName(path);
            }
            else
            {
                labelLoadResult.ForeColor = Color.Red;
                labelLoadResult.Text = result.Message;
            }
        }
    }
}
