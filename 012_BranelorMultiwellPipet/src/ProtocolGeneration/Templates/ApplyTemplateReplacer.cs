/*
 * Fills placeholder keywords in a pipetting template with text taken from one PipetStep and from
 * the automation settings. The constructor maps each handled keyword to a function that builds its
 * replacement text. ApplyReplacementsToPipetTemplate then looks up each keyword's placeholder in
 * ProtocolKeywords and substitutes it by plain substring replacement. Settings values are read
 * each time a replacement runs, so every call reflects the settings object's current state.
 * Keywords that are not in the map, such as LiquidTrashName, pass through untouched.
 */
using Branelor.Multiwell.Settings.Pipetting;
using System;
using System.Collections.Generic;
using System.Linq;
using static Branelor.Multiwell.Settings.Pipetting.InfoPipette;


namespace Branelor.Multiwell.Pipet.ProtocolGeneration.Templates
{
    public class ApplyTemplateReplacer
    {
        private delegate string DelegatePipetReplacement(PipetStep step);

        /// <summary>
        /// One function per keyword; Dictionary.Add throws on a duplicate key, so each keyword can
        /// be registered only once.
        /// </summary>
        private Dictionary<enProtocolKeyword, DelegatePipetReplacement> templates;
        private readonly PipetAutomationSettings settings;

        private static string MeaPlateString = "mea_plate";
        /// <summary>
        /// Prefix of the generated mix plate expression, indexed by slot in the output text.
        /// </summary>
        private static string MixPlateString = "mix_plate";

        // Constructor
        public ApplyTemplateReplacer(PipetAutomationSettings settings)
        {
            this.settings = settings;

            // Initialize Replacements
            templates = new Dictionary<enProtocolKeyword, DelegatePipetReplacement>();
            // Must run after the dictionary is created, because the registrations add into it.
            InitializeReplacements();
        }

        /// <summary>
        /// Fill dictionary with their functions
        /// </summary>
        private void InitializeReplacements()
        {
            templates.Add(enProtocolKeyword.TransferVolume, new DelegatePipetReplacement(ReplaceTransferVolume));
            templates.Add(enProtocolKeyword.MeaPlateActiveColumns, new DelegatePipetReplacement(ReplaceMeaPlateActiveColumns));
            templates.Add(enProtocolKeyword.MeaPlateActiveWells, new DelegatePipetReplacement(ReplaceMeaPlateActiveWells));
            templates.Add(enProtocolKeyword.MixPlateActiveColumn, new DelegatePipetReplacement(ReplaceMixPlateActiveColumn));
            templates.Add(enProtocolKeyword.MixPlateActiveWell, new DelegatePipetReplacement(ReplaceMixPlateActiveWell));
            // Ignores the step and always yields the quoted literal 'never', so it lands in the
            // template as a string value.
            templates.Add(enProtocolKeyword.ConsolidateTipHandling, (PipetStep s) => { return "'never'"; });
            templates.Add(enProtocolKeyword.PipetteSingleMaxVolume, new DelegatePipetReplacement(ReplacePipetteSingleMaxVolume));
            templates.Add(enProtocolKeyword.PipetteMultiMaxVolume, new DelegatePipetReplacement(ReplacePipetteMultiMaxVolume));
            templates.Add(enProtocolKeyword.PipetteSingleMinVolume, new DelegatePipetReplacement(ReplacePipetteSingleMinVolume));
            templates.Add(enProtocolKeyword.PipetteMultiMinVolume, new DelegatePipetReplacement(ReplacePipetteMultiMinVolume));
            templates.Add(enProtocolKeyword.PipetteHeightMeaWell, new DelegatePipetReplacement(ReplacePipetteHeightMeaWell));
            templates.Add(enProtocolKeyword.PipetteMeaFlowRate, new DelegatePipetReplacement(ReplacePipetteMeaFlowRate));
            templates.Add(enProtocolKeyword.MixStepsMea, new DelegatePipetReplacement(ReplaceMixStepsMea));
        }

