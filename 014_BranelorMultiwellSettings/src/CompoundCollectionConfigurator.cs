/*
 * Maintains the compound-to-well assignments and per-well dilution series held by an
 * ICompoundSettings object, checks them for consistency, and derives display labels and replay
 * segment lookups from them. Most methods branch on settings.CumulativeDilutionSeries. In
 * cumulative mode every well of a compound shares one series. In individual mode each well carries
 * its own series and should hold at most one dose besides its control and wash-out phases. A
 * compound with InternalCompoundID -1 stands for the unassigned wells:
 * AddUnassignedCompoundIfNecessary creates, refreshes or removes it from the plate's leftover
 * wells and then rebuilds its series to fit the assigned compounds. The settings object is mutated
 * in place, and a per-compound dictionary of temporary series serves as a last fallback in
 * GetCompoundSeries.
 */
using WelviNia;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RegionOfInterest = WelviNia.DispatcherBase.RegionOfInterest;

namespace Branelor.Multiwell.Settings
{
    /// <summary>
    /// A configurator for a collection of compounds
    /// </summary>
    public class CompoundCollectionConfigurator
    {
        /// <summary>
        /// Keeps the given settings; every later call reads and mutates this same object.
        /// </summary>
        public CompoundCollectionConfigurator(ICompoundSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Stores the new default, then pushes it onto the wells of each compound flagged
        /// UseDefaultSeries; compounds with their own series are left untouched.
        /// </summary>
        public void SetDefaultSeries(DilutionSeries defaultSeries)
        {
            settings.SetDefaultDilutionSeries(defaultSeries);
            foreach (Compound compound in settings.Compounds)
            {
                if (compound.UseDefaultSeries)
                {
                    foreach (int wellID in compound.WellIDs)
                    {
                        DilutionSeries currentSeries = compound.WellSeries(wellID);
                        // In cumulative mode each well receives the whole default series; the
                        // equality check skips wells that already match.
                        if (settings.CumulativeDilutionSeries)
                        {
                            if (!currentSeries.Equals(defaultSeries))
                            {
                                compound.SetDilutionSeriesForWell(wellID, defaultSeries);
                            }
                        }
                        else
                        {
                            // In individual mode a well keeps its own series but loses any label
                            // the new default lacks, and no labels are added. Iterating a
                            // materialized list lets labels be removed from currentSeries during
                            // the loop. For example, a well holding Control and Dose 3 against a
                            // default without Dose 3 ends up with Control only.
                            foreach (string label in currentSeries.GetLabels().ToList())
                            {
                                if (!defaultSeries.Contains(label))
                                {
                                    currentSeries.Remove(label);
                                }
                            }
                            // The trimmed series is written back through SetDilutionSeriesForWell
                            // so the compound records it for that well.
                            compound.SetDilutionSeriesForWell(wellID, currentSeries);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the listed wells exclusively to compound. They are first stripped from every other
        /// compound, including the unassigned one. The compound is then rebuilt with exactly these
        /// wells, so any well it held that is not in the list is dropped.
        /// </summary>
        public void AssignWellsToCompound(Compound compound, List<int> wells)
        {
            foreach (Compound c in settings.Compounds)
            {
                if (c.InternalCompoundID != compound.InternalCompoundID)
                {
                    foreach (int wellID in wells)
                    {
                        if (c.WellIDs.Contains(wellID))
                        {
                            c.RemoveWell(wellID);
                        }
                    }
                }
            }

            // A working copy with the same internal ID is cleared of wells, so the new well set
            // can be assembled while the original's per-well series are still readable below.
            Compound updatedCompound = new Compound(compound.InternalCompoundID);
            updatedCompound.Copy(compound);
            updatedCompound.ClearWells();

            // Cumulative mode: every listed well gets the one series chosen by GetCompoundSeries,
            // which tries the default, then the compound's own series, then a temporary series,
            // then a control-only series.
            if (settings.CumulativeDilutionSeries)
            {
                DilutionSeries series = GetCompoundSeries(compound);
                updatedCompound.AddWells(wells, series);
            }
            else
            {
                // Individual mode: a well the compound already had keeps its series. A newly added
                // well starts with only the control phase, plus a wash-out if the compound's
                // series has one.
                foreach (int wellID in wells)
                {
                    DilutionSeries series;
                    if (compound.WellIDs.Contains(wellID))
                    {
                        series = compound.WellSeries(wellID);
                    }
                    else
                    {
                        series = new DilutionSeries(DilutionSeries.ControlLabel);

                        if (compound.DilutionSeries.HasWashOutPhase)
                        {
                            series.AddWashOut();
                        }
                    }

                    updatedCompound.AddWell(wellID, series);
                }
            }

            // The original object is cleared and refilled from the copy, so callers holding a
            // reference to compound see the new assignment.
            compound.ClearWells();
            compound.Copy(updatedCompound);
        }

        /// <summary>
        /// Remembers a series for an internal compound ID and replaces any earlier one.
        /// GetCompoundSeries returns it only when the compound neither follows the default nor has
        /// a non-empty series of its own.
        /// </summary>
        public void StoreTemporaryDilutionSeriesForCompound(Compound compound, DilutionSeries series)
        {
            temporaryDilutionSeries[compound.InternalCompoundID] = series;
        }

        /// <summary>
        /// Returns the first compound with this internal ID, or null when none matches.
        /// </summary>
        public Compound GetCompoundForID(int compoundID)
        {
            return settings.Compounds.Find(x => x.InternalCompoundID == compoundID);
        }

        /// <summary>
        /// Picks a series by priority: the default when the compound follows it, then its own
        /// series if non-empty, then a stored temporary series, and otherwise a fresh control-only
        /// series.
        /// </summary>
        public DilutionSeries GetCompoundSeries(Compound compound)
        {
            if (compound.UseDefaultSeries)
            {
                return settings.DefaultDilutionSeries;
            }

            if (compound.DilutionSeries.Count > 0)
            {
                return compound.DilutionSeries;
            }

            if (temporaryDilutionSeries.ContainsKey(compound.InternalCompoundID))
            {
                return temporaryDilutionSeries[compound.InternalCompoundID];
            }

            return new DilutionSeries(DilutionSeries.ControlLabel);
        }

        /// <summary>
        /// Chooses the column labels for the dilution series. With no compounds, cumulative mode
        /// shows the default series' labels and individual mode shows only control. When the
        /// unassigned compound is the only one, its own labels are used. Otherwise the single- or
        /// multi-compound rule applies, depending on how many assigned compounds exist.
        /// </summary>
        public List<string> GetDilutionSeriesLabels(string doseAlias)
        {
            if (settings.Compounds.Count == 0)
            {
                return settings.CumulativeDilutionSeries
                    ? settings.DefaultDilutionSeries.GetLabels().ToList()
                    : new List<string> { DilutionSeries.ControlLabel };
            }

            if (settings.Compounds.Count == 1 && settings.Compounds[0].InternalCompoundID == -1)
            {
                return settings.Compounds[0].DilutionSeries.GetLabels().ToList();
            }

            // The first compound with an ID other than -1 is the reference for the comparisons
            // made by the helpers.
            Compound assignedCompound = settings.Compounds.First(x => x.InternalCompoundID != -1);
            return settings.Compounds.Count(x => x.InternalCompoundID != -1) == 1
                ? GetSingleCompoundDilutionSeriesLabels(assignedCompound, doseAlias)
                : GetMultiCompoundDilutionSeriesLabels(assignedCompound, doseAlias);
        }

        private List<string> GetMultiCompoundDilutionSeriesLabels(Compound compound, string doseAlias)
        {
            // sharedDose stays true only if every assigned compound's series equals the reference
            // compound's series.
            bool sharedDose = true;
            List<string> labels = new List<string>();

            foreach (Compound c in settings.Compounds)
            {
                // Skip unassigned compound as that is a special case
                if (c.InternalCompoundID != -1 && !c.DilutionSeries.Equals(compound.DilutionSeries))
                {
                    sharedDose = false;
                    break;
                }
            }

            // Cumulative mode: identical series reuse the reference labels. Otherwise generic
            // labels are sized by the longest assigned series; for example, a longest count of 4
            // gives Control, then doseAlias 1, 2 and 3.
            if (settings.CumulativeDilutionSeries)
            {
                if (sharedDose)
                {
                    return compound.DilutionSeries.GetLabels().ToList();
                }

                // Find compound with largest series
                int maxWells = settings.Compounds.Where(x => x.InternalCompoundID != -1).Max(x => x.DilutionSeries.Count);

                // Assume control phase is always present
                labels.Add(DilutionSeries.ControlLabel);

                for (int i = 1; i < maxWells; i++)
                {
                    labels.Add(doseAlias + " " + i);
                }

                return labels;
            }

            // Individual mode: when all series match and hold at most one dose above zero, the
            // real labels are kept. In every other case the labels fall back to the generic
            // Control and doseAlias pair.
            if (sharedDose)
            {
                if (compound.DilutionSeries.Count(x => x.DoseInPicoMole > 0) <= 1)
                {
                    return compound.DilutionSeries.GetLabels().ToList();
                }
            }

            labels.Add(DilutionSeries.ControlLabel);
            labels.Add(doseAlias);

            // Wash-out is added if any compound has one, the unassigned compound included.
            if (settings.Compounds.Any(x => x.DilutionSeries.HasWashOutPhase))
            {
                labels.Add(DilutionSeries.WashOutLabel);
            }

            return labels;
        }

        /// <summary>
        /// For a single assigned compound, cumulative mode always returns its own labels.
        /// </summary>
        public List<string> GetSingleCompoundDilutionSeriesLabels(Compound compound, string doseAlias)
        {
            if (settings.CumulativeDilutionSeries)
            {
                return compound.DilutionSeries.GetLabels().ToList();
            }

            // Detect if compound has several doses and take the labels from the series if useful
            if (compound.DilutionSeries.Count(x => x.DoseInPicoMole > 0) <= 1)
            {
                return compound.DilutionSeries.GetLabels().ToList();
            }

            List<string> labels = new List<string> { DilutionSeries.ControlLabel };

            labels.Add(doseAlias);

            if (compound.DilutionSeries.HasWashOutPhase)
            {
                labels.Add(DilutionSeries.WashOutLabel);
            }

            return labels;
        }

        /// <summary>
        /// Checks compounds in list order and returns a fail tuple for the first problem found,
        /// formatted as CompoundID:wellID:reason, with 0 when no single well is at fault. The
        /// unassigned compound is not checked, but its series is refreshed as a side effect. The
        /// result is OK only when no check fails.
        /// </summary>
        public ResultTuple IsValidConfiguration()
        {
            foreach (Compound compound in settings.Compounds)
            {
                if (compound.InternalCompoundID == -1)
                {
                    UpdateUnassignedCompound(compound);
                }
                else
                {
                    if (compound.WellIDs.Count == 0)
                    {
                        return ResultTuple.CreateFailTuple(compound.CompoundID + ":" + 0 + ":" + "NoAssignedWells");
                    }

                    // Cumulative mode requires every well to hold exactly the compound's own
                    // series.
                    if (settings.CumulativeDilutionSeries)
                    {
                        foreach (int wellID in compound.WellIDs)
                        {
                            if (!compound.WellSeries(wellID).Equals(compound.DilutionSeries))
                            {
                                return ResultTuple.CreateFailTuple(compound.CompoundID + ":" + wellID + ":" + "WellSeriesMismatch");
                            }
                        }
                    }
                    else
                    {
                        // Individual mode: the first well fixes the expected series length and how
                        // many of its entries are phases (phaseHeadLength, 0 to 2). Every later
                        // well must match that length.
                        int validSeriesLength = -1;
                        int phaseHeadLength = 0;
                        foreach (int wellID in compound.WellIDs)
                        {
                            if (compound.WellSeries(wellID).Count == 0)
                            {
                                return ResultTuple.CreateFailTuple(compound.CompoundID + ":" + wellID + ":NoAssignedDose");
                            }

                            if (validSeriesLength == -1)
                            {
                                DilutionSeries series = compound.WellSeries(wellID);
                                validSeriesLength = series.Count;
                                if (series.HasControlPhase)
                                {
                                    ++phaseHeadLength;
                                }

                                if (series.HasWashOutPhase)
                                {
                                    ++phaseHeadLength;
                                }
                            }

                            // A length mismatch where the well holds only phase entries, while the
                            // reference holds more, is reported as a missing dose rather than a
                            // count difference. Example: a reference of Control, Dose, WashOut has
                            // length 3 and head 2, so a well holding Control and WashOut reports
                            // NoAssignedDose.
                            if (compound.WellSeries(wellID).Count != validSeriesLength)
                            {
                                if (validSeriesLength > phaseHeadLength && compound.WellSeries(wellID).Count == phaseHeadLength)
                                {
                                    return ResultTuple.CreateFailTuple(compound.CompoundID + ":" + wellID + ":NoAssignedDose");
                                }

                                return ResultTuple.CreateFailTuple(compound.CompoundID + ":" + wellID + ":SeriesCountDiffers");
                            }

                            // More than one entry beyond the phases means the wells carry several
                            // doses. Example: length 4 with control and wash-out leaves 2, which
                            // fails.
                            if (validSeriesLength - phaseHeadLength > 1)
                            {
                                return ResultTuple.CreateFailTuple(compound.CompoundID + ":" + 0 + ":MultipleAssignedDoses");
                            }
                        }
                    }

                    // A compound that follows the default must still hold a series equal to it.
                    if (compound.UseDefaultSeries && !compound.DilutionSeries.Equals(settings.DefaultDilutionSeries))
                    {
                        return ResultTuple.CreateFailTuple(compound.CompoundID + ":" + 0 + ":SeriesDoesNotMatchDefault");
                    }
                }
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// In individual mode the unassigned wells are reset to the default series; in cumulative
        /// mode this method changes nothing.
        /// </summary>
        private void UpdateUnassignedCompound(Compound noCompound)
        {
            if (!settings.CumulativeDilutionSeries)
            {
                noCompound.SetDilutionSeriesForWells(noCompound.WellIDs, settings.DefaultDilutionSeries);
            }
        }

        /// <summary>
        /// Applies one series to all wells the compound currently owns.
        /// </summary>
        public void SetAllWellSeriesForCompound(Compound compound, DilutionSeries series)
        {
            List<int> wellIDs = compound.WellIDs;
            compound.SetDilutionSeriesForWells(wellIDs, series);
        }

        /// <summary>
        /// Predicts which dose labels each compound would lose under a proposed selection that maps
        /// internal compound IDs to well lists. Cumulative mode always yields an empty result. A
        /// compound absent from the selection loses all its labels. Otherwise the labels still
        /// present in the surviving wells are gathered and compared with the compound's series.
        /// </summary>
        public Dictionary<int, List<string>> GetRemovedDosesAfterSelection(Dictionary<int, List<int>> newSelection)
        {
            Dictionary<int, List<string>> removedDoses = new Dictionary<int, List<string>>();
            if (settings.CumulativeDilutionSeries) return removedDoses;

            foreach (Compound compound in settings.Compounds)
            {
                // Skip unassigned compound
                if (compound.InternalCompoundID == -1) continue;
                
                // Check if the compound has been deselected
                if (!newSelection.ContainsKey(compound.InternalCompoundID))
                {
                    removedDoses.Add(compound.InternalCompoundID, compound.DilutionSeries.GetLabels().ToList());
                    continue;
                }

                // Collects the union of labels, in first-seen order, across the selected wells the
                // compound already owns; wells it does not yet own are skipped.
                DilutionSeries series = new DilutionSeries();

                // Find compound series without the removed wells
                foreach (int wellId in newSelection[compound.InternalCompoundID])
                {
                    if (!compound.WellIDs.Contains(wellId)) continue;

                    foreach (InfoDose dose in compound.WellSeries(wellId))
                    {
                        if (!series.Contains(dose.Label))
                        {
                            series.Add(dose.Label);
                        }
                    }
                }

                // Have doses been removed
                if (series.Equals(compound.DilutionSeries)) continue;

                // Records each label of the compound's series that is missing from the union. For
                // example, a series of Control, A, B whose surviving wells hold only Control and A
                // records B.
                removedDoses.Add(compound.InternalCompoundID, new List<string>());

                foreach (InfoDose dose in compound.DilutionSeries)
                {
                    if (!series.Contains(dose.Label))
                    {
                        removedDoses[compound.InternalCompoundID].Add(dose.Label);
                    }
                }
            }

            return removedDoses;
        }

        /// <summary>
        /// Ensures that the wells not owned by any assigned compound belong to one unassigned
        /// compound with ID -1, named noCompoundAlias. The work list starts as all plate wells, and
        /// each assigned compound's wells are removed from it. The unassigned compound's own wells
        /// are not subtracted, because that compound is rebuilt.
        /// </summary>
        public void AddUnassignedCompoundIfNecessary(InfoPlate plate, string noCompoundAlias = "No Compound", string doseAlias = "Dose")
        {
            // Find remaining wells
            List<int> newWells = plate.Wells.Keys.ToList();
            int noCompIndex = -1;
            for (int i = 0; i < settings.Compounds.Count; ++i)
            {
                if (settings.Compounds[i].InternalCompoundID == -1)
                {
                    noCompIndex = i;
                    continue;
                }

                foreach (int wellId in settings.Compounds[i].WellIDs)
                {
                    newWells.Remove(wellId);
                }
            }

            // An existing unassigned compound is removed when no wells remain. Otherwise it is
            // refilled with the leftover wells on the default series and renamed if its name
            // differs from the alias.
            if (noCompIndex != -1)
            {
                // Update existing Unassigned Compound
                if (newWells.Count == 0)
                {
                    settings.Compounds.RemoveAt(noCompIndex);
                }
                else
                {
                    settings.Compounds[noCompIndex].ClearWells();
                    settings.Compounds[noCompIndex].AddWells(newWells, settings.DefaultDilutionSeries);

                    if (settings.Compounds[noCompIndex].CompoundID != noCompoundAlias)
                    {
                        settings.Compounds[noCompIndex].CompoundID = noCompoundAlias;
                        settings.Compounds[noCompIndex].CompoundName = noCompoundAlias;
                    }
                }
            }
            else if (newWells.Count > 0)
            {
                // Add new Unassigned compound
                Compound noCompound = new Compound(-1);
                noCompound.CompoundID = noCompoundAlias;
                noCompound.CompoundName = noCompoundAlias;
                // This should be the same as the unassigned default dilution series, but not necessarily as default series could be resized
                noCompound.AddWells(newWells, settings.DefaultDilutionSeries);

                // A new unassigned compound is added only when leftover wells exist.
                settings.Compounds.Add(noCompound);
            }

            // Runs in every case; the callee returns at once when no unassigned compound exists.
            MakeSeriesForUnassignedCompound(doseAlias);
        }

        private void MakeSeriesForUnassignedCompound(string doseAlias)
        {
            // Dispatches on the series mode after confirming an unassigned compound is present.
            if (GetCompoundForID(-1) == null) return;

            if (settings.CumulativeDilutionSeries)
            {
                MakeCumulativeSeriesForUnassignedCompound();
                return;
            }

            MakeSingleDoseSeriesForUnassignedCompound(doseAlias);
        }

        /// <summary>
        /// Individual mode: the unassigned wells get only a control phase when they form the only
        /// compound, or when every assigned compound has a single-entry series.
        /// </summary>
        private void MakeSingleDoseSeriesForUnassignedCompound(string doseAlias)
        {
            if (settings.Compounds.Count == 1 && settings.Compounds[0].InternalCompoundID == -1)
            {
                SetAllWellSeriesForCompound(GetCompoundForID(-1), new DilutionSeries(DilutionSeries.ControlLabel));
                return;
            }

            if (settings.Compounds.Where(x => x.InternalCompoundID != -1).All(x => x.DilutionSeries.Count == 1))
            {
                SetAllWellSeriesForCompound(GetCompoundForID(-1), new DilutionSeries(DilutionSeries.ControlLabel));
                return;
            }

            // Otherwise they get control plus doseAlias, passed as one comma-separated string with
            // the Labelled series type.
            DilutionSeries series = new DilutionSeries(DilutionSeries.ControlLabel + ", " + doseAlias,
                DilutionSeries.enSeriesType.Labelled);

            // Wash-out is added only if every assigned compound has one.
            if (settings.Compounds.Where(x => x.InternalCompoundID != -1).All(x => x.DilutionSeries.HasWashOutPhase))
            {
                series.AddWashOut();
            }

            SetAllWellSeriesForCompound(GetCompoundForID(-1), series);
        }

        /// <summary>
        /// Cumulative mode: a lone unassigned compound gets the full default series. Otherwise it
        /// gets the default cut to the longest assigned series, so it shows no more steps than any
        /// compound uses.
        /// </summary>
        private void MakeCumulativeSeriesForUnassignedCompound()
        {
            if (settings.Compounds.Count == 1 && settings.Compounds[0].InternalCompoundID == -1)
            {
                SetAllWellSeriesForCompound(GetCompoundForID(-1), settings.DefaultDilutionSeries);
                return;
            }

            int maxCompoundSeries = 0;
            foreach (Compound compound in settings.Compounds)
            {
                if (compound.InternalCompoundID == -1) continue;

                maxCompoundSeries = Math.Max(maxCompoundSeries, compound.DilutionSeries.Count);
            }

            // Example: a default of 6 entries with a longest assigned series of 4 keeps the first
            // 4 default doses, while a longest of 6 or more keeps the whole default.
            if (maxCompoundSeries >= settings.DefaultDilutionSeries.Count)
            {
                SetAllWellSeriesForCompound(GetCompoundForID(-1), settings.DefaultDilutionSeries);
            }
            else
            {
                DilutionSeries truncatedSeries = new DilutionSeries();
                for (int i = 0; i < maxCompoundSeries; ++i)
                {
                    truncatedSeries.Add(settings.DefaultDilutionSeries.DoseAtIndex(i));
                }
                SetAllWellSeriesForCompound(GetCompoundForID(-1), truncatedSeries);
            }
        }

        /// <summary>
        /// Rebuilds series from replay segments keyed by dose label. Settings that are
        /// ExperimentSettings with FileVersion 1 take the V1 path; every other settings object
        /// takes the V2 path.
        /// </summary>
        public void MakeDilutionSeriesFromReplayerSegments(Dictionary<string, RegionOfInterest> doseSegments)
        {
            if (settings is ExperimentSettings exp && exp.FileVersion == 1)
            {
                MakeDilutionSeriesFromReplayerSegmentsV1(doseSegments);
            }
            else
            {
                MakeDilutionSeriesFromReplayerSegmentsV2(doseSegments);
            }
        }

        private void MakeDilutionSeriesFromReplayerSegmentsV1(Dictionary<string, RegionOfInterest> doseSegments)
        {
            // V1 builds one labelled series from the segment keys in dictionary order and gives
            // each entry its segment's time range.
            DilutionSeries series = new DilutionSeries(string.Join(", ", doseSegments.Keys), DilutionSeries.enSeriesType.Labelled);

            foreach (string label in doseSegments.Keys)
            {
                series[label].SetTimeRange(new TimeRange(doseSegments[label].From, doseSegments[label].To));
            }

            // The cumulative flag and UseDefaultSeries are set before SetDefaultSeries, because
            // that method picks its branch from the flag and updates only flagged compounds. The
            // new series therefore reaches every well.
            settings.CumulativeDilutionSeries = true;
            foreach (Compound compound in settings.Compounds)
            {
                compound.UseDefaultSeries = true;
            }
            SetDefaultSeries(series);
        }


        private void MakeDilutionSeriesFromReplayerSegmentsV2(Dictionary<string, RegionOfInterest> doseSegments)
        {
            // V2 works on the first compound only and keeps its existing doses, reordered and
            // retimed by segment start.
            Compound compound = settings.Compounds[0];

            // In case the compound is using the default dilution series it need to be changed since this series has been altered
            if (compound.UseDefaultSeries && compound.DilutionSeries.Count != doseSegments.Count)
            {
                // Once unflagged, the compound is neither overwritten by SetDefaultSeries nor
                // compared with the default in IsValidConfiguration.
                compound.UseDefaultSeries = false;
            }

            // Sort the labels based on time
            List<long> segmentStart = doseSegments.Values.Select(x => x.From).ToList();
            segmentStart.Sort();
            // Each sorted start time is mapped back to the first key with that start. For example,
            // starts of 50, 0 and 20 for keys A, B and C give B, C, A. Segments sharing a start
            // map to the same first key.
            List<string> orderedLabels = segmentStart.Select(t => doseSegments.Keys.First(x => doseSegments[x].From == t)).ToList();

            if (settings.CumulativeDilutionSeries)
            {
                // Make cumulative series
                DilutionSeries compSeries = compound.DilutionSeries;
                DilutionSeries newSeries = new DilutionSeries();
                // Labels of the form Dose n select the entry at index n in the compound's series,
                // the control label selects index 0, and any other label uses its position in time
                // order. For example, ordered labels Control and Dose 2 pick indices 0 and 2.
                Regex doseRegex = new Regex(@"Dose ([0-9]+)");

                for (int i = 0; i < orderedLabels.Count; ++i)
                {
                    InfoDose newDose;
                    if (orderedLabels[i] == DilutionSeries.ControlLabel)
                    {
                        newDose = compSeries.DoseAtIndex(0);
                    }
                    else
                    {
                        Match doseMatch = doseRegex.Match(orderedLabels[i]);
                        if (doseMatch.Success && int.TryParse(doseMatch.Groups[1].Value, out int doseIndex))
                        {
                            // Use indexing for identifying cumulative labels. Will not work for control phase, but should not be needed
                            newDose = compSeries.DoseAtIndex(doseIndex);
                        }
                        else
                        {
                            // This could fail if labels are overlapping, only a fallback
                            newDose = compSeries.DoseAtIndex(i);
                        }
                    }
                    newSeries.Add(newDose);
                    // The time range is set on the entry just added, looked up by that entry's own
                    // label, which can differ from the segment key.
                    newSeries[newDose.Label].SetTimeRange(new TimeRange(doseSegments[orderedLabels[i]].From, doseSegments[orderedLabels[i]].To));
                }

                SetAllWellSeriesForCompound(compound, newSeries);
            }
            else
            {
                // Make individual series
                foreach (int wellID in compound.WellIDs)
                {
                    // Individual mode rebuilds each well's series positionally: the i-th entry
                    // receives the i-th segment's time range.
                    DilutionSeries compSeries = compound.WellSeries(wellID);
                    DilutionSeries newSeries = new DilutionSeries();
                    for (int i = 0; i < orderedLabels.Count; ++i)
                    {
                        // Maintains old assumption of V1 files that every well is the same
                        InfoDose newDose = compSeries.DoseAtIndex(i);
                        newSeries.Add(newDose);
                        newSeries[newDose.Label].SetTimeRange(new TimeRange(doseSegments[orderedLabels[i]].From, doseSegments[orderedLabels[i]].To));
                    }
                    compound.SetDilutionSeriesForWell(wellID, newSeries);
                }
            }
        }

        /// <summary>
        /// Finds the replay segment for a display label. The label's position in the first
        /// compound's label list is used as an index into the segments sorted by start time.
        /// </summary>
        public RegionOfInterest TranslateDoseLabelToReplayerSegment(Dictionary<string, RegionOfInterest> doseSegments, string doseLabel, string doseAlias)
        {
            List<string> labels = GetSingleCompoundDilutionSeriesLabels(settings.Compounds[0], doseAlias);

            // Sort the labels based on time
            List<long> segmentStart = doseSegments.Values.Select(x => x.From).ToList();
            segmentStart.Sort();
            List<string> orderedLabels = segmentStart.Select(t => doseSegments.Keys.First(x => doseSegments[x].From == t)).ToList();

            // When the label is missing in individual mode, its position is inferred from the
            // cases below. Labels found in the list skip this block, in either mode.
            int labelIndex = labels.IndexOf(doseLabel);
            if (labelIndex == -1 && !settings.CumulativeDilutionSeries)
            {
                // In case the segments were modified to constraint the available series
                if (doseLabel.Equals(DilutionSeries.ControlLabel))
                {
                    // Control phase is always first segment
                    labelIndex = 0;
                }
                else if (doseLabel.Equals(DilutionSeries.WashOutLabel))
                {
                    // Wash out phase is always last segment
                    labelIndex = orderedLabels.Count - 1;
                }
                else if (settings.Compounds[0].InternalCompoundID == -1)
                {
                    // Unassigned compound places all doses in the same order as the default series
                    labelIndex = settings.Compounds[0].DilutionSeries.GetLabels().ToList().IndexOf(doseLabel);
                }
                else
                {
                    // Any other dose maps to the segment right after control.
                    labelIndex = 1;
                }
            }

            // Example: labels Control, Dose, WashOut with segments starting at 0, 30 and 60 map
            // Dose to the segment starting at 30.
            string translatedLabels = orderedLabels[labelIndex];
            return new RegionOfInterest { From = doseSegments[translatedLabels].From, To = doseSegments[translatedLabels].To };
        }

        /// <summary>
        /// Does the same lookup by a zero-based index into the segments sorted by start time.
        /// </summary>
        public RegionOfInterest TranslateDoseIndexToReplayerSegment(Dictionary<string, RegionOfInterest> doseSegments, int doseIndex)
        {
            // Sort the labels based on time
            List<long> segmentStart = doseSegments.Values.Select(x => x.From).ToList();
            segmentStart.Sort();
            List<string> orderedLabels = segmentStart.Select(t => doseSegments.Keys.First(x => doseSegments[x].From == t)).ToList();

            string translatedLabels = orderedLabels[doseIndex];

            return new RegionOfInterest { From = doseSegments[translatedLabels].From, To = doseSegments[translatedLabels].To };
        }

        /// <summary>
        /// Returns the smallest non-negative internal ID not in use. Sorting lets one pass bump the
        /// candidate past each consecutive match, while -1, duplicates and larger gaps are passed
        /// over. Example: IDs -1, 0, 1, 3 give 2.
        /// </summary>
        public int NextInternalCompoundID()
        {
            int nextID = 0;

            List<int> IDs = new List<int>();

            foreach (Compound comp in settings.Compounds)
            {
                IDs.Add(comp.InternalCompoundID);
            }

            IDs.Sort();

            foreach (int id in IDs)
            {
                if(nextID == id)
                {
                    ++nextID;
                }
            }

            return nextID;
        }

        /// <summary>
        /// Produces the next free name made of compoundAlias, a space and a two-digit number. IDs
        /// are counted only when they start with the alias and everything after the alias length
        /// plus one character is digits; that separating character itself is not checked.
        /// </summary>
        public string NextCompoundID(string compoundAlias = "Compound")
        {
            int nextNumeric = 1;

            List<int> IDs = new List<int>();

            foreach (Compound comp in settings.Compounds)
            {
                if (!comp.CompoundID.StartsWith(compoundAlias) || comp.CompoundID.Length <= compoundAlias.Length + 1) continue;
                bool isnumeric = true;
                string sub = comp.CompoundID.Remove(0, compoundAlias.Length + 1);
                for (int i = 0; i < sub.Length; ++i)
                {
                    if (!char.IsDigit(sub[i]))
                    {
                        isnumeric = false;
                        break;
                    }
                }
                if (!isnumeric) continue;
                IDs.Add(int.Parse(comp.CompoundID.Remove(0, compoundAlias.Length + 1)));
            }

            // Example: Compound 01 and Compound 03 give Compound 02. Numbers of 100 and above
            // print with three digits.
            IDs.Sort();
            if (IDs.Count > 0)
            {
                foreach (int id in IDs)
                {
                    if (nextNumeric == id)
                    {
                        ++nextNumeric;
                    }
                }
            }

            return compoundAlias + " " + nextNumeric.ToString("00");
        }

        /// <summary>
        /// Gives every control compound a series of control-phase doses at its stock concentration,
        /// sized to line up with the other compounds.
        /// </summary>
        public void UpdateDilutionSeriesForControlCompounds()
        {
            int nextIndex = 1; // Buffer used for generating dilution series with matching numbers of doses
            if (settings.CumulativeDilutionSeries)
            {
                // For cumulative series, maximum number of series already defined (ignoring control and wash phase labels)
                nextIndex = settings.Compounds.Where(x => !x.IsControl).DefaultIfEmpty().Max(x => x?.DilutionSeries.Count ?? 1) - 1;
                nextIndex = Math.Max(1, nextIndex);
            }
            else if (settings.Compounds.Any(x => x.DilutionSeries.HasWashOutPhase))
            {
                // For individual series, start index with first index after other wash out doses (there can only be one control phase compound)
                ++nextIndex;
            }

            foreach (Compound compound in settings.Compounds)
            {
                if (!compound.IsControl) continue;
                
                long concentration = compound.StockConcentration;
                DilutionSeries series = new DilutionSeries(DilutionSeries.ControlLabel, DilutionSeries.enSeriesType.Labelled);
                for (int i = 0; i < nextIndex; ++i)
                {
                    // Doses are appended after whatever the constructor seeds, labelled Control
                    // Phase 1 up to Control Phase nextIndex.
                    series.Add(new InfoDose("Control Phase " + (i + 1), concentration));
                }
                SetAllWellSeriesForCompound(compound, series);
            }
        }

        /// <summary>
        /// The settings that every method reads and mutates.
        /// </summary>
        private readonly ICompoundSettings settings;
        /// <summary>
        /// Holds a fallback series per internal compound ID.
        /// StoreTemporaryDilutionSeriesForCompound fills it, only GetCompoundSeries reads it, and
        /// this class never removes entries.
        /// </summary>
        private Dictionary<int, DilutionSeries> temporaryDilutionSeries = new Dictionary<int, DilutionSeries>();
    }
}
