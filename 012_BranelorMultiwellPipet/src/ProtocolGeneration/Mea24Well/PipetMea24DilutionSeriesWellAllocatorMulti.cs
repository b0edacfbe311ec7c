using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration.Mea24Well
{
    /// <summary>
    /// Implements custom compound allocation and transfer step generation for dilution series on 24-well MEA.
    /// 
    /// For each compound, a dilution series is created using any row of the MixingPlate and all suitable columns. Via multiple transfers, each dose is distributed multiple times over the whole column.
    /// e.g.: A-0 -> E-1, A-1 -> F-1, A-2 -> E-1, A-3 -> F-1, B-0 -> E-2, ...
    /// 
    /// </summary>
    public class PipetMea24DilutionSeriesWellAllocatorMulti : Mea96Well.PipetMea96DilutionSeriesWellAllocator
    {
        public PipetMea24DilutionSeriesWellAllocatorMulti(PipetAutomationSettings set, InfoPlate meaPlate) : base(set, meaPlate)
        {

        }

        /// <summary>
        /// Each well set uses every second mix-plate row, e.g. well set row 2 maps to mix-plate row
        /// 4.
        /// </summary>
        protected override int GetRowIndexForStep(PrepareStep step, int compoundIndex)
        {
            return settings.WellAllocation.RowIDPerWellSet[step.AssociatedWellSetID] * 2;
        }
    }

    /// <summary>
    /// Implements custom compound allocation and transfer step generation for dilution series on 24-well MEA.
    /// 
    /// For each compound, a dilution series is created using all suitable rows and columns. Via multiple transfers, each dose is distributed multiple times over the whole column.
    /// e.g.: A-0 -> E-1, B-1 -> F-1, A-2 -> E-1, B-3 -> F-1, 
    /// A-0 -> E-2, ...
    /// 
    /// </summary>
    public class PipetMea24DilutionSeriesWellAllocatorSingle : BasePipetDilutionSeriesWellAllocator
    {
        public PipetMea24DilutionSeriesWellAllocatorSingle(PipetAutomationSettings set, InfoPlate meaPlate) : base(set, meaPlate)
        {

        }

        internal override List<int> GetNumberOfMixPlateColumnsNeededForApplication(List<(Compound compound, List<PrepareStep> preparationSteps)> preparations)
        {
            // Compounds fill mix-plate rows first; the count of column sets is rounded up, e.g. 10
            // compounds on 8 rows give 2 sets.
            int numberOfPreparations = (int)Math.Ceiling((double)preparations.Count / this.mixPlate.Rows);
            // The first series entry is excluded, so only the doses are counted.
            var doseCountPerCompoundSeries = preparations.Select(x => x.compound.DilutionSeries.Count - 1).ToList();
            List<int> numberOfColumnsNeededForApplication = new List<int>();
            for (int columnSetIndex = 0; columnSetIndex < numberOfPreparations; columnSetIndex++)
            {
                int doseCountMaxOfRow = 0;
                for (int rowIndexInColumnSet = 0; rowIndexInColumnSet < mixPlate.Rows; rowIndexInColumnSet++)
                {
                    var compoundSetIndex = columnSetIndex * mixPlate.Rows + rowIndexInColumnSet;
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
            // Doses are counted without the first entry and, with a wash-out phase, also without
            // the last; the total is spread over tip-rack rows and rounded up, e.g. 13 doses on 8
            // rows need 2 columns.
            int numberOfTransferableRows = (int)Math.Ceiling((double)this.settings.Compounds.Sum(x => (x.DilutionSeries.Count - (x.DilutionSeries.HasWashOutPhase ? 2 : 1))) / this.settings.TipRack.Rows);
            return numberOfTransferableRows;
        }

        internal override int GetColumnIndexForStep(List<(Compound compound, List<PrepareStep> preparationSteps)> preparations, List<int> numberOfColumnsNeededForApplication, Compound compound, int stepIndex)
        {
            // FindIndex returns -1 for an absent compound, which would make the preparation lookup
            // below throw.
            var compoundIndex = preparations.FindIndex(x => x.compound == compound);
            var compoundColumnSetIndex = compoundIndex / settings.MixingPlate.Rows;
            var columnsNeededForPreviousMixPlateColumns = numberOfColumnsNeededForApplication.Take(compoundColumnSetIndex).Sum();

            // Cumulative series run right to left within the block; otherwise steps run left to
            // right from the block start.
            if (settings.CumulativeDilutionSeries)
                return columnsNeededForPreviousMixPlateColumns + preparations[compoundIndex].preparationSteps.Count - stepIndex - 1;
            else
                return columnsNeededForPreviousMixPlateColumns + stepIndex;
        }

        protected override int GetRowIndexForStep(PrepareStep step, int compoundIndex)
        {
            // Compounds cycle through mix-plate rows, e.g. on 8 rows compound 9 uses row 1.
            return compoundIndex % this.mixPlate.Rows;
        }
    }
}
