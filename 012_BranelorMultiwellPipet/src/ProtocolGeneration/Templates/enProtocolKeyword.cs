/*
 * Keywords for placeholders in protocol script templates, covering volumes, plate and well layout,
 * labware names and slots, pipette models, mounts and volume limits, flow rate, heights and mix
 * steps.
 */
namespace Branelor.Multiwell.Pipet.ProtocolGeneration.Templates
{
    /// <summary>
    /// keywords for c# script with id numbers we should use for templates
    /// </summary>
    public enum enProtocolKeyword 
    {
        /// <summary>
        /// No values are assigned explicitly, so each keyword's number is its position, starting at
        /// 0 with TransferVolume; inserting a member shifts all later numbers.
        /// </summary>
        TransferVolume,
        MeaPlateActiveColumns,
        MeaPlateActiveWells,
        MixPlateActiveColumn,
        MixPlateActiveWell,
        LiquidTrashName,
        LiquidTrashSlot,
        ConsolidateTipHandling,
        PipetteSingleMaxVolume,
        PipetteMultiMaxVolume,
        PipetteSingleMinVolume,
        PipetteMultiMinVolume,
        TipRackName,
        TipRackSlots,
        MeaPlateName,
        MixPlateName,
        MixPlateSlots,
        PipetteSingleModel,
        PipetteSingleMount,
        PipetteMultiModel,
        PipetteMultiMount,
        CompoundHolderName,
        CompoundHolderSlot,
        WellInfosSingle,
        WellInfosMulti,
        CompoundInfos,
        CompoundBatchSize,
        PipetteHeightMeaWell,
        PipetteMeaFlowRate,
        ReservoirName,
        ReservoirSlot,
        PipetteHeightCompound,
        MixStepsMea,
        MixStepsPrep
    }
}
