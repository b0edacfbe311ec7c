// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CMeaUSBDeviceNet, an MEA acquisition device.
namespace Branelor.Usb
{
    public class CMeaUSBDeviceNet : CBranelorUsbDacqNet
    {
        public byte GetConfiguration() => throw NotConnected();
        public void SetConfiguration(byte configuration) => throw NotConnected();
        public uint GetMea21UsbPort() => throw NotConnected();
        public uint ReadRegister(uint address) => throw NotConnected();

        public void SetDigitalSource<T>(DigitalTargetEnumNet target, int targetBit, DigitalSource<T> source, int sourceBit) => throw NotConnected();
        public void GetDigitalSource<T>(DigitalTargetEnumNet target, int targetBit, out DigitalSource<T> source, out int sourceBit) => throw NotConnected();

        public CFilterPropertyNet[] GetFilterProperties(DacqGroupChannelEnumNet group) => throw NotConnected();

        /// <summary>Bits of the AD converter of a channel group.</summary>
        public int GetAdcBits(DacqGroupChannelEnumNet group) => throw NotConnected();
        /// <summary>Voltage of one AD digit of a channel group, at the input of the amplifier.</summary>
        public double GetResolutionPerDigitInMicroVolt(DacqGroupChannelEnumNet group) => throw NotConnected();

        public UsbVendorIdEnumNet GetDeviceRootHubVendorEnum() => throw NotConnected();
        public string GetDeviceRootHubVendorName() => throw NotConnected();
        public BranelorUsbSpeedEnumNet GetDeviceSpeed() => throw NotConnected();
    }
}
