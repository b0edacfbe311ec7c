using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Pipet.ProtocolGeneration.Templates;
using Branelor.Multiwell.Settings.Pipetting;

namespace Branelor.Multiwell.Pipet.Utilities
{
    public class CommonDiluentVolume
    {
        private readonly PipetAutomationSettings settings;

        public CommonDiluentVolume(PipetAutomationSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// This takes a list of columns, each with a list of compound positions, and returns a dictionary with each plateID and columnID having the volume of diluent
        /// can be dispensed in a single command.
        /// </summary>
        public Dictionary<(int, int), long> GetCommonDiluentVolumesPerColumn(List<List<CompoundPrepareStep>> steps)
        {
            // common holds the smallest diluent volume per (PlateID, ColumnID), next holds the
            // second smallest distinct volume, and rowCount holds the number of steps seen per
            // key.
            var common = new Dictionary<(int, int), long>();
            var next = new Dictionary<(int, int), long>();
            var rowCount = new Dictionary<(int, int), int>();

            // update caches
            foreach (var column in steps)
            {
                foreach (var step in column)
                {
                    EvaluateStep(step, common, next, rowCount);
                }
            }

            // process all volume common volume lists
            foreach (var pos in common.Keys.ToList())  // ToList() to avoid changing collection during iteration
            {
                // When every step in a column had the same volume, next is still long.MaxValue, so
                // diff is very large and no reduction takes place.
                var diff = next[pos] - common[pos];

                // all dispenses per plate that have a diff of less than
                // minimal sensible volume or only one row, is eliminated.
                // so we're left only with shared volumes.
                if (diff < settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Single)?.MinimalSensibleVolume)
                {
                    common[pos] -= settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Single).MinimalSensibleVolume;
                }

                // The multi-pipette dispenses a column's common volume where it takes the diluent
                // (three or more preparations; on 24-Well plates with the multi-pipette, only
                // without intermediate steps), in the columns with the most rows.

                if (settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Multi) != null 
                    && steps.Count >= ProtocolGeneration.PipetScriptGenerator.MinNumberCompoundsForMultiPipettePreparation
                    && common[pos] >= settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Multi).MinimalSensibleVolume
                    && !(settings.MeaPlateWellCount == 24
                    && settings.UseMultiPipetteFor24Well
                    && steps.SelectMany(x => x).Any(x => x.IsIntermediateStep))
                    && rowCount[pos] >= rowCount.Values.Max())
                {
                    continue; // col with most rows -> make exception -> continue to next pos
                }

                // All other keys get 0, meaning no shared diluent dispense is made for them.
                common[pos] = 0;
            }

            return common;
        }

        /// <summary>
        /// Tracks the two smallest distinct diluent volumes per key; a volume equal to the current
        /// minimum changes neither value.
        /// </summary>
        private void EvaluateStep(CompoundPrepareStep step, Dictionary<(int, int), long> common, Dictionary<(int, int), long> next,
            Dictionary<(int, int), int> rowCount)
        {
            var id = (step.PlateID, step.ColumnID);

            if (!rowCount.ContainsKey(id))
            {
                rowCount.Add(id, 0);
            }
            rowCount[id]++;

            if (!common.ContainsKey(id))
            {
                common.Add(id, step.DiluentVolume);
                next.Add(id, long.MaxValue);
            }
            else if (step.DiluentVolume < common[id])
            {
                // A new minimum pushes the previous minimum into next, so next always stays above
                // common.
                next[id] = common[id];
                common[id] = step.DiluentVolume;
            }
            else if (step.DiluentVolume > common[id])
            {
                next[id] = Math.Min(next[id], step.DiluentVolume);
            }
        }
    }
}
