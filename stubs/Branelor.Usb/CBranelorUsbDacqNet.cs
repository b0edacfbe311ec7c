// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CBranelorUsbDacqNet, a device that acquires data.
namespace Branelor.Usb
{
    /// <summary>
    /// Every acquisition setting and StartDacq throw CUsbExceptionNet here, whatever their
    /// arguments; the library sends them to the connected device.
    /// </summary>
    public class CBranelorUsbDacqNet : CBranelorUsbNet
    {
        public event OnChannelData ChannelDataEvent;
        public event OnError ErrorEvent;

        public CChannelBlockNet ChannelBlock { get; } = new CChannelBlockNet();

        public void SetTriggerMaskValue(uint trigger, uint mask, uint virtualDevice) => throw NotConnected();
        public void SetTriggerPeriod(uint period, uint virtualDevice) => throw NotConnected();
        public void SetDataMode(DataModeEnumNet dataMode, uint virtualDevice) => throw NotConnected();
        public uint GetMaxSamplingFrequency(int virtualDevice) => throw NotConnected();
        public void SetSamplerate(int rate, int oversample, uint virtualDevice) => throw NotConnected();
        public void StartDacq(int a, int b, int c, int d, uint virtualDevice) => throw NotConnected();
        public void StopDacq(uint virtualDevice = 0) => throw NotConnected();
    }
}
