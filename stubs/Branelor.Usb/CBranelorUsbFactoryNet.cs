// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CBranelorUsbFactoryNet, the service connection of a device (restart, serial numbers).
namespace Branelor.Usb
{
    public class CBranelorUsbFactoryNet : CBranelorUsbNet
    {
        public void Coldstart(CFirmwareDestinationNet destination) => throw NotConnected();

        public string GetDestinationSerialNumber(CFirmwareDestinationNet destination) => throw NotConnected();
    }
}
