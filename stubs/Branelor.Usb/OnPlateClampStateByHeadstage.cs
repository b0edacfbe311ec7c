// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): OnPlateClampStateByHeadstage, the handler of a clamp change of one headstage.
namespace Branelor.Usb
{
    public delegate void OnPlateClampStateByHeadstage(uint headstage, PlateClampEnumNet plateClampState);
}
