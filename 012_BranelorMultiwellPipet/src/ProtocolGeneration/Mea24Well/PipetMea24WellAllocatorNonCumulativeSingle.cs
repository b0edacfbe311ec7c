/*
 * Assigns MEA wells for non-cumulative dilution series, giving every dose of every compound its
 * own well set of NumReplicates wells. GetActualDoses decides which series entries count as doses,
 * and the total dose count drives the replicate clamp, the well-set count and the layout tests.
 * The row-wise, column-wise and in-order layouts match the cumulative allocator but iterate over
 * doses. They fill the shared WellAllocationInfo and a nested map from InternalCompoundID to dose
 * label to (row, column) list, which AllocateWellsToDoses consumes.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration.Mea24Well
{
    internal static class PipetMea24WellAllocatorNonCumulativeSingle
    {

        /// <summary>
        /// Arranges the wells of the MEA according to the specified parameters. Compounds are distributed over the available wells.
        /// row-wise or column-wise. If parameters cannot be arranged nicely, fills row-wise.
        /// </summary>
        public static WellAllocationInfo AllocateWells(ICompoundSettings settings, List<int> availableRows, List<int> availableColumns, int numReplicates, InfoPlate plate)
        {
            var compounds = settings.Compounds;
            // The clamp is per dose, not per compound: two compounds with 4-entry series and no
            // washout give 3 + 3 = 6 doses, so a 4 × 6 well grid allows 24 / 6 = 4 replicates.
            int maxReplicates = GetMaxReplicates(compounds, availableRows.Count, availableColumns.Count);
            if (maxReplicates <= 0)
            {
                throw new ArgumentException("Insufficient wells!");
            }
            numReplicates = Math.Min(numReplicates, maxReplicates); // clamp just in case

            var ret = new WellAllocationInfo();
            // NumWellSets counts doses here, while the cumulative allocator counts compounds.
            ret.NumWellSets = GetTotalNumberOfDoses(compounds);
            ret.NumReplicates = numReplicates;

            foreach (int disabledRow in Enumerable.Range(0, plate.Rows).Except(availableRows))
            {
                ret.DisabledRows.Add(disabledRow);
            }

            foreach (int disabledColumn in Enumerable.Range(0, plate.Columns).Except(availableColumns))
            {
                ret.DisabledColumns.Add(disabledColumn);
            }

            Dictionary<int, Dictionary<string, List<(int, int)>>> assignments =
                compounds.ToDictionary(x => x.InternalCompoundID, x => new Dictionary<string, List<(int, int)>>());

            // Arrange wells
            if (NiceRowArrangementPossible(availableRows.Count, availableColumns.Count, GetTotalNumberOfDoses(compounds), numReplicates))
            {
                ArrangeRowWise(availableRows, availableColumns, plate, compounds, ret, assignments);
            }
            else if (NiceColumnArrangementPossible(availableRows.Count, availableColumns.Count, GetTotalNumberOfDoses(compounds), numReplicates))
            {
                ArrangeColumnWise(availableRows, availableColumns, plate, compounds, ret, assignments);
            }
            else
            {
                ArrangeInOrder(availableRows, availableColumns, plate, compounds, ret, assignments);
            }

            PipetMeaWellAllocator.AllocateWellsToDoses(compounds, plate, assignments);

            return ret;
        }

        /// <summary>
        /// doseCounter runs across all compounds, so the start column shifts right by NumReplicates
        /// after every availableRows.Count doses. lastRow advances by the rows each dose used,
        /// wrapping with modulo.
        /// </summary>
        private static void ArrangeRowWise(List<int> availableRows, List<int> availableColumns, InfoPlate plate, CompoundCollection compounds, WellAllocationInfo allocation, Dictionary<int, Dictionary<string, List<(int, int)>>> assignments)
        {
            int lastRow = 0;
            int doseCounter = 0;
            foreach (var compound in compounds)
            {
                var actualDoses = GetActualDoses(compound.DilutionSeries);
                foreach(var dose in actualDoses)
                {
                    int lastColumn = (doseCounter / availableRows.Count) * allocation.NumReplicates;
                    // Dictionary.Add throws on a repeated dose label within one compound, so
                    // labels must be unique per series.
                    assignments[compound.InternalCompoundID].Add(dose.Label, new List<(int, int)>());

                    for (int j = 0; j < allocation.NumReplicates; j++)
                    {
                        int actualRow = availableRows[(lastRow + (j / availableColumns.Count)) % availableRows.Count];
                        int actualColumn = availableColumns[(lastColumn + j) % availableColumns.Count];
                        int wellID = plate.GetWell(actualColumn, actualRow).ID;

                        allocation.WellsToCompounds.Add(wellID, compound);
                        allocation.AssignedRows.Add(actualRow);
                        allocation.AssignedColumns.Add(actualColumn);
                        if (j == 0)
                            allocation.RowIDPerWellSet.Add(compound.CompoundID + ", " + dose.Label, actualRow);

                        assignments[compound.InternalCompoundID][dose.Label].Add((actualRow, actualColumn));
                    }
                    lastRow += (int)Math.Ceiling((double)allocation.NumReplicates / availableColumns.Count);
                    doseCounter++;
                }
            }
            // The strategy is set to RowWise explicitly, which selects the RowWise branch of the
            // 96-well column-index logic.
            allocation.Strategy = WellAllocationInfo.enAllocationStrategy.RowWise;
        }

        /// <summary>
        /// Mirror of ArrangeRowWise with dose sets stacked down columns. No RowIDPerWellSet entries
        /// are written in this layout.
        /// </summary>
        private static void ArrangeColumnWise(List<int> availableRows, List<int> availableColumns, InfoPlate plate, CompoundCollection compounds, WellAllocationInfo allocation, Dictionary<int, Dictionary<string, List<(int, int)>>> assignments)
        {
            int lastColumn = 0;
            int doseCounter = 0;
            // Arrange column-wise
            foreach (var compound in compounds)
            {
                var actualDoses = GetActualDoses(compound.DilutionSeries);
                foreach (var dose in actualDoses)
                {
                    int lastRow = (doseCounter / availableColumns.Count) * allocation.NumReplicates;
                    assignments[compound.InternalCompoundID].Add(dose.Label, new List<(int, int)>());

                    for (int j = 0; j < allocation.NumReplicates; j++)
                    {
                        int actualRow = availableRows[(lastRow + j) % availableRows.Count];
                        int actualColumn = availableColumns[(lastColumn + (j / availableRows.Count)) % availableColumns.Count];
                        int wellID = plate.GetWell(actualColumn, actualRow).ID;

                        allocation.WellsToCompounds.Add(wellID, compound);
                        allocation.AssignedRows.Add(actualRow);
                        allocation.AssignedColumns.Add(actualColumn);
                        assignments[compound.InternalCompoundID][dose.Label].Add((actualRow, actualColumn));
                    }
                    lastColumn += (int)Math.Ceiling((double)allocation.NumReplicates / availableRows.Count);
                    doseCounter++;
                }
            }
            allocation.Strategy = WellAllocationInfo.enAllocationStrategy.ColumnWise;
        }

        /// <summary>
        /// Reading-order fill over doses; one well cursor wraps to the next available row at the
        /// row end. The replicate clamp keeps it inside the available rows.
        /// </summary>
        private static void ArrangeInOrder(List<int> availableRows, List<int> availableColumns, InfoPlate plate, CompoundCollection compounds, WellAllocationInfo allocation, Dictionary<int, Dictionary<string, List<(int, int)>>> assignments)
        {
            int actualRow = 0;
            int actualColumn = 0;
            foreach (var compound in compounds)
            {
                var actualDoses = GetActualDoses(compound.DilutionSeries);
                foreach (var dose in actualDoses)
                {
                    assignments[compound.InternalCompoundID].Add(dose.Label, new List<(int, int)>());
                    for (int j = 0; j < allocation.NumReplicates; j++)
                    {
                        int row = availableRows[actualRow];
                        int column = availableColumns[actualColumn];
                        int wellID = plate.GetWell(column, row).ID;

                        allocation.WellsToCompounds.Add(wellID, compound);
                        allocation.AssignedRows.Add(row);
                        allocation.AssignedColumns.Add(column);

                        assignments[compound.InternalCompoundID][dose.Label].Add((row, column));

                        actualColumn++;
                        if (actualColumn == availableColumns.Count)
                        {
                            actualColumn = 0;
                            actualRow++;
                        }
                    }
                }
            }
            allocation.Strategy = WellAllocationInfo.enAllocationStrategy.RowWiseBunched;
        }

        /// <summary>
        /// Integer division of available wells by total doses. With zero doses this divides by zero
        /// and throws.
        /// </summary>
        private static int GetMaxReplicates(CompoundCollection compounds, int availableRows, int availableColumns)
        {
            int totalNumberOfDoses = GetTotalNumberOfDoses(compounds);
            int maxNumberOfDosesForEachAllocation = availableColumns * availableRows / totalNumberOfDoses;
            return maxNumberOfDosesForEachAllocation;
        }

        private static int GetTotalNumberOfDoses(CompoundCollection compounds)
        {
            var numberOfActualDosesPerCompound = compounds.Select(x => GetActualDoses(x.DilutionSeries).Count());
            var totalNumberOfDoses = numberOfActualDosesPerCompound.Sum();
            return totalNumberOfDoses;
        }

        /// <summary>
        /// Drops the first series entry, and with a washout phase also the last. A 6-entry series
        /// with washout yields entries 1–4; without washout it yields entries 1–5.
        /// </summary>
        private static IEnumerable<InfoDose> GetActualDoses(DilutionSeries series)
        {
            if(!series.HasWashOutPhase)
                return series.Skip(1);
            
            return series.Skip(1).Take(series.Count - 2);
        }

        /// <summary>
        /// Row-wise test applied to doses. Exactly 5 or 6 doses with at least that many columns
        /// always fails, so such a case falls to the column-wise test. Example: 6 columns, 4 rows,
        /// 8 doses, 2 replicates gives 1 column per dose, ceil(8/4) = 2 doses per row, and 2 × 2 ≤
        /// 6 passes.
        /// </summary>
        private static bool NiceRowArrangementPossible(int rowCount, int columnCount, int doseCount, int numReplicates)
        {
            // Leave last column free in case of 5 or 6 compounds when columnCount == compounds
            if (doseCount == 5 || doseCount == 6)
                if (columnCount >= doseCount)
                    return false;

            // Check if it the wells could be filled row-wise
            int columnsPerDose = (int)Math.Ceiling((double)numReplicates / columnCount);
            if (columnsPerDose > 1)
                // if every compound needs more than a full row
                return (doseCount * columnsPerDose <= rowCount);

            // e.g. 10 compounds need 5 rows, so there are 2 compounds per row.
            // Are 2*4 comps available in a row?
            int compsPerRow = (int)Math.Ceiling((double)doseCount / rowCount);
            return (numReplicates * compsPerRow <= columnCount);
        }
        /// <summary>
        /// Column-wise test for doses. Example: 4 rows, 6 columns, 6 doses, 3 replicates gives 1
        /// row per dose, ceil(6/6) = 1 dose per column, and 3 ≤ 4 passes.
        /// </summary>
        private static bool NiceColumnArrangementPossible(int rowCount, int columnCount, int doseCount, int numReplicates)
        {
            // Check if iterating over the rows instead of over the columns same would result in a perfect arrangement
            int rowsPerDose = (int)Math.Ceiling((double)numReplicates / rowCount);
            if (rowsPerDose > 1)
                // if every compound needs more than a full row
                return (doseCount * rowsPerDose <= columnCount);

            // e.g. 10 compounds need 5 rows, so there are 2 compounds per row.
            // Are 2*4 comps available in a row?
            int dosesPerColumn = (int)Math.Ceiling((double)doseCount / columnCount);
            return (numReplicates * dosesPerColumn <= rowCount);
        }
    }
}
