/*
 * Fills placeholder keywords in protocol template text with values taken from the pipetting
 * settings and a SetupInfo. Two tables map each keyword to a function that produces its
 * replacement: one for the setup template and one for the prepare template, with MixPlateSlots in
 * both. Each Apply method walks its table, gets each keyword's placeholder text from
 * ProtocolKeywords.Get, and replaces it with the function's result. Setup values are mostly quoted
 * literals such as '3' or ['1', '4'], while prepare values are bare numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Branelor.Multiwell.Settings.Pipetting;
using GalmeNex;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration.Templates
{
    public  class SetupTemplateReplacer
    {
        /// <summary>
        /// Each replacement receives the current setup and may also read the settings field.
        /// </summary>
        private delegate string DelegateSetupReplacement(SetupInfo setup);

        private readonly PipetAutomationSettings settings;
        private Dictionary<enProtocolKeyword, DelegateSetupReplacement> pipetTemplates;
        private Dictionary<enProtocolKeyword, DelegateSetupReplacement> prepareTemplates;

        public SetupTemplateReplacer(PipetAutomationSettings settings)
        {
            this.settings = settings;
            pipetTemplates = new Dictionary<enProtocolKeyword, DelegateSetupReplacement>();
            prepareTemplates = new Dictionary<enProtocolKeyword, DelegateSetupReplacement>();

            InitializeReplacements();
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated keyword, so each keyword can appear at most once per
        /// table.
        /// </summary>
        private void InitializeReplacements()
        {
            pipetTemplates.Add(enProtocolKeyword.TipRackName, ReplaceTipRackName);
            pipetTemplates.Add(enProtocolKeyword.TipRackSlots, ReplaceTipRackSlots);
            pipetTemplates.Add(enProtocolKeyword.MeaPlateName, ReplaceMeaPlateName);
            pipetTemplates.Add(enProtocolKeyword.MixPlateName, ReplaceMixPlateName);
            pipetTemplates.Add(enProtocolKeyword.MixPlateSlots, ReplaceMixPlateSlots);
            pipetTemplates.Add(enProtocolKeyword.ReservoirName, ReplaceReservoirName);
            pipetTemplates.Add(enProtocolKeyword.ReservoirSlot, ReplaceReservoirSlot);
            pipetTemplates.Add(enProtocolKeyword.LiquidTrashName, ReplaceLiquidTrashName);
            pipetTemplates.Add(enProtocolKeyword.LiquidTrashSlot, ReplaceLiquidTrashSlot);
            pipetTemplates.Add(enProtocolKeyword.CompoundHolderName, ReplaceCompoundHolderName);
            pipetTemplates.Add(enProtocolKeyword.CompoundHolderSlot, ReplaceCompoundHolderSlot);
            pipetTemplates.Add(enProtocolKeyword.PipetteSingleModel, ReplacePipetteSingleModel);
            pipetTemplates.Add(enProtocolKeyword.PipetteSingleMount, ReplacePipetteSingleMount);
            pipetTemplates.Add(enProtocolKeyword.PipetteMultiModel, ReplacePipetteMultiModel);
            pipetTemplates.Add(enProtocolKeyword.PipetteMultiMount, ReplacePipetteMultiMount);


            prepareTemplates.Add(enProtocolKeyword.MixPlateSlots, ReplaceMixPlateSlots);
            prepareTemplates.Add(enProtocolKeyword.CompoundBatchSize, ReplaceCompoundBatchSize);
            prepareTemplates.Add(enProtocolKeyword.PipetteHeightCompound, ReplacePipetteHeightCompound);
            prepareTemplates.Add(enProtocolKeyword.PipetteSingleMaxVolume,
                ReplacePipetteSingleMaxVolume);
            prepareTemplates.Add(enProtocolKeyword.PipetteMultiMaxVolume,
                ReplacePipetteMultiMaxVolume);
            prepareTemplates.Add(enProtocolKeyword.PipetteSingleMinVolume,
                ReplacePipetteSingleMinVolume);
            prepareTemplates.Add(enProtocolKeyword.PipetteMultiMinVolume,
                ReplacePipetteMultiMinVolume);
            prepareTemplates.Add(enProtocolKeyword.MixStepsPrep, ReplaceMixStepsPrep);
        }

        /// <summary>
        /// A multi-channel pipette takes precedence over a single one. Its volume class picks the
        /// first tip rack whose MaxWellVolume matches: P10 and P20 use 10, P50 and P300 use 300,
        /// and P1000 uses 1000. For example, a multi P20_Gen2 yields the quoted OpentronsID of the
        /// first 10 µL rack. First throws if no rack has that volume, and an unlisted volume throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string ReplaceTipRackName(SetupInfo setup)
        {
            var multi = settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Multi);
            if (multi != null)
            {
                switch (multi.Volume)
                {
                    case InfoPipette.enPipetteVolume.P10_Gen1:
                    case InfoPipette.enPipetteVolume.P20_Gen2:
                        return $"'{settings.Pipettor.AvailableLabware[InfoLabware.enLabwareType.TipRack].First(x => x.MaxWellVolume == 10).OpentronsID}'";
                    case InfoPipette.enPipetteVolume.P50:
                    case InfoPipette.enPipetteVolume.P300_Gen1:
                    case InfoPipette.enPipetteVolume.P300_Gen2:
                        return $"'{settings.Pipettor.AvailableLabware[InfoLabware.enLabwareType.TipRack].First(x => x.MaxWellVolume == 300).OpentronsID}'";
                    case InfoPipette.enPipetteVolume.P1000_Gen1:
                    case InfoPipette.enPipetteVolume.P1000_Gen2:
                        return $"'{settings.Pipettor.AvailableLabware[InfoLabware.enLabwareType.TipRack].First(x => x.MaxWellVolume == 1000).OpentronsID}'";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            var single = settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Single);
            if (single != null)
            {
                switch (single.Volume)
                {
                    case InfoPipette.enPipetteVolume.P10_Gen1:
                    case InfoPipette.enPipetteVolume.P20_Gen2:
                        return $"'{settings.Pipettor.AvailableLabware[InfoLabware.enLabwareType.TipRack].First(x => x.MaxWellVolume == 10).OpentronsID}'";
                    case InfoPipette.enPipetteVolume.P50:
                    case InfoPipette.enPipetteVolume.P300_Gen1:
                    case InfoPipette.enPipetteVolume.P300_Gen2:
                        return $"'{settings.Pipettor.AvailableLabware[InfoLabware.enLabwareType.TipRack].First(x => x.MaxWellVolume == 300).OpentronsID}'";
                    case InfoPipette.enPipetteVolume.P1000_Gen1:
                    case InfoPipette.enPipetteVolume.P1000_Gen2:
                        return $"'{settings.Pipettor.AvailableLabware[InfoLabware.enLabwareType.TipRack].First(x => x.MaxWellVolume == 1000).OpentronsID}'";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // With no pipette of either type, the first rack with MaxWellVolume 300 is used.
            return $"'{settings.Pipettor.AvailableLabware[InfoLabware.enLabwareType.TipRack].First(x => x.MaxWellVolume == 300).OpentronsID}'";
        }

        /// <summary>
        /// Each slot is quoted and the list is bracketed, so slots 1 and 4 give ['1', '4'] and an
        /// empty list gives [].
        /// </summary>
        private string ReplaceTipRackSlots(SetupInfo setup)
        {
            return $"[{string.Join(", ", setup.TipRackSlots.Select(x => "'" + x + "'"))}]";
        }

        private string ReplaceMeaPlateName(SetupInfo setup)
        {
            // Only exactly 96 wells selects the 96-well name; any other well count falls back to
            // the 24-well name.
            if (setup.MeaPlate.WellCount == 96)
            {
                return "'branelor_multiwell_mea_96'";
            }
            else
            {
                return "'branelor_multiwell_mea_24'";
            }
        }
        private string ReplaceMixPlateSlots(SetupInfo setup)
        {
            return $"[{string.Join(", ", setup.MixPlateSlots.Select(x => "'" + x + "'"))}]";
        }

        /// <summary>
        /// The labware setting is inserted through its string form and wrapped in single quotes;
        /// the compound holder, reservoir and liquid trash names work the same way.
        /// </summary>
        private string ReplaceMixPlateName(SetupInfo setup)
        {
            return $"'{settings.MixingPlate}'";
        }

        /// <summary>
        /// Slot numbers are quoted as strings, so the default compound holder slot 3 gives '3'.
        /// </summary>
        private string ReplaceCompoundHolderSlot(SetupInfo setup)
        {
            return $"'{setup.CompoundHolderSlot}'";
        }

        private string ReplaceCompoundHolderName(SetupInfo setup)
        {
            return $"'{settings.CompoundHolder}'";
        }

        private string ReplaceReservoirName(SetupInfo setup)
        {
            return $"'{settings.Reservoir}'";
        }

        private string ReplaceReservoirSlot(SetupInfo setup)
        {
            return $"'{setup.ReservoirSlot}'";
        }

        private string ReplaceLiquidTrashName(SetupInfo setup)
        {
            return $"'{settings.LiquidTrash}'";
        }

        private string ReplaceLiquidTrashSlot(SetupInfo setup)
        {
            return $"'{setup.LiquidTrashSlot}'";
        }

        /// <summary>
        /// If no multi pipette is configured, ?. yields null and the result is empty quotes ''; the
        /// single-pipette replacements behave the same.
        /// </summary>
        private string ReplacePipetteMultiModel(SetupInfo setup)
        {
            return $"'{settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Multi)?.GetOpentronsNameString()}'";
        }

        private string ReplacePipetteMultiMount(SetupInfo setup)
        {
            // The mount enum name is lowercased before quoting.
            return $"'{settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Multi)?.Mount.ToString().ToLower()}'";
        }

        private string ReplacePipetteSingleModel(SetupInfo setup)
        {
            return $"'{settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Single)?.GetOpentronsNameString()}'";
        }

        private string ReplacePipetteSingleMount(SetupInfo setup)
        {
            return $"'{settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Single)?.Mount.ToString().ToLower()}'";
        }

        /// <summary>
        /// Keywords are replaced one after another on the running result; string.Replace is ordinal
        /// and replaces every occurrence.
        /// </summary>
        public string ApplyReplacementsToSetupTemplate(string template, SetupInfo setup)
        {
            foreach (var templateKey in pipetTemplates.Keys)
            {
                template = template.Replace(ProtocolKeywords.Get(templateKey), pipetTemplates[templateKey](setup));
            }

            return template;
        }

        #region prepare protocol


        private string ReplacePipetteHeightCompound(SetupInfo setup)
        {
            // Formatted with the invariant culture so the decimal separator is a dot, giving 2.5
            // rather than 2,5 on a machine with a comma-decimal locale.
            return $"{settings.PipetteHeightInCompoundHolder.ToString(CultureInfo.InvariantCulture)}";
        }

        /// <summary>
        /// For a 96-well plate the batch size is the number of assigned rows in the well
        /// allocation; any other plate uses the mixing plate's row count.
        /// </summary>
        private string ReplaceCompoundBatchSize(SetupInfo setup)
        {
            if (setup.MeaPlate.WellCount == 96)
            {
                return settings.WellAllocation.AssignedRows.Count.ToString();
            }
            else //24 wells 
            {
                return settings.MixingPlate.Rows.ToString();
            }
        }

        /// <summary>
        /// Returns null when there is no single pipette; string.Replace with a null replacement
        /// removes the placeholder and leaves nothing in its place.
        /// </summary>
        private string ReplacePipetteSingleMaxVolume(SetupInfo setup)
        {
            var pipette = settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Single);
            if (pipette == null)
            {
                return null;
            }
            else
            {
                return $"{pipette.VolumeInMicroLiters}";
            }
        }
        private string ReplacePipetteMultiMaxVolume(SetupInfo setup)
        {
            var pipette = settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Multi);
            if (pipette == null)
            {
                return null;
            }
            else
            {
                return $"{pipette.VolumeInMicroLiters}";
            }
        }
        /// <summary>
        /// Unlike the max volume, a missing pipette yields 0, so with no single pipette the
        /// placeholder becomes "0".
        /// </summary>
        private string ReplacePipetteSingleMinVolume(SetupInfo setup)
        {
            var pipette = settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Single);
            return $"{pipette?.MinimalSensibleVolume ?? 0}";
        }
        private string ReplacePipetteMultiMinVolume(SetupInfo setup)
        {
            var pipette = settings.Pipettor.GetPipette(InfoPipette.enPipetteType.Multi);
            return $"{pipette?.MinimalSensibleVolume ?? 0}";
        }

        private string ReplaceMixStepsPrep(SetupInfo setup)
        {
            return $"{settings.MixStepsPrep}";
        }


        /// <summary>
        /// Uses the same replacement loop as the setup method but over the prepare table, so only
        /// prepare keywords are filled.
        /// </summary>
        public string ApplyReplacementsToPrepareSetupTemplate(string template, SetupInfo setup)
        {
            foreach (var templateKey in prepareTemplates.Keys)
            {
                template = template.Replace(ProtocolKeywords.Get(templateKey), prepareTemplates[templateKey](setup));
            }

            return template;
        }

        #endregion
    }
}
