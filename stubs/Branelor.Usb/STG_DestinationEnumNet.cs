// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): STG_DestinationEnumNet, where stimulator data goes.
namespace Branelor.Usb
{
    public enum STG_DestinationEnumNet
    {
        channeldata_current,
        channeldata_voltage,
        STG_DEST_NEW_BIT_PATTERN,
        Opto
    }
}
