// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): STG_DacPathEnumNet, the DAC paths of a stimulator output.
namespace Branelor.Usb
{
    public enum STG_DacPathEnumNet
    {
        A
    }
}
