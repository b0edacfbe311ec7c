// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): FilterTypeEnumNet, the filter classes of the amplifier.
namespace Branelor.Usb
{
    public enum FilterTypeEnumNet
    {
        Class2
    }
}
