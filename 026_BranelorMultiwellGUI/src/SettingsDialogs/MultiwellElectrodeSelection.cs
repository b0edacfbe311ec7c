/*
 * Lets the user pick electrodes for each well of a single plate shown in a
 * BitmapMultiwellSelection panel, whose clicks feed the shared electrodeSelection control. One of
 * the Initialize overloads must run before use. It stores the plate and compound list, resets undo
 * history and disabled wells, gives every plate well its top-left electrode in band 0, and wires
 * the panel events. Every WellIdentifier built here carries one experiment guid, taken from the
 * first representative-channel key when there is one, so lookups rely on the numeric well ID
 * alone. Activity maps, well colours and active states go to the panel by well number.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class MultiwellElectrodeSelection : BaseMultiwellElectrodeSelection
    {
        /// <summary>
        /// Stays Guid.Empty unless representative channels are supplied, in which case
        /// InitializeControls takes the first key's guid.
        /// </summary>
        private Guid experiment = Guid.Empty;
        private GalmeNex.InfoPlate plate;
        private List<Compound> compounds;
        private BitmapMultiwellSelection multiwellSelection;

        /// <summary>
        /// The panel exists from construction on, so this property works before Initialize.
        /// </summary>
        public bool AllowWellActiveStateChange
        {
            get { return multiwellSelection.AllowActiveStateChange; }
            set { multiwellSelection.AllowActiveStateChange = value; }
        }

        public MultiwellElectrodeSelection()
        {
            multiwellSelection = new BitmapMultiwellSelection();
            multiwellSelection.Dock = DockStyle.Fill;
            groupBoxWell.Controls.Add(multiwellSelection);
        }

        public void Initialize(GalmeNex.InfoPlate plateInfo, List<Compound> compoundList, enElectrodeType electrodeType, Dictionary<WellIdentifier, List<int>> reprChannels)
        {
            history = new UndoRedo();
            plate = plateInfo;
            compounds = compoundList;
            

            DisabledWells = new List<int>();
            ElectrodeType = electrodeType;
            representativeChannels = reprChannels;

            InitializeControls();
        }

        /// <summary>
        /// Leaves representativeChannels as it was, so the experiment guid comes from an earlier
        /// call with channels or stays Guid.Empty.
        /// </summary>
        public void Initialize(GalmeNex.InfoPlate plateInfo, List<Compound> compoundList, enElectrodeType electrodeType)
        {
            history = new UndoRedo();
            plate = plateInfo;
            compounds = compoundList;


            DisabledWells = new List<int>();
            ElectrodeType = electrodeType;

            InitializeControls();
        }

        private void InitializeControls()
        {
            if (representativeChannels != null && representativeChannels.Count > 0)
            {
                experiment = representativeChannels.Keys.First().ExperimentGuid;
            }
            selectedWell = new WellIdentifier(experiment, -1);
            if (plate.WellCount > 0)
            {
                // Selects the well stored under the plate's first dictionary key, using that
                // well's own ID.
                selectedWell = new WellIdentifier(experiment, plate.Wells[plate.Wells.Keys.First()].ID);
                GalmeNex.InfoWell firstWellInfo = GetWellInfo(selectedWell);
                List<GalmeNex.InfoElectrode> first = ElectrodeType == enElectrodeType.Stimulation ? firstWellInfo.StimulationElectrodes : firstWellInfo.RecordingElectrodes;

                electrodeSelection.Initialize(plate, selectedWell, first);
                groupBoxElectrode.Text = "Well " + firstWellInfo.Label;
            }
            else
            {
                electrodeSelection.Initialize(plate, new WellIdentifier(experiment, -1), null);
            }


            SelectedElectrodes = new Dictionary<WellIdentifier, Dictionary<int, List<GalmeNex.InfoElectrode>>>();

            // SelectedElectrodes was just recreated, so every plate well starts again from band 0
            // holding only its top-left electrode.
            foreach (GalmeNex.InfoWell wellInfo in plate.Wells.Values)
            {
                Dictionary<int, List<GalmeNex.InfoElectrode>> sel = new Dictionary<int, List<GalmeNex.InfoElectrode>>();
                sel.Add(0, new List<GalmeNex.InfoElectrode>());
                List<GalmeNex.InfoElectrode> wellElecs = ElectrodeType == enElectrodeType.Stimulation ? wellInfo.StimulationElectrodes : wellInfo.RecordingElectrodes;
                sel[0].Add(ElectrodeSelection.GetTopLeftElectrode(wellElecs));
                SelectedElectrodes.Add(new WellIdentifier(experiment, wellInfo.ID), sel);
            }
   
            InitializeMultiwellPanel();
        }

        private void InitializeMultiwellPanel()
        {
            // The map-size handler is attached before the panel's Initialize, so it is already in
            // place if Initialize reports a size. The focus and active-state handlers are attached
            // afterwards.
            multiwellSelection.EvtActivityMapSize += OnMultiWellPanelEvtActivityMapSize;

            multiwellSelection.Initialize(plate, BitmapMultiwellSelection.enSelectionMode.Single, BitmapMultiwellSelection.enBackgroundDrawMode.White);
            multiwellSelection.EvtWellFocused += OnMultiWellPanelEvtWellFocused;
            multiwellSelection.EvtWellActiveStateChanged += OnMultiWellPanelEvtWellActiveStateChanged;
        }


        private void OnMultiWellPanelEvtWellFocused(object sender, WellPanel.WellClickedEventArgs e)
        {
            // The panel reports a bare well number. It is wrapped with this instance's experiment
            // guid so it matches the SelectedElectrodes keys.
            selectedWell = new WellIdentifier(experiment, e.WellID);
            GalmeNex.InfoWell wellInfo = GetWellInfo(selectedWell);
            List<GalmeNex.InfoElectrode> sel = ElectrodeType == enElectrodeType.Stimulation ? wellInfo.StimulationElectrodes : wellInfo.RecordingElectrodes;
            electrodeSelection.SelectWell(selectedWell, sel);
            // userInput stays false while the stored selection is pushed into the control, and is
            // set back to true afterwards.
            userInput = false;

            // Copies the stored band lists into new lists, so later edits in the control do not
            // change SelectedElectrodes directly.
            Dictionary<int, List<GalmeNex.InfoElectrode>> newSelectedElectrodes = new Dictionary<int, List<GalmeNex.InfoElectrode>>();
            if (SelectedElectrodes.ContainsKey(selectedWell))
            {
                foreach (int band in SelectedElectrodes[selectedWell].Keys)
                {
                    newSelectedElectrodes.Add(band, new List<GalmeNex.InfoElectrode>());
                    foreach (GalmeNex.InfoElectrode elec in SelectedElectrodes[selectedWell][band])
                    {
                        newSelectedElectrodes[band].Add(elec);
                    }
                }
                electrodeSelection.SelectedElectrodes = newSelectedElectrodes;
            }
            else
            {
                // A well missing from SelectedElectrodes shows its top-left electrode in band 0,
                // without being stored.
                newSelectedElectrodes.Add(0, new List<GalmeNex.InfoElectrode>());
                newSelectedElectrodes[0].Add(ElectrodeSelection.GetTopLeftElectrode(sel));
                electrodeSelection.SelectedElectrodes = newSelectedElectrodes;
            }
            userInput = true;
            groupBoxElectrode.Text = "Well " + wellInfo.Label;
        }

        /// <summary>
        /// After the base class records the selection, the control is touched only when this well
        /// is the one on show and its current selection differs from elecs.
        /// </summary>
        public override void SetSelectedElectrodes(WellIdentifier well, Dictionary<int, List<GalmeNex.InfoElectrode>> elecs)
        {
            base.SetSelectedElectrodes(well, elecs);
            if (well == selectedWell)
            {
                // change stays true when every band in the control exists in elecs with the same
                // count and each control electrode's ChannelID appears in that band of elecs.
                // Order is ignored, so control {0:[ch 5, ch 9]} against elecs {0:[ch 9, ch 5]}
                // leaves the control as it is.
                bool change = true;
                foreach (int key in electrodeSelection.SelectedElectrodes.Keys)
                {
                    if (!elecs.ContainsKey(key) || electrodeSelection.SelectedElectrodes[key].Count != elecs[key].Count)
                    {
                        change = false;
                        break;
                    }
                    bool foundEqual = true;
                    foreach (GalmeNex.InfoElectrode elec in electrodeSelection.SelectedElectrodes[key])
                    {
                        if (elecs[key].All(x => x.ChannelID != elec.ChannelID))
                        {
                            foundEqual = false;
                            break;
                        }
                    }
                    if (!foundEqual)
                    {
                        change = false;
                        break;
                    }
                }
                if (!change)
                {
                    // The caller's dictionary is handed to the control as it is, not copied.
                    electrodeSelection.SelectedElectrodes = elecs;
                }
            }
        }

        private void OnMultiWellPanelEvtWellActiveStateChanged(object sender, WellPanel.WellActiveStateChangedEventArgs e)
        {
            if (e.IsActive)
            {
                // DisabledWells holds well numbers. Reactivating a well removes one occurrence of
                // its number if present.
                if (DisabledWells.Contains(e.WellID))
                    DisabledWells.Remove(e.WellID);
            }
            else
                DisabledWells.Add(e.WellID);
        }

        private void OnMultiWellPanelEvtActivityMapSize(object sender, BitmapMultiwellSelection.ActivityMapSizeEventArgs e)
        {
            // Stores the new side length, then redraws every well that has a stored selection so
            // its layout matches the new size.
            layoutMapSize = e.ActivityMapSideLength;
            foreach (WellIdentifier key in SelectedElectrodes.Keys)
            {
                DrawLayoutForWell(key);
            }
        }

        public void SetDeactivatedWells(List<int> deactivated)
        {
            // Every plate well gets a state: Disabled if its number is in the list, Active
            // otherwise. Numbers not on the plate are ignored.
            Dictionary<int, BitmapWellPanel.enState> states = new Dictionary<int, BitmapWellPanel.enState>();
            foreach (int key in plate.Wells.Keys)
            {
                if (deactivated.Contains(key))
                    states.Add(key, BitmapWellPanel.enState.Disabled);
                else
                    states.Add(key, BitmapWellPanel.enState.Active);
            }
            multiwellSelection.SetWellStates(states, true);
        }


        #region IMPLEMENTED ========================================================

        protected override GalmeNex.InfoWell GetWellInfo(WellIdentifier well)
        {
            // Uses only the numeric ID and ignores the experiment guid. An ID that is not on the
            // plate throws KeyNotFoundException.
            return plate.Wells[well.ID];
        }

        protected override void SetActivityMap(WellIdentifier well, Bitmap bm)
        {
            multiwellSelection.SetActivityMap(well.ID, bm);
        }

        protected override List<WellIdentifier> GetWellsWithSameCompound(WellIdentifier well)
        {
            // Returns the wells of the first compound that lists this well, each tagged with this
            // instance's experiment guid, or null when no compound lists it.
            foreach (Compound cmpd in compounds)
            {
                if (cmpd.WellIDs.Contains(well.ID))
                {
                    return cmpd.WellIDs.Select(x => new WellIdentifier(experiment, x)).ToList();
                }
            }
            return null;
        }

        public override void SetWellColors(List<WellIdentifier> wellIDs, Color color)
        {
            // An empty input leaves an empty list, so the panel is still called with no wells.
            List<int> wellIdsX = new List<int>();
            if (wellIDs.Count > 0)
                wellIdsX = wellIDs.Select(x => x.ID).ToList();

            multiwellSelection.SetWellBackColors(wellIdsX, color);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The panel was created in the constructor and is disposed here along with this
                // control.
                multiwellSelection?.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
