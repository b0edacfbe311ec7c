/*
 * Applies the base filter logic to the whole array channel group at a fixed sample rate of 50000.
 * It reads filter properties straight from the device and writes both coefficient slots through
 * the filter configuration object, using the band's filter number.
 */
using Branelor.Usb;
using GalmeNex;

namespace VelvaVia
{
    internal class MultiwellFilterConfig : BaseFilterConfig<DacqGroupChannelEnumNet>
    {
        public MultiwellFilterConfig(CMeaUSBDeviceNet device)
            : base(device, 50000, DacqGroupChannelEnumNet.Array)
        {
        }

        protected override CFilterPropertyNet[] GetFilterConfigurations()
        {
            return meaDevice.GetFilterProperties(channelGroup);
        }

        protected override void SetFilterParameter(FilterSummary filter, CFilterCoefficientsNet[] coef)
        {
            var properties = MakeFilterConfiguration(filter);
            // Uses the band stored in the summary, not the caller's intent, to pick filter number
            // 1 or 2. A band without an entry throws.
            filterSetup.SetFilterParameter(channelGroup, filterNumberDict[filter.Band], coef[0], coef[1], properties);
        }

        protected override void MakePermanent(FilterSummary.enFilterBand filterBand)
        {
            // Stores the filter that is currently set for that number permanently on the device.
            filterSetup.SetFilterParameterPermanent(channelGroup, filterNumberDict[filterBand]);
        }
    }
}
