using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Pipet.ProtocolGeneration.Mea24Well;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration
{
    public static class PipetMeaWellAllocator
    {

        /// <summary>
        /// Consecutively assigns wells to compounds and controls with given replications, considering presets of the compounds
        /// </summary>
        /// <param name="settings">The pipet automation settings to be allocated with MEA wells</param>
        /// <param name="availableRows">A list of rows, that can be allocated, 0 indexed</param>
        /// <param name="availableColumns">A list of columns that can be allocated, 0 indexed</param>
        /// <param name="numReplicates">Number of replications for a single compound</param>
        /// <param name="plate">The specific plate type for this assignment, used to derive columns and rows</param>
        /// <returns>Numerical assignment of wells for individual compounds.</returns>
        public static WellAllocationInfo AllocateWells(
            PipetAutomationSettings settings,
            List<int> availableRows, List<int> availableColumns,
            int numReplicates, InfoPlate plate)
        {
            // Only 24- and 96-well plates are accepted. Single-pipette allocators are used only
            // for 24 wells without the multi pipette, and every other case goes to the multi
            // allocators.
            if (plate.WellCount != 24 && plate.WellCount != 96)
            {
                throw new ArgumentException("Invalid plate, only 24 and 96 wells are supported!");
            }
            // Indices are 0-based and must lie inside the plate, otherwise later GetWell lookups
            // would fall outside it.
            if (availableRows.Any(x => x < 0 || x >= plate.Rows) || availableColumns.Any(x => x < 0 || x >= plate.Columns))
            {
                throw new ArgumentException("Rows and columns must be present on the plate!");
            }

            if (settings.CumulativeDilutionSeries)
            {
                if (plate.WellCount == 24 && !settings.UseMultiPipetteFor24Well)
                {
                    return PipetMea24WellAllocatorCumulativeSingle.AllocateWells(settings, availableRows, availableColumns, numReplicates, plate);
                }
                else
                {
                    return PipetMeaWellAllocatorCumulativeMulti.AllocateWells(settings, availableRows, availableColumns, numReplicates, plate);
                }
            }
            else
            {
                if (plate.WellCount == 24 && !settings.UseMultiPipetteFor24Well)
                {
                    return PipetMea24WellAllocatorNonCumulativeSingle.AllocateWells(settings, availableRows, availableColumns, numReplicates, plate);
                }
                else
                {
                    return PipetMeaWellAllocatorNonCumulativeMulti.AllocateWells(settings, availableRows, availableColumns, numReplicates, plate);
                }
            }
        }

        /// <summary>
        /// 'Sow' wells on the application plate.
        /// </summary>
        /// <param name="settings">All settings for the Pipet application. Will be modified!</param>
        /// <param name="plate">A definition of the MEA plate.</param>
        /// <param name="assignments">A dictionary mapping the compound ID (<see cref="Compound.InternalCompoundID"/>) to a list of well coordinates (x = column, y = row, 0-indexed).</param>
        public static void AllocateWellsToCompounds(ICompoundSettings settings, InfoPlate plate, Dictionary<int, List<(int x, int y)>> assignments)
        {
            CompoundCollectionConfigurator collectionConfigurator = new CompoundCollectionConfigurator(settings);

            foreach (Compound compound in settings.Compounds)
            {
                // All wells are eventually replaced. IDs are assigned consecutively and wells need an initial ID (-1 being a sane value).
                compound.AddWell(-1, compound.DilutionSeries);
            }

            foreach (KeyValuePair<int, List<(int x, int y)>> assignment in assignments)
            {
                // Coordinates are stored as (x = column, y = row), while GetWell takes row first,
                // hence the swapped order.
                List<int> wellIds = assignment.Value.Select(x => plate.GetWell(x.y, x.x).ID).ToList();

                // Find returns null for an ID that is not among the compounds, and the next call
                // receives that null.
                Compound compound = settings.Compounds.Find(x => x.InternalCompoundID == assignment.Key);
                collectionConfigurator.AssignWellsToCompound(compound, wellIds);
                compound.RemoveWell(-1);
            }

        }

        /// <summary>
        /// 'Sow' wells on the application plate - fractionate wells by DIV and thus create one substance instance per DIV.
        /// </summary>
        /// <param name="compounds">A collection of compounds, containing substances to be placed on the application plate.</param>
        /// <param name="plate">A definition of the MEA plate.</param>
        /// <param name="assignments">A dictionary mapping the compound ID (<see cref="Compound.InternalCompoundID"/>) to a well assignment (see <see cref="CompoundWellAssignment"/>) for their DIVs.</param>
        public static void AllocateWellsToDoses(CompoundCollection compounds, InfoPlate plate, Dictionary<int, Dictionary<string, List<(int x, int y)>>> assignments)
        {
            // Copies of the dilution series are taken before wells are cleared, so the wash-out
            // flag is read from the series as it was before this reallocation.
            Dictionary<int, DilutionSeries> seriesLut = compounds.ToDictionary(x => x.InternalCompoundID, x =>
            {
                DilutionSeries ret = new DilutionSeries(DilutionSeries.enSeriesType.Numeric);
                ret.Copy(x.DilutionSeries);
                return ret;
            });

            foreach (KeyValuePair<int, Dictionary<string, List<(int x, int y)>>> compoundAssignment in assignments)
            {
                Compound compound = compounds.Find(x => x.InternalCompoundID == compoundAssignment.Key);
                // Existing wells are dropped, so the compound ends up with only the wells listed
                // for its DIVs.
                compound.ClearWells();

                foreach (KeyValuePair<string, List<(int x, int y)>> wellAssignment in compoundAssignment.Value)
                {
                    List<int> wellIds = wellAssignment.Value.Select(x => plate.GetWell(x.y, x.x).ID).ToList();
                    // Controls get a single-dose series per DIV and other compounds get a
                    // cumulative one. Both are named "Control, " followed by the DIV key.
                    DilutionSeries series = compound.IsControl
                        ? new DilutionSeries("Control, " + wellAssignment.Key, DilutionSeries.enSeriesType.Labelled)
                        : new DilutionSeries("Control, " + wellAssignment.Key, DilutionSeries.enSeriesType.Numeric);

                    if (seriesLut[compound.InternalCompoundID].HasWashOutPhase)
                    {
                        series.AddWashOut();
                    }
                    compound.AddWells(wellIds, series);
                }
            }
        }
    }
}
