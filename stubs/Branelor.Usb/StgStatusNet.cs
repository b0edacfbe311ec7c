// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): StgStatusNet, the trigger state of each stimulator.
namespace Branelor.Usb
{
    public class StgStatusNet
    {
        public Stg200xTriggerStatusEnumNet[] TiggerStatus { get; }
    }
}
