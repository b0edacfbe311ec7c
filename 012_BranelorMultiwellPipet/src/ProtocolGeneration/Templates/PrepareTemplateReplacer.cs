/*
 * Builds the preparation-template text blocks from per-compound dilution chains and substitutes
 * them for three keywords. TranslateToCompoundSteps flattens each compound's PrepareStep list into
 * a list of wells. Entry 0 is the compound's source well, and each later entry records the entry
 * it draws liquid from. The replacer methods render these lists as literal blocks for the
 * template. They use CommonDiluentVolume's per-(plate, column) volumes to split each well's
 * diluent. WELL_INFOS_MULTI gets one entry per column with a positive volume. WELL_INFOS_SINGLE
 * gets each well's remainder. COMPOUND_INFOS gets the transfers, written as references into the
 * single-well table.
 */
using Branelor.Multiwell.Pipet.Utilities;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace Branelor.Multiwell.Pipet.ProtocolGeneration.Templates
{
    public class PrepareTemplateReplacer
    {
        private delegate string DelegatePrepareReplacement(List<List<CompoundPrepareStep>> steps);

        private Dictionary<enProtocolKeyword, DelegatePrepareReplacement> templates;
        /// <summary>
        /// Built once from settings and used by both well-info replacements to get the per-column
        /// volumes.
        /// </summary>
        private CommonDiluentVolume commonVolume;

        // Constructor
        public PrepareTemplateReplacer(PipetAutomationSettings settings)
        {
            commonVolume = new CommonDiluentVolume(settings);
            
            // Initialize Replacements
            templates = new Dictionary<enProtocolKeyword, DelegatePrepareReplacement>();
            InitializeReplacements();
        }

        /// <summary>
        /// Fill dictionary with their functions
        /// </summary>
        private void InitializeReplacements()
        {
            templates.Add(enProtocolKeyword.WellInfosSingle, new DelegatePrepareReplacement(ReplaceWellInfosSingle));
            templates.Add(enProtocolKeyword.WellInfosMulti, new DelegatePrepareReplacement(ReplaceWellInfosMulti));
            templates.Add(enProtocolKeyword.CompoundInfos, new DelegatePrepareReplacement(ReplaceCompoundInfos));
        }

        #region Replace Methods
        private string ReplaceWellInfosMulti(List<List<CompoundPrepareStep>> steps)
        {
            StringBuilder infos = new StringBuilder();
            // Keys are (PlateID, ColumnID) tuples, matching the lookup in ReplaceWellInfosSingle.
            var commonDiluentVolumePerColumns = commonVolume.GetCommonDiluentVolumesPerColumn(steps);
            TemplateHelper.AddLineToString(infos, "{", 1);
            // Sorting by plate, then column, makes the output order deterministic regardless of
            // dictionary order.
            foreach (var plateColumn in commonDiluentVolumePerColumns.Keys.OrderBy(x => x.Item1).ThenBy(x => x.Item2))
            {
                // Columns whose volume is zero or less are left out of the block entirely.
                if (commonDiluentVolumePerColumns[plateColumn] > 0)
                {
                    // Plate 1, column 3, volume 50 gives ('1', 3): WellInfo(50, '1', 3), with the
                    // plate quoted, the column bare, and a trailing comma on every entry.
                    TemplateHelper.AddLineToString(infos, "('" + plateColumn.Item1 + "', " + plateColumn.Item2 + "): WellInfo(" + commonDiluentVolumePerColumns[plateColumn] + ", '" + plateColumn.Item1 + "', " + plateColumn.Item2 + "),", 2);
                }
            }
            TemplateHelper.AddLineToString(infos, "}", 1);

            return infos.ToString();
        }

        private string ReplaceWellInfosSingle(List<List<CompoundPrepareStep>> steps)
        {
            StringBuilder infos = new StringBuilder();
            var commonDiluentVolumePerColumns = commonVolume.GetCommonDiluentVolumesPerColumn(steps);
            TemplateHelper.AddLineToString(infos, "{", 1);
            // Compounds and their wells are written in input order, so a well appearing in two
            // chains is written twice.
            foreach (var compound in steps)
            {
                for (int i = 0; i < compound.Count; i++)
                {
                    var step = compound[i];

                    // For the first well only use common volume
                    // These wells are completly filled with the diluent only
                    var diluent = i == 0 ? 0 : step.DiluentVolume - commonDiluentVolumePerColumns[(step.PlateID, step.ColumnID)];

                    // Keyed by (PlateID, WellID); ReplaceCompoundInfos looks up entries with the
                    // same key form, so the two blocks line up.
                    TemplateHelper.AddLineToString(infos, "('" + step.PlateID + "', " + step.WellID + "): WellInfo(" + diluent + ", '" + step.PlateID + "', " + step.WellID + "),", 2);
                }
            }
            TemplateHelper.AddLineToString(infos, "}", 1);

            return infos.ToString();
        }

        private string ReplaceCompoundInfos(List<List<CompoundPrepareStep>> compounds)
        {
            StringBuilder infos = new StringBuilder();
            TemplateHelper.AddLineToString(infos, "[", 1);
            foreach (var steps in compounds)
            {
                TemplateHelper.AddLineToString(infos, "[", 2);
                // Starts at 1 because entry 0 is the source well and receives no transfer; a chain
                // with zero or one entry renders as an empty inner list.
                for (int i = 1; i < steps.Count; i++)
                {
                    // Uses the recorded SourceStep, or the preceding entry when none is set.
                    var sourceStep = steps[i].SourceStep ?? steps[i-1];
                    var step = steps[i];
                    // Source plate 1 well 0 to plate 2 well 5 with volume 20 gives
                    // PrepareStep(well_infos_single[('1', 0)], well_infos_single[('2', 5)], 20),.
                    TemplateHelper.AddLineToString(infos, "PrepareStep(well_infos_single[('" + sourceStep.PlateID + "', " + sourceStep.WellID + ")], well_infos_single[('" + step.PlateID + "', " + step.WellID + ")], " + step.TransferVolume + "),", 3);
                }
                TemplateHelper.AddLineToString(infos, "],", 2);
            }
            TemplateHelper.AddLineToString(infos, "]", 1);

            return infos.ToString();
        }
        #endregion
        /// <summary>
        /// General function called by every class that needs to replace the keywords
        /// </summary>
        public string ApplyReplacementsToPrepareTemplate(string template, List<List<CompoundPrepareStep>> steps)
        {
            foreach (var keyWord in templates.Keys)
            {
                // Each placeholder is replaced with the block built from the same step lists.
                template = template.Replace(ProtocolKeywords.Get(keyWord), templates[keyWord].Invoke(steps));
            }
            return template;
        }
    }

    /// <summary>
    /// One well in a compound's dilution chain, with its position, volumes and the entry it draws
    /// from.
    /// </summary>
    public class CompoundPrepareStep
    {
        public int PlateID { get; set; }
        public int RowID { get; set; }
        public int ColumnID { get; set; }
        public int WellID { get; set; }

        public long DiluentVolume { get; set; }
        public long TransferVolume { get; set; }
        public bool IsIntermediateStep { get; set; }
        /// <summary>
        /// Entry this well's liquid comes from; never set on entry 0 of a translated chain.
        /// </summary>
        public CompoundPrepareStep SourceStep { get; set; }

        /// <summary>
        /// The Compound value is not read; the result holds one inner list per compound, in input
        /// order.
        /// </summary>
        public static List<List<CompoundPrepareStep>> TranslateToCompoundSteps(List<(Compound, List<PrepareStep>)> compounds)
        {

            List<List<CompoundPrepareStep>> compoundSteps = new List<List<CompoundPrepareStep>>();
            foreach (var (compound, prepareSteps) in compounds)
            {
                compoundSteps.Add(TranslateToCompoundSteps(prepareSteps));
            }
            return compoundSteps;
        }

        private static List<CompoundPrepareStep> TranslateToCompoundSteps(List<PrepareStep> steps)
        {
            List<CompoundPrepareStep> compoundSteps = new List<CompoundPrepareStep>();
            foreach (var step in steps)
            {
                // The first step also contributes its source well as entry 0, before its own
                // target is handled.
                if (step == steps[0])
                {
                    CompoundPrepareStep compoundStep = new CompoundPrepareStep();
                    compoundStep.PlateID = step.SourcePlateID;
                    compoundStep.RowID = step.SourcePlateWellPosition.Item1;
                    compoundStep.ColumnID = step.SourcePlateWellPosition.Item2;
                    compoundStep.WellID = step.SourcePlateWellOpentronsID;

                    compoundStep.DiluentVolume = step.DiluentVolume;
                    compoundStep.TransferVolume = step.TransferVolume;

                    compoundSteps.Add(compoundStep);
                }
                // When intermediate steps exist, only their targets are added; the step's own
                // target entry is not created in this branch.
                if (step.HasIntermediateSteps)
                {
                    foreach (var intermediateStep in step.IntermediateSteps)
                    {
                        CompoundPrepareStep compoundStep = new CompoundPrepareStep();
                        compoundStep.PlateID = intermediateStep.TargetPlateID;
                        compoundStep.RowID = intermediateStep.TargetPlateWellPosition.Item1;
                        compoundStep.ColumnID = intermediateStep.TargetPlateWellPosition.Item2;

                        compoundStep.WellID = intermediateStep.TargetPlateWellOpentronsID;

                        compoundStep.DiluentVolume = intermediateStep.DiluentVolume;
                        compoundStep.TransferVolume = intermediateStep.TransferVolume;

                        compoundStep.IsIntermediateStep = true;
                        // Last() is the previously added entry, so intermediates form a serial
                        // chain starting from whatever entry came before them.
                        compoundStep.SourceStep = compoundSteps.Last();

                        compoundSteps.Add(compoundStep);
                    }
                }
                else
                {
                    CompoundPrepareStep compoundStep = new CompoundPrepareStep();
                    compoundStep.PlateID = step.TargetPlateID;
                    compoundStep.RowID = step.TargetPlateWellPosition.Item1;
                    compoundStep.ColumnID = step.TargetPlateWellPosition.Item2;

                    compoundStep.WellID = step.TargetPlateWellOpentronsID;

                    compoundStep.DiluentVolume = step.DiluentVolume;
                    compoundStep.TransferVolume = step.TransferVolume;

                    // Initial steps draw from entry 0, the source well; others draw from the
                    // latest entry. For [A initial, B], the result is [source, A.target from
                    // source, B.target from A.target].
                    compoundStep.SourceStep = step is InitialPrepareStep ? compoundSteps[0] : compoundSteps.Last();

                    compoundSteps.Add(compoundStep);
                }
            }
            return compoundSteps;
        }
    }
}
