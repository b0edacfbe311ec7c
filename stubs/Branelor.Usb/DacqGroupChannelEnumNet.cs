// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): DacqGroupChannelEnumNet, the channel groups of the acquisition.
namespace Branelor.Usb
{
    public enum DacqGroupChannelEnumNet
    {
        Array,
        Electrode,
        AnalogIn,
        Sideband,
        GroupDigitalIO,
        BuiltInInformation,
        SCU_ANALOG_IN_DACQ_GROUP,
        SCU_DIGITAL_IN_DACQ_GROUP,
        SCU_SIDEBANDTTLSC_0,
        SCU_SIDEBANDTTLSC_1
    }
}
