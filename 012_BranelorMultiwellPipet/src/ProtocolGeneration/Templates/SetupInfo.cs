/*
 * Holds the deck layout used for protocol generation: fixed-item slot numbers, tip rack and mixing
 * plate slot lists, and the MEA plate. Defaults are slots 3, 6 and 12 and empty lists, which
 * callers fill.
 */
using System.Collections.Generic;
using GalmeNex;

namespace Branelor.Multiwell.Pipet.ProtocolGeneration.Templates
{
    public class SetupInfo
    {
        public int CompoundHolderSlot { get; set; }
        public int ReservoirSlot { get; set; }
        public int LiquidTrashSlot { get; set; }
        public List<int> TipRackSlots { get; }
        public List<int> MixPlateSlots { get; }
        public InfoPlate MeaPlate { get; set; }

        public SetupInfo()
        {
            CompoundHolderSlot = 3;
            ReservoirSlot = 6;
            LiquidTrashSlot = 12;
            TipRackSlots = new List<int>();
            MixPlateSlots = new List<int>();
            MeaPlate = new InfoPlate(InfoPlate.enPlateLayout.Plate_24W300_30GMA);
        }
    }
}