        private string ReplaceTransferVolume(PipetStep step)
        {
            return step.TransferVolume.ToString();
        }
        private string ReplaceMeaPlateActiveColumns(PipetStep step)
        {
            // Positions {1, 2, 3} give "[1, 2, 3]"; an empty list gives "[]".
            return "[" + string.Join(", ", step.MeaPlateTargetPositions) + "]";
        }
        private string ReplaceMeaPlateActiveWells(PipetStep step)
        {
            // Produces the same text as the columns keyword; both read MeaPlateTargetPositions.
            return "[" + string.Join(", ", step.MeaPlateTargetPositions) + "]";
        }

        private string ReplacePipetteSingleMaxVolume(PipetStep step)
        {
            // If no pipette of this type is configured, the null-conditional chain falls through
            // to "0".
            return settings.Pipettor.GetPipette(enPipetteType.Single)?.VolumeInMicroLiters.ToString() ?? "0";
        }
        private string ReplacePipetteMultiMaxVolume(PipetStep step)
        {
            return settings.Pipettor.GetPipette(enPipetteType.Multi)?.VolumeInMicroLiters.ToString() ?? "0";
        }
        private string ReplacePipetteSingleMinVolume(PipetStep step)
        {
            return settings.Pipettor.GetPipette(enPipetteType.Single)?.MinimalSensibleVolume.ToString() ?? "0";
        }
        private string ReplacePipetteMultiMinVolume(PipetStep step)
        {
            return settings.Pipettor.GetPipette(enPipetteType.Multi)?.MinimalSensibleVolume.ToString() ?? "0";
        }

        private string ReplaceMixPlateActiveColumn(PipetStep step)
        {
            //like this: mix_plate['1'].columns()[0][0]
            return MixPlateString + "['" + step.SourcePlateSlot.ToString() + "']" + ".columns()[" + step.SourcePlatePosition.ToString() + "][0]";
        }

        private string ReplaceMixPlateActiveWell(PipetStep step)
        {
            // Slot 2, position 5 gives mix_plate['2'].wells()[5].
            return MixPlateString + "['" + step.SourcePlateSlot.ToString() + "']" + ".wells()[" + step.SourcePlatePosition.ToString() + "]";
        }

        private string ReplacePipetteHeightMeaWell(PipetStep step)
        {
            // Any well count other than 96, not just 24, takes the 24-well height.
            if (settings.MeaPlateWellCount == 96)
            {
                // InvariantCulture keeps a '.' decimal separator regardless of machine locale.
                return settings.PipetteHeightIn96Well.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }   
            else
            {
                return  settings.PipetteHeightIn24Well.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        private string ReplacePipetteMeaFlowRate(PipetStep step)
        {
            return settings.PipetteMeaFlowRate.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private string ReplaceMixStepsMea(PipetStep step)
        {
            return settings.MixStepsMea.ToString();
        }

        /// <summary>
        /// General function called by every class that needs to replace the keywords
        /// </summary>
        public string ApplyReplacementsToPipetTemplate(string template, PipetStep step)
        {
            // Every registered function runs even if its placeholder is absent; Replace changes
            // all occurrences and leaves the template unchanged when there is no match.
            foreach (var keyWord in templates.Keys)
            {
                template = template.Replace(ProtocolKeywords.Get(keyWord), templates[keyWord].Invoke(step));
            }
            return template;
        }

    }

    /// <summary>
    /// Per-transfer data read by the replacement functions above.
    /// </summary>
    public class PipetStep
    {
        public int SourcePlateSlot { get; set; }
        public int SourcePlatePosition { get; set; }
        public List<int> MeaPlateTargetPositions { get; set; }
        public long TransferVolume { get; set; }

        public PipetStep()
        {
            // Starting with an empty list lets the active-columns and active-wells replacements
            // render "[]" instead of hitting a null list.
            MeaPlateTargetPositions = new List<int>();
        }
    }
}
