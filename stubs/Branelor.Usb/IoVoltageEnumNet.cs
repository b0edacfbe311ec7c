// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): IoVoltageEnumNet, the IO levels of the interface board.
namespace Branelor.Usb
{
    public enum IoVoltageEnumNet
    {
        IoVoltage1V8
    }
}
