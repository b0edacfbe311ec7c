// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CVersionInfoNet, the firmware versions a device reports.
namespace Branelor.Usb
{
    public class CVersionInfoNet
    {
        public uint GetNumEntries() => throw CBranelorUsbNet.NotConnected();
        public string GetDestinationName(uint index) => throw CBranelorUsbNet.NotConnected();
        public CFirmwareDestinationNet GetDestinationCode(uint index) => throw CBranelorUsbNet.NotConnected();
        public string GetVersionString(uint index) => throw CBranelorUsbNet.NotConnected();
    }
}
