// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CMultiwellOptoStimFunctionNet, the LED properties of an LED stimulator.
namespace Branelor.Usb
{
    public class CMultiwellOptoStimFunctionNet
    {
        public CMultiwellOptoStimFunctionNet(CStg200xDownloadNet device)
        {
        }

        public string GetColorStr(ushort led) => throw CBranelorUsbNet.NotConnected();
        public uint GetColorRgb(ushort led) => throw CBranelorUsbNet.NotConnected();
        public uint GetPermanentCurrentInMicroAmp(ushort led) => throw CBranelorUsbNet.NotConnected();
        public uint GetAbsMaxCurrentInMicroAmp(ushort led) => throw CBranelorUsbNet.NotConnected();
        public uint GetMaxDutyCycleHighCurrent(ushort led) => throw CBranelorUsbNet.NotConnected();
        public uint GetWaveLengthInNanometer(ushort led) => throw CBranelorUsbNet.NotConnected();
        public uint GetMaxDurationHighCurrentInMicroSec(ushort led) => throw CBranelorUsbNet.NotConnected();
    }
}
