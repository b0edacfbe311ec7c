// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CFilterPropertyNet, the settings of one amplifier filter.
namespace Branelor.Usb
{
    public class CFilterPropertyNet
    {
        public CFilterPropertyNet(uint cornerFrequencymHz, uint order, FilterBandEnumNet filterBand, FilterFamilyEnumNet filterFamily, FilterTypeEnumNet filterType, bool filterActive)
        {
            CornerFrequencymHz = cornerFrequencymHz;
            Order = order;
            FilterBand = filterBand;
            FilterFamily = filterFamily;
            FilterType = filterType;
            FilterActive = filterActive;
        }

        public uint CornerFrequencymHz { get; }
        public uint Order { get; }
        public FilterBandEnumNet FilterBand { get; }
        public FilterFamilyEnumNet FilterFamily { get; }
        public FilterTypeEnumNet FilterType { get; }
        public bool FilterActive { get; }
    }
}
