// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CSCUDacqGroupChannelSelectionNet, which channels of each group of an SCU device are acquired.
using System.Collections.Generic;

namespace Branelor.Usb
{
    public class CSCUDacqGroupChannelSelectionNet
    {
        public CSCUDacqGroupChannelSelectionNet(CMeaUSBDeviceNet device)
        {
        }

        public List<CDeviceGroupChannelInfoSCUNet> GetDeviceGroupChannelInfos(uint headstage) => throw CBranelorUsbNet.NotConnected();

        /// <summary>One flag per channel of the group: acquired or not.</summary>
        public void SetChannelSelection(SCUDacqGroupChannelEnumNet group, bool[] selected) => throw CBranelorUsbNet.NotConnected();
    }
}
