// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CDeviceGroupChannelInfoNet, one channel group of an MEA device.
namespace Branelor.Usb
{
    public class CDeviceGroupChannelInfoNet
    {
        public DacqGroupChannelEnumNet GroupID { get; }
        public int ChannelCount { get; }
    }
}
