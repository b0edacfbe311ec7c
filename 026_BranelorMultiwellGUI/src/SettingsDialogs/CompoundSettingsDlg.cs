/*
 * Edits a private working copy of the experiment settings and writes it back to the caller's
 * object only in ReadOut. Each compound gets a coloured toggle button in the selection panel and a
 * matching group in the allocation panel. Clicking a button sets currentCompoundID, which fills
 * the info text boxes, and each text box writes back to that compound when it validates. Colours
 * are moved from a pool to a used map when a button is built and moved back on delete. Series go
 * either through the cumulative edit dialog or through per-well dose assignment, depending on
 * CumulativeDilutionSeries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.GUI.Properties;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using static Branelor.Multiwell.Settings.ExperimentDefinitionSettings;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class CompoundSettingsDlg : UserControl, ICompoundSettingsDlg
    {
        /// <summary>
        /// Signature of ShowErrorMessage and ShowInformation, so that a call from the database-save
        /// worker thread can be posted back to the UI thread with BeginInvoke.
        /// </summary>
        private delegate void DelegateShowMessage(string message, string title);

        /// <summary>
        /// Working copy that every handler edits; the configurator and the allocation panel are
        /// built on this same object, so their changes and direct list edits are the same data.
        /// </summary>
        private ExperimentSettings settingsInternal;
        /// <summary>
        /// Caller's settings object; it is read once in the constructor and written only by
        /// ReadOut.
        /// </summary>
        private ExperimentSettings settingsExternal;
        private IDilutionSeriesTextBox dilutionSeriesTextBox;
        private CompoundCollectionConfigurator configurator;
        /// <summary>
        /// Maps InternalCompoundID to the key of the colour taken from availableColors, so a delete
        /// can put that colour back under its original key.
        /// </summary>
        private Dictionary<int, int> compoundColorIDs = new Dictionary<int, int>();
        /// <summary>
        /// Toggle button per InternalCompoundID; compounds with internal ID -1 never get one.
        /// </summary>
        private Dictionary<int, CheckBox> compoundButtons = new Dictionary<int, CheckBox>();
        /// <summary>
        /// True only while AddCompoundInGUI runs, so that setting checkBoxUseDefaultSeries there
        /// does not trigger the checkbox handler's series changes.
        /// </summary>
        private bool addingCompound;
        /// <summary>
        /// Cleared while OnCompoundSelected unchecks the previously selected button, so that the
        /// unchecking does not run the handler a second time.
        /// </summary>
        private bool notify = true;
        /// <summary>
        /// Colour pool keyed by integer; a colour is always in exactly one of availableColors and
        /// usedColors under the same key.
        /// </summary>
        private Dictionary<int, Color> availableColors = Colors.CompoundColors();
        private Dictionary<int, Color> usedColors = new Dictionary<int, Color>();
        private CompoundAllocationPanel allocationPanel;
        /// <summary>
        /// -1 means no compound is selected; the info controls are then cleared and disabled.
        /// </summary>
        private int currentCompoundID = -1;
        private InfoPlate plate;
        /// <summary>
        /// Remembered so that EnableControls can be re-applied after add and delete without
        /// changing the caller's chosen state.
        /// </summary>
        private bool enabled = true;
        private bool enabledCompoundSelect = true;
        private enExperiment experiment;
        private ExperimentAlias aliases;
        private CompoundWellsDlg wellsDlg;
        private WellDoseAssignmentDlg wellDoseDlg;
        /// <summary>
        /// True until the first allocation panel reset, which builds the compound buttons once.
        /// </summary>
        private bool initializationRunning = true;

        /// <summary>
        /// The order matters: aliases are needed for the series text box and labels, and
        /// settingsInternal must be filled before the configurator, series box and allocation panel
        /// read it. No compound buttons are made here; they are built in the first EvtReset.
        /// </summary>
        public CompoundSettingsDlg(InfoPlate infoPlate, ExperimentSettings experimentSettings, enExperiment experiment)
        {
            this.experiment = experiment;
            aliases = ExperimentAliasGenerator.GetExperimentAliases(experiment);
            InitializeComponent();
            dilutionSeriesTextBox = DilutionSeriesTextBoxFactory.Create(aliases.Experiment);
            dilutionSeriesTextBox.Control.Dock = DockStyle.Fill;
            groupBoxDefaultSeries.Controls.Add(dilutionSeriesTextBox.Control);
            // Copying into a new object keeps the caller's settings untouched until ReadOut, so a
            // dialog that is cancelled simply never calls it.
            settingsInternal = new ExperimentSettings();
            settingsExternal = experimentSettings;
            settingsInternal.DefaultDilutionSeries.Clear();
            settingsInternal.Copy(settingsExternal);
            // The configurator holds settingsInternal, so its well and series changes land in the
            // same compound list this control edits.
            configurator = new CompoundCollectionConfigurator(settingsInternal);
            dilutionSeriesTextBox.SetDilutionSeries(settingsInternal.DefaultDilutionSeries, settingsInternal.CumulativeDilutionSeries);
            dilutionSeriesTextBox.EvtDilutionSeries += OnDefaultDilutionSeries;
            plate = infoPlate;
            wellsDlg = new CompoundWellsDlg(plate, aliases);
            wellDoseDlg = new WellDoseAssignmentDlg(plate, aliases);
            allocationPanel = new CompoundAllocationPanel(settingsInternal);
            // Subscribed before Initialize so that a reset raised during initialization is not
            // missed.
            allocationPanel.EvtReset += OnAllocationPanelEvtReset;
            allocationPanel.Initialize(infoPlate, BitmapMultiwellSelection.enSelectionMode.Groups,
                BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors);
            allocationPanel.Dock = DockStyle.Fill;
            panelCompoundAllocation.Controls.Add(allocationPanel);
            allocationPanel.EvtGroupSelection += OnAllocationPanelEvtGroupSelection;
            allocationPanel.AllowActiveStateChange = false;
            // Gives group -1 a white colour in the allocation panel.
            allocationPanel.SetGroup(-1, Color.White);
            // Shows the default series initially, matching the checkbox being checked in the
            // designer.
            textBoxCompoundSeries.Text = settingsInternal.DefaultDilutionSeries.ToString();
            groupBoxDefaultSeries.Text = "Default " + aliases.SeriesPlural;
            labelSeries.Text = aliases.SeriesShortPlural;
            buttonEditSeries.Text = "Edit " + aliases.SeriesPlural;
            groupBoxCompounds.Text = aliases.Compound + "s";
            groupBoxCompoundSettings.Text = aliases.Compound + " Settings";
            toolTip.SetToolTip(buttonLoadCompound, "Load " + aliases.Compound + " from database");
            toolTip.SetToolTip(buttonSaveCompound, "Save " + aliases.Compound + " to database");
            toolTip.SetToolTip(buttonNewCompound, "Add new " + aliases.Compound);
            toolTip.SetToolTip(buttonDeleteCompound, "Delete currently selected " + aliases.Compound);
            toolTip.SetToolTip(buttonDeleteAllCompounds, "Delete all " + aliases.Compound + "s");
            toolTip.SetToolTip(buttonClearAllocation, "Clear allocation for all " + aliases.Compound + "s");
            // Picks button images by experiment kind; the compound-testing images are the same
            // ones the designer already set.
            if (experiment == enExperiment.CompoundTesting)
            {
                buttonNewCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_add_compound;
                buttonDeleteCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_delete_compound;
                buttonDeleteAllCompounds.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_delete_all_compounds;
                buttonLoadCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_compounds_load;
                buttonSaveCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_compounds_save;
            }
            else if (experiment == enExperiment.CellTesting)
            {
                buttonNewCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Add_cells_en_32;
                buttonDeleteCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Delete_cells_en_32;
                buttonDeleteAllCompounds.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Clear_cells_en_32;
                buttonLoadCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Load_cells_en_32;
                buttonSaveCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Save_cells_en_32;
            }
            else
            {
                buttonNewCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Add_group_en_32;
                buttonDeleteCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Delete_group_en_32;
                buttonDeleteAllCompounds.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Clear_group_en_32;
                buttonLoadCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Load_group_en_32;
                buttonSaveCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Save_group_en_32;
            }
        }

        /// <summary>
        /// Handles edits of the default series at the top of the control. The new series replaces
        /// the internal default and is passed to the configurator; panel redraws are held until
        /// both are done. The compound series box is only updated when the checkbox is checked,
        /// which is also the case when no compound is selected, since ClearCompoundInfo checks it.
        /// </summary>
        private void OnDefaultDilutionSeries(object sender, DilutionSeriesTextBox.DilutionSeriesEventArgs e)
        {
            allocationPanel.SuspendUpdate();
            settingsInternal.DefaultDilutionSeries.Copy(e.DilutionSeries);
            configurator.SetDefaultSeries(e.DilutionSeries);
            if (checkBoxUseDefaultSeries.Checked)
            {
                textBoxCompoundSeries.Text = e.DilutionSeries.ToString();
            }
            allocationPanel.ResumeUpdate();
        }

        /// <summary>
        /// Only the first reset does anything: it clears the flag first, then builds a button for
        /// each compound except those with internal ID -1, and redraws. Later resets are ignored,
        /// so buttons are never built twice.
        /// </summary>
        private void OnAllocationPanelEvtReset(object sender, EventArgs e)
        {
            if (initializationRunning)
            {
                initializationRunning = false;
                foreach (var currentCompound in settingsInternal.Compounds)
                {
                    if (currentCompound.InternalCompoundID != -1)
                    {
                        AddCompoundInGUI(currentCompound);
                    }
                }
                allocationPanel.Redraw();
            }
        }
        
        /// <summary>
        /// Applies a new well selection from the allocation panel. The configurator reports, per
        /// compound, the doses that would lose all their wells. The user is asked only if some
        /// compound other than the selected one would lose doses; for example, if only the selected
        /// compound 3 loses doses there is no prompt. On No, every compound's colour and stored
        /// wells are pushed back into the panel, undoing the edit. Otherwise compounds in the
        /// selection get the new wells and the others are emptied.
        /// </summary>
        private void OnAllocationPanelEvtGroupSelection(object sender, BitmapMultiwellSelection.GroupSelectionEventArgs e)
        {
            Dictionary<int, List<string>> removedDoses = configurator.GetRemovedDosesAfterSelection(e.GroupSelection);
            if (removedDoses.Count > 0 && removedDoses.Keys.Any(x => x != currentCompoundID) && !ShowRemovedDosesWarning(removedDoses))
            {
                allocationPanel.SuspendUpdate();
                foreach (var currentCompound in settingsInternal.Compounds)
                {
                    allocationPanel.SetGroup(currentCompound.InternalCompoundID, currentCompound.Color);
                    allocationPanel.SetGroupSelection(currentCompound.InternalCompoundID, currentCompound.WellIDs, false);
                }
                allocationPanel.ResumeUpdate();
            }
            else
            {
                allocationPanel.SuspendUpdate();
                foreach (var currentCompound in settingsInternal.Compounds)
                {
                    if (e.GroupSelection.ContainsKey(currentCompound.InternalCompoundID))
                    {
                        // The current series is stored before the wells change, so the
                        // configurator can reassign doses to the new well list.
                        configurator.StoreTemporaryDilutionSeriesForCompound(currentCompound, currentCompound.DilutionSeries);
                        List<int> wells = new List<int>(e.GroupSelection[currentCompound.InternalCompoundID]);
                        configurator.AssignWellsToCompound(currentCompound, wells);
                    }
                    else
                    {
                        currentCompound.ClearWells();
                    }
                }
                // Refreshes the entry for wells left without a compound after the reassignment.
                configurator.AddUnassignedCompoundIfNecessary(plate, aliases.NoCompound, aliases.Dose);
                allocationPanel.ResumeUpdate();
            }
        }

        /// <summary>
        /// Builds one line per affected compound, its CompoundID, a colon and its doses joined by
        /// commas, for example "C2: 1, 10", and returns true only when the user answers Yes.
        /// </summary>
        private bool ShowRemovedDosesWarning(Dictionary<int, List<string>> removedDoses)
        {
            string message = "This selection will remove the following " + aliases.Dose + "s, because they are not assigned to any wells:\r\n\r\n";
            foreach (var compoundId in removedDoses.Keys)
            {
                message += configurator.GetCompoundForID(compoundId).CompoundID + ": ";
                for (int i = 0; i < removedDoses[compoundId].Count; i++)
                {
                    message += removedDoses[compoundId][i];
                    if (i < removedDoses[compoundId].Count - 1)
                    {
                        message += ", ";
                    }
                }
                message += "\r\n";

            }
            message += "\r\n\r\nProceed?";
            return MessageBox.Show(message, "Removal of " + aliases.Dose + "s", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

	    /// <summary>
	    /// Finishes and disposes the two reusable well dialogs; the new-compound and edit-series
	    /// paths use them, so this belongs at the end of the control's use.
	    /// </summary>
	    public void Finish()
	    {
	        wellsDlg.Finish();
	        wellsDlg.Dispose();
	        wellDoseDlg.Finish();
	        wellDoseDlg.Dispose();
	    }

        /// <summary>
        /// Lets callers reach the WinForms control through the interface.
        /// </summary>
        public Control Control { get { return this; } }

        /// <summary>
        /// Stores the enable flags and re-applies them to the series text box, the info controls,
        /// the management buttons and mouse clicks in the allocation panel.
        /// </summary>
        public void EnableControls(bool enable, bool enableCompoundSelect)
        {
            enabled = enable;
            enabledCompoundSelect = enableCompoundSelect;
            dilutionSeriesTextBox.EnableControls(enabled);
            UpdateCompoundInfoControls();
            // New compounds stay possible while there are fewer than the number of wells or fewer
            // than 24, and a free colour remains; the placeholder for unassigned wells counts as one.
            if (((settingsInternal.Compounds.Count < plate.WellCount) || (settingsInternal.Compounds.Count < 24)) && (availableColors.Count > 0))
            {
                buttonNewCompound.Enabled = enabled;
            }
            else
            {
                buttonNewCompound.Enabled = false;
            }
            buttonDeleteAllCompounds.Enabled = enabled;
            buttonClearAllocation.Enabled = enabled;
            allocationPanel.AllowMouseClick = enabled;
        }

        /// <summary>
        /// Adds a compound through up to four modal dialogs: ID and details, wells among the
        /// unassigned ones, then the series. Cancelling any of them returns before anything is
        /// added to the settings or the GUI. Only after all succeed is the compound inserted, given
        /// a button and selected.
        /// </summary>
        private void OnButtonNewCompoundClick(object sender, EventArgs e)
        {
            Compound newCompound = new Compound(configurator.NextInternalCompoundID());
            newCompound.CompoundID = configurator.NextCompoundID(aliases.Compound);
            List<string> compoundIDs = settingsInternal.Compounds.Select(c => c.CompoundID).ToList();
            using (CompoundInfoDlg compoundInfoDlg = new CompoundInfoDlg(newCompound.CompoundID, compoundIDs, settingsInternal.CompoundsInDatabase, experiment))
            {
                compoundInfoDlg.Compound = newCompound;
                compoundInfoDlg.StartPosition = FormStartPosition.CenterParent;
                compoundInfoDlg.ShowDialog();
                if (compoundInfoDlg.DialogResult == DialogResult.Cancel)
                {
                    return;
                }

                // Same colour rule as AddCompoundInGUI: the key equal to the internal ID if still
                // free, otherwise the first free key. It is set here so the wells dialog shows the
                // compound's colour, without yet taking it from the pool.
                int id = newCompound.InternalCompoundID;
                if (!availableColors.ContainsKey(id))
                {
                    id = availableColors.First().Key;
                }
                newCompound.Color = availableColors[id];

                DilutionSeries currentSeries;

                // Only wells not held by another compound are offered.
                wellsDlg.Initialize(GetUnassignedWells(), newCompound);
                wellsDlg.StartPosition = FormStartPosition.CenterParent;
                wellsDlg.ShowDialog();
                if (wellsDlg.DialogResult == DialogResult.Cancel)
                {
                    return;
                }
                
                // A series loaded from the database in the info dialog takes precedence over the
                // default.
                currentSeries = compoundInfoDlg.SeriesLoadedFromDatabase ?? settingsInternal.DefaultDilutionSeries;
                
                if (settingsInternal.CumulativeDilutionSeries)
                {
                    // The edit dialog starts in default mode only when the compound asks for it
                    // and nothing came from the database.
                    bool defaultSeries = newCompound.UseDefaultSeries && compoundInfoDlg.SeriesLoadedFromDatabase == null;
                    using (DilutionSeriesEditDlg editDlg = new DilutionSeriesEditDlg(currentSeries, settingsInternal.DefaultDilutionSeries, newCompound.CompoundID, defaultSeries, aliases))
                    {
                        editDlg.StartPosition = FormStartPosition.CenterParent;
                        editDlg.ShowDialog();
                        if (editDlg.DialogResult == DialogResult.Cancel)
                        {
                            return;
                        }
                        newCompound.UseDefaultSeries = editDlg.UseDefaultSeries;
                        configurator.SetAllWellSeriesForCompound(newCompound, editDlg.DilutionSeries);
                    }
                }
                else
                {
                    wellDoseDlg.Initialize(newCompound, currentSeries);
                    wellDoseDlg.StartPosition = FormStartPosition.CenterParent;
                    wellDoseDlg.ShowDialog();
                    if (wellDoseDlg.DialogResult == DialogResult.Cancel)
                    {
                        return;
                    }
                    // In per-well mode the dialog hands back a configured compound, which replaces
                    // newCompound for the rest of this method.
                    newCompound = wellDoseDlg.ConfiguredCompound;
                }

                // Per-well assignment never follows the default, and a series that differs from
                // the default does not either.
                if (!newCompound.DilutionSeries.Equals(settingsInternal.DefaultDilutionSeries) || (!settingsInternal.CumulativeDilutionSeries))
                {
                    newCompound.UseDefaultSeries = false;
                }

                // Finds the position of the new ID in the sorted ID list; for existing IDs "A" and
                // "C", adding "B" gives index 1. An index past the end of the compound list
                // appends.
                compoundIDs.Add(newCompound.CompoundID);
                compoundIDs.Sort();
                int index = 0;
                for (int i = 0; i < compoundIDs.Count; i++)
                {
                    if (compoundIDs[i] == newCompound.CompoundID)
                    {
                        index = i;
                        break;
                    }
                }
                // Builds the button and takes the colour from the pool before the compound enters
                // the list.
                AddCompoundInGUI(newCompound);
                if (index < settingsInternal.Compounds.Count)
                {
                    settingsInternal.Compounds.Insert(index, newCompound);
                }
                else
                {
                    settingsInternal.Compounds.Add(newCompound);
                }
                configurator.AddUnassignedCompoundIfNecessary(plate, aliases.NoCompound, aliases.Dose);

                // Select new compound
                compoundButtons[newCompound.InternalCompoundID].Checked = true;
                flowLayoutPanelCompoundSelect.ScrollControlIntoView(compoundButtons[newCompound.InternalCompoundID]);
                // Re-applied because the compound count and free colours changed, which decides
                // whether New stays enabled.
                EnableControls(enabled, enabledCompoundSelect);
                textBoxCompoundID.Focus();
            }
        }

        /// <summary>
        /// Starts from every plate well and removes those held by compounds; entries with internal
        /// ID -1 are skipped, so their wells are returned as unassigned.
        /// </summary>
        private List<int> GetUnassignedWells()
        {
            var wellIDs = plate.Wells.Keys.ToList();
            foreach (var compound in settingsInternal.Compounds)
            {
                if (compound.InternalCompoundID == -1)
                {
                    continue;
                }
                foreach (var coveredWell in compound.WellIDs)
                {
                    wellIDs.Remove(coveredWell);
                }
            }

            return wellIDs;
        }

        /// <summary>
        /// Takes a colour from the pool, preferring the key equal to the internal ID; First()
        /// throws if the pool is empty, which EnableControls guards by disabling New. The first six
        /// buttons are 150 wide; adding a seventh shrinks all to 140. The button Name holds the
        /// internal ID for OnCompoundSelected.
        /// </summary>
        private void AddCompoundInGUI(Compound newCompound)
        {
            addingCompound = true;
            int id = newCompound.InternalCompoundID;
            if (!availableColors.ContainsKey(id))
            {
                id = availableColors.First().Key;
            }
            Color color = availableColors[id];
            availableColors.Remove(id);
            usedColors.Add(id, color);
            newCompound.Color = color;
            CheckBox compoundButton = new CheckBox();
            compoundButton.Appearance = Appearance.Button;
            compoundButton.BackColor = color;
            compoundButton.FlatStyle = FlatStyle.Flat;
            compoundButton.FlatAppearance.BorderColor = Color.Black;
            compoundButton.FlatAppearance.BorderSize = 1;
            compoundButton.FlatAppearance.CheckedBackColor = color;
            if (compoundButtons.Count < 6)
            {
                compoundButton.MinimumSize = new Size(150, 40);
            }
            else
            {
                if(compoundButtons.Count == 6)
                {
                    foreach (var cb in compoundButtons.Values)
                    {
                        cb.MinimumSize = new Size(140, 40);
                    }
                }
                compoundButton.MinimumSize = new Size(140, 40);
            }
            // Caps width at the panel's client area so a long ID wraps instead of widening the
            // panel.
            compoundButton.MaximumSize = flowLayoutPanelCompoundSelect.ClientSize;
            compoundButton.AutoSize = true;
            compoundButton.TextAlign = ContentAlignment.MiddleCenter;
            compoundButton.Text = newCompound.CompoundID;
            compoundButton.Name = newCompound.InternalCompoundID.ToString();
            compoundButton.CheckedChanged += OnCompoundSelected;
            flowLayoutPanelCompoundSelect.Controls.Add(compoundButton);
            compoundButtons.Add(newCompound.InternalCompoundID, compoundButton);
            compoundColorIDs.Add(newCompound.InternalCompoundID, id);
            // Set while addingCompound is true, so the checkbox handler does not act on it.
            checkBoxUseDefaultSeries.Checked = newCompound.UseDefaultSeries;
            textBoxCompoundSeries.Text = configurator.GetCompoundSeries(newCompound).ToString();
            if (newCompound.UseDefaultSeries)
            {
                configurator.SetAllWellSeriesForCompound(newCompound, settingsInternal.DefaultDilutionSeries);
            }
            addingCompound = false;
        }

        /// <summary>
        /// Makes the toggle buttons behave like radio buttons. Selecting B while A is selected
        /// unchecks A silently, gives A a thin black border and B a thick red one, and sets
        /// currentCompoundID to B. Clicking B again unchecks it and sets -1. The info controls and
        /// the allocation panel's active group then follow the new ID.
        /// </summary>
        private void OnCompoundSelected(object sender, EventArgs e)
        {
            if (!notify)
            {
                return;
            }

            if (((CheckBox)sender).Checked)
            {
                if (compoundButtons.ContainsKey(currentCompoundID))
                {
                    notify = false;
                    compoundButtons[currentCompoundID].Checked = false;
                    compoundButtons[currentCompoundID].FlatAppearance.BorderColor = Color.Black;
                    compoundButtons[currentCompoundID].FlatAppearance.BorderSize = 1;
                    notify = true;
                }
                // The internal ID is read back from the button Name set in AddCompoundInGUI.
                currentCompoundID = int.Parse(((CheckBox)sender).Name);
                compoundButtons[currentCompoundID].FlatAppearance.BorderColor = Color.Red;
                compoundButtons[currentCompoundID].FlatAppearance.BorderSize = 3;
            }
            else
            {
                compoundButtons[currentCompoundID].FlatAppearance.BorderColor = Color.Black;
                compoundButtons[currentCompoundID].FlatAppearance.BorderSize = 1;
                currentCompoundID = -1;
            }

            UpdateCompoundInfoControls();
            allocationPanel.CurrentGroupID = currentCompoundID;
        }

        /// <summary>
        /// Empties the wells of every compound in the list and pushes each empty selection into the
        /// panel, with one redraw at the end.
        /// </summary>
        private void OnButtonClearAllocationClick(object sender, EventArgs e)
		{
            allocationPanel.SuspendUpdate();
			foreach (var cmpd in settingsInternal.Compounds)
			{
				cmpd.ClearWells();
			    allocationPanel.SetGroupSelection(cmpd.InternalCompoundID, cmpd.WellIDs, false);
			}
            allocationPanel.ResumeUpdate();
			allocationPanel.Redraw();
		}

        /// <summary>
        /// Removes the selected compound; the button is enabled only while a compound is selected.
        /// Its colour returns to the pool under its original key, the remaining buttons are resized
        /// (140 wide when more than six remain, otherwise 150), and the selection is cleared before
        /// New is re-evaluated.
        /// </summary>
        private void OnButtonDeleteCompoundClick(object sender, EventArgs e)
        {
            Compound currentCompound = configurator.GetCompoundForID(currentCompoundID);
            flowLayoutPanelCompoundSelect.Controls.Remove(compoundButtons[currentCompoundID]);
            allocationPanel.RemoveGroup(currentCompoundID, false);
            int colorID = compoundColorIDs[currentCompoundID];
            availableColors.Add(colorID, usedColors[colorID]);
            usedColors.Remove(colorID);
            compoundButtons.Remove(currentCompoundID);
            compoundColorIDs.Remove(currentCompoundID);
            foreach (var cb in compoundButtons.Values)
            {
                if (compoundButtons.Count > 6)
                {
                    cb.MinimumSize = new Size(140, 40);
                }
                else
                {
                    cb.MinimumSize = new Size(150, 40);
                }
            }
            currentCompoundID = -1;
            allocationPanel.CurrentGroupID = currentCompoundID;
            if (currentCompound != null)
            {
                settingsInternal.Compounds.Remove(currentCompound);
            }
            UpdateCompoundInfoControls();
            EnableControls(enabled, enabledCompoundSelect);
        }

        /// <summary>
        /// Removes the button, group and colour of every compound except internal ID -1, then
        /// clears the list and refreshes the unassigned-wells entry, so the placeholder can come
        /// back.
        /// </summary>
        private void OnButtonDeleteAllCompoundsClick(object sender, EventArgs e)
        {
            allocationPanel.SuspendUpdate();
            foreach (var compound in settingsInternal.Compounds)
            {
                int compoundID = compound.InternalCompoundID;
                if (compoundID != -1)
                {
                    flowLayoutPanelCompoundSelect.Controls.Remove(compoundButtons[compoundID]);
                    allocationPanel.RemoveGroup(compoundID, false);
                    int colorID = compoundColorIDs[compoundID];
                    availableColors.Add(colorID, usedColors[colorID]);
                    usedColors.Remove(colorID);
                    compoundButtons.Remove(compoundID);
                    compoundColorIDs.Remove(compoundID);
                }
            }
            currentCompoundID = -1;
            allocationPanel.CurrentGroupID = currentCompoundID;
            settingsInternal.Compounds.Clear();
            configurator.AddUnassignedCompoundIfNecessary(plate, aliases.NoCompound, aliases.Dose);
            UpdateCompoundInfoControls();
            EnableControls(enabled, enabledCompoundSelect);
            allocationPanel.ResumeUpdate();
        }

        /// <summary>
        /// Copies the trimmed text fields and checkbox state into the selected compound and
        /// relabels its button; does nothing when no compound is selected.
        /// </summary>
        private void SaveCurrentCompound()
        {
            if (currentCompoundID == -1) return;
            foreach (var currentCompound in settingsInternal.Compounds)
            {
                if (currentCompound.InternalCompoundID == currentCompoundID)
                {
                    currentCompound.CompoundID = textBoxCompoundID.Text.Trim();
                    currentCompound.CompoundName = textBoxCompoundName.Text.Trim();
                    currentCompound.Medium = textBoxCompoundMedium.Text.Trim();
                    currentCompound.Notes = textBoxCompoundNotes.Text.Trim();
                    currentCompound.UseDefaultSeries = checkBoxUseDefaultSeries.Checked;
                    compoundButtons[currentCompoundID].Text = currentCompound.CompoundID;
                    return;
                }
            }
        }

        /// <summary>
        /// Either fills the info controls from the selected compound or clears and disables them.
        /// </summary>
        private void UpdateCompoundInfoControls()
        {
            if (currentCompoundID == -1)
            {
                ClearCompoundInfo();
                return;
            }

            Compound currentCompound = configurator.GetCompoundForID(currentCompoundID);
            PopulateCompoundInfo(currentCompound);
        }

        /// <summary>
        /// Fills every info control and turns it on; while the control is disabled the text boxes
        /// stay enabled but read-only, so their content is still shown.
        /// </summary>
        private void PopulateCompoundInfo(Compound compound)
        {
            textBoxCompoundID.Text = compound.CompoundID;
            textBoxCompoundID.Enabled = true;
            textBoxCompoundID.ReadOnly = !enabled;

            textBoxCompoundName.Text = compound.CompoundName;
            textBoxCompoundName.Enabled = true;
            textBoxCompoundName.ReadOnly = !enabled;

            textBoxCompoundMedium.Text = compound.Medium;
            textBoxCompoundMedium.Enabled = true;
            textBoxCompoundMedium.ReadOnly = !enabled;

            // A multiline TextBox breaks lines only on CRLF, so each bare LF becomes CRLF; the
            // lookbehind leaves existing CRLF alone, turning "a\nb\r\nc" into "a\r\nb\r\nc".
            var reg = new Regex("(?<!\r)\n");
            textBoxCompoundNotes.Text = reg.Replace(compound.Notes, "\r\n");
            textBoxCompoundNotes.Enabled = true;
            textBoxCompoundNotes.ReadOnly = !enabled;

            buttonDeleteCompound.Enabled = enabled;

            textBoxCompoundSeries.Text = configurator.GetCompoundSeries(compound).ToString();
            textBoxCompoundSeries.Enabled = true;
            textBoxCompoundSeries.ReadOnly = !enabled;

            checkBoxUseDefaultSeries.Checked = compound.UseDefaultSeries;
            checkBoxUseDefaultSeries.Enabled = enabled;
            buttonEditSeries.Enabled = enabled;
            buttonLoadCompound.Enabled = enabled;
            buttonSaveCompound.Enabled = enabled;
        }

        /// <summary>
        /// Empties and disables the info controls and resets the checkbox to checked, the state
        /// seen when no compound is selected.
        /// </summary>
        private void ClearCompoundInfo()
        {
            textBoxCompoundID.Text = "";
            textBoxCompoundID.Enabled = false;
            textBoxCompoundName.Text = "";
            textBoxCompoundName.Enabled = false;
            textBoxCompoundMedium.Text = "";
            textBoxCompoundMedium.Enabled = false;
            textBoxCompoundNotes.Text = "";
            textBoxCompoundNotes.Enabled = false;
            buttonDeleteCompound.Enabled = false;
            checkBoxUseDefaultSeries.Checked = true;
            checkBoxUseDefaultSeries.Enabled = false;
            textBoxCompoundSeries.Text = "";
            textBoxCompoundSeries.Enabled = false;
            buttonEditSeries.Enabled = false;
            buttonLoadCompound.Enabled = false;
            buttonSaveCompound.Enabled = false;
        }

        /// <summary>
        /// Rejects an ID used by another compound or equal to the no-compound alias: it shows a
        /// message and restores the stored ID, without cancelling, so focus still moves. A valid ID
        /// saves all fields.
        /// </summary>
        private void OnTextBoxCompoundIDValidating(object sender, CancelEventArgs e)
        {
            string compoundID = textBoxCompoundID.Text.Trim();
            if (CompoundIdExists(compoundID))
            {
                MessageBox.Show("A " + aliases.Compound + " with an identical ID has already been defined. Please choose another " + aliases.Compound + " ID.", "Conflicting " + aliases.Compound + " IDs");
                foreach (var currentCompound in settingsInternal.Compounds)
                {
                    if (currentCompound.InternalCompoundID == currentCompoundID)
                    {
                        textBoxCompoundID.Text = currentCompound.CompoundID;
                        break;
                    }
                }
                return;
            }

            SaveCurrentCompound();
        }

        /// <summary>
        /// True when another compound with a different internal ID already has the ID. The alias
        /// test is checked inside the loop, so it only applies when the list has at least one
        /// entry.
        /// </summary>
        private bool CompoundIdExists(string compoundID)
        {
            foreach (var existingCompound in settingsInternal.Compounds)
            {
                if ((existingCompound.CompoundID == compoundID) && (existingCompound.InternalCompoundID != currentCompoundID) ||
                    (compoundID == aliases.NoCompound))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes all info fields back whenever name, medium or notes validates.
        /// </summary>
        private void OnTextBoxValidating(object sender, CancelEventArgs e)
        {
            SaveCurrentCompound();
        }

        /// <summary>
        /// Acts only in cumulative mode and not during AddCompoundInGUI. Checking makes the
        /// selected compound follow the default series on all wells and shows it; unchecking keeps
        /// its current series and only enables the edit button.
        /// </summary>
        private void OnCheckBoxDefaultSeriesCheckedChanged(object sender, EventArgs e)
        {
            if (!settingsInternal.CumulativeDilutionSeries || addingCompound)
            {
                return;
            }
            Compound currentCompound = configurator.GetCompoundForID(currentCompoundID);
            if (currentCompound == null)
            {
                return;
            }
            currentCompound.UseDefaultSeries = checkBoxUseDefaultSeries.Checked;
            buttonEditSeries.Enabled = !checkBoxUseDefaultSeries.Checked;
            if (checkBoxUseDefaultSeries.Checked)
            {
                textBoxCompoundSeries.Text = settingsInternal.DefaultDilutionSeries.ToString();
                configurator.SetAllWellSeriesForCompound(currentCompound, settingsInternal.DefaultDilutionSeries);
            }
        }

        /// <summary>
        /// Parses the series shown in the text box; if no series type is found, the default series
        /// is used as the starting point. In cumulative mode the edit dialog's series goes to every
        /// well of the compound and the checkbox is cleared on OK. In per-well mode the configured
        /// compound is copied back, and UseDefaultSeries is cleared when its series differs from
        /// the default.
        /// </summary>
        private void OnButtonEditSeriesClick(object sender, EventArgs e)
        {
            Compound currentCompound = configurator.GetCompoundForID(currentCompoundID);
            DilutionSeries.enSeriesType type;
            bool typeDefined = DilutionSeries.TryGetSeriesType(textBoxCompoundSeries.Text, out type);
            DilutionSeries series = settingsInternal.DefaultDilutionSeries;
            if (typeDefined)
            {
                series = new DilutionSeries(textBoxCompoundSeries.Text, type);
            }

            if (settingsInternal.CumulativeDilutionSeries)
            {
                using (DilutionSeriesEditDlg editDlg = new DilutionSeriesEditDlg(series, settingsInternal.DefaultDilutionSeries, currentCompound.CompoundID, currentCompound.UseDefaultSeries, aliases))
                {
                    editDlg.ShowDialog();
                    if (editDlg.DialogResult == DialogResult.OK)
                    {
                        currentCompound.UseDefaultSeries = editDlg.UseDefaultSeries;
                        configurator.SetAllWellSeriesForCompound(currentCompound, editDlg.DilutionSeries);
                        checkBoxUseDefaultSeries.Checked = false;
                        textBoxCompoundSeries.Text = editDlg.DilutionSeries.ToString();
                    }
                }
            }
            else
            {
                wellDoseDlg.Initialize(currentCompound, series);
                wellDoseDlg.ShowDialog();
                if (wellDoseDlg.DialogResult == DialogResult.OK)
                {
                    DilutionSeries oldSeries = wellDoseDlg.ConfiguredCompound.DilutionSeries;
                    currentCompound.Copy(wellDoseDlg.ConfiguredCompound);
                    if (currentCompound.UseDefaultSeries && !oldSeries.Equals(settingsInternal.DefaultDilutionSeries))
                    {
                        currentCompound.UseDefaultSeries = false;
                        if (currentCompound.InternalCompoundID == currentCompoundID)
                        {
                            checkBoxUseDefaultSeries.Checked = false;
                        }
                    }
                    textBoxCompoundSeries.Text = currentCompound.DilutionSeries.ToString();
                }
            }
        }

        /// <summary>
        /// Replaces the selected compound's data with an entry chosen from the database. A
        /// conflicting ID is reported and the current ID kept. With a series, all database fields
        /// are copied and the series goes either to all wells or through the dose dialog; without
        /// one, only name, medium and notes are taken.
        /// </summary>
        private void OnButtonLoadCompoundClick(object sender, EventArgs e)
        {
            if (currentCompoundID != -1)
            {
                Compound currentCompound = settingsInternal.Compounds.FirstOrDefault(x => x.InternalCompoundID == currentCompoundID);
                if (currentCompound == null)
                {
                    return;
                }
                CompoundMeta compoundMeta = SelectCompoundFromDatabase();
                if (compoundMeta != null)
                {
                    string id = compoundMeta.CompoundID;
                    if (CompoundIdExists(id))
                    {
                        MessageBox.Show("A " + aliases.Compound + " with an identical ID has already been defined. Please choose another " + aliases.Compound + " ID.", "Conflicting " + aliases.Compound + " IDs");
                        id = currentCompound.CompoundID;
                    }
                    if (compoundMeta.Series != null)
                    {
                        currentCompound.UseDefaultSeries = false;
                        currentCompound.CopyFromDatabaseCompound(compoundMeta);
                        if (settingsInternal.CumulativeDilutionSeries)
                        {
                            // This configurator is built on the same settingsInternal as the
                            // field, so its changes reach the same compound.
                            CompoundCollectionConfigurator ccc = new CompoundCollectionConfigurator(settingsInternal);
                            ccc.SetAllWellSeriesForCompound(currentCompound, compoundMeta.Series);
                        }
                        else
                        {
                            wellDoseDlg.Initialize(currentCompound, compoundMeta.Series);
                            wellDoseDlg.StartPosition = FormStartPosition.CenterParent;
                            wellDoseDlg.ShowDialog();
                            if (wellDoseDlg.DialogResult == DialogResult.OK)
                            {
                                DilutionSeries oldSeries = wellDoseDlg.ConfiguredCompound.DilutionSeries;
                                currentCompound.Copy(wellDoseDlg.ConfiguredCompound);
                                if (currentCompound.UseDefaultSeries && !oldSeries.Equals(settingsInternal.DefaultDilutionSeries))
                                {
                                    currentCompound.UseDefaultSeries = false;
                                    if (currentCompound.InternalCompoundID == currentCompoundID)
                                    {
                                        checkBoxUseDefaultSeries.Checked = false;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        currentCompound.CompoundName = compoundMeta.CompoundName;
                        currentCompound.Medium = compoundMeta.Medium;
                        currentCompound.Notes = compoundMeta.Notes;
                    }
                    currentCompound.CompoundID = id;
                    compoundButtons[currentCompoundID].Text = id;
                    UpdateCompoundInfoControls();
                }
            }
        }

        /// <summary>
        /// Returns the chosen entry, or null when the selection dialog is not closed with OK.
        /// </summary>
        private CompoundMeta SelectCompoundFromDatabase()
        {
            using (CompoundSelectionDlg compoundSelectDlg = new CompoundSelectionDlg(experiment))
            {
                compoundSelectDlg.Initialize(settingsInternal.CompoundsInDatabase);
                return compoundSelectDlg.ShowDialog() == DialogResult.OK ? compoundSelectDlg.SelectedCompound : null;
            }
        }

        /// <summary>
        /// Runs the database write on a thread-pool thread so the file write does not block the UI;
        /// its messages are posted back through ShowInformation and ShowErrorMessage.
        /// </summary>
        private async void OnButtonSaveCompoundClick(object sender, EventArgs e)
        {
            await Task.Run(() => WriteCompoundToDatabase());
        }

        /// <summary>
        /// Appends a copy of the selected compound to the in-memory database list and writes the
        /// whole list; an identical entry is reported instead. The entry is added before the write,
        /// so it stays in the list even if the write throws.
        /// </summary>
        private void WriteCompoundToDatabase()
        {
            if (currentCompoundID != -1)
            {
                var currentCompoundForID = settingsInternal.Compounds.FirstOrDefault(x => x.InternalCompoundID == currentCompoundID);
                if (currentCompoundForID != null)
                {
                    if (CompoundIsNotInDatabase(currentCompoundForID))
                    {
                        Compound compound = new Compound(-1);
                        (compound).Copy(currentCompoundForID);
                        settingsInternal.CompoundsInDatabase.Add(CompoundMeta.FromCompound(compound));
                        try
                        {
                            CompoundFileIO.WriteCompounds(settingsInternal.CompoundsInDatabase, "");
                            ShowInformation("Successfully saved " + aliases.Compound + " to database!", "Save successful");
                        }
                        catch (Exception exception)
                        {
                            ShowErrorMessage("Error writing " + aliases.Compound + " to database:\n\n" + exception.Message, "Error writing to database");
                        }
                    }
                    else
                    {
                        ShowInformation(aliases.Compound + " already exists in database!", "Saving not necessary");
                    }
                }
            }
        }

        /// <summary>
        /// True when every database entry differs in at least one of ID, name, medium, notes or
        /// series, and also when the database list is empty. A database entry without a series
        /// counts as different from a compound that has one.
        /// </summary>
        private bool CompoundIsNotInDatabase(Compound currentCompound)
        {
            return settingsInternal.CompoundsInDatabase.TrueForAll(x => (x.CompoundID != currentCompound.CompoundID ||
                                                                         x.CompoundName != currentCompound.CompoundName ||
                                                                         x.Medium != currentCompound.Medium ||
                                                                         x.Notes != currentCompound.Notes ||
                                                                         ((x.Series == null && currentCompound.DilutionSeries != null) ||
                                                                           (x.Series != null && !x.Series.Equals(currentCompound.DilutionSeries)))));
        }

        /// <summary>
        /// From another thread, posts itself to the UI thread and returns without waiting; on the
        /// UI thread it shows the box.
        /// </summary>
        private void ShowErrorMessage(string message, string title)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateShowMessage(ShowErrorMessage), new object[]{message, title});
            }
            else
            {
                MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ShowInformation(string message, string title)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateShowMessage(ShowInformation), new object[] { message, title });
            }
            else
            {
                MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// The only point where edits reach the caller: the working copy is copied into the
        /// original settings object.
        /// </summary>
        public void ReadOut()
        {
            settingsExternal.Copy(settingsInternal);
        }

        /// <summary>
        /// Disposes the designer components and the child objects this control created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                wellDoseDlg?.Dispose();
                wellsDlg?.Dispose();
                allocationPanel?.Dispose();
                dilutionSeriesTextBox?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
