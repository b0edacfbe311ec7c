namespace Branelor.Multiwell.GUI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Branelor.DataStream;
    using Branelor.Multiwell.Settings;
    using Branelor.Multiwell.Utilities;
    using Branelor.Tools;
    using GalmeNex;

    /// <summary>
    /// This file contains the view model for the well dose assignment. It takes a dilution series and a compound
    /// and provides methods for updating the compound's well assignments.
    /// </summary>
    internal class WellDoseAssignmentViewModel : ViewModelBase
    {
        /// <summary>
        /// Groups map each dose label to a numeric group ID in both directions; IDs are only ever
        /// appended as max+1, so a removed label's ID is not reused while other groups remain.
        /// </summary>
        private DilutionSeries series;
        private BiDirectionalDictionary<string, int> groups;
        public Compound ConfiguredCompound { get; private set; }

        public DilutionSeries Series
        {
            get
            {
                return this.series;
            }

            set
            {
                // Order matters: groups must be synced to the new series before wells are rebuilt,
                // and both before listeners hear about the change.
                this.series = value;
                this.UpdateGroups();
                this.UpdateCompoundForDilutionSeries();
                this.OnPropertyChanged("Series");
            }
        }

        public InfoPlate Plate { get; }

        public event EventHandler<GroupEventArgs> EvtAddGroup;

        public event EventHandler<GroupEventArgs> EvtRemoveGroup;

        public bool IsValidConfiguration
        {
            get { return this.CheckValidConfiguration(); }
        }

        public bool IsValidForAutoFill
        {
            get { return this.CheckValidForAutoFill(); }
        }

        public WellDoseAssignmentViewModel(InfoPlate plate)
        {
            this.Plate = plate;
            this.groups = new BiDirectionalDictionary<string, int>();
        }

        /// <summary>
        /// Works on a copy of the compound, so edits stay local until the caller takes
        /// ConfiguredCompound back.
        /// </summary>
        public void Initialize(Compound compound, DilutionSeries series)
        {
            this.groups.Clear();
            // Setting Series here rebuilds groups and strips every well whose dose label is not in
            // the new series.
            this.ConfiguredCompound = new Compound(compound.InternalCompoundID);
            this.ConfiguredCompound.Copy(compound);
            this.Series = series;
            this.OnPropertyChanged("IsValidConfiguration");
            this.OnPropertyChanged("IsValidForAutoFill");
        }

        public Dictionary<int, BitmapWellPanel.enState> GetWellStates()
        {
            var wellIDs = this.Plate.Wells.Keys;
            List<int> associatedWells = this.ConfiguredCompound.WellIDs;
            var stateDictionary = new Dictionary<int, BitmapWellPanel.enState>();
            foreach (var wellID in wellIDs)
            {
                if (associatedWells.Contains(wellID))
                {
                    stateDictionary.Add(wellID, BitmapWellPanel.enState.Active);
                }
                else
                {
                    stateDictionary.Add(wellID, BitmapWellPanel.enState.Disabled);
                }
            }

            return stateDictionary;
        }

        /// <summary>
        /// Checks whether or not the configuration is valid for the autofill functionality. The
        /// AutoFill can work if the number of selected wells is a multiple of the number of doses in the
        /// dilution series. The selected well area also has to be a rectangle.
        /// </summary>
        /// <returns></returns>
        private bool CheckValidForAutoFill()
        {
            // criterion 1: number of wells must be a multiple of the number of doses
            if (this.Series == null)
            {
                return false;
            }
            // Control and wash-out phases are not doses, so they are not counted; a series of
            // control, 4 doses and wash-out gives nDoses 4.
            var nDoses = this.Series.Count;
            if (this.Series.HasControlPhase)
            {
                nDoses -= 1;
            }

            if (this.Series.HasWashOutPhase)
            {
                nDoses -= 1;
            }

            var nWellsSelected = this.ConfiguredCompound.WellIDs.Count;
            if (nDoses == 0)
            {
                return false;
            }

            // Integer division test for divisibility: 12 wells with 4 doses gives 3*4 == 12, while
            // 10 wells gives 2*4 != 10.
            if (((nWellsSelected / nDoses) * nDoses) != nWellsSelected)
            {
                return false;
            }

            // criteion 2: selected wells must form a full rectangle on the plate and the
            // column count must be a multiple of the number of doses
            return this.IsRectangularWellArea() && this.DoseCountIsMultipleOfColumnCount(nDoses);
        }

        /// <summary>
        /// A selection is taken as rectangular when its bounding box holds exactly as many cells as
        /// there are selected wells; 6 wells spanning 3 columns by 2 rows pass, an L-shape of 5 in
        /// the same box does not.
        /// </summary>
        private bool IsRectangularWellArea()
        {
            // check indirectly for a rectangular selection area by comparing
            // number of wells to area of min max rectangle
            var wells = this.ConfiguredCompound.WellIDs;
            var selectedWells = this.Plate.Wells.Values
                .Where(x => wells.Contains(x.ID))
                .ToList();
            if (!selectedWells.Any())
            {
                return false;
            }

            var minX = selectedWells.Min(x => x.GridLocation.X);
            var minY = selectedWells.Min(x => x.GridLocation.Y);
            var maxX = selectedWells.Max(x => x.GridLocation.X);
            var maxY = selectedWells.Max(x => x.GridLocation.Y);

            var areaMinMaxRect = (maxX - minX + 1) * (maxY - minY + 1);
            // Compares against the selected ID count, not the matched wells, so IDs not on the
            // plate make the check fail.
            return areaMinMaxRect == wells.Count;
        }

        private bool DoseCountIsMultipleOfColumnCount(int nDoses)
        {
            if (nDoses == 0)
            {
                return false;
            }

            // alternative for major.minor table for special case: assignment of multiple dose series
            // with col count of plate being a multiple of the major number
            // i.e: 20 doses and a 24 column plate
            var wells = this.ConfiguredCompound.WellIDs;
            var selectedWells = this.Plate.Wells.Values
                .Where(x => wells.Contains(x.ID))
                .ToList();

            if (!selectedWells.Any())
            {
                return false;
            }

            var minX = selectedWells.Min(x => x.GridLocation.X);
            var maxX = selectedWells.Max(x => x.GridLocation.X);
            var columnCount = maxX - minX + 1;

            // Despite the name, this requires the column span to be a multiple of nDoses: 8
            // columns with 4 doses pass, 6 columns do not.
            return (columnCount / nDoses) * nDoses == columnCount;
        }

        private bool CheckValidConfiguration()
        {
            if (this.ConfiguredCompound == null)
            {
                return false;
            }

            // The compound must already carry the current series; any mismatch makes the whole
            // configuration invalid.
            if (!this.ConfiguredCompound.DilutionSeries.Equals(this.Series))
            {
                return false;
            }

            foreach (var wellID in this.ConfiguredCompound.WellIDs)
            {
                var cmpDS = this.ConfiguredCompound.WellSeries(wellID);
                var count = cmpDS.Count;
                if (cmpDS.HasControlPhase)
                {
                    count -= 1;
                }

                if (cmpDS.HasWashOutPhase)
                {
                    count -= 1;
                }

                // Each selected well must hold exactly one dose besides control and wash-out; an
                // unassigned or multi-dose well fails the check.
                if (count != 1)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Keys are group IDs; groups unknown to the current series and wells outside the selection
        /// are ignored.
        /// </summary>
        public void UpdateGroupSelection(Dictionary<int, List<int>> groupSelection)
        {
            foreach (var groupID in groupSelection.Keys)
            {
                // configure selected doses only
                if (this.groups.ContainsValue(groupID))
                {
                    foreach (var w in groupSelection[groupID])
                    {
                        // check if well has been selected before adding it to configured compound
                        if (this.ConfiguredCompound.WellIDs.Contains(w))
                        {
                            // Every assigned well gets the pattern control, one dose, then
                            // wash-out only when the series has one.
                            var wellDS = new DilutionSeries(this.Series.SeriesType);
                            wellDS.AddControl();
                            wellDS.Add(this.groups[groupID]);
                            if (this.Series.HasWashOutPhase)
                            {
                                wellDS.AddWashOut();
                            }

                            this.ConfiguredCompound.SetDilutionSeriesForWell(w, wellDS);
                        }
                    }
                }
            }

            this.OnPropertyChanged("IsValidConfiguration");
            this.OnPropertyChanged("IsValidForAutoFill");
        }

        public Dictionary<int, string> GetWellLabels()
        {
            // fill label dictionary with empty strings for all wells 
            var labels = this.Plate.Wells.Keys.ToDictionary(well => well, well => "");
            var wellIDs = this.ConfiguredCompound?.WellIDs ?? new List<int>();
            foreach (var wellID in wellIDs)
            {
                var cmpDS = this.ConfiguredCompound.WellSeries(wellID);
                var count = cmpDS.Count;
                if (cmpDS.HasControlPhase)
                {
                    count -= 1;
                }

                if (cmpDS.HasWashOutPhase)
                {
                    count -= 1;
                }

                if (count == 1)
                {
                    // Index 1 skips the leading control entry, which DoseAtIndex(0) would return.
                    labels[wellID] = cmpDS.DoseAtIndex(1).Label;
                }
            }

            return labels;
        }

        private void UpdateGroups()
        {
            // Duplicate labels share one group, since a group is keyed by label.
            foreach (var infoDose in this.Series)
            {
                if (!this.groups.ContainsKey(infoDose.Label))
                {
                    // add new groups
                    var newGroupID = this.groups.Count > 0 ? this.groups.Values.Max() + 1 : 1;
                    this.groups.Add(infoDose.Label, newGroupID);
                    this.EvtAddGroup?.Invoke(this, new GroupEventArgs(newGroupID));
                }
            }

            // ToList snapshots the keys so groups can be removed while iterating.
            foreach (var doseLabel in this.groups.Keys.ToList())
            {
                // remove obsolete groups
                if (!this.Series.Contains(doseLabel))
                {
                    // Listeners are told before removal, while the label still resolves to its ID.
                    this.EvtRemoveGroup?.Invoke(this, new GroupEventArgs(this.groups[doseLabel]));
                    this.groups.Remove(doseLabel);
                }
            }
        }

        public int GetGroupID(string label)
        {
            return this.groups[label];
        }

        /// <summary>
        /// Does nothing to the wells unless the selection count divides evenly by the dose count,
        /// but still raises the validity notifications.
        /// </summary>
        public void AutoFill()
        {
            var nDoses = this.Series.Count;
            if (this.Series.HasControlPhase)
            {
                nDoses -= 1;
            }

            if (this.Series.HasWashOutPhase)
            {
                nDoses -= 1;
            }

            var nWellsSelected = this.ConfiguredCompound.WellIDs.Count;
            var nRepetitions = nDoses > 0 ? nWellsSelected / nDoses : 0;
            if (nDoses > 0 && (nRepetitions * nDoses) == nWellsSelected)
            {
                // fill up the selected wells, one repetition after another with the complete dose series
                var wellIDs = this.ConfiguredCompound.WellIDs;
                var wells = this.Plate.Wells.Values
                    .Where(x => wellIDs.Contains(x.ID))
                    .ToList();

                // sort row wise
                wells.Sort(new InfoWellColumnFirstComparer());

                // We have to use indices instead of Label here.
                // Example:
                // 1. dose label = '4 uM'
                // 2. dose label = '4 uM'
                // We need the 2nd dose, so we can't use the label in this case.

                for (var idx = 0; idx < wells.Count; idx++)
                {
                    // Consecutive wells in column order share a dose: with 3 repetitions, wells
                    // 0-2 get dose 1, wells 3-5 dose 2, and so on; the offset skips the control entry, if any.
                    var doseIndex = (idx / nRepetitions) + (this.Series.HasControlPhase ? 1 : 0);
                    // The initializer replaces the type given to the constructor with that of the
                    // current series.
                    var wellDS = new DilutionSeries("Control", DilutionSeries.enSeriesType.Numeric)
                    {
                        SeriesType = this.Series.SeriesType
                    };
                    wellDS.Add(this.Series.DoseAtIndex(doseIndex).Label);
                    if (this.Series.HasWashOutPhase)
                    {
                        wellDS.AddWashOut();
                    }

                    this.ConfiguredCompound.SetDilutionSeriesForWell(wells[idx].ID, wellDS);
                }
            }

            this.OnPropertyChanged("IsValidConfiguration");
            this.OnPropertyChanged("IsValidForAutoFill");
        }

        private void UpdateCompoundForDilutionSeries()
        {
            foreach (var wellID in this.ConfiguredCompound.WellIDs)
            {
                var updatedWellDS = new DilutionSeries(this.ConfiguredCompound.WellSeries(wellID).SeriesType);
                var wellDS = this.ConfiguredCompound.WellSeries(wellID);
                // Wells keep their dose only if its label still exists in the new series; all
                // others are reset to an empty series of their old type.
                if (wellDS.Count > 1 && this.Series.Contains(wellDS.DoseAtIndex(1).Label))
                {
                    updatedWellDS.AddControl();
                    updatedWellDS.Add(wellDS.DoseAtIndex(1).Label);
                    if (this.Series.HasWashOutPhase)
                    {
                        updatedWellDS.AddWashOut();
                    }
                }

                this.ConfiguredCompound.SetDilutionSeriesForWell(wellID, updatedWellDS);
            }

            this.OnPropertyChanged("IsValidConfiguration");
            this.OnPropertyChanged("IsValidForAutoFill");
        }

        private class InfoWellColumnFirstComparer : IComparer<InfoWell>
        {
            public int Compare(InfoWell x, InfoWell y)
            {
                // A null well compares equal to everything.
                if (x == null || y == null)
                {
                    return 0;
                }

                Location l1 = x.GridLocation;
                Location l2 = y.GridLocation;

                if (l1.X == l2.X && l1.Y == l2.Y)
                {
                    return 0;
                }

                if (l1.X < l2.X || (l1.X == l2.X && l1.Y < l2.Y))
                {
                    return -1;
                }
                return 1;
            }
        }

        public class GroupEventArgs : EventArgs
        {
            public int ID { get; }

            public GroupEventArgs(int id)
            {
                this.ID = id;
            }
        }
    }
}
