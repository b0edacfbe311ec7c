/*
 * Derives display data for the mix plates and the compound holder from the prepare steps in a
 * PipetAutomationSettings, without changing the settings. The mix-plate methods walk every
 * compound's steps and their intermediate steps. They mark used wells, group target wells per
 * compound, or label each well with its control status or resulting concentration. A private pair
 * of helpers formats that concentration with a metric unit. The compound-holder methods look only
 * at each compound's first step to find the source well it draws from, and all methods are
 * independent of call order.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Branelor.Multiwell.Pipet.Utilities
{
    /// <summary>
    /// <para>Class to determine the states of the wells on the Mix and Compound labware using the generated Pipetting Steps.</para>
    /// </summary>
    public static class PipetPlateAnalyzer
    {

        /// <summary>
        /// Returns plate ID → well ID → used flag for each allocated mix plate; the wells come from
        /// one fixed plate layout, so every mix plate is assumed to share it.
        /// </summary>
        public static Dictionary<int, Dictionary<int, bool>> GetMixPlateWellStates(PipetAutomationSettings settings)
        {
            var plateIDs = settings.PreparationLabwareAllocation.Where(x => x.Value.Type == InfoLabware.enLabwareType.MixPlate).Select(x => x.Key);
            var plate = new InfoPlate(InfoPlate.enPlateLayout.Plate_96W700_100GMA);

            // Every well of every mix plate starts as false. A step that targets a plate
            // outside this allocation throws KeyNotFoundException.
            var plateStates = plateIDs.ToDictionary(x => x, x => plate.Wells.Keys.ToDictionary(y => y, y => false));
            foreach (var (compound, steps) in settings.PrepareSteps)
            {
                foreach (PrepareStep s in steps)
                {
                    // A well counts as used if it is a final target or any intermediate target;
                    // repeated hits just set true again.
                    plateStates[s.TargetPlateID][s.TargetPlateWellBranelorID] = true;
                    if (s.HasIntermediateSteps)
                    {
                        foreach (var i in s.IntermediateSteps)
                        {
                            plateStates[i.TargetPlateID][i.TargetPlateWellBranelorID] = true;
                        }
                    }
                }
            }

            return plateStates;
        }

        /// <summary>
        /// Groups the target wells of each PrepareSteps entry's steps and intermediate steps by
        /// plate ID, in PrepareSteps order. Unlike the other mix-plate methods it does not filter
        /// by labware type, and a compound with no steps still gets an entry with an empty
        /// dictionary.
        /// </summary>
        public static List<(Compound, Dictionary<int, HashSet<int>>)> GetMixPlateWellsForCompounds(PipetAutomationSettings settings)
        {

            var mixPlateWellsForCompound = new List<(Compound, Dictionary<int, HashSet<int>>)>();
            foreach (var (compound, steps) in settings.PrepareSteps)
            {
                (Compound, Dictionary<int, HashSet<int>>) v = (compound, new Dictionary<int, HashSet<int>>());

                foreach (var prepareStep in steps)
                {
                    if (!v.Item2.ContainsKey(prepareStep.TargetPlateID))
                    {
                        v.Item2.Add(prepareStep.TargetPlateID, new HashSet<int>());
                    }
                    // The HashSet drops duplicates when several steps hit the same well.
                    v.Item2[prepareStep.TargetPlateID].Add(prepareStep.TargetPlateWellBranelorID);

                    if (prepareStep.HasIntermediateSteps)
                    {
                        foreach (var intermediateStep in prepareStep.IntermediateSteps)
                        {
                            if (!v.Item2.ContainsKey(intermediateStep.TargetPlateID))
                            {
                                v.Item2.Add(intermediateStep.TargetPlateID, new HashSet<int>());
                            }
                            v.Item2[intermediateStep.TargetPlateID].Add(intermediateStep.TargetPlateWellBranelorID);
                        }
                    }
                }
                mixPlateWellsForCompound.Add(v);
            }

            return mixPlateWellsForCompound;
        }


        /// <summary>
        /// Builds plate ID → well ID → label. Wells no step reaches keep an empty string, and a
        /// later step writing the same well overwrites the earlier label.
        /// </summary>
        public static Dictionary<int, Dictionary<int, string>> GetMixPlateWellLabels(PipetAutomationSettings settings)
        {
            var plateIDs = settings.PreparationLabwareAllocation.Where(x => x.Value.Type == InfoLabware.enLabwareType.MixPlate).Select(x => x.Key);
            var plate = new InfoPlate(InfoPlate.enPlateLayout.Plate_96W700_100GMA);

            var plateStates = plateIDs.ToDictionary(x => x, x => plate.Wells.Keys.ToDictionary(y => y, y => string.Empty));
            foreach (var (compound, steps) in settings.PrepareSteps)
            {

                foreach (PrepareStep prepareStep in steps)
                {
                    // Controls get "Control" on their final target only; their intermediate wells
                    // stay unlabeled.
                    if (compound.IsControl)
                    {
                        plateStates[prepareStep.TargetPlateID][prepareStep.TargetPlateWellBranelorID] = "Control";
                        continue;
                    }
                    // With intermediate steps, only the intermediate wells get concentration
                    // labels, and the continue skips labeling the final target well.
                    if (prepareStep.HasIntermediateSteps)
                    {
                        foreach (PrepareStep s2 in prepareStep.IntermediateSteps)
                        {
                            plateStates[s2.TargetPlateID][s2.TargetPlateWellBranelorID] = ConvertTargetDose(s2.ResultConcentration);
                        }
                        continue;
                    }
                    plateStates[prepareStep.TargetPlateID][prepareStep.TargetPlateWellBranelorID] = ConvertTargetDose(prepareStep.ResultConcentration);
                }

            }

            return plateStates;
        }

        /// <summary>
        /// For doses of at least 1, picks the largest power of 1000 not above the dose, because
        /// integer division rounds the exponent down to a multiple of three. For example, 25000
        /// gives floor(log10) = 4, 4 / 3 * 3 = 3, and factor 1000. Doses below 1000 get factor 1,
        /// which maps to "pM".
        /// </summary>
        private static string ConvertTargetDose(long dose)
        {
            double factor = Math.Pow(10, Math.Max(0, (int)Math.Floor(Math.Log10(dose)) / 3 * 3));
            return ConvertTargetDoseFromFactor(dose, factor);
        }

        private static string ConvertTargetDoseFromFactor(long dose, double factorFull)
        {
            string unit = "pM";
            switch (factorFull)
            {
                case 1000: unit = "nM"; break;
                case 1000000: unit = "µM"; break;
                case 1000000000: unit = "mM"; break;
                case 1000000000000: unit = "M"; break;
            }
            double  factor = dose / factorFull;
            // Keeps about three significant digits. Factor 25 gives floor(log10) = 1, accuracy 1,
            // format "0.#" and "25 nM"; factor 1.5 gives accuracy 2 and "1.5 nM".
            int floatAccuracy = 2 - (int)Math.Floor(Math.Log10(factor));
            string accString = "0";
            if (floatAccuracy > 0)
            {
                accString += ".";
                accString += string.Join("", Enumerable.Repeat("#", floatAccuracy));
                return $"{factor.ToString(accString, CultureInfo.InvariantCulture)} {unit}";
            }
            else if (Math.Round(factor) > 999 && unit != "M")
            {
                return ConvertTargetDoseFromFactor(dose, factorFull * 1000);
            }
            return $"{factor.ToString(accString, CultureInfo.InvariantCulture)} {unit}";

        }


        /// <summary>
        /// Returns well ID → used flag for the compound holder, covering wells 0 to WellCount - 1.
        /// The range assumes zero-based well IDs; an ID outside it is added as a new key.
        /// </summary>
        public static Dictionary<int, bool> GetCompoundPlateWellStates(PipetAutomationSettings settings)
        {
            // First throws InvalidOperationException when no CompoundHolder labware is allocated.
            int plateID = settings.PreparationLabwareAllocation.First(x => x.Value.Type == InfoLabware.enLabwareType.CompoundHolder).Key;
            var plateStates = Enumerable.Range(0, settings.CompoundHolder.WellCount).ToDictionary(x => x, x => false);

            for (int i = 0; i < settings.PrepareSteps.Count; i++)
            {
                // Only each compound's first step is checked for the source well. Entries with no
                // steps, or whose first step draws from another plate, are skipped.
                if (settings.PrepareSteps[i].Item2.Count > 0 && settings.PrepareSteps[i].Item2[0].SourcePlateID == plateID)
                {
                    plateStates[settings.PrepareSteps[i].Item2[0].SourcePlateWellBranelorID] = true;
                }
            }
            return plateStates;

        }

        /// <summary>
        /// Maps each compound-holder source well to the compound drawing from it, using the same
        /// first-step rule as GetCompoundPlateWellStates. Only used wells appear, and a later
        /// compound sharing a well replaces the earlier one.
        /// </summary>
        public static Dictionary<int, Compound> GetCompoundPlateCompoundWells(PipetAutomationSettings settings)
        {
            int plateID = settings.PreparationLabwareAllocation.First(x => x.Value.Type == InfoLabware.enLabwareType.CompoundHolder).Key;
            var plateStates = new Dictionary<int, Compound>();

            for (int i = 0; i < settings.PrepareSteps.Count; i++)
            {
                if (settings.PrepareSteps[i].Item2.Count > 0 && settings.PrepareSteps[i].Item2[0].SourcePlateID == plateID)
                {
                    plateStates[settings.PrepareSteps[i].Item2[0].SourcePlateWellBranelorID] = settings.PrepareSteps[i].Item1;
                }
            }
            return plateStates;

        }

    }
}
