// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): SCUDacqGroupChannelEnumNet, the channel groups of an SCU (incubator) device.
namespace Branelor.Usb
{
    public enum SCUDacqGroupChannelEnumNet
    {
        SCU_HS0_SPIKE_DATA_DACQ_GROUP,
        SCU_HS1_SPIKE_DATA_DACQ_GROUP,
        SCU_HS2_SPIKE_DATA_DACQ_GROUP,
        SCU_HS3_SPIKE_DATA_DACQ_GROUP,
        SCU_HS8_SPIKE_DATA_DACQ_GROUP,
        SCU_HS9_SPIKE_DATA_DACQ_GROUP,
        SCU_HS10_SPIKE_DATA_DACQ_GROUP,
        SCU_HS11_SPIKE_DATA_DACQ_GROUP,
        SCU_ANALOG_IN_DACQ_GROUP,
        SCU_DIGITAL_IN_DACQ_GROUP,
        SCU_SIDEBANDTTLSC_0,
        SCU_SIDEBANDTTLSC_1,
        SCU_PacketFrameContextID
    }
}
