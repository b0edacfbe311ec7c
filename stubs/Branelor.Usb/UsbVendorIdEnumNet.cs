// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): UsbVendorIdEnumNet, the vendors of the USB root hub.
namespace Branelor.Usb
{
    public enum UsbVendorIdEnumNet
    {
        Unknown,
        None,
        Renesas,
        ASMedia,
        Intel
    }
}
