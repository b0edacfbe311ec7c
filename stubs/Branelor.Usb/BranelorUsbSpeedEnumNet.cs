// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): BranelorUsbSpeedEnumNet, the USB speeds.
namespace Branelor.Usb
{
    public enum BranelorUsbSpeedEnumNet
    {
        UnknownSpeed,
        LowSpeed,
        FullSpeed,
        HighSpeed,
        SuperSpeed
    }
}
