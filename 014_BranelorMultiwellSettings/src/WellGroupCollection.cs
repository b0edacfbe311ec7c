/*
 * Splits one compound's wells into groups, where all wells in a group share the same dilution
 * series. It caches two values derived from the groups: the flat list of well IDs, and a
 * cumulative series built from every group's doses. Mutating methods run under accessLock and
 * refresh these caches through the private Update methods, which take no lock themselves. Compound
 * delegates its well and series operations here and reads the caches through GetWellIDs and
 * GetCumulativeSeries.
 */
using Branelor.Multiwell.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.Multiwell.Settings
{
    /// <summary>
    /// Collection of well groups. May also contain empty well groups.
    /// </summary>
    class WellGroupCollection : List<WellGroup>
    {
        private const int writeVersion = 1;
        public const string Name = "WellGroupCollection";

        /// <summary>
        /// Guards group edits and the cache getters. Monitor locks are reentrant, so a locked
        /// method can call RemoveAll on the same thread.
        /// </summary>
        private object accessLock = new object();

        /// <summary>
        /// A cache rebuilt by UpdateWellIDs. Rebuilding assigns a new list, but Clear empties this
        /// list in place.
        /// </summary>
        private List<int> wellIDs = new List<int>();
        /// <summary>
        /// The cumulative series cache; UpdateDilutionSeries replaces it with a new object on each
        /// rebuild.
        /// </summary>
        private DilutionSeries series = new DilutionSeries(DilutionSeries.enSeriesType.Numeric);

        /// <summary>
        /// Returns all IDs
        /// </summary>
        public List<int> GetWellIDs()
        {
            // Returns the cached list itself, not a copy. A list obtained earlier keeps its old
            // content after a rebuild, but is emptied by Clear.
            lock (accessLock)
                return wellIDs;
        }

        /// <summary>
        /// Returns the cumulative series
        /// </summary>
        public DilutionSeries GetCumulativeSeries()
        {
            lock(accessLock)
                return series;
        }

        /// <summary>
        /// Empties both caches in place, so lists and series handed out earlier become empty as
        /// well.
        /// </summary>
        public new void Clear()
        {
            lock (accessLock)
            {
                base.Clear();
                series.Clear();
                wellIDs.Clear();
            }
        }

        /// <summary>
        /// Rebuilds both caches after the removal. Compound.RemoveWell edits group IDs directly and
        /// then calls this to drop groups left empty.
        /// </summary>
        public new void RemoveAll(Predicate<WellGroup> match)
        {
            lock (accessLock)
            {
                base.RemoveAll(match);
                UpdateWellIDs();
                UpdateDilutionSeries();
            }
        }

        /// <summary>
        /// Adds a well or moves it to the corresponding group
        /// </summary>
        public void AddWell(int id, DilutionSeries wellSeries)
        {
            // The first group whose series Equals wellSeries takes the well, and the well is
            // removed from every other group. For example, well 7 in group [1, 2] moves to an
            // existing group [2, 5] when added with [2, 5], and [1, 2] may be left empty. In this
            // branch only the ID cache is refreshed, not the cumulative series.
            lock (accessLock)
            {
                foreach (var group in this)
                {
                    if (group.DilutionSeries.Equals(wellSeries))
                    {
                        // Returns before copying time ranges and recording IDs, and before any
                        // cache update, when the well is already in the matching group.
                        if (group.IDs.Contains(id)) return;
                        group.IDs.Add(id);
                        foreach (var dose in wellSeries)
                        {
                            // Doses are matched by label, so the group's doses take the timing and
                            // recording ID from the incoming series.
                            group.DilutionSeries[dose.Label].SetTimeRange(dose);
                            group.DilutionSeries[dose.Label].RecordingID = dose.RecordingID;
                        }
                        foreach (var other in this)
                            if (other != group)
                                other.IDs.Remove(id);
                        UpdateWellIDs();
                        return;
                    }
                    else
                    {
                        // remove ID if it was any other group before
                        if (group.IDs.Contains(id))
                            group.IDs.Remove(id);
                    }
                }

                // no matching groups, add new one
                var newGroup = new WellGroup();
                // No group matched, so a new group is created from a DilutionSeries built from
                // wellSeries. Groups emptied by the loop above are kept.
                newGroup.IDs = new List<int> { id };
                newGroup.DilutionSeries = new DilutionSeries(wellSeries);
                Add(newGroup);

                UpdateWellIDs();
                UpdateDilutionSeries();
            }
        }

        private void UpdateWellIDs()
        {
            if (Count == 0)
            {
                // Kept as an empty list, so GetWellIDs never returns null.
                wellIDs = new List<int>();
                return;
            }

            // Lists IDs group by group in group order. A new list is built on each call.
            wellIDs = this.SelectMany(x => x.IDs).ToList();
        }

        /// <summary>
        /// The cumulative series is the first group's doses, then labels from later groups not yet
        /// present, in group order. It is labelled if any group is labelled. Groups [1, 2] and [2, 5]
        /// give 1, 2, 5, with dose 2 taken from the first group.
        /// </summary>
        private void UpdateDilutionSeries()
        {
            // A new object is created here, so a series returned earlier by GetCumulativeSeries
            // keeps its old doses.
            series = new DilutionSeries(DilutionSeries.enSeriesType.Numeric);
            if (Count > 0)
            {
                // Starts from the first group's doses; later groups add only labels that are not
                // yet present.
                series.Copy(this[0].DilutionSeries);
                for (int i = 1; i < Count; i++)
                {
                    foreach (var dose in this[i].DilutionSeries)
                    {
                        if (!series.Contains(dose.Label))
                        {
                            series.Add(dose.Label);
                            series[dose.Label].SetTimeRange(dose);
                            series[dose.Label].RecordingID = dose.RecordingID;
                        }
                    }
                }

                // Any single Labelled group makes the whole cumulative series Labelled.
                if (this.Any(x => x.DilutionSeries.SeriesType == DilutionSeries.enSeriesType.Labelled))
                    series.SeriesType = DilutionSeries.enSeriesType.Labelled;
            }
        }

        /// <summary>
        /// Sets the dilution series for well to the specific value. Creates a new group if necessary.
        /// </summary>
        public void SetDilutionSeriesForWell(int id, DilutionSeries series)
        {
            // Unlike AddWell, this visits every group, adds the well to each one whose series
            // Equals the given one, and removes it from all the others. It then drops empty
            // groups, creates a group if none matched, and rebuilds both caches.
            lock (accessLock)
            {
                bool found = false;
                foreach (var wg in this)
                {
                    if (wg.DilutionSeries.Equals(series))
                    {
                        found = true;
                        if (!wg.IDs.Contains(id))
                            wg.IDs.Add(id);
                        foreach (var dose in series)
                        {
                            wg.DilutionSeries[dose.Label].SetTimeRange(dose);
                            wg.DilutionSeries[dose.Label].RecordingID = dose.RecordingID;
                        }
                    }
                    else
                    {
                        if (wg.IDs.Contains(id))
                            wg.IDs.Remove(id);
                    }
                }

                // The hiding RemoveAll takes the lock again and rebuilds the caches. They are
                // rebuilt again below because a new group may still be added.
                RemoveAll(g => g.IDs.Count == 0);

                if (!found)
                {
                    var newGroup = new WellGroup();
                    newGroup.IDs = new List<int>() { id };
                    newGroup.DilutionSeries = new DilutionSeries(series);
                    Add(newGroup);
                }

                UpdateWellIDs();
                UpdateDilutionSeries();
            }
        }

        /// <summary>
        /// Returns the series of specific well or null
        /// </summary>
        public DilutionSeries GetWellSeries(int wellID)
        {
            // Returns the first group that contains the well, or null if none does.
            lock (accessLock)
                return Find(g => g.IDs.Contains(wellID))?.DilutionSeries;
        }

        public List<int> GetWellsWithSeries(DilutionSeries series)
        {
            lock (accessLock)
            {
                foreach (var group in this)
                {
                    // Returns the group's own ID list, so changes to the result change the group.
                    if (group.DilutionSeries.Equals(series))
                        return group.IDs;
                }
                return new List<int>();
            }
        }

        #region read/write

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            // Read does not use Count; it loads every WellGroup element it finds.
            writer.WriteAttributeString("Count", Count.ToString());

            foreach (var group in this)
                group.Write(writer);

            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // Clears before the name check, so even a mismatched element leaves the collection
            // empty.
            Clear();
            if (Name != reader.Name)
                throw new System.FieldAccessException("Cannot read WellGroupCollection from settings file.");
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == Name)
                        break;
                }
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // Each WellGroup element is read into a new group. Groups with no wells are
                    // kept, and other elements are ignored.
                    if (WellGroup.Name == reader.Name)
                    {
                        WellGroup group = new WellGroup();
                        group.Read(reader);
                        Add(group);
                    }
                }
            }

            // Caches are rebuilt once after loading, because the inherited Add does not update
            // them.
            UpdateWellIDs();
            UpdateDilutionSeries();
        }

        #endregion
    }
}
