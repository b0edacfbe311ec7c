/*
 * Chooses how a compound dilution protocol is pipetted by testing three strategies in a fixed
 * order of preference: multi-channel pipette only, both pipettes, then single-channel pipette
 * only. Each test checks the automation settings and the per-compound step lists, and returns
 * whether the strategy fits along with a tip count. The first strategy that fits becomes a
 * PreparationMode, which carries the matching script generator from the snippet handler. Helpers
 * group steps by (plate, column) to prove that columns get uniform step counts and volumes, which
 * the multi-only strategy needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.Multiwell.Pipet.Utilities;
using Branelor.Multiwell.Settings.Pipetting;

using Volume = System.Int64;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration
{
    using Templates;

    public class PipetPreparationModeSelector
    {
        private readonly PipetAutomationSettings settings;
        private readonly PipetScriptSnippetHandler snippetHandler;

        /// <summary>
        /// Built once in the constructor from the same settings. Only the mixed-mode check queries
        /// it, for the diluent volume each column has in common.
        /// </summary>
        private CommonDiluentVolume commonVolume;

        public PipetPreparationModeSelector(PipetAutomationSettings settings, PipetScriptSnippetHandler snippetHandler)
        {
            this.settings = settings;
            this.snippetHandler = snippetHandler;

            commonVolume = new CommonDiluentVolume(settings);
        }

        /// <summary>
        /// Order matters: a later strategy is tried only when every earlier one is rejected, so
        /// multi-only wins whenever its stricter rules hold. The snippet methods are passed as
        /// delegates and are not called here, so no script text exists until the caller invokes
        /// SnippetGenerator.
        /// </summary>
        public PreparationMode SelectPreparationMode(List<List<CompoundPrepareStep>> prepareSteps)
        {
            var (singlePipetteMultiOnlyPossible, numTipsMultiOnly) = PreparationWithMultiPipetteOnlyPossible(prepareSteps);

            if (singlePipetteMultiOnlyPossible)
            {
                return new PreparationMode
                (
                    PreparationMode.enPreparationMode.MultiPipetteOnly,
                    numTipsMultiOnly,
                    snippetHandler.GetPreparationScriptMulti
                );
            }

            var (singlePipetteAndDualPipetteMixedPossible, numTipsMixed) = PreparationWithMultiPipetteForDiluentPossible(prepareSteps);

            if (singlePipetteAndDualPipetteMixedPossible)
            {
                return new PreparationMode
                (
                    PreparationMode.enPreparationMode.BothPipettes,
                    numTipsMixed,
                    snippetHandler.GetPreparationScriptBoth
                );
            }

            var (singlePipetteOnlyPossible, numTipsSingle) = PreparationWithSinglePipetteOnlyPossible(prepareSteps);

            if (singlePipetteOnlyPossible)
            {
                return new PreparationMode
                (
                    PreparationMode.enPreparationMode.SinglePipetteOnly,
                    numTipsSingle,
                    snippetHandler.GetPreparationScriptSingle
                );
            }

            // Reached only when no single-channel pipette is configured, because the single-only
            // check rejects nothing else.
            throw new Exception("Cannot create preparation script!");
        }

        /// <summary>
        /// Both pipette types must be configured. Every failed rule returns (false, -1), so the tip
        /// count is computed only after all layout and volume rules have passed.
        /// </summary>
        private (bool Possible, int NumDiluentTips) PreparationWithMultiPipetteOnlyPossible(List<List<CompoundPrepareStep>> preparations)
        {
            if (settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Multi) == null || settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Single) == null)
            {
                return (false, -1);
            }

            if (preparations.Count < PipetScriptGenerator.MinNumberCompoundsForMultiPipettePreparation)
            {
                return (false, -1);
            }

            // only single transfer steps in preparation
            if (preparations.SelectMany(x => x).Any(x => x.IsIntermediateStep))
            {
                return (false, -1);
            }

            // each well requires the same number of dispense steps
            if (preparations.Select(x => x.Count).Distinct().Count() != 1)
            {
                return (false, -1);
            }

            // each target column receives the same number of steps
            if (preparations
                .SelectMany(x => x.Skip(1))
                .Select(x => (x.PlateID, x.ColumnID))
                .GroupBy(x => x)
                .Select(x => x.Count())
                .Distinct()
                .Count() != 1)
            {
                return (false, -1);
            }

            // each preparation has the same source row index
            if (preparations.Any(p => p.Skip(1).Select(x => x.RowID).Distinct().Count() > 1))
            {
                return (false, -1);
            }

            // columns are allocated to only one plate
            if (GetStepsPerColumn(preparations).Values.Any(x => x.Select(s => (s.PlateID, s.ColumnID)).Distinct().Count() > 1))
            {
                return (false, -1);
            }

            // check transfer volumes and diluent volumes
            var (transferVolumes, diluentVolumes) = GetTransferAndDiluentVolumesPerColumn(preparations);

            // if all preparations have same amount to dilute and same amount to transfer, multi-pipette is better
            if (transferVolumes.Values.Any(x => x.Count != 1) || diluentVolumes.Values.Any(x => x.Count != 1))
            {
                return (false, -1);
            }

            // The tip count comes from the settings and the number of compounds only, not from the
            // volumes checked above.
            int numTips = CalculateTipCount(preparations, settings);

            return (true, numTips);
        }

        /// <summary>
        /// Example: cumulative series with 5 compounds and WellSetsPerRow 2 gives 8 + 5 + 16 = 29,
        /// rounded up to 32. Non-cumulative with 10 preparations, 10 compounds and 4 assigned rows
        /// gives ceil(2.5) = 3, so 8 + 10 + 24 = 42, rounded up to 48.
        /// </summary>
        private int CalculateTipCount(List<List<CompoundPrepareStep>> preparations, PipetAutomationSettings pipetAutomationSettings)
        {
            int tips;

            if (pipetAutomationSettings.CumulativeDilutionSeries)
            {
                // 8 to back to empty tips, tips for each compound, one tip per row for mixing/transfering
                tips = 8 + preparations.Count + 8 * pipetAutomationSettings.WellAllocation.WellSetsPerRow;
            }
            else
            {
                // 8 to back to empty tips, tips for each compound, for each plate we use 8 * ceiling((num compounds) / (assigned rows)) tips
                tips = 8 + preparations.Count + 8 * (int)Math.Ceiling((double)pipetAutomationSettings.Compounds.Count / pipetAutomationSettings.WellAllocation.AssignedRows.Count);
            }


            // round up to next multiple of 8 (for multi-transfer)
            return (int)Math.Ceiling(tips / 8.0) * 8;
        }

        /// <summary>
        /// Maps each (plate, column) to the steps that directly follow a step in that column within
        /// the same compound's list. For example, [s0, s1 in P1/C1, s2 in P1/C2] adds s2 under (P1,
        /// C1). A list with fewer than three steps adds nothing. The multi-only check rejects the
        /// layout if any key's followers lie in more than one column.
        /// </summary>
        private Dictionary<(int Plate, int Column), List<CompoundPrepareStep>> GetStepsPerColumn(List<List<CompoundPrepareStep>> preparations)
        {
            var steps = new Dictionary<(int Plate, int Column), List<CompoundPrepareStep>>();

            foreach (var prep in preparations)
            {
                // Starting at 2 makes the first pair (step 1, step 2), so step 0 is never used as
                // a key.
                for (int i = 2; i < prep.Count; i++)
                {
                    // -1, because we begin at index 1 (0 is the diluent removal step)
                    var c = (prep[i - 1].PlateID, prep[i - 1].ColumnID);

                    if (!steps.ContainsKey(c))
                    {
                        steps.Add(c, new List<CompoundPrepareStep>());
                    }

                    steps[c].Add(prep[i]);
                }
            }

            return steps;
        }

        /// <summary>
        /// Looser than multi-only: intermediate steps are rejected only for 24-well plates with
        /// UseMultiPipetteFor24Well set. The only volume rule is that some column has a nonzero
        /// common diluent volume. An empty map also counts as all zero, because All is true on an
        /// empty sequence.
        /// </summary>
        private (bool Possible, int NumDiluentTips) PreparationWithMultiPipetteForDiluentPossible(List<List<CompoundPrepareStep>> preparations)
        {
            if (settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Multi) == null || settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Single) == null)
            {
                return (false, -1);
            }

            if (preparations.Count < PipetScriptGenerator.MinNumberCompoundsForMultiPipettePreparation)
            {
                return (false, -1);
            }

            if (settings.MeaPlateWellCount == 24 && settings.UseMultiPipetteFor24Well == true)
            {
                // only single transfer steps in preparation
                if (preparations.SelectMany(x => x).Any(x => x.IsIntermediateStep))
                {
                    // not possible since multiple lines required
                    return (false, -1);
                }
            }

            // each preparation needs to dilute the same amount
            if (commonVolume.GetCommonDiluentVolumesPerColumn(preparations).Values.All(x => x == 0))
            {
                // 0 implies, that not even one preparation needs diluent, so multi-pipette for diluent isn't useful
                return (false, -1);
            }

            // Fixed count of nine plus one tip per compound, with no rounding to a multiple of 8.
            return (true, 9 + preparations.Count);
        }

        /// <summary>
        /// Fallback that needs only the single-channel pipette and imposes no layout rules. It uses
        /// one tip per compound plus one.
        /// </summary>
        private (bool Possible, int NumDiluentTips) PreparationWithSinglePipetteOnlyPossible(List<List<CompoundPrepareStep>> preparations)
        {
            if (settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Single) == null)
            {
                return (false, -1);
            }

            return (true, preparations.Count + 1);
        }

       /// <summary>
       /// Collects, per (plate, column), the distinct diluent and transfer volumes of the steps
       /// landing there. Because HashSets drop duplicates, a set of size 1 means every step in that
       /// column uses the same volume.
       /// </summary>
       private static (
            Dictionary<(int Plate, int Column), HashSet<Volume>> TransferVolumes,
            Dictionary<(int Plate, int Column), HashSet<Volume>> DiluentVolumes
        ) GetTransferAndDiluentVolumesPerColumn(List<List<CompoundPrepareStep>> preparations)
        {
            Dictionary<(int Plate, int Column), HashSet<Volume>> transferVolumes = new Dictionary<(int Plate, int Column), HashSet<Volume>>();
            Dictionary<(int Plate, int Column), HashSet<Volume>> diluentVolumes = new Dictionary<(int Plate, int Column), HashSet<Volume>>();

            foreach (var prep in preparations)
            {
                foreach (var step in prep)
                {
                    var target = (step.PlateID, step.ColumnID);

                    AddHM(target, step.DiluentVolume, diluentVolumes);

                    // Through the != check against prep[0], the first step of each list adds its
                    // transfer volume only when it is an intermediate step, though its diluent
                    // volume is always added.
                    if (step.IsIntermediateStep || step != prep[0])
                    {
                        AddHM(target, step.TransferVolume, transferVolumes);
                    }
                }
            }

            return (transferVolumes, diluentVolumes);
        }

        /// <summary>
        /// Creates the set the first time a key appears, then adds the volume. Adding a volume that
        /// is already present leaves the set unchanged.
        /// </summary>
        internal static void AddHM((int Plate, int Column) target, long volume, Dictionary<(int Plate, int Column), HashSet<long>> stepDict)
        {
            if (!stepDict.ContainsKey(target))
            {
                stepDict.Add(target, new HashSet<Volume>());
            }

            stepDict[target].Add(volume);
        }
    }
}
