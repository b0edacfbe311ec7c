// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CMultiwellDeviceNet, a multiwell MEA device with plate clamp and touch pad.
namespace Branelor.Usb
{
    public class CMultiwellDeviceNet : CMeaUSBDeviceNet
    {
        /// <summary>
        /// Each call throws CUsbExceptionNet here, whatever the headstage or value; the library
        /// operates the plate clamp, plate settings and touch pad.
        /// </summary>
        public void OpenPlateClamp() => throw NotConnected();
        public void ClosePlateClamp() => throw NotConnected();
        public uint GetPlateClampState() => throw NotConnected();
        public uint GetPlateClampLockState() => throw NotConnected();
        public void LockPlateClamp() => throw NotConnected();
        public void UnlockPlateClamp() => throw NotConnected();
        public uint GetPlateType(uint headstage) => throw NotConnected();
        public void SetPlateType(uint headstage, uint plateType) => throw NotConnected();
        public Incub8AdapterEnumNet GetIncub8AdapterType(uint headstage) => throw NotConnected();
        public uint GetPlateMux(uint headstage) => throw NotConnected();
        public void SetPlateMux(uint headstage, uint muxSelection) => throw NotConnected();
        public void SetTouchPadEnable(uint headstage, bool enable) => throw NotConnected();
        public int GetVolatileClampOffset(uint headstage) => throw NotConnected();
        public void SetVolatileClampOffset(uint headstage, int distanceInMicroMeter) => throw NotConnected();
    }
}
