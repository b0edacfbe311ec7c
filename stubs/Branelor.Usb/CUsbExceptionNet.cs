// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CUsbExceptionNet, the error a device call raises.
namespace Branelor.Usb
{
    public class CUsbExceptionNet : System.Exception
    {
        public CUsbExceptionNet(string message) : base(message)
        {
        }
    }
}
