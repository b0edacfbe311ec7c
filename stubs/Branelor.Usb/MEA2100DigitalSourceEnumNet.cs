// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): MEA2100DigitalSourceEnumNet, the digital sources of an MEA device (given as plain codes).
namespace Branelor.Usb
{
    public enum MEA2100DigitalSourceEnumNet
    {

    }
}
