/*
 * Gives every dose of every compound its own well set of numReplicates wells in one row. A
 * compound's doses are its dilution series minus the first entry, and also minus the last entry
 * when there is a wash-out phase. AllocateWells caps the replicates by the total dose count, then
 * chooses between two layouts. The row-wise layout puts each compound in a row with its doses side
 * by side, and is used when NiceRowArrangementPossible finds enough columns; otherwise the compact
 * layout stacks doses down the rows. Both layouts fill the shared WellAllocationInfo, set its
 * Strategy, and pass per-dose row/column pairs to PipetMeaWellAllocator.AllocateWellsToDoses.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration
{
    internal static class PipetMeaWellAllocatorNonCumulativeMulti
    {
        public static WellAllocationInfo AllocateWells(ICompoundSettings settings, List<int> availableRows, List<int> availableColumns, int numReplicates, InfoPlate plate)
        {
            CompoundCollection compounds = settings.Compounds;
            int maxReplicates = GetMaxReplicates(compounds, availableRows.Count, availableColumns.Count);
            if (maxReplicates <= 0)
            {
                throw new ArgumentException("Insufficient wells!");
            }
            numReplicates = Math.Min(numReplicates, maxReplicates);
            WellAllocationInfo allocation = new WellAllocationInfo();
            // Well sets count doses, not compounds, because each dose gets its own row of
            // replicates.
            allocation.NumWellSets = GetTotalNumberOfDoses(compounds);
            allocation.NumReplicates = numReplicates;
            foreach (int disabledRow in Enumerable.Except(Enumerable.Range(0, plate.Rows), availableRows))
            {
                allocation.DisabledRows.Add(disabledRow);
            }
            foreach (int disabledColumn in Enumerable.Except(Enumerable.Range(0, plate.Columns), availableColumns))
            {
                allocation.DisabledColumns.Add(disabledColumn);
            }
            // Per-compound dose counts drive the layout choice; the check sorts this list in
            // place.
            List<int> numDosesPerCompound = Enumerable.ToList(Enumerable.Select(compounds, (Compound x) => Enumerable.Count(GetActualDoses(x.DilutionSeries))));
            if (NiceRowArrangementPossible(availableRows.Count, availableColumns.Count, numReplicates, numDosesPerCompound))
            {
                CreateRowWiseAllocation(availableRows, availableColumns, plate, compounds, allocation);
            }
            else
            {
                CreateCompactAllocation(availableRows, availableColumns, plate, compounds, allocation);
            }
            return allocation;
        }

        private static void CreateRowWiseAllocation(List<int> availableRows, List<int> availableColumns, InfoPlate plate, CompoundCollection compounds, WellAllocationInfo allocation)
        {
            // Nested by compound ID, then dose label; adding the same dose label twice for one
            // compound makes Dictionary.Add throw.
            Dictionary<int, Dictionary<string, List<ValueTuple<int, int>>>> compoundsToAssignedWells = Enumerable.ToDictionary(compounds, (Compound x) => x.InternalCompoundID, (Compound x) => new Dictionary<string, List<ValueTuple<int, int>>>());
            // columnOffset is where the current group of rows starts, and blockWidth is that
            // group's width, taken from the first compound placed in it.
            int columnOffset = 0;
            int rowIndex = 0;
            int blockWidth = 0;
            // Longest series come first, so each group of rows starts with its widest compound.
            foreach (Compound compound in Enumerable.OrderByDescending(compounds, (Compound x) => x.DilutionSeries.Count))
            {
                // A rowIndex of 0 marks the first compound of a new column group, and its doses
                // times replicates set where the next group starts: 5 doses and 2 replicates give
                // a width of 10.
                if (rowIndex == 0)
                {
                    blockWidth = Enumerable.Count(GetActualDoses(compound.DilutionSeries)) * allocation.NumReplicates;
                }
                foreach (InfoDose dose in GetActualDoses(compound.DilutionSeries))
                {
                    compoundsToAssignedWells[compound.InternalCompoundID].Add(dose.Label, new List<ValueTuple<int, int>>());
                    for (int replicate = 0; replicate < allocation.NumReplicates; replicate++)
                    {
                        int row = availableRows[rowIndex % availableRows.Count];
                        // IndexOf finds the dose's place in the full series, and subtracting 1
                        // accounts for the skipped first entry, so the first actual dose starts at
                        // column 0 of the block. The dose at index 3 with 2 replicates, replicate
                        // 1, gives (3 - 1) * 2 + 1 = 5.
                        int columnIndex = (compound.DilutionSeries.IndexOf(dose) - 1) * allocation.NumReplicates + replicate;
                        int column = availableColumns[columnOffset + columnIndex];
                        int wellId = plate.GetWell(column, row).ID;
                        allocation.WellsToCompounds.Add(wellId, compound);
                        allocation.AssignedRows.Add(row);
                        allocation.AssignedColumns.Add(column);
                        if (replicate == 0)
                        {
                            // Keyed by compound ID plus dose label, so each dose's well set maps
                            // to its row.
                            allocation.RowIDPerWellSet.Add(compound.CompoundID + ", " + dose.Label, row);
                        }
                        compoundsToAssignedWells[compound.InternalCompoundID][dose.Label].Add(new ValueTuple<int, int>(row, column));
                    }
                }
                rowIndex++;
                // After one compound per available row, goes back to the top row and moves right
                // by the group's width.
                if (rowIndex % availableRows.Count == 0)
                {
                    rowIndex = 0;
                    columnOffset += blockWidth;
                }
            }
            allocation.Strategy = WellAllocationInfo.enAllocationStrategy.RowWise;
            PipetMeaWellAllocator.AllocateWellsToDoses(compounds, plate, compoundsToAssignedWells);
        }

        private static void CreateCompactAllocation(List<int> availableRows, List<int> availableColumns, InfoPlate plate, CompoundCollection compounds, WellAllocationInfo allocation)
        {
            Dictionary<int, Dictionary<string, List<ValueTuple<int, int>>>> compoundsToAssignedWells = Enumerable.ToDictionary(compounds, (Compound x) => x.InternalCompoundID, (Compound x) => new Dictionary<string, List<ValueTuple<int, int>>>());
            // doseIndex counts doses across all compounds, so one compound's doses can continue
            // into the next column block.
            int doseIndex = 0;
            foreach (Compound compound in compounds)
            {
                foreach (InfoDose dose in GetActualDoses(compound.DilutionSeries))
                {
                    // Doses fill the rows first, then shift right by one replicate block: with 4
                    // rows and 2 replicates, doseIndex 6 uses availableRows[2] and
                    // availableColumns[2] and [3].
                    int startColumnIndex = doseIndex / availableRows.Count * allocation.NumReplicates;
                    compoundsToAssignedWells[compound.InternalCompoundID].Add(dose.Label, new List<ValueTuple<int, int>>());
                    for (int replicate = 0; replicate < allocation.NumReplicates; replicate++)
                    {
                        int row = availableRows[doseIndex % availableRows.Count];
                        int column = availableColumns[startColumnIndex + replicate];
                        int wellId = plate.GetWell(column, row).ID;
                        allocation.WellsToCompounds.Add(wellId, compound);
                        allocation.AssignedRows.Add(row);
                        allocation.AssignedColumns.Add(column);
                        if (replicate == 0)
                        {
                            allocation.RowIDPerWellSet.Add(compound.CompoundID + ", " + dose.Label, row);
                        }
                        compoundsToAssignedWells[compound.InternalCompoundID][dose.Label].Add(new ValueTuple<int, int>(row, column));
                    }
                    doseIndex++;
                }
            }
            allocation.Strategy = WellAllocationInfo.enAllocationStrategy.ColumnWiseBunched;
            PipetMeaWellAllocator.AllocateWellsToDoses(compounds, plate, compoundsToAssignedWells);
        }

        /// <summary>
        /// Rounded up: 10 doses over 4 rows puts 3 doses in the fullest row.
        /// </summary>
        private static int GetMaxDosesPerRow(int numDoses, int availableRows)
        {
            return (int)Math.Ceiling((double)numDoses / availableRows);
        }

        /// <summary>
        /// Computed from the total dose count whichever layout is chosen: 10 doses, 4 rows and 12
        /// columns give 12 / 3 = 4 replicates.
        /// </summary>
        private static int GetMaxReplicates(CompoundCollection compounds, int availableRows, int availableColumns)
        {
            int maxDosesPerRow = GetMaxDosesPerRow(GetTotalNumberOfDoses(compounds), availableRows);
            return availableColumns / maxDosesPerRow;
        }

        private static int GetTotalNumberOfDoses(CompoundCollection compounds)
        {
            return Enumerable.Sum(Enumerable.Select(compounds, (Compound x) => Enumerable.Count(GetActualDoses(x.DilutionSeries))));
        }

        /// <summary>
        /// Entry 0 of a series is dropped in both branches, and with a wash-out phase Take(Count -
        /// 2) also drops the last entry: 6 entries with wash-out leave entries 1 to 4.
        /// </summary>
        private static IEnumerable<InfoDose> GetActualDoses(DilutionSeries series)
        {
            if (!series.HasWashOutPhase)
            {
                return Enumerable.Skip<InfoDose>(series, 1);
            }
            return Enumerable.Take(Enumerable.Skip<InfoDose>(series, 1), series.Count - 2);
        }

        /// <summary>
        /// Once the counts are sorted largest first, every availableRows-th entry is the widest
        /// compound of its group of rows, and these widths times the replicates are summed. Counts
        /// 5, 3, 3, 2 with 2 rows and 2 replicates need 5 * 2 + 3 * 2 = 16 columns.
        /// </summary>
        private static bool NiceRowArrangementPossible(int availableRows, int availableColumns, int numReplicates, List<int> numDosesPerCompound)
        {
            // The reversed comparison sorts in descending order, changing the caller's list in
            // place.
            Comparer<int> comparer = Comparer<int>.Create((int a, int b) => b.CompareTo(a));
            numDosesPerCompound.Sort(comparer);
            int requiredColumns = 0;
            for (int i = 0; i < numDosesPerCompound.Count; i += availableRows)
            {
                requiredColumns += numDosesPerCompound[i] * numReplicates;
            }
            return requiredColumns <= availableColumns;
        }
    }
}
