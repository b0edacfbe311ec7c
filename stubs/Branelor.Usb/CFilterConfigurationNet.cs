// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CFilterConfigurationNet, writes amplifier filters to a device.
namespace Branelor.Usb
{
    public class CFilterConfigurationNet
    {
        public CFilterConfigurationNet(CMeaUSBDeviceNet device)
        {
        }

        /// <summary>
        /// Each call throws CUsbExceptionNet here, whatever the group, filter number or
        /// coefficients; the library writes them to the connected device.
        /// </summary>
        public void ResetHighpassFilter() => throw CBranelorUsbNet.NotConnected();

        public void SetFilterParameter(DacqGroupChannelEnumNet group, uint filterNumber, CFilterCoefficientsNet first, CFilterCoefficientsNet second, CFilterPropertyNet properties) => throw CBranelorUsbNet.NotConnected();
        public void SetFilterParameter(SCUDacqGroupChannelEnumNet group, uint filterNumber, CFilterCoefficientsNet first, CFilterCoefficientsNet second, CFilterPropertyNet properties) => throw CBranelorUsbNet.NotConnected();

        public void SetFilterParameterPermanent(DacqGroupChannelEnumNet group, uint filterNumber) => throw CBranelorUsbNet.NotConnected();
        public void SetFilterParameterPermanent(SCUDacqGroupChannelEnumNet group, uint filterNumber) => throw CBranelorUsbNet.NotConnected();
    }
}
