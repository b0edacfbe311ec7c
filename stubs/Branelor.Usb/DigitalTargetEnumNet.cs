// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): DigitalTargetEnumNet, the digital outputs a source can be routed to (the device also takes plain codes).
namespace Branelor.Usb
{
    public enum DigitalTargetEnumNet
    {
        SCUD_IOIn_SidebandTriggerSCUD_IOSTIM_DigitalOutOutput_Select,
        SCUD_IOSTIM_DigitalOutOutput_Select,
        SCUD_IOSIDEBAND_DigitalOutOutput_Select
    }
}
