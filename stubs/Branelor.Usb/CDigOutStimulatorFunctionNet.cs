// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CDigOutStimulatorFunctionNet, the digital out stimulator of a multiwell device.
namespace Branelor.Usb
{
    public class CDigOutStimulatorFunctionNet : CStimulusFunctionNet
    {
        public CDigOutStimulatorFunctionNet(CMultiwellDeviceNet device) : base(device)
        {
        }

        public void ClearChannel(int channel) => throw CBranelorUsbNet.NotConnected();

        /// <summary>Levels (0/1) and their durations as stimulator data.</summary>
        public StimulusDeviceDataAndUnrolledData PrepareChannelData(int[] levels, ulong[] times)
        {
            return PrepareData(0, levels, times, STG_DestinationEnumNet.STG_DEST_NEW_BIT_PATTERN);
        }

        public void SendChannelData(int channel, StimulusDeviceDataAndUnrolledData data) => throw CBranelorUsbNet.NotConnected();
    }
}
