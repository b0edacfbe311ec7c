/*
 * Lets the user define compounds (or cells or groups, depending on the experiment) and paint plate
 * wells onto them, working on a private copy of the experiment settings that ReadOut later copies
 * back to the caller's object. The allocation panel on the left reports well selections per group,
 * and the group-selection handler turns them into well and dilution-series assignments through the
 * configurator, which shares that same private settings object. Each real compound gets a coloured
 * toggle button in the flow panel; checking one makes it the panel's current group. Colours move
 * between the availableColors and usedColors pools by colour key, and the buttons for compounds
 * copied in at construction are built only on the panel's first reset event.
 */
namespace Branelor.Multiwell.GUI.SettingsDialogs
{
	using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Branelor.Multiwell.Settings;
    using Branelor.Multiwell.Utilities;
    using GalmeNex;

	public partial class CompoundSettingsSimpleDlg : UserControl, ICompoundSettingsDlg
	{
		#region Construction

        public CompoundSettingsSimpleDlg(InfoPlate infoPlate, ExperimentSettings experimentSettings, ExperimentDefinitionSettings.enExperiment experiment)
		{
            // Aliases are resolved before anything else because the tooltips, the
            // unassigned-compound label and the dose label all use them.
            aliases = ExperimentAliasGenerator.GetExperimentAliases(experiment);

			InitializeComponent();
            settingsInternal = new ExperimentSettings();
            settingsExternal = experimentSettings;

            settingsInternal.DefaultDilutionSeries.Clear();
            settingsInternal.Copy(settingsExternal);

            plate = infoPlate;

            // The configurator and the allocation panel both get settingsInternal, so compounds
            // and wells changed through either one are seen by the other and by ReadOut.
            configurator = new CompoundCollectionConfigurator(settingsInternal);

            allocationPanel = new CompoundAllocationPanel(settingsInternal);
            // Subscribing before Initialize means any reset the panel raises while initializing
            // already reaches OnAllocationPanelEvtReset.
            allocationPanel.EvtReset += OnAllocationPanelEvtReset;
            allocationPanel.Initialize(infoPlate, BitmapMultiwellSelection.enSelectionMode.Groups, BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors);
            allocationPanel.Dock = DockStyle.Fill;

            tableLayoutPanel1.Controls.Add(allocationPanel, 0, 0);

            allocationPanel.EvtGroupSelection += OnAllocationPanelEvtGroupSelection;
            
            // Internal ID -1 is treated throughout as "no compound": it gets white here, it never
            // gets a select button, and currentCompoundID holds -1 when nothing is selected.
            allocationPanel.AllowActiveStateChange = false;
            allocationPanel.SetGroup(-1, Color.White);

            toolTip.SetToolTip(buttonNewCompound, "Add new " + aliases.Compound);
            toolTip.SetToolTip(buttonDeleteCompound, "Delete currently selected " + aliases.Compound);
            toolTip.SetToolTip(buttonDeleteAllCompounds, "Delete all " + aliases.Compound + "s");

            // The designer sets the compound-testing icons; this replaces them with cell icons for
            // cell testing and with group icons for any other experiment.
            switch (experiment)
            {
                case ExperimentDefinitionSettings.enExperiment.CompoundTesting:
                    buttonNewCompound.Image = Properties.Resources.Multiwell_add_compound;
                    buttonDeleteCompound.Image = Properties.Resources.Multiwell_delete_compound;
                    buttonDeleteAllCompounds.Image = Properties.Resources.Multiwell_delete_all_compounds;
                    break;
                case ExperimentDefinitionSettings.enExperiment.CellTesting:
                    buttonNewCompound.Image = Properties.Resources.Add_cells_en_32;
                    buttonDeleteCompound.Image = Properties.Resources.Delete_cells_en_32;
                    buttonDeleteAllCompounds.Image = Properties.Resources.Clear_cells_en_32;
                    break;
                default:
                    buttonNewCompound.Image = Properties.Resources.Add_group_en_32;
                    buttonDeleteCompound.Image = Properties.Resources.Delete_group_en_32;
                    buttonDeleteAllCompounds.Image = Properties.Resources.Clear_group_en_32;
                    break;
            }
		}

