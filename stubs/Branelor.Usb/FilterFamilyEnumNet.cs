// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): FilterFamilyEnumNet, the families of an amplifier filter.
namespace Branelor.Usb
{
    public enum FilterFamilyEnumNet
    {
        Bessel,
        Butterworth
    }
}
