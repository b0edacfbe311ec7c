/*
 * Assigns the wells of an MEA plate to compounds for cumulative dilution series, one well set of
 * NumReplicates wells per compound. AllocateWells clamps the replicate count to what the available
 * wells allow, records the plate rows and columns that are not available, then picks a layout:
 * row-wise if the row test passes, otherwise column-wise if the column test passes, otherwise a
 * plain fill in reading order. The chosen Arrange method fills the shared WellAllocationInfo and a
 * (row, column) list per InternalCompoundID. AllocateWellsToCompounds then consumes those lists.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration.Mea24Well
{
    internal static class PipetMea24WellAllocatorCumulativeSingle
    {
        /// <summary>
        /// Arranges the wells of the MEA according to the specified parameters. Compounds are distributed over the available wells.
        /// row-wise or column-wise. If parameters cannot be arranged nicely, fills row-wise.
        /// </summary>
        public static WellAllocationInfo AllocateWells(ICompoundSettings settings, List<int> availableRows, List<int> availableColumns, int numReplicates, InfoPlate plate)
        {
            var compounds = settings.Compounds;

            // Integer division of the available well count by the compound count: 4 rows × 6
            // columns with 5 compounds gives 24 / 5 = 4 replicates at most. With no compounds this
            // divides by zero and throws DivideByZeroException.
            int maxReplicates = availableRows.Count * availableColumns.Count / compounds.Count;
            if (maxReplicates <= 0)
            {
                throw new ArgumentException("Insufficient wells!");
            }
            // The requested count is only ever lowered here, never raised, so compounds ×
            // numReplicates never exceeds the available wells.
            numReplicates = Math.Min(numReplicates, maxReplicates); // clamp just in case

            var ret = new WellAllocationInfo();
            ret.NumWellSets = compounds.Count;
            ret.NumReplicates = numReplicates;

            // Every plate row not listed as available is marked disabled; entries in availableRows
            // outside the plate range are simply not matched.
            foreach (int disabledRow in Enumerable.Range(0, plate.Rows).Except(availableRows))
            {
                ret.DisabledRows.Add(disabledRow);
            }

            foreach (int disabledColumn in Enumerable.Range(0, plate.Columns).Except(availableColumns))
            {
                ret.DisabledColumns.Add(disabledColumn);
            }

            // ToDictionary throws if two compounds share an InternalCompoundID, so those IDs must
            // be unique.
            Dictionary<int, List<(int, int)>> assignments =
                compounds.ToDictionary(x => x.InternalCompoundID, x => new List<(int, int)>());

            // Arrange wells
            if (NiceRowArrangementPossible(availableRows.Count, availableColumns.Count, compounds.Count, numReplicates))
            {
                ArrangeRowWise(availableRows, availableColumns, plate, compounds, ret, assignments);
            }
            else if (NiceColumnArrangementPossible(availableRows.Count, availableColumns.Count, compounds.Count, numReplicates))
            {
                ArrangeColumnWise(availableRows, availableColumns, plate, compounds, ret, assignments);
            }
            else
            {
                ArrangeInOrder(availableRows, availableColumns, plate, compounds, ret, assignments);
            }

            // The per-compound (row, column) lists collected by the chosen layout are handed on
            // here; the returned WellAllocationInfo carries the layout metadata.
            PipetMeaWellAllocator.AllocateWellsToCompounds(settings, plate, assignments);

            return ret;
        }

        /// <summary>
        /// Walks the available wells in reading order with one cursor, so a compound's replicates
        /// may wrap onto the next row. Example with 6 columns and 4 replicates: compound 0 gets row
        /// 0 columns 0–3, compound 1 gets row 0 columns 4–5 and row 1 columns 0–1. The clamp in
        /// AllocateWells keeps the cursor inside the available rows.
        /// </summary>
        private static void ArrangeInOrder(List<int> availableRows, List<int> availableColumns, InfoPlate plate, CompoundCollection compounds, WellAllocationInfo allocation, Dictionary<int, List<(int, int)>> assignments)
        {
            int actualRow = 0;
            int actualColumn = 0;
            foreach (var compound in compounds)
            {
                for (int j = 0; j < allocation.NumReplicates; j++)
                {
                    int row = availableRows[actualRow];
                    int column = availableColumns[actualColumn];
                    int wellID = plate.GetWell(column, row).ID;

                    allocation.WellsToCompounds.Add(wellID, compound);
                    allocation.AssignedRows.Add(row);
                    allocation.AssignedColumns.Add(column);

                    assignments[compound.InternalCompoundID].Add((row, column));

                    actualColumn++;
                    if (actualColumn == availableColumns.Count)
                    {
                        actualColumn = 0;
                        actualRow++;
                    }
                }
            }
            allocation.Strategy = WellAllocationInfo.enAllocationStrategy.RowWiseBunched;
        }

        /// <summary>
        /// Stacks each compound's replicates down a column and moves right by as many columns as
        /// one compound needs. Example with 4 rows, 6 columns, 6 compounds and 3 replicates: each
        /// step adds ceil(3/4) = 1, so compound i fills column i, rows 0–2.
        /// </summary>
        private static void ArrangeColumnWise(List<int> availableRows, List<int> availableColumns, InfoPlate plate, CompoundCollection compounds, WellAllocationInfo allocation, Dictionary<int, List<(int, int)>> assignments)
        {
            int lastColumn = 0;
            // Arrange column-wise
            for (int i = 0; i < compounds.Count; i++)
            {
                var compound = compounds[i];
                // After every availableColumns.Count compounds the starting row moves down by
                // NumReplicates, placing the next band of compounds below the first.
                int lastRow = (i / availableColumns.Count) * allocation.NumReplicates;

                for (int j = 0; j < allocation.NumReplicates; j++)
                {
                    int actualRow = availableRows[(lastRow + j) % availableRows.Count];
                    // Replicates beyond the row count spill into the following column (j / rows);
                    // both indices wrap with modulo.
                    int actualColumn = availableColumns[(lastColumn + (j / availableRows.Count)) % availableColumns.Count];
                    int wellID = plate.GetWell(actualColumn, actualRow).ID;

                    allocation.WellsToCompounds.Add(wellID, compound);
                    allocation.AssignedRows.Add(actualRow);
                    allocation.AssignedColumns.Add(actualColumn);

                    assignments[compound.InternalCompoundID].Add((actualRow, actualColumn));

                }
                lastColumn += (int)Math.Ceiling((double)allocation.NumReplicates / availableRows.Count);
            }
            allocation.Strategy = WellAllocationInfo.enAllocationStrategy.ColumnWise;
        }

        /// <summary>
        /// Mirror of ArrangeColumnWise: replicates run along a row, and each compound moves the row
        /// cursor down by the rows it used. The start column shifts right by NumReplicates after
        /// every availableRows.Count compounds.
        /// </summary>
        private static void ArrangeRowWise(List<int> availableRows, List<int> availableColumns, InfoPlate plate, CompoundCollection compounds, WellAllocationInfo allocation, Dictionary<int, List<(int, int)>> assignments)
        {

            int lastRow = 0;
            // Arrange row-wise
            for (int i = 0; i < compounds.Count; i++)
            {
                var compound = compounds[i];
                int lastColumn = (i / availableRows.Count) * allocation.NumReplicates;

                for (int j = 0; j < allocation.NumReplicates; j++)
                {
                    int actualRow = availableRows[(lastRow + (j / availableColumns.Count)) % availableRows.Count];
                    int actualColumn = availableColumns[(lastColumn + j) % availableColumns.Count];
                    int wellID = plate.GetWell(actualColumn, actualRow).ID;

                    allocation.WellsToCompounds.Add(wellID, compound);
                    allocation.AssignedRows.Add(actualRow);
                    allocation.AssignedColumns.Add(actualColumn);
                    // Only the first replicate's row is recorded per compound, keyed by
                    // CompoundID.
                    if (j == 0)
                        allocation.RowIDPerWellSet.Add(compound.CompoundID, actualRow);

                    assignments[compound.InternalCompoundID].Add((actualRow, actualColumn));
                }
                // The strategy keeps the RowWise default of WellAllocationInfo, so the RowWise
                // branch of the transfer column logic is taken for this layout.
                lastRow += (int)Math.Ceiling((double)allocation.NumReplicates / availableColumns.Count);
            }
        }

        /// <summary>
        /// Test for the row-wise layout. Example: 4 rows, 6 columns, 3 compounds, 4 replicates
        /// gives ceil(4/6) = 1 column per compound and ceil(3/4) = 1 compound per row, and 4 × 1 ≤
        /// 6 passes. With 8 replicates each compound needs 2 rows, and 3 × 2 &gt; 4 fails.
        /// </summary>
        private static bool NiceRowArrangementPossible(int rowCount, int columnCount, int compoundCount, int numReplicates)
        {
            // Leave last column free in case of 5 or 6 compounds when columnCount == compounds
            if (compoundCount == 5 || compoundCount == 6)
                if (columnCount >= compoundCount)
                    return false;

            // Check if it the wells could be filled row-wise
            int columnsPerComp = (int)Math.Ceiling((double)numReplicates / columnCount);
            if (columnsPerComp > 1)
                // if every compound needs more than a full row
                return (compoundCount * columnsPerComp <= rowCount);

            // e.g. 10 compounds need 5 rows, so there are 2 compounds per row.
            // Are 2*4 comps available in a row?
            int compsPerRow = (int)Math.Ceiling((double)compoundCount / rowCount);
            return (numReplicates * compsPerRow <= columnCount);
        }
        /// <summary>
        /// Same test with rows and columns swapped. Example: 4 rows, 6 columns, 6 compounds, 3
        /// replicates gives ceil(3/4) = 1 row per compound and ceil(6/6) = 1 compound per column,
        /// and 3 × 1 ≤ 4 passes.
        /// </summary>
        private static bool NiceColumnArrangementPossible(int rowCount, int columnCount, int compoundCount, int numReplicates)
        {
            // Check if iterating over the rows instead of over the columns same would result in a perfect arrangement
            int rowsPerComp = (int)Math.Ceiling((double)numReplicates / rowCount);
            if (rowsPerComp > 1)
                // if every compound needs more than a full row
                return (compoundCount * rowsPerComp <= columnCount);

            // e.g. 10 compounds need 5 rows, so there are 2 compounds per row.
            // Are 2*4 comps available in a row?
            int compsPerColumn = (int)Math.Ceiling((double)compoundCount / columnCount);
            return (numReplicates * compsPerColumn <= rowCount);
        }
    }
}
