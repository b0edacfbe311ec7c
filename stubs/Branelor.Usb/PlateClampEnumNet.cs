// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): PlateClampEnumNet, the states of a plate clamp.
namespace Branelor.Usb
{
    public enum PlateClampEnumNet
    {
        CLOSED,
        OPEN,
        UNKNOWN
    }
}
