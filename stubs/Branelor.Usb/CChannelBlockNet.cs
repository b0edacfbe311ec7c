// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CChannelBlockNet, the acquisition queue of a device.
using System.Collections.Generic;

namespace Branelor.Usb
{
    public class CChannelBlockNet
    {
        public void SetupGroupDacqQueue(int queueSize, int threshold, uint virtualDevice) => throw CBranelorUsbNet.NotConnected();

        public Dictionary<int, int[]> GetGroupChannelDataI32(DacqGroupChannelEnumNet group, int samples, out int channelCount) => throw CBranelorUsbNet.NotConnected();

        public Dictionary<int, int[]> GetGroupChannelDataI32(SCUDacqGroupChannelEnumNet group, int samples, out int channelCount) => throw CBranelorUsbNet.NotConnected();
    }
}
