// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CMultiwellCallbackFunctionNet, the plate clamp reports of the headstages.
namespace Branelor.Usb
{
    public class CMultiwellCallbackFunctionNet
    {
        public CMultiwellCallbackFunctionNet(CMultiwellDeviceNet device)
        {
        }

        public event OnPlateClampStateByHeadstage GetPlateClampStateByHeadstageEvent;

        public PlateClampEnumNet GetPlateClampStateByHeadstage(uint headstage) => throw CBranelorUsbNet.NotConnected();
    }
}
