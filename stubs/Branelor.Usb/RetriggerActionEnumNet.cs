// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): RetriggerActionEnumNet, what a running stimulator does on a new trigger.
namespace Branelor.Usb
{
    public enum RetriggerActionEnumNet
    {
        STG_RETRIGGER_ACTION_IGNORE,
        STG_RETRIGGER_ACTION_RESTART,
        STG_RETRIGGER_ACTION_STOP,
        STG_RETRIGGER_ACTION_GATE
    }
}
