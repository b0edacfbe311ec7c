/*
 * Chooses the dilution-series well allocator from the MEA plate's well count and returns it as the
 * shared base type, so callers don't depend on the plate size.
 */
using Branelor.Multiwell.Pipet.ProtocolGeneration.Mea24Well;
using Branelor.Multiwell.Pipet.ProtocolGeneration.Mea96Well;
using Branelor.Multiwell.Settings.Pipetting;
using GalmeNex;
using System;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration
{
    public static class PipetDilutionSeriesWellAllocatorFactory
    {
        public static BasePipetDilutionSeriesWellAllocator Create(PipetAutomationSettings set, InfoPlate meaPlate)
        {
            switch (meaPlate.WellCount)
            {
                case 24:
                    // For 24-well plates only, the settings flag picks the multi-pipette allocator
                    // over the single-pipette one.
                    if (set.UseMultiPipetteFor24Well)
                    {
                        return new PipetMea24DilutionSeriesWellAllocatorMulti(set, meaPlate);
                    }
                    else
                    {
                        return new PipetMea24DilutionSeriesWellAllocatorSingle(set, meaPlate);
                    }
                case 96:
                    return new PipetMea96DilutionSeriesWellAllocator(set, meaPlate);
                default:
                    // Any well count other than 24 or 96 has no allocator and fails here.
                    throw new ArgumentException("Labware allocation for dilution series only possible for MEA plates with 24 or 96 wells");
            }
        }
    }
}
