// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CBranelorUsbListEntryNet, one USB device found by a list (none is found here).
namespace Branelor.Usb
{
    public class CBranelorUsbListEntryNet
    {
        private CBranelorUsbListEntryNet()
        {
        }

        public UsbDeviceIdNet DeviceId { get; }
        public string SerialNumber { get; }
        public string DeviceName { get; }
    }
}
