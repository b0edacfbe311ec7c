// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CConfigurationNet, the headstage configurations of a device.
namespace Branelor.Usb
{
    public enum CConfigurationNet
    {
        HS_CONFIG_INCUBATION
    }
}
