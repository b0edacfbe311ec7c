/*
 * Lets the user pick electrodes for each well when the wells come from several experiments in one
 * AnalyzerSettingsCollection, shown in an ExperimentWellOverview rather than on a single plate.
 * Initialize must run first. It stores the settings, builds the overview, gives each well of the
 * first settings entry its top-left electrode in band 0, and then hooks the overview's click and
 * active-state events. Clicking a well copies that well's stored selection into the shared
 * electrodeSelection control, and the control is rebuilt only when the well's plate layout differs
 * from the one on show. The base class reaches experiment data through the overridden lookups,
 * which search the settings by experiment guid and well ID.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    internal class MultiExperimentElectrodeSelection : BaseMultiwellElectrodeSelection
    {
        /// <summary>
        /// Null until Initialize runs. Each value is cast to MultiwellSettings to reach its plate,
        /// so every entry must be of that type.
        /// </summary>
        private AnalyzerSettingsCollection settings;
        private ExperimentWellOverview experimentView;
        
        /// <summary>
        /// Reads false and ignores writes until Initialize has created the overview.
        /// </summary>
        public bool AllowWellActiveStateChange
        {
            get { return experimentView != null && experimentView.AllowActiveStateChange; }
            set
            {
                if (experimentView != null)
                    experimentView.AllowActiveStateChange = value;
            }
        }
        #region IMPLEMENTED ========================================================

        protected override GalmeNex.InfoWell GetWellInfo(WellIdentifier well)
        {
            // Takes the first entry whose key carries the well's experiment guid and whose plate
            // holds the well ID. First throws InvalidOperationException when no entry matches.
            return ((MultiwellSettings)settings.Where(x => x.Key.ExperimentGuid == well.ExperimentGuid).First(x => ((MultiwellSettings)x.Value).Plate.Wells.ContainsKey(well.ID)).Value).Plate.Wells[well.ID];
        }

        protected override void SetActivityMap(WellIdentifier well, Bitmap bm)
        {
            // Matches the whole WellIdentifier against the entry's Wells list to find the
            // experiment key that the overview expects.
            ExperimentIdentifier exp = settings.Where(x => x.Key.ExperimentGuid == well.ExperimentGuid).First(x=> x.Value.Wells.Contains(well)).Key;
            experimentView.SetActivityMap(exp, well, bm);
        }

        private AnalyzerSettings GetSettings(WellIdentifier well)
        {
            return settings.Where(x => x.Key.ExperimentGuid == well.ExperimentGuid).First(x => ((MultiwellSettings)x.Value).Plate.Wells.ContainsKey(well.ID)).Value;
        }

        protected override List<WellIdentifier> GetWellsWithSameCompound(WellIdentifier well)
        {
            ExperimentIdentifier exp = settings.Where(x => x.Key.ExperimentGuid == well.ExperimentGuid).First(x => x.Value.Wells.Contains(well)).Key;
            // Gathers the wells of every entry whose key has an equal base to the well's own
            // experiment key.
            return settings.Where(x => ExperimentIdentifier.HasEqualBase(x.Key, exp)).SelectMany(x => x.Value.Wells).ToList();
        }

        public void Initialize(enElectrodeType electrodeType, AnalyzerSettingsCollection settings, Dictionary<WellIdentifier, List<int>> reprChannels)
        {
            this.settings = settings;

            // A new overview is created on each Initialize call and placed in the well group box.
            experimentView = new ExperimentWellOverview(settings);
            experimentView.Dock = DockStyle.Fill;
            experimentView.LabelVisibility = false;
            representativeChannels = reprChannels;
            groupBoxWell.Controls.Add(experimentView);

            
            history = new UndoRedo();
            DisabledWells = new List<int>();
            ElectrodeType = electrodeType;
            
            InitializeControls();

            // Read last, after PopulateFromSettings has already run inside InitializeControls.
            layoutMapSize = experimentView.GetActivityMapSize();
        }
        private void InitializeControls()
        {
            // This placeholder well with ID -1 stays selected when the collection is empty.
            selectedWell = new WellIdentifier(Guid.Empty, -1);
            GalmeNex.InfoPlate plateInfo = new GalmeNex.InfoPlate();
            if(settings.Count > 0)
            {
                // When entries exist, the first well of the first entry is selected, and that
                // entry's plate sets up the electrode control.
                selectedWell = settings.Values.First().Wells[0];
                GalmeNex.InfoWell firstWellInfo = GetWellInfo(selectedWell);
                plateInfo = ((MultiwellSettings)settings.Values.First()).Plate;
                List<GalmeNex.InfoElectrode> first = ElectrodeType == enElectrodeType.Stimulation ? firstWellInfo.StimulationElectrodes : firstWellInfo.RecordingElectrodes;

                electrodeSelection.Initialize(plateInfo, selectedWell, first);
                groupBoxElectrode.Text = "Well " + firstWellInfo.Label;
            }
            else
            {
                electrodeSelection.Initialize(plateInfo, new WellIdentifier(Guid.Empty, -1), null);
            }


            SelectedElectrodes = new Dictionary<WellIdentifier, Dictionary<int, List<GalmeNex.InfoElectrode>>>();

            foreach (GalmeNex.InfoWell wellInfo in plateInfo.Wells.Values)
            {
                // Keys use the first experiment's guid, and only wells listed in the first entry
                // get a stored default. Wells of other experiments are shown the top-left default
                // only when they are clicked.
                WellIdentifier wellKey = new WellIdentifier(selectedWell.ExperimentGuid, wellInfo.ID);
                if (settings.Values.First().Wells.Contains(wellKey))
                {
                    Dictionary<int, List<GalmeNex.InfoElectrode>> sel = new Dictionary<int, List<GalmeNex.InfoElectrode>>();
                    sel.Add(0, new List<GalmeNex.InfoElectrode>());
                    List<GalmeNex.InfoElectrode> wellElecs = ElectrodeType == enElectrodeType.Stimulation ? wellInfo.StimulationElectrodes : wellInfo.RecordingElectrodes;
                    sel[0].Add(ElectrodeSelection.GetTopLeftElectrode(wellElecs));
                    SelectedElectrodes.Add(wellKey, sel);
                }
            }
   
            InitializeExperimentView();
        }
        private void InitializeExperimentView()
        {
            experimentView.EvtWellClicked += OnExperimentViewEvtWellFocused;
            experimentView.EvtWellActiveStateChanged += OnExperimentViewEvtWellActiveStateChanged;
            experimentView.PopulateFromSettings();
        }

        private void OnExperimentViewEvtWellActiveStateChanged(object sender, ExperimentWellView.WellActiveStateChangedEventArgs e)
        {
            // DisabledWells holds plain well numbers without the experiment guid. Re-enabling a
            // well removes one occurrence of its number if present.
            if (e.IsActive)
            {
                if (DisabledWells.Contains(e.WellID.ID))
                    DisabledWells.Remove(e.WellID.ID);
            }
            else
                DisabledWells.Add(e.WellID.ID);
        }

        private void OnExperimentViewEvtWellFocused(object sender, ExperimentWellView.WellClickedEventArgs e)
        {
            selectedWell = e.WellID;
            GalmeNex.InfoWell wellInfo = GetWellInfo(selectedWell);
            List<GalmeNex.InfoElectrode> sel = ElectrodeType == enElectrodeType.Stimulation ? wellInfo.StimulationElectrodes : wellInfo.RecordingElectrodes;
            GalmeNex.InfoPlate plateInfo = ((MultiwellSettings)GetSettings(selectedWell)).Plate;
            // Wells from different experiments can sit on plates with different layouts. The
            // control is therefore rebuilt only on a layout change; otherwise selecting the well
            // is enough.
            if(electrodeSelection.Plate.PlateLayout != plateInfo.PlateLayout)
            {
                electrodeSelection.Initialize(plateInfo, selectedWell, sel);
            }
            electrodeSelection.SelectWell(selectedWell, sel);
            // userInput stays false while the stored selection is pushed into the control, and is
            // set back to true afterwards.
            userInput = false;

            // A new dictionary and new lists are built, so edits in the control leave the stored
            // lists unchanged. The electrode objects themselves are shared.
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
                // A well with no stored selection shows its top-left electrode in band 0. Nothing
                // is added to SelectedElectrodes for it here.
                newSelectedElectrodes.Add(0, new List<GalmeNex.InfoElectrode>());
                newSelectedElectrodes[0].Add(ElectrodeSelection.GetTopLeftElectrode(sel));
                electrodeSelection.SelectedElectrodes = newSelectedElectrodes;
            }
            userInput = true;
            groupBoxElectrode.Text = "Well " + wellInfo.Label;
        }
        public void Finish()
        {
            // Forwards to the overview, so Initialize must have run first or this throws
            // NullReferenceException.
            experimentView.Finish();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                experimentView?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
