// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CStg200xDownloadNet, the stimulator of a device (electrical or LED).
namespace Branelor.Usb
{
    public class CStg200xDownloadNet : CBranelorUsbNet
    {
        /// <summary>
        /// Neither poll status event is ever raised in this stub, since no device is attached; with
        /// a device, the library reports stimulator status through them.
        /// </summary>
        public event OnStg200xPollStatus Stg200xPollStatusEvent;
        public event OnMwPollStatus MwPollStatusEvent;

        /// <summary>Builds stimulus and sideband data; works without a device.</summary>
        public CStimulusFunctionNet Stimulus { get; }

        public CStg200xDownloadNet()
        {
            Stimulus = new CStimulusFunctionNet(this);
        }

        /// <summary>
        /// From here on, every call throws CUsbExceptionNet whatever its arguments, so no range,
        /// resolution or memory size is ever returned; the library reads these from, or sends them
        /// to, the connected stimulator.
        /// </summary>
        public void SendStart(uint triggerMap) => throw NotConnected();
        public void SendStop(uint triggerMap) => throw NotConnected();
        public StgStatusNet QueryTriggerstatus() => throw NotConnected();

        public uint GetOutputRate() => throw NotConnected();
        public uint GetCurrentRangeInNanoAmp(uint stimulator) => throw NotConnected();
        public int GetCurrentResolutionInNanoAmp(uint stimulator) => throw NotConnected();
        public uint GetVoltageRangeInMicroVolt(uint stimulator) => throw NotConnected();
        public int GetVoltageResolutionInMicroVolt(uint stimulator) => throw NotConnected();
        public uint GetAvailableMemory() => throw NotConnected();
        public uint GetTotalMemory() => throw NotConnected();
        public uint GetNumberOfHWDACPaths() => throw NotConnected();
        public uint GetNumberOfStimulationElectrodes() => throw NotConnected();
        public bool HasVoltageMode(uint stimulator) => throw NotConnected();
        public bool HasCurrentMode(uint stimulator) => throw NotConnected();
        public void SetCurrentMode() => throw NotConnected();
        public void SetVoltageMode() => throw NotConnected();

        public void SetElectrodeDacMuxHsOnIfb(uint headstage, uint start, ElectrodeDacMuxEnumNet[] mux) => throw NotConnected();
        public void SetElectrodeEnableHsOnIfb(uint headstage, uint start, bool[] enable) => throw NotConnected();
        public void SetElectrodeEnableHsOnIfb(uint electrode, uint dacPath, bool enable) => throw NotConnected();
        public void SetBlankingEnableHsOnIfb(uint start, bool[] enable) => throw NotConnected();
        public void SetElectrodeModeHsOnIfb(uint start, ElectrodeModeEnumNet[] mode) => throw NotConnected();
        public void SetEnableAmplifierProtectionSwitchHsOnIfb(uint start, bool[] enable) => throw NotConnected();
        public void SetElectrodeDacMuxHsOnScu(uint headstage, uint hs, uint start, ElectrodeDacMuxEnumNet[] mux) => throw NotConnected();
        public void SetElectrodeEnableHsOnScu(uint headstage, uint hs, uint start, bool[] enable) => throw NotConnected();
        public void SetBlankingEnableHsOnScu(uint headstage, uint start, bool[] enable) => throw NotConnected();
        public void SetElectrodeModeHsOnScu(uint headstage, uint start, ElectrodeModeEnumNet[] mode) => throw NotConnected();
        public void SetEnableAmplifierProtectionSwitchHsOnScu(uint headstage, uint start, bool[] enable) => throw NotConnected();

        public void ClearChannelData(uint stimulator) => throw NotConnected();
        public void ClearSyncData(uint stimulator) => throw NotConnected();
        public void SetDacAmplificationFactor(uint dacPath, double factor) => throw NotConnected();
        public void SetTriggerSource(uint stimulator, TriggerSourceEnumNet source) => throw NotConnected();
        public void SetupRetriggerMode(sbyte stimulator, RetriggerActionEnumNet first, RetriggerActionEnumNet second) => throw NotConnected();
        public void SetupTrigger(uint first, uint[] channelMap, uint[] syncOutMap, uint[] repeat) => throw NotConnected();
        public void PrepareAndSendData(uint stimulator, int[] data, ulong[] durations, STG_DestinationEnumNet destination) => throw NotConnected();
    }
}
