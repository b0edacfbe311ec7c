// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): SCU_HeadstageIdEnumNet, the headstage kinds an SCU reports.
namespace Branelor.Usb
{
    public enum SCU_HeadstageIdEnumNet
    {
        SCU_ME2100_INCUBATION_HS,
        SCU_MULTIWELL_INCUBATION_HS
    }
}
