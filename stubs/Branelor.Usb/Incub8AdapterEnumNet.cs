// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): Incub8AdapterEnumNet, the adapters an incubator headstage reports.
namespace Branelor.Usb
{
    public enum Incub8AdapterEnumNet
    {
        MULTIWELL_ADAPTER
    }
}
