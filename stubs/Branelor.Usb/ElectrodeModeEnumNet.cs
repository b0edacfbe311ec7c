// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): ElectrodeModeEnumNet, the relay modes of an electrode.
namespace Branelor.Usb
{
    public enum ElectrodeModeEnumNet
    {
        eElectrodeModeNone,
        eElectrodeModeDedicatedStim
    }
}
