// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CInterfaceboard2FunctionNet, the IO level of the interface board.
namespace Branelor.Usb
{
    public class CInterfaceboard2FunctionNet
    {
        public CInterfaceboard2FunctionNet(CMultiwellDeviceNet device)
        {
        }

        public IoVoltageEnumNet GetIoVoltage() => throw CBranelorUsbNet.NotConnected();
        public void SetIoVoltage(IoVoltageEnumNet voltage) => throw CBranelorUsbNet.NotConnected();
    }
}