        #endregion

        #region Events

        /// <summary>
        /// Runs its body only once, guarded by initializationRunning: the first reset builds a
        /// select button and colour for every copied compound except the -1 entry, then redraws;
        /// later resets do nothing.
        /// </summary>
        private void OnAllocationPanelEvtReset(object sender, EventArgs e)
        {
            if (initializationRunning)
            {
                initializationRunning = false;

                foreach (Compound compound in settingsInternal.Compounds)
                {
                    if (compound.InternalCompoundID != -1)
                    {
                        AddCompoundInGUI(compound);
                    }
                }

                allocationPanel.Redraw();
            }
        }
        
        /// <summary>
        /// e.GroupSelection maps internal compound IDs to the well IDs the user assigned. Every
        /// compound in that map gets its wells replaced, and any compound missing from it, the -1
        /// entry included, loses all its wells. Updates are suspended so the panel redraws once for
        /// the whole batch.
        /// </summary>
        private void OnAllocationPanelEvtGroupSelection(object sender, BitmapMultiwellSelection.GroupSelectionEventArgs e)
        {
            allocationPanel.SuspendUpdate();

            foreach (Compound compound in settingsInternal.Compounds)
            {
                if (e.GroupSelection.ContainsKey(compound.InternalCompoundID))
                {
                    DilutionSeries series = compound.DilutionSeries;

                    // A compound with an empty series is given a control-labelled series so the
                    // configurator always stores a non-empty one before wells are assigned.
                    if (series.Count == 0)
                    {
                        series = new DilutionSeries(DilutionSeries.ControlLabel, DilutionSeries.enSeriesType.Labelled);
                    }

                    configurator.StoreTemporaryDilutionSeriesForCompound(compound, series);

                    List<int> selectedWellIDs = new List<int>(e.GroupSelection[compound.InternalCompoundID]);
                    configurator.AssignWellsToCompound(compound, selectedWellIDs);
                }
                else
                {
                    compound.ClearWells();
                }
            }

            // Afterwards the configurator may add the unassigned entry again, for example when
            // wells were left without a compound.
            configurator.AddUnassignedCompoundIfNecessary(plate, aliases.NoCompound, aliases.Dose);
            allocationPanel.ResumeUpdate();
        }

