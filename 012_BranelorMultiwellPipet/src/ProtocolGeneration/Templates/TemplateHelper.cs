/*
 * Holds the indentation helpers used to build multi-line replacement text, and the table mapping
 * each protocol keyword to the placeholder text that replacers search for. Replacers call
 * ProtocolKeywords.Get to find what to replace. They call AddLineToString to assemble the
 * replacement blocks. Each indent level is four spaces, and each line ends with
 * Environment.NewLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration.Templates
{
    public static class TemplateHelper
    {
        /// <summary>
        /// One level equals four spaces; a level of zero or below adds no indent because the loop
        /// never runs.
        /// </summary>
        private const string indent = "    ";
        public static void AddLineToString(StringBuilder infos, string s, int indentLevel)
        {
            // Level 2 writes eight spaces before the text.
            for (int i = 0; i < indentLevel; i++)
            {
                infos.Append(indent);
            }
            infos.Append(s);
            // Environment.NewLine differs by platform, "\r\n" on Windows and "\n" elsewhere, so
            // the output's line endings follow the host.
            infos.Append(Environment.NewLine);
        }

        /// <summary>
        /// Same layout as AddLineToString but returns a new string, defaulting to one indent level.
        /// </summary>
        public static string CreateLine(string s, int indentLevel = 1)
        {
            var result = string.Empty;

            for (int i = 0; i < indentLevel; i++)
            {
                result += indent;
            }
            result += s;
            result += Environment.NewLine;

            return result;
        }
    }

    public static class ProtocolKeywords
    {
        /// <summary>
        /// Replacers substitute by plain substring search, so each placeholder text here must not
        /// appear inside another placeholder or inside template text meant to stay.
        /// </summary>
        private static Dictionary<enProtocolKeyword, string> keyWords = new Dictionary<enProtocolKeyword, string>
        {
            { enProtocolKeyword.TransferVolume, "TRANSFER_VOLUME" },
            { enProtocolKeyword.MeaPlateActiveColumns, "MEA_PLATE_ACTIVE_COLUMNS" },
            { enProtocolKeyword.MeaPlateActiveWells, "MEA_PLATE_ACTIVE_WELLS" },
            { enProtocolKeyword.MixPlateActiveColumn, "MIX_PLATE_ACTIVE_COLUMN" },
            { enProtocolKeyword.MixPlateActiveWell, "MIX_PLATE_ACTIVE_WELL" },
            { enProtocolKeyword.LiquidTrashName, "LIQUID_TRASH_NAME" },
            { enProtocolKeyword.LiquidTrashSlot, "LIQUID_TRASH_SLOT" },
            { enProtocolKeyword.ConsolidateTipHandling, "CONSOLIDATE_TIP_HANDLING" },
            { enProtocolKeyword.PipetteSingleMaxVolume, "PIPETTE_SINGLE_MAX_VOLUME" },
            { enProtocolKeyword.PipetteMultiMaxVolume, "PIPETTE_MULTI_MAX_VOLUME" },
            { enProtocolKeyword.PipetteSingleMinVolume, "PIPETTE_SINGLE_MIN_VOLUME" },
            { enProtocolKeyword.PipetteMultiMinVolume, "PIPETTE_MULTI_MIN_VOLUME" },
            { enProtocolKeyword.TipRackName, "TIP_RACK_NAME" },
            { enProtocolKeyword.TipRackSlots, "TIP_RACK_SLOTS" },
            { enProtocolKeyword.MeaPlateName, "MEA_PLATE_NAME" },
            { enProtocolKeyword.MixPlateName, "MIX_PLATE_NAME" },
            { enProtocolKeyword.MixPlateSlots, "MIX_PLATE_SLOTS" },
            { enProtocolKeyword.PipetteSingleModel, "PIPETTE_SINGLE_MODEL" },
            { enProtocolKeyword.PipetteSingleMount, "PIPETTE_SINGLE_MOUNT" },
            { enProtocolKeyword.PipetteMultiModel, "PIPETTE_MULTI_MODEL" },
            { enProtocolKeyword.PipetteMultiMount, "PIPETTE_MULTI_MOUNT" },
            { enProtocolKeyword.CompoundHolderName, "COMPOUND_HOLDER_NAME" },
            { enProtocolKeyword.CompoundHolderSlot, "COMPOUND_HOLDER_SLOT" },
            { enProtocolKeyword.WellInfosSingle, "WELL_INFOS_SINGLE" },
            { enProtocolKeyword.WellInfosMulti, "WELL_INFOS_MULTI" },
            { enProtocolKeyword.CompoundInfos, "COMPOUND_INFOS" },
            { enProtocolKeyword.CompoundBatchSize, "COMPOUND_BATCH_SIZE" },
            { enProtocolKeyword.PipetteHeightMeaWell, "PIPETTE_HEIGHT_MEA_WELL" },
            { enProtocolKeyword.PipetteMeaFlowRate, "PIPETTE_MEA_FLOW_RATE" },
            { enProtocolKeyword.ReservoirName, "RESERVOIR_NAME" },
            { enProtocolKeyword.ReservoirSlot, "RESERVOIR_SLOT" },
            { enProtocolKeyword.PipetteHeightCompound, "PIPETTE_HEIGHT_COMPOUND" },
            { enProtocolKeyword.MixStepsMea, "MIX_STEPS_MEA" },
            { enProtocolKeyword.MixStepsPrep, "MIX_STEPS_PREP" }
        };

        public static string Get(enProtocolKeyword keyWord)
        {
            // Throws KeyNotFoundException for any enum value missing from the table.
            return keyWords[keyWord];
        }

        public static List<string> GetKeywords()
        {
            // ToList returns a new list, so changes to it do not affect the table; order follows
            // dictionary enumeration.
            return keyWords.Values.ToList();
        }
    }
}
