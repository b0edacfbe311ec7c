// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): OnDeviceArrivalRemoval, the handler of a USB arrival or removal.
namespace Branelor.Usb
{
    public delegate void OnDeviceArrivalRemoval(CBranelorUsbListEntryNet entry);
}