		/// <summary>
		/// The internal ID and the default display ID both come from the configurator; the display
		/// IDs already in use go to the info dialog, and Cancel returns before anything is added to
		/// settings or to the GUI.
		/// </summary>
		private void OnButtonNewCompoundClick(object sender, EventArgs e)
		{
            // first determine valid ID

            Compound compound = new Compound(configurator.NextInternalCompoundID());
            compound.CompoundID = configurator.NextCompoundID(aliases.Compound);

            List<String> allIDs = settingsInternal.Compounds.Select(c => c.CompoundID).ToList();

            // now open info dlg

            using (var dlg = new CompoundInfoSimpleDlg(compound.CompoundID, allIDs, aliases))
            {
                dlg.Compound = compound;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.ShowDialog();

                if (dlg.DialogResult == DialogResult.Cancel)
                {
                    return;
                }

                // The colour key is the compound's own internal ID when that colour is still free,
                // otherwise the first free key; AddCompoundInGUI repeats this choice and takes the
                // colour out of the pool.
                int colorID = compound.InternalCompoundID;

                if (!availableColors.ContainsKey(colorID))
                {
                    colorID = availableColors.First().Key;
                }

                compound.Color = availableColors[colorID];
                configurator.SetAllWellSeriesForCompound(compound, new DilutionSeries(DilutionSeries.ControlLabel, DilutionSeries.enSeriesType.Labelled));

                // The compound keeps using the default series only when its series equals the
                // default and dilution series are cumulative.
                if (!compound.DilutionSeries.Equals(settingsInternal.DefaultDilutionSeries)
                    || !settingsInternal.CumulativeDilutionSeries)
                {
                    compound.UseDefaultSeries = false;
                }

                // at this point, a new compound has been configured; now add it to the GUI

                allIDs.Add(compound.CompoundID);
                // Finds where the new ID falls in sorted order so the settings list stays in that
                // order. Example: existing IDs "A" and "C" plus new "B" sort to A, B, C, so the
                // compound is inserted at index 1; a position past the end of the list appends
                // instead.
                allIDs.Sort();

                int sortedPosition = 0;

                for (int i = 0; i < allIDs.Count; i++)
                {
                    if (allIDs[i] == compound.CompoundID)
                    {
                        sortedPosition = i;
                        break;
                    }
                }

                // The button and colour are set up before the compound is inserted into the
                // settings list.
                AddCompoundInGUI(compound);

                if (sortedPosition < settingsInternal.Compounds.Count)
                {
                    settingsInternal.Compounds.Insert(sortedPosition, compound);
                }
                else
                {
                    settingsInternal.Compounds.Add(compound);
                }

                allocationPanel.SuspendUpdate();
                configurator.AddUnassignedCompoundIfNecessary(plate, aliases.NoCompound, aliases.Dose);
                allocationPanel.ResumeUpdate();

                // Checking the button raises OnCompoundSelected, which makes the new compound
                // current and gives it the red border.
                compoundButtons[compound.InternalCompoundID].Checked = true;
                flowLayoutPanelCompoundSelect.ScrollControlIntoView(compoundButtons[compound.InternalCompoundID]);

                // Re-applied with the saved flags because the compound count, which limits the new
                // button, has changed.
                EnableControls(enabled, enabledCompoundSelect);
            }
		}

        /// <summary>
        /// Starts from every well ID on the plate and removes each well held by a real compound,
        /// skipping the -1 entry; a well that no compound holds stays in the result.
        /// </summary>
        private List<int> GetUnassignedWells()
        {
            List<int> unassigned = plate.Wells.Keys.ToList();

            foreach (Compound compound in settingsInternal.Compounds)
            {
                if (compound.InternalCompoundID != -1)
                {
                    foreach (int wellID in compound.WellIDs)
                    {
                        unassigned.Remove(wellID);
                    }
                }
            }

            return unassigned;
        }

		private void OnButtonDeleteCompoundClick(object sender, EventArgs e)
		{
            // With nothing selected currentCompoundID is -1, which has no button, so the click
            // does nothing.
            if (!compoundButtons.ContainsKey(currentCompoundID))
            {
                return;
            }

            Compound compound = configurator.GetCompoundForID(currentCompoundID);
            flowLayoutPanelCompoundSelect.Controls.Remove(compoundButtons[currentCompoundID]);
            allocationPanel.RemoveGroup(currentCompoundID, false);

            // The colour goes back to the free pool under the key recorded when the button was
            // created, so a later compound can take it again.
            int colorID = compoundColorIDs[currentCompoundID];
            availableColors.Add(colorID, usedColors[colorID]);
            usedColors.Remove(colorID);

            compoundButtons.Remove(currentCompoundID);
            compoundColorIDs.Remove(currentCompoundID);

            // Widths follow the rule in AddCompoundInGUI: more than six remaining buttons keep
            // 140, six or fewer go back to 150. Example: seven buttons minus one leaves six, so
            // all widen to 150.
            foreach (CheckBox checkBox in compoundButtons.Values)
            {
                if (compoundButtons.Count > 6)
                {
                    checkBox.MinimumSize = new Size(140, 40);
                }
                else
                {
                    checkBox.MinimumSize = new Size(150, 40);
                }
            }

            currentCompoundID = -1;
            allocationPanel.CurrentGroupID = currentCompoundID;
                        
            // The settings entry is removed only when the configurator found a compound for the
            // ID.
            if (compound != null)
            {
                settingsInternal.Compounds.Remove(compound);
            }

            EnableControls(enabled, enabledCompoundSelect);
		}

