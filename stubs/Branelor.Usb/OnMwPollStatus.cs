// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): OnMwPollStatus, the handler of a multiwell status poll (temperature, plate, switch).
namespace Branelor.Usb
{
    public delegate void OnMwPollStatus(uint currentTemperature, uint plateState, uint switchState);
}
