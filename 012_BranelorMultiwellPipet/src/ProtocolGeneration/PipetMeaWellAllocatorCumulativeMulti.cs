/*
 * Places each compound in one well set: a single row holding numReplicates adjacent available
 * columns. AllocateWells first lowers the replicate count so that every compound fits. It then
 * reorders the shared compound collection in place and fills the available rows top to bottom
 * before moving one replicate-wide block of columns to the right. The row/column pairs for each
 * compound go to PipetMeaWellAllocator.AllocateWellsToCompounds. The returned WellAllocationInfo
 * records the wells, the disabled rows and columns, and the row of each well set.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration
{
    internal static class PipetMeaWellAllocatorCumulativeMulti
    {
        /// <summary>
        /// Rounds up, so a leftover compound still claims a column block: 10 compounds over 4 rows
        /// puts 3 compounds in the fullest row.
        /// </summary>
        private static int GetMaxCompoundsPerRow(int numCompounds, int availableRows)
        {
            return (int)Math.Ceiling((double)numCompounds / availableRows);
        }

        /// <summary>
        /// Each compound in a row needs one block of replicate columns, so the fullest row's
        /// compounds share the columns: 10 compounds, 4 rows and 12 columns give 12 / 3 = 4
        /// replicates. Integer division drops columns that cannot hold a full block.
        /// </summary>
        private static int GetMaxReplicates(int numCompounds, int availableRows, int availableColumns)
        {
            int maxCompoundsPerRow = GetMaxCompoundsPerRow(numCompounds, availableRows);
            return availableColumns / maxCompoundsPerRow;
        }

        public static WellAllocationInfo AllocateWells(ICompoundSettings settings, List<int> availableRows, List<int> availableColumns, int numReplicates, InfoPlate plate)
        {
            CompoundCollection compounds = settings.Compounds;
            int maxReplicates = GetMaxReplicates(compounds.Count, availableRows.Count, availableColumns.Count);
            // Zero means that even one replicate per compound does not fit in the available
            // columns.
            if (maxReplicates <= 0)
            {
                throw new ArgumentException("Insufficient wells!");
            }
            numReplicates = Math.Min(numReplicates, maxReplicates);
            // Runs before the dictionary and the placement loop so both see the new order; it
            // changes settings.Compounds itself.
            OptimizeCompoundOrder(compounds, availableRows.Count);
            WellAllocationInfo allocation = new WellAllocationInfo();
            allocation.NumWellSets = compounds.Count;
            allocation.NumReplicates = numReplicates;
            // Plate rows are numbered from 0, and any index not listed as available is recorded as
            // disabled.
            foreach (int disabledRow in Enumerable.Except(Enumerable.Range(0, plate.Rows), availableRows))
            {
                allocation.DisabledRows.Add(disabledRow);
            }
            foreach (int disabledColumn in Enumerable.Except(Enumerable.Range(0, plate.Columns), availableColumns))
            {
                allocation.DisabledColumns.Add(disabledColumn);
            }
            Dictionary<int, List<ValueTuple<int, int>>> compoundsToAssignedWells = Enumerable.ToDictionary(compounds, (Compound x) => x.InternalCompoundID, (Compound x) => new List<ValueTuple<int, int>>());
            for (int compoundIndex = 0; compoundIndex < compounds.Count; compoundIndex++)
            {
                Compound compound = compounds[compoundIndex];
                // Compounds fill the available rows first, then move to the next column block:
                // with 4 rows and 3 replicates, compound index 5 lands in availableRows[1],
                // starting at availableColumns[3].
                int startColumnIndex = compoundIndex / availableRows.Count * allocation.NumReplicates;
                for (int replicate = 0; replicate < allocation.NumReplicates; replicate++)
                {
                    int row = availableRows[compoundIndex % availableRows.Count];
                    int column = availableColumns[startColumnIndex + replicate];
                    int wellId = plate.GetWell(column, row).ID;
                    allocation.WellsToCompounds.Add(wellId, compound);
                    allocation.AssignedRows.Add(row);
                    allocation.AssignedColumns.Add(column);
                    // Only the first replicate records the row, keyed by CompoundID, so each well
                    // set maps to one row.
                    if (replicate == 0)
                    {
                        allocation.RowIDPerWellSet.Add(compound.CompoundID, row);
                    }
                    compoundsToAssignedWells[compound.InternalCompoundID].Add(new ValueTuple<int, int>(row, column));
                }
            }
            PipetMeaWellAllocator.AllocateWellsToCompounds(settings, plate, compoundsToAssignedWells);
            return allocation;
        }

        /// <summary>
        /// Reorders only when a row holds more than one compound and the dilution series lengths
        /// differ, putting the longest series first. OrderByDescending is stable, so compounds with
        /// equal counts keep their relative order.
        /// </summary>
        private static void OptimizeCompoundOrder(CompoundCollection compounds, int availableRows)
        {
            int maxCompoundsPerRow = GetMaxCompoundsPerRow(compounds.Count, availableRows);
            IEnumerable<int> dilutionCounts = Enumerable.Select(compounds, (Compound x) => x.DilutionSeries.Count);
            if (maxCompoundsPerRow > 1 && Enumerable.Count(Enumerable.Distinct(dilutionCounts)) > 1)
            {
                // Materialised to a list before Clear, since the lazy query reads the collection
                // that is about to be emptied.
                List<Compound> sortedCompounds = Enumerable.ToList(Enumerable.OrderByDescending(compounds, (Compound x) => x.DilutionSeries.Count));
                compounds.Clear();
                compounds.AddRange(sortedCompounds);
            }
        }
    }
}