		/// <summary>
		/// Buttons, panel groups and colour keys are released inside the loop, but the list itself
		/// is cleared only after the loop, since removing items from a List while enumerating it
		/// with foreach throws.
		/// </summary>
		private void OnButtonDeleteAllCompoundsClick(object sender, EventArgs e)
		{
            allocationPanel.SuspendUpdate();

            foreach (Compound compound in settingsInternal.Compounds)
            {
                int internalID = compound.InternalCompoundID;

                if (internalID != -1)
                {
                    flowLayoutPanelCompoundSelect.Controls.Remove(compoundButtons[internalID]);
                    allocationPanel.RemoveGroup(internalID, false);

                    int colorID = compoundColorIDs[internalID];
                    availableColors.Add(colorID, usedColors[colorID]);
                    usedColors.Remove(colorID);

                    compoundButtons.Remove(internalID);
                    compoundColorIDs.Remove(internalID);
                }
            }

            currentCompoundID = -1;
            allocationPanel.CurrentGroupID = currentCompoundID;

            settingsInternal.Compounds.Clear();
            // With the list empty, the configurator can add the unassigned entry back.
            configurator.AddUnassignedCompoundIfNecessary(plate, aliases.NoCompound, aliases.Dose);

            EnableControls(enabled, enabledCompoundSelect);

            allocationPanel.ResumeUpdate();
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Takes a colour from the free pool (the compound's internal ID as key if free, otherwise
        /// the first free key), records that key in compoundColorIDs so deletion can return it, and
        /// adds a toggle button whose Name holds the internal ID as text.
        /// </summary>
        private void AddCompoundInGUI(Compound newCompound)
        {
            int colorID = newCompound.InternalCompoundID;

            if (!availableColors.ContainsKey(colorID))
            {
                colorID = availableColors.First().Key;
            }

            Color colorUsed = availableColors[colorID];
            availableColors.Remove(colorID);
            usedColors.Add(colorID, colorUsed);

            newCompound.Color = colorUsed;

            // add to select buttons
            CheckBox button = new CheckBox();
            button.Appearance = Appearance.Button;
            button.BackColor = colorUsed;
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderColor = Color.Black;
            button.FlatAppearance.BorderSize = 1;
            button.FlatAppearance.CheckedBackColor = colorUsed;
            // The first six buttons are 150 wide; adding the seventh shrinks all of them to 140.
            // Example: with six buttons present, Count is 6, so the existing six are resized and
            // the new one is also 140.
            if (compoundButtons.Count < 6)
            {
                button.MinimumSize = new Size(150, 40);
            }
            else if (compoundButtons.Count == 6)
            {
                foreach (CheckBox checkBox in compoundButtons.Values)
                {
                    checkBox.MinimumSize = new Size(140, 40);
                }
                button.MinimumSize = new Size(140, 40);
            }
            else
            {
                button.MinimumSize = new Size(140, 40);
            }
            // Capping the size at the flow panel's client area keeps an auto-sized button with a
            // long ID inside the panel.
            button.MaximumSize = flowLayoutPanelCompoundSelect.ClientSize;
            button.AutoSize = true;
            button.TextAlign = ContentAlignment.MiddleCenter;
            button.Text = newCompound.CompoundID;
            button.Name = newCompound.InternalCompoundID.ToString();
            button.CheckedChanged += OnCompoundSelected;
            flowLayoutPanelCompoundSelect.Controls.Add(button);
            
            compoundButtons.Add(newCompound.InternalCompoundID, button);
            compoundColorIDs.Add(newCompound.InternalCompoundID, colorID);

            configurator.SetAllWellSeriesForCompound(newCompound, new DilutionSeries(DilutionSeries.ControlLabel, DilutionSeries.enSeriesType.Labelled));
        }

		/// <summary>
		/// Makes the checked button current, marking it with a 3-pixel red border, and clears the
		/// selection to -1 when the current button is unchecked; the panel's current group follows
		/// either way.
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
                    // Unchecking the previous button raises this handler again; notify is false
                    // during that change so the nested call returns at once instead of resetting
                    // currentCompoundID to -1.
                    notify = false;
                    compoundButtons[currentCompoundID].Checked = false;
                    compoundButtons[currentCompoundID].FlatAppearance.BorderColor = Color.Black;
                    compoundButtons[currentCompoundID].FlatAppearance.BorderSize = 1;
                    notify = true;
                }

                currentCompoundID = Int32.Parse(((CheckBox)sender).Name);
                compoundButtons[currentCompoundID].FlatAppearance.BorderColor = Color.Red;
                compoundButtons[currentCompoundID].FlatAppearance.BorderSize = 3;
            }
            else
            {
                compoundButtons[currentCompoundID].FlatAppearance.BorderColor = Color.Black;
                compoundButtons[currentCompoundID].FlatAppearance.BorderSize = 1;
                currentCompoundID = -1;
            }

