// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): ElectrodeDacMuxEnumNet, the stimulus DAC an electrode is switched to.
namespace Branelor.Usb
{
    public enum ElectrodeDacMuxEnumNet
    {
        eElectrodeDacMuxStim0,
        eElectrodeDacMuxStim1
    }
}
