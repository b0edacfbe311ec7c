/*
 * Applies the base filter logic to one chosen channel group at a fixed sample rate of 25000.
 * Properties are read through the `scu` function object, while writing and making permanent go
 * through the base class's filter configuration object with the band's filter number.
 */
using Branelor.Usb;
using GalmeNex;

namespace VelvaVia
{
    internal class SysavikFilterConfig : BaseFilterConfig<SCUDacqGroupChannelEnumNet>
    {
        /// <summary>
        /// Created in the constructor body, after the base constructor has run, and only used for
        /// reading filter properties.
        /// </summary>
        private CSCUFunctionNet scu;

        public SysavikFilterConfig(CMeaUSBDeviceNet device, SCUDacqGroupChannelEnumNet channelGroup) : base(device, 25000, channelGroup)
        {
            scu = new CSCUFunctionNet(device);
        }
        
        protected override CFilterPropertyNet[] GetFilterConfigurations()
        {
            return scu.GetFilterProperties(channelGroup, 10);
        }

        protected override void SetFilterParameter(FilterSummary filter, CFilterCoefficientsNet[] coef)
        {
            var properties = MakeFilterConfiguration(filter);
            // Sends the same two coefficient slots as the multiwell variant, addressed by this
            // instance's channel group.
            filterSetup.SetFilterParameter(channelGroup, filterNumberDict[filter.Band], coef[0], coef[1], properties);
        }

        protected override void MakePermanent(FilterSummary.enFilterBand filterBand)
        {
            filterSetup.SetFilterParameterPermanent(channelGroup, filterNumberDict[filterBand]);
        }
    }
}
