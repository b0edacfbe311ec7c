// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CDeviceGroupChannelInfoSCUNet, one channel group of an SCU device.
namespace Branelor.Usb
{
    public class CDeviceGroupChannelInfoSCUNet
    {
        public SCUDacqGroupChannelEnumNet GroupID { get; }
        public int ChannelCount { get; }
    }
}
