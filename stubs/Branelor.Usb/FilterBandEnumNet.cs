// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): FilterBandEnumNet, the bands of an amplifier filter.
namespace Branelor.Usb
{
    public enum FilterBandEnumNet
    {
        Lowpass,
        Highpass,
        Bandpass
    }
}
