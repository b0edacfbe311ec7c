// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CInterfaceboardFunctionNet, the interface board of a multiwell device.
namespace Branelor.Usb
{
    public class CInterfaceboardFunctionNet
    {
        public CInterfaceboardFunctionNet(CMultiwellDeviceNet device)
        {
        }

        public uint GetCardinalStgOutputrate() => throw CBranelorUsbNet.NotConnected();
    }
}
