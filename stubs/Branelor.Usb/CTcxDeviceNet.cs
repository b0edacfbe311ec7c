// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CTcxDeviceNet, the temperature controller (values in tenths of a degree).
namespace Branelor.Usb
{
    public class CTcxDeviceNet : CBranelorUsbNet
    {
        public void SetOnOff(uint channel, bool on) => throw NotConnected();
        public int GetOnOff(uint channel) => throw NotConnected();
        public int GetValue(uint channel) => throw NotConnected();
        public int GetSetpoint(uint channel) => throw NotConnected();
        public void SetSetpoint(uint channel, int setpoint) => throw NotConnected();
    }
}
