// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): DataModeEnumNet, the sample formats of data acquisition.
namespace Branelor.Usb
{
    public enum DataModeEnumNet
    {
        BranelorUsbDataModeContinuousM2O3
    }
}
