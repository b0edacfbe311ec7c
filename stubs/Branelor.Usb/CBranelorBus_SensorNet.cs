// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CBranelorBus_SensorNet, the touch switch and LED display on the sensor bus.
namespace Branelor.Usb
{
    public class CBranelorBus_SensorNet : System.IDisposable
    {
        public CBranelorBus_SensorNet(CMultiwellDeviceNet device)
        {
        }

        public int TactSwitchGetState(int busNumber, int busAddress) => throw CBranelorUsbNet.NotConnected();
        public void TactSwitchSetDisplay(int busNumber, int busAddress, int pattern) => throw CBranelorUsbNet.NotConnected();

        public void Dispose()
        {
        }
    }
}
