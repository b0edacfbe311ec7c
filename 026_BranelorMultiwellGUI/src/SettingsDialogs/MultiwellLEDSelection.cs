/*
 * Provides a stimulation-LED selection panel that pairs a bitmap multiwell plate view with the
 * inherited per-well electrode panel, and keeps one selection dictionary per well in
 * SelectedElectrodes. Initialize must run before the plate view raises events, because it sets the
 * plate, the compound list, the undo history and the default per-well selections. Group clicks on
 * the plate view arrive as decimal group IDs whose digits are the chosen subgroups (13 means
 * subgroups 1 and 3). For each affected well, those IDs move LEDs between paired active and
 * inactive groups, and each change is recorded as one undoable command. SetActiveInactivePairs and
 * SetGroupSequence then decide which groups exist, which colours are drawn and which toolbar
 * buttons are enabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.GUI.Properties;
using GalmeNex;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// The base class is built with a LedSelection and a LedLayoutMapCreator, and the casts to
    /// those types further down depend on that pairing.
    /// </summary>
    public class MultiwellLEDSelection : BaseMultiwellElectrodeSelection
    {
        /// <summary>
        /// Never reassigned in the shown code, so every WellIdentifier made here carries the same
        /// experiment value.
        /// </summary>
        private Guid experiment = Guid.Empty;
        private List<Compound> compounds;
        private BitmapMultiwellSelection multiwellSelection;
        private InfoPlate plate;
        /// <summary>
        /// Maps a toolbar group ID to whether its button is enabled. It is rebuilt by
        /// SetGroupSequence and replayed when single-well mode is switched off.
        /// </summary>
        private Dictionary<int, bool> groupEnableState = new Dictionary<int, bool>();
        private ToolStripButton pointerButton;
        public event EventHandler EvtReset;

        private System.ComponentModel.IContainer components = null;
        public MultiwellLEDSelection()
            : base(new LedSelection(), new LedLayoutMapCreator())
        {
            // The plate view fills the well group box. Its handle-created event is forwarded as
            // EvtReset.
            multiwellSelection = new BitmapMultiwellSelection();
            multiwellSelection.Dock = DockStyle.Fill;
            multiwellSelection.EvtHandleCreatedFinished += OnPlateReset;
            groupBoxWell.Controls.Add(multiwellSelection);
            GroupButtonsVisible = true;
            ClearSelectedGroupButtonVisible = false;
        }

        public void Initialize(List<Compound> compoundList, InfoPlate stimulatorPlate)
        {
            // A fresh UndoRedo and an empty DisabledWells list mean that a repeated call starts
            // from a clean state rather than merging with the previous plate.
            history = new UndoRedo();
            compounds = compoundList;
            DisabledWells = new List<int>();
            ElectrodeType = enElectrodeType.Stimulation;
            plate = stimulatorPlate;
            InitializeControls();
        }

        private void InitializeControls()
        {
            // Starts with well ID -1 and keeps it if the plate has no wells; otherwise the first
            // key of plate.Wells becomes the focused well.
            selectedWell = new WellIdentifier(experiment, -1);
            int firstWell;
            if (plate.WellCount > 0)
            {
                firstWell = plate.Wells.Keys.First();
                selectedWell = new WellIdentifier(experiment, plate.Wells[firstWell].ID);
                var wellInfo = GetWellInfo(selectedWell);
                var ledElectrodes = wellInfo.StimulationElectrodes;
                electrodeSelection.Initialize(plate, selectedWell, ledElectrodes);
                groupBoxElectrode.Text = $"Well {wellInfo.Label}";
            }
            else
            {
                electrodeSelection.Initialize(plate, new WellIdentifier(experiment, -1), null);
            }

            // Every well starts with group key 2 holding only its top-left stimulation LED. The
            // group-selection handler later indexes these per-well dictionaries by group and
            // expects them to exist.
            SelectedElectrodes = new Dictionary<WellIdentifier, Dictionary<int, List<InfoElectrode>>>();
            foreach (var well in plate.Wells.Values)
            {
                var selectedElectrodes = new Dictionary<int, List<InfoElectrode>>();
                selectedElectrodes.Add(2, new List<InfoElectrode>());
                var ledElectrodes = well.StimulationElectrodes;
                selectedElectrodes[2].Add(ElectrodeSelection.GetTopLeftElectrode(ledElectrodes));
                SelectedElectrodes.Add(new WellIdentifier(experiment, well.ID), selectedElectrodes);
            }

            InitializeMultiwellPanel();

            // Created only once, so calling Initialize again does not add a second pointer button
            // or separator to the toolbar.
            if (pointerButton == null)
            {
                pointerButton = new ToolStripButton(Resources.ledToolbar_Pointer);
                pointerButton.CheckState = CheckState.Unchecked;
                pointerButton.CheckOnClick = true;
                pointerButton.CheckedChanged += OnPointerButtonCheckedChanged;
                pointerButton.ToolTipText = "Enable Single Well Selection";
                AddToolStripItem(pointerButton);
                var separator = new ToolStripSeparator();
                AddToolStripItem(separator);
            }
        }

        private void InitializeMultiwellPanel()
        {
            // Detaching before attaching keeps each handler subscribed once when
            // InitializeMultiwellPanel runs again. Removing a handler that was never added is a
            // no-op for .NET events.
            multiwellSelection.EvtWellFocused    -= OnMultiWellPanelEvtWellFocused;
            multiwellSelection.EvtWellActiveStateChanged -= OnMultiWellPanelEvtWellActiveStateChanged;
            multiwellSelection.EvtActivityMapSize -= OnMultiWellPanelEvtActivityMapSize;
            multiwellSelection.EvtGroupSelection  -= OnMultiwellPanelGroupSelection;

            multiwellSelection.Initialize(plate, BitmapMultiwellSelection.enSelectionMode.Groups, BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors);
            multiwellSelection.EvtWellFocused    += OnMultiWellPanelEvtWellFocused;
            multiwellSelection.EvtWellActiveStateChanged += OnMultiWellPanelEvtWellActiveStateChanged;
            multiwellSelection.EvtActivityMapSize += OnMultiWellPanelEvtActivityMapSize;
            multiwellSelection.EvtGroupSelection  += OnMultiwellPanelGroupSelection;
            multiwellSelection.GroupIDUpdater = GroupIDUpdater;
        }

        /// <summary>
        /// Checked switches to single-well clicks on a white background and locks the group
        /// buttons. Unchecked restores group mode, reapplies each button's stored enable state and
        /// reselects a group.
        /// </summary>
        private void OnPointerButtonCheckedChanged(object sender, EventArgs e)
        {
            if (pointerButton.Checked)
            {
                multiwellSelection.SetSelectionMode(BitmapMultiwellSelection.enSelectionMode.Single,
                    BitmapMultiwellSelection.enBackgroundDrawMode.White);
                GroupButtonsEnabled = false; // deactivate group buttons
                pointerButton.ToolTipText = "Enable Multi Well Selection";
            }
            else
            {
                multiwellSelection.SetSelectionMode(BitmapMultiwellSelection.enSelectionMode.Groups,
                    BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors);
                GroupButtonsEnabled = true; // reactivate group buttons
                foreach (var groupID in groupEnableState.Keys.ToList())
                    EnableToolStripButton(groupID, groupEnableState[groupID]);

                pointerButton.ToolTipText = "Enable Single Well Selection";
                // Picks the highest enabled group ID, or -1 if none is enabled. For example, with
                // enabled IDs 1, 2 and 12, this selects 12.
                SetSelectedGroup(
                    groupEnableState.Keys
                        .OrderByDescending(x => x) // Use the decimal number to ensure the last subgroup is actually the selected one
                        .Where(x => groupEnableState[x])
                        .DefaultIfEmpty(-1)
                        .First()
                    );
            }
        }


        /// <summary>
        /// Works out the next group ID for the plate view from its current combined ID and a
        /// clicked ID. -1 clears everything. Any other negative ID removes that subgroup. A
        /// positive ID is added, or toggled when Ctrl is held. Example: current 13 plus click 2
        /// gives subgroups 3, 1, 2, which becomes 123; Ctrl+3 on 13 gives 1; -3 on 13 also gives 1.
        /// </summary>
        private int GroupIDUpdater((int currentGroup, int groupID, bool ctrlKeyPressed) state)
        {
            if (state.groupID == -1)
                return -1;

            // Get current subgroups
            var subGroups = GetSubgroups(state.currentGroup);

            if (state.groupID < 0)
            {
                if (subGroups.Contains(-state.groupID))
                    subGroups.Remove(-state.groupID);
            }
            else
            {
                if (state.ctrlKeyPressed)
                {
                    // Toggle selected group
                    if (subGroups.Contains(state.groupID))
                        subGroups.Remove(state.groupID);
                    else
                        subGroups.Add(state.groupID);
                }
                else
                {
                    if (!subGroups.Contains(state.groupID))
                        subGroups.Add(state.groupID);
                }
            }

            return GetGroupFromSubgroups(subGroups);
        }

        /// <summary>
        /// Splits a combined ID into its decimal digits, least significant first (13 gives [3, 1]).
        /// Zero or negative input returns an empty list.
        /// </summary>
        private List<int> GetSubgroups(int group)
        {
            var subGroups = new List<int>();
            while (group > 0)
            {
                subGroups.Add(group % 10);
                group /= 10;
            }
            return subGroups;
        }

        /// <summary>
        /// Inverse of GetSubgroups: the digits are sorted ascending and concatenated, so [3, 1]
        /// becomes 13. An empty list maps to -1, meaning no group.
        /// </summary>
        private int GetGroupFromSubgroups(List<int> subGroups)
        {
            if(subGroups.Count == 0)
                return -1;

            int group = 0;
            foreach (int subGroup in subGroups.OrderBy(x => x))
            {
                group *= 10;
                group += subGroup;
            }
            return group;
        }

        /// <summary>
        /// Handles a group assignment for one or more wells. Each well gets an
        /// ElectrodeSelectionCommand holding deep-copied before and after snapshots, and all of
        /// them are inserted together as one MultiCommand so a single undo reverts the whole click.
        /// </summary>
        private void OnMultiwellPanelGroupSelection(object sender, BitmapMultiwellSelection.GroupSelectionEventArgs e)
        {
            var commands = new List<ICommand>();

            // Layout is suspended while every well is updated and redrawn, and resumed once
            // afterwards.
            multiwellSelection.SuspendLayout();

            foreach (var wellid in e.WellIDToGroupID.Keys)
            {
                var well = new WellIdentifier(Guid.Empty, wellid);

                var command = new ElectrodeSelectionCommand();
                command.MultiwellElectrodePanel = this;
                command.SelectionPanel = electrodeSelection;
                command.Well = well;
                command.SelectedBefore = SelectedElectrodes[well].ToDictionary(x => x.Key, x => x.Value.ToList());

                // -1 means no group, so every active group's LEDs are moved to its inactive
                // partner.
                if (e.WellIDToGroupID[wellid] == -1)
                {
                    foreach (var (activeGroup, inactiveGroup) in ((LedSelection)electrodeSelection).ActiveToInactive)
                    {
                        SwapActiveInactive(well, activeGroup, inactiveGroup);
                    }
                }
                else
                {
                    // Active groups whose digit is in the well's combined ID take LEDs back from
                    // their inactive partner. All other active groups hand theirs to the inactive
                    // partner. Example: ID 13 with pairs (1,4), (2,5) and (3,6) activates groups 1
                    // and 3 and deactivates 2.
                    var subGroups = GetSubgroups(e.WellIDToGroupID[wellid]);
                    foreach (var (activeGroup, inactiveGroup) in ((LedSelection)electrodeSelection).ActiveToInactive)
                    {
                        if (subGroups.Contains(activeGroup))
                            SwapActiveInactive(well, inactiveGroup, activeGroup);
                        else
                            SwapActiveInactive(well, activeGroup, inactiveGroup);
                    }
                }
                command.SelectedAfter = SelectedElectrodes[well].ToDictionary(x => x.Key, x => x.Value.ToList());
                commands.Add(command);
            }
            // Every well is redrawn, not only the wells in the event. The focused well's selection
            // is also pushed into the electrode panel with userInput off, and userInput is
            // restored afterwards.
            foreach (var well in SelectedElectrodes.Keys.ToList())
            {
                DrawLayoutForWell(well);
                if (well == selectedWell) // refresh current well
                {
                    userInput = false;
                    electrodeSelection.SelectedElectrodes = SelectedElectrodes[well];
                    userInput = true;
                }
            }

            multiwellSelection.ResumeLayout();

            var multiCommand = new MultiCommand(commands);
            history.Insert(multiCommand);
            UpdateUndoRedoButtons();

            // A plain single-well click also moves focus to the clicked well.
            if (e.IsSingleWellClick)
            {
                selectedWell = new WellIdentifier(experiment, e.ClickedWell);
                UpdateForWellSelection();
            }
        }

        /// <summary>
        /// Moves the whole LED list from swapFrom to swapTo, but only when swapTo is empty, so LEDs
        /// already in the target group are never overwritten. Both group keys must already exist in
        /// the well's dictionary.
        /// </summary>
        private void SwapActiveInactive(WellIdentifier well, int swapFrom, int swapTo)
        {
            if (SelectedElectrodes[well][swapTo].Count == 0)
            {
                SelectedElectrodes[well][swapTo] = SelectedElectrodes[well][swapFrom].ToList();
                SelectedElectrodes[well][swapFrom].Clear();
            }
        }

        private void OnMultiWellPanelEvtActivityMapSize(object sender, BitmapMultiwellSelection.ActivityMapSizeEventArgs e)
        {
            // A new bitmap side length invalidates every cached layout map, so all wells are
            // redrawn.
            layoutMapSize = e.ActivityMapSideLength;
            foreach (var well in SelectedElectrodes.Keys)
            {
                DrawLayoutForWell(well);
            }
        }

        private void OnMultiWellPanelEvtWellActiveStateChanged(object sender, WellPanel.WellActiveStateChangedEventArgs e)
        {
            // Keeps DisabledWells in step with the plate view. Activating a well removes its ID
            // and deactivating it appends the ID.
            if (e.IsActive)
            {
                if (DisabledWells.Contains(e.WellID))
                    DisabledWells.Remove(e.WellID);
            }
            else
            {
                DisabledWells.Add(e.WellID);
            }
        }

        private void OnMultiWellPanelEvtWellFocused(object sender, WellPanel.WellClickedEventArgs e)
        {
            selectedWell = new WellIdentifier(experiment, e.WellID);
            UpdateForWellSelection();
        }

        /// <summary>
        /// Points the electrode panel at the focused well and loads that well's selection. The
        /// selection is copied into fresh lists, so the panel is not handed the same list objects
        /// that are stored in SelectedElectrodes.
        /// </summary>
        private void UpdateForWellSelection()
        {
            InfoWell well = GetWellInfo(selectedWell);
            List<InfoElectrode> leds = well.StimulationElectrodes;

            electrodeSelection.SelectWell(selectedWell, leds);
            userInput = false;
            Dictionary<int, List<InfoElectrode>> highlightLeds = new Dictionary<int, List<InfoElectrode>>();
            if (SelectedElectrodes.ContainsKey(selectedWell))
            {
                foreach (var group in SelectedElectrodes[selectedWell].Keys)
                {
                    highlightLeds.Add(group, new List<InfoElectrode>());
                    foreach (var led in SelectedElectrodes[selectedWell][group])
                        highlightLeds[group].Add(led);
                }
                electrodeSelection.SelectedElectrodes = highlightLeds;
            }
            else
            {
                // A well with no stored selection shows only its top-left LED, under group 0.
                highlightLeds.Add(0, new List<InfoElectrode>());
                highlightLeds[0].Add(ElectrodeSelection.GetTopLeftElectrode(leds));
                electrodeSelection.SelectedElectrodes = highlightLeds;
            }
            userInput = true;

            groupBoxElectrode.Text = $"Well {well.Label}";
        }

        /// <summary>
        /// Indexes plate.Wells directly, so an ID that is not on the plate throws
        /// KeyNotFoundException.
        /// </summary>
        protected override InfoWell GetWellInfo(WellIdentifier well)
        {
            return plate.Wells[well.ID];
        }

        protected override void SetActivityMap(WellIdentifier well, Bitmap bm)
        {
            multiwellSelection.SetActivityMap(well.ID, bm);
        }

        /// <summary>
        /// Returns all wells of the first compound that lists this well. If no compound lists it,
        /// every well on the plate is returned.
        /// </summary>
        protected override List<WellIdentifier> GetWellsWithSameCompound(WellIdentifier well)
        {
            foreach (Compound c in compounds)
            {
                if (c.WellIDs.Contains(well.ID))
                {
                    return c.WellIDs.Select(x => new WellIdentifier(experiment, x)).ToList();
                }
            }
            return plate.Wells.Select(x => new WellIdentifier(experiment, x.Key)).ToList();
        }
        /// <summary>
        /// Stores the active/inactive pairs in the electrode panel. The matching colour pairs are
        /// looked up from ColorSelected for the layout map creator.
        /// </summary>
        public void SetActiveInactivePairs(List<(int activeGroup, int inactiveGroup)> activeToInactiveGroups)
        {
            ((LedSelection)electrodeSelection).ActiveToInactive = activeToInactiveGroups;
            List<(Color active, Color inactive)> activeToInactiveGroupColor = new List<(Color active, Color inactive)>();

            foreach (var (activeGroup, inactiveGroup) in activeToInactiveGroups)
            {
                var active = electrodeSelection.ColorSelected[activeGroup];
                var inactive = electrodeSelection.ColorSelected[inactiveGroup];
                activeToInactiveGroupColor.Add((active, inactive));
            }
            
            ((LedLayoutMapCreator)layoutMapCreator).ActiveToInactive = activeToInactiveGroupColor;


            // Add Groups for Coactivity
            foreach (var set in SubSetsOf(activeToInactiveGroups.Select(x => x.activeGroup)))
            {
                if (set.Any())
                {
                    int groupID = set.OrderBy(x => x).ToList().Aggregate(0, (current, next) => current * 10 + next);
                    multiwellSelection.SetGroup(groupID, Color.White);
                }
            }
        }

        /// <summary>
        /// Recursively builds all 2^n subsets, including the empty one: the subsets containing the
        /// first element are followed by those without it. For [1, 2], the result is {1,2}, {1},
        /// {2}, {}.
        /// </summary>
        static IEnumerable<IEnumerable<T>> SubSetsOf<T>(IEnumerable<T> source)
        {
            if (!source.Any())
                return Enumerable.Repeat(Enumerable.Empty<T>(), 1);

            var element = source.Take(1);

            var haveNots = SubSetsOf(source.Skip(1));
            var haves = haveNots.Select(set => element.Concat(set));

            return haves.Concat(haveNots);
        }
        /// <summary>
        /// Applies a new order of active groups and a new set of disabled pairs. It redraws the
        /// wells if the colours changed, clears undo history when groups become newly disabled, and
        /// rebuilds the button enable states.
        /// </summary>
        public void SetGroupSequence(List<(int active, int inactive)> activeGroupSequence, List<(int active, int inactive)> disabledGroups)
        {
            var oldColorSequence = ((LedLayoutMapCreator)layoutMapCreator).ColorSequence.ToList();
            var newColorSequence = activeGroupSequence
                .Select(x => electrodeSelection.ColorSelected[x.active]).ToList();

            ((LedLayoutMapCreator)layoutMapCreator).ColorSequence = newColorSequence;
            // Zip compares the old and new colour sequences position by position. All wells are
            // redrawn only when some compared position differs.
            if (!oldColorSequence.Zip(newColorSequence, (o, n) => o.Equals(n)).All(x => x))
            {
                foreach (var well in plate.Wells.Values)
                {
                    DrawLayoutForWell(new WellIdentifier(experiment, well.ID));
                }
            }

            // rearm undo-redo button if number of disabledGroups increased
            if (disabledGroups.Count > ((LedSelection)electrodeSelection).DisabledGroups.Count
                                     || disabledGroups.Any(x => !((LedSelection)electrodeSelection).DisabledGroups.Contains(x)))
            {
                history.Clear();
                UpdateUndoRedoButtons();
            }

            ((LedSelection)electrodeSelection).DisabledGroups = disabledGroups;

            // If the currently selected group was just disabled, selection falls back to the first
            // active group in the sequence, or to -1 when the sequence is empty.
            if (disabledGroups.Any(x => x.active == SelectedGroup || x.inactive == SelectedGroup))
            {
                if (activeGroupSequence.Count > 0)
                    SetSelectedGroup(activeGroupSequence[0].active);
                else
                    SetSelectedGroup(-1);
            }

            // Enable/Disable active/inactve
            groupEnableState.Clear();
            // Dictionary.Add throws on a duplicate key, so each group ID may appear only once
            // across both lists.
            foreach(var (active, inactive) in activeGroupSequence)
            {
                EnableToolStripButton(active, true);
                EnableToolStripButton(inactive, true);
                groupEnableState.Add(active, true);
                groupEnableState.Add(inactive, true);
            }
            foreach (var (active, inactive) in disabledGroups)
            {
                EnableToolStripButton(active, false);
                EnableToolStripButton(inactive, false);
                groupEnableState.Add(active, false);
                groupEnableState.Add(inactive, false);
            }
        }
        public override void SetSelectedGroup(int groupID)
        {
            // The plate view is told first, so its current group matches before the base class
            // handles the selection.
            multiwellSelection.CurrentGroupID = groupID;
            base.SetSelectedGroup(groupID);
        }

        /// <summary>
        /// Reverses the input, then sorts by absolute value descending. Because the sort is stable,
        /// IDs with equal magnitude keep the reversed order. For example, [1, -1, 2] becomes [2,
        /// -1, 1].
        /// </summary>
        protected override List<int> GetToolbarGroupButtonSequence(List<int> groupIDs)
        {
            var groupIDsReversed = groupIDs.ToList();
            groupIDsReversed.Reverse();
            return groupIDsReversed.OrderByDescending(Math.Abs).ToList();
        }

        public override void SetSelectedElectrodes(WellIdentifier well, Dictionary<int, List<InfoElectrode>> elecs)
        {
            SelectedElectrodes[well] = elecs;
            // Only positive group keys that hold at least one LED count toward the well's combined
            // group ID. For example, non-empty keys 1 and 3 give 13, and none gives -1.
            var subGroups = elecs.Keys.Where(x => x > 0 && elecs[x].Count > 0).OrderBy(x => x).ToList();
            int groupID = GetGroupFromSubgroups(subGroups);
            multiwellSelection.SetGroupIDForWell(well.ID, groupID);
            SignalSelection();
            DrawLayoutForWell(well);
        }

        private void OnPlateReset(object sender, EventArgs e)
        {
            EvtReset?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                // The pointer button and the plate view are created in code rather than by the
                // designer, so they are disposed here explicitly along with components.
                pointerButton?.Dispose();
                multiwellSelection?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code created by Visual Designer
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        #endregion
    }
}