            allocationPanel.CurrentGroupID = currentCompoundID;
		}

        /// <summary>
        /// Stores both flags so the add and delete handlers can re-apply them after the compound
        /// count changes.
        /// </summary>
        public void EnableControls(bool enable, bool enableCompoundSelect)
        {
            enabled = enable;
            enabledCompoundSelect = enableCompoundSelect;

            // The new button stays enabled while the count is below the plate's well count or
            // below 24, so it is disabled only once the count reaches the larger of the two.
            // Example: a 12-well plate with 20 compounds still allows adding, since 20 < 24.
            if (settingsInternal.Compounds.Count < plate.WellCount || settingsInternal.Compounds.Count < 24)
            {
                buttonNewCompound.Enabled = this.enabled;
            }
            else
            {
                buttonNewCompound.Enabled = false;
            }
            buttonDeleteAllCompounds.Enabled = this.enabled;
            allocationPanel.AllowMouseClick = this.enabled;
        }

		#endregion

        #region ICompoundSettingsDlg Members

        public void Finish()
        {
        }

        /// <summary>
        /// Until this runs, the caller's settings object is not changed by anything done in the
        /// control.
        /// </summary>
        public void ReadOut()
        {
            settingsExternal.Copy(settingsInternal);
        }

        /// <summary>
        /// Returns the control itself so a host can place it.
        /// </summary>
        public System.Windows.Forms.Control Control
        {
            get
            {
                return this;
            }
        }

        #endregion

		#region Member variables

        ExperimentSettings settingsInternal;
        ExperimentSettings settingsExternal;

        CompoundCollectionConfigurator configurator;
        /// <summary>
        /// Maps each internal compound ID to the colour key it took from the pool.
        /// </summary>
        Dictionary<int, int> compoundColorIDs = new Dictionary<int, int>();

        CompoundAllocationPanel allocationPanel;

		/// <summary>
		/// Maps each internal compound ID to its select button; the -1 entry never has one.
		/// </summary>
		Dictionary<int, CheckBox> compoundButtons = new Dictionary<int, CheckBox>();
        /// <summary>
        /// Cleared while OnCompoundSelected unchecks the previous button so the nested
        /// CheckedChanged call is ignored.
        /// </summary>
        Boolean notify = true;

        InfoPlate plate;

        /// <summary>
        /// Free colours by key; AddCompoundInGUI moves a colour to usedColors and the delete
        /// handlers move it back.
        /// </summary>
        Dictionary<int, Color> availableColors = Utils.Colors.CompoundColors();
        Dictionary<int, Color> usedColors = new Dictionary<int, Color>();

        int currentCompoundID = -1;

        private bool enabled = true;
        private bool enabledCompoundSelect = true;

        private ExperimentAlias aliases;

        /// <summary>
        /// True until the panel's first reset event has built the buttons for the copied compounds.
        /// </summary>
        private bool initializationRunning = true;

		#endregion
    }
}
