// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CDacqGroupChannelSelectionNet, which channels of each group of an MEA device are acquired.
using System.Collections.Generic;

namespace Branelor.Usb
{
    public class CDacqGroupChannelSelectionNet
    {
        public CDacqGroupChannelSelectionNet(CMeaUSBDeviceNet device)
        {
        }

        public List<CDeviceGroupChannelInfoNet> GetDeviceGroupChannelInfos(uint virtualDevice) => throw CBranelorUsbNet.NotConnected();

        /// <summary>One flag per channel of the group: acquired or not.</summary>
        public void SetChannelSelection(DacqGroupChannelEnumNet group, bool[] selected) => throw CBranelorUsbNet.NotConnected();
    }
}
