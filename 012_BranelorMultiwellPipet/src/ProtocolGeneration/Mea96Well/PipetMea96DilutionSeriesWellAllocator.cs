/*
 * Maps dilution preparation steps onto mixing-plate rows and columns and counts tip-rack columns,
 * using the well allocation held in settings. Rows come from the row recorded per well set.
 * Compounds are grouped into column sets of AssignedRows.Count consecutive preparations. A
 * cumulative series is laid out right to left within its set's columns. Non-cumulative placement
 * depends on whether the allocation strategy is RowWise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using GalmeNex;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration.Mea96Well
{
    /// <summary>
    /// Implements custom compound allocation and transfer step generation for MEA96 dilution series on MEA96.
    /// </summary>
    public class PipetMea96DilutionSeriesWellAllocator : BasePipetDilutionSeriesWellAllocator
    {

        public PipetMea96DilutionSeriesWellAllocator(PipetAutomationSettings set, InfoPlate meaPlate) : base(set, meaPlate)
        {

        }

        /// <summary>
        /// The 24-well Multi subclass overrides this and doubles the looked-up row.
        /// </summary>
        protected override int GetRowIndexForStep(PrepareStep step, int compoundIndex)
        {
            return settings.WellAllocation.RowIDPerWellSet[step.AssociatedWellSetID];
        }

        internal override List<int> GetNumberOfMixPlateColumnsNeededForApplication(List<(Compound compound, List<PrepareStep> preparationSteps)> preparations)
        {
            if (!settings.CumulativeDilutionSeries)
            {
                // Non-cumulative: one mixing-plate column per well set in a row.
                return Enumerable.Repeat(1, settings.WellAllocation.WellSetsPerRow).ToList();
            }

            // Each series needs its entry count minus one columns. With AssignedRows.Count 2 and
            // series of 4, 6 and 3 entries, the needs are 3, 5 and 2, so the sets need [5, 2].
            var doseCountPerCompoundSeries = preparations.Select(x => x.compound.DilutionSeries.Count - 1).ToList();
            List<int> numberOfColumnsNeededForApplication = new List<int>();
            for (int columnSetIndex = 0; columnSetIndex < settings.WellAllocation.WellSetsPerRow; columnSetIndex++)
            {
                int doseCountMaxOfRow = 0;
                for (int rowIndexInColumnSet = 0; rowIndexInColumnSet < settings.WellAllocation.AssignedRows.Count; rowIndexInColumnSet++)
                {
                    var compoundSetIndex = columnSetIndex * settings.WellAllocation.AssignedRows.Count + rowIndexInColumnSet;
                    if (compoundSetIndex >= doseCountPerCompoundSeries.Count)
                        break;

                    doseCountMaxOfRow = Math.Max(doseCountMaxOfRow, doseCountPerCompoundSeries[compoundSetIndex]);
                }
                numberOfColumnsNeededForApplication.Add(doseCountMaxOfRow);
            }

            return numberOfColumnsNeededForApplication;
        }

        protected override int GetNumberOfTipRackColumnsForApplication()
        {
            int totalNumberOfTipRackColumnsUsed = 0;
            for(int set = 0; set<settings.WellAllocation.WellSetsPerRow; set++)
            {
                // Each column set contributes the series length of its longest compound.
                int maxDoses = settings.WellAllocation.GetCompoundWithLongestSeriesInColumnSet(set, meaPlate).longestSeriesLength;

                totalNumberOfTipRackColumnsUsed += maxDoses;
            }
            return totalNumberOfTipRackColumnsUsed;
        }

        internal override int GetColumnIndexForStep(List<(Compound compound, List<PrepareStep> preparationSteps)> preparations, List<int> numberOfColumnsNeededForApplication, Compound compound, int stepIndex)
        {
            if (settings.CumulativeDilutionSeries)
            {
                // Cumulative steps run right to left: with 5 columns before the set and 4 steps,
                // step 0 maps to 5 + 4 − 0 − 1 = 8 and step 3 maps to 5.
                var compoundIndex = preparations.Select(x => x.compound).ToList().IndexOf(compound);
                var compoundColumnSetIndex = compoundIndex / settings.WellAllocation.AssignedRows.Count;
                var columnsNeededForPreviousMixPlateColumns = numberOfColumnsNeededForApplication.Take(compoundColumnSetIndex).Sum();

                return columnsNeededForPreviousMixPlateColumns + preparations[compoundIndex].preparationSteps.Count - stepIndex - 1;
            }
            else
            {
                if (settings.WellAllocation.Strategy == WellAllocationInfo.enAllocationStrategy.RowWise)
                {
                    // Maxima are built while scanning, and every set before the compound's own set
                    // is complete when the compound is reached, because those sets' compounds all
                    // come earlier in the list.
                    var columnsPerColumnSet = Enumerable.Repeat(0, (int)Math.Ceiling((double)preparations.Count / settings.WellAllocation.AssignedRows.Count)).ToList();
                    for(int i = 0; i < preparations.Count; i++)
                    {
                        var compoundColumnSet = i / settings.WellAllocation.AssignedRows.Count;

                        columnsPerColumnSet[compoundColumnSet] = Math.Max(columnsPerColumnSet[compoundColumnSet], preparations[i].preparationSteps.Count);

                        if (preparations[i].compound == compound)
                        {
                            var columnsNeededForPreviousMixPlateColumns = compoundColumnSet > 0 ? columnsPerColumnSet.Take(compoundColumnSet).Sum() : 0;
                            return columnsNeededForPreviousMixPlateColumns + preparations[i].preparationSteps.Count - stepIndex - 1;
                        }
                    }
                }
                // Fallback: counts the steps of all earlier compounds plus the reversed offset in
                // this one, then divides by AssignedRows.Count. With 4 rows, 6 earlier steps and
                // step 0 of 3, this gives (6 + 2) / 4 = 2.
                var actualColumn = 0;
                foreach (var prep in preparations)
                {
                    if (prep.compound != compound)
                    {
                        actualColumn += prep.preparationSteps.Count;
                    }
                    else
                    {
                        actualColumn += (prep.preparationSteps.Count - stepIndex - 1);
                        break;
                    }
                }
                return actualColumn / settings.WellAllocation.AssignedRows.Count;
            }
        }
    }
}
