// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CSCUFunctionNet, the headstages of an SCU (incubator) device.
namespace Branelor.Usb
{
    public class CSCUFunctionNet
    {
        /// <summary>
        /// The device argument is ignored, so construction always succeeds, but every query and
        /// setter below throws CUsbExceptionNet without checking the headstage number; the library
        /// reads and sets these headstage properties on the connected device.
        /// </summary>
        public CSCUFunctionNet(CBranelorUsbNet device)
        {
        }

        public void SetDacqLegacyMode(bool legacy) => throw CBranelorUsbNet.NotConnected();
        public uint GetAvailableHeadstages() => throw CBranelorUsbNet.NotConnected();
        public uint GetMaxNumberOfHeadstages() => throw CBranelorUsbNet.NotConnected();
        public string GetHeadstageSerialNumber(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public SCU_HeadstageIdEnumNet GetHeadstageID(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public uint GetHeadstageNumberOfAnalogChannels(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public uint GetHeadstageNumberOfStimulationChannels(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public uint GetHeadstageGainInPermille(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public uint GetHeadstageAdcRangeInMicroVolt(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public uint GetHeadstageAdcBits(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public uint GetHeadstageDacVoltageRangeInMilliVolt(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public uint GetHeadstageDacVoltageResolutionInMicroVolt(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public uint GetHeadstageDacCurrentRangeInMicroAmpere(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public uint GetHeadstageDacCurrentResolutionInNanoAmpere(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public uint GetHeadstageDacBits(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public bool IsHSPowered(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public bool IsHeadstageAvailable(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public void PowerHS(uint headstage, bool on) => throw CBranelorUsbNet.NotConnected();
        public bool GetHeadstagePowerStateAtStart(uint headstage) => throw CBranelorUsbNet.NotConnected();
        public void SetHeadstagePowerStateAtStart(uint headstage, bool on) => throw CBranelorUsbNet.NotConnected();
        public CFilterPropertyNet[] GetFilterProperties(SCUDacqGroupChannelEnumNet group, int maxFilters) => throw CBranelorUsbNet.NotConnected();
    }
}
