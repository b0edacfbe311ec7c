// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): UsbDeviceIdNet, the vendor and product IDs of a USB device.
namespace Branelor.Usb
{
    public class UsbDeviceIdNet
    {
        public ushort IdVendor { get; }
        public ushort IdProduct { get; }
    }
}
