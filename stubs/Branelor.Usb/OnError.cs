// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): OnError, the handler of an acquisition error.
namespace Branelor.Usb
{
    public delegate void OnError(string msg, int info);
}
