// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): SCUDigitalSourceEnumNet, the digital sources of an SCU device.
namespace Branelor.Usb
{
    public enum SCUDigitalSourceEnumNet
    {
        SCUDS_Low,
        SCUDS_TriggerLow,
        SCUDS_TriggerHigh,
        SCUDS_SidebandTriggerSC0_0,
        SCUDS_SidebandTriggerSC0_1,
        SCUDS_SidebandTriggerSC0_2,
        SCUDS_SidebandTriggerSC0_3,
        SCUDS_SidebandTriggerSC1_0,
        SCUDS_SidebandTriggerSC1_1,
        SCUDS_SidebandTriggerSC1_2,
        SCUDS_SidebandTriggerSC1_3
    }
}
