// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): DeviceEnumNet, the device classes a USB list looks for.
namespace Branelor.Usb
{
    public enum DeviceEnumNet
    {
        BRANELOR_DEVICE_USB,
        BRANELOR_MULTIWELL_DEVICE
    }
}
