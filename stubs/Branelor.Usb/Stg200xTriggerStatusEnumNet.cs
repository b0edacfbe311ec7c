// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): Stg200xTriggerStatusEnumNet, the state of one stimulator.
namespace Branelor.Usb
{
    public enum Stg200xTriggerStatusEnumNet
    {
        STG_200X_TRIGGER_STATUS_IDLE,
        STG_200X_TRIGGER_STATUS_RUNNING
    }
}
