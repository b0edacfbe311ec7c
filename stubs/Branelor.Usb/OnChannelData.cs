// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): OnChannelData, the handler called when a block of channel data is ready.
namespace Branelor.Usb
{
    public delegate void OnChannelData(CBranelorUsbDacqNet device, int queueHandle, int numSamples);
}
