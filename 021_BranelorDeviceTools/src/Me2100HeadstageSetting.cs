/*
 * Holds one headstage found on an incubator device. Name, channel counts and headstage kind are
 * fixed in the constructor and kept private, and only the serial number is exposed read-only. Slot
 * indices, gain and ADC/DAC figures are plain settable properties, which stay 0 until a caller
 * fills them in.
 */
namespace Branelor.DeviceTools
{
    /// <summary>
    /// One headstage found on an incubator (SCU) device: identity, connector slot and calibration.
    /// </summary>
    public class Me2100HeadstageSetting
    {
        private readonly string name;
        private readonly int numberOfChannels;
        private readonly int numberOfStimulationChannels;
        private readonly DeviceID.EnHeadstageId headstageId;

        public Me2100HeadstageSetting(string name, int numberOfChannels, string serialNumber, int numberOfStimulationChannels, DeviceID.EnHeadstageId headstageId)
        {
            this.name = name;
            this.numberOfChannels = numberOfChannels;
            // The serial number is the only constructor argument that can be read back from
            // outside.
            SerialNumber = serialNumber;
            this.numberOfStimulationChannels = numberOfStimulationChannels;
            this.headstageId = headstageId;
        }

        public string SerialNumber { get; }

        /// <summary>
        /// None of the settable properties below are checked, so any int, zero or negative, is
        /// accepted.
        /// </summary>
        public int Me2100CurrentRangeInNanoAmp { get; set; }
        public int HeadstageConnectorIndex { get; set; }
        public int MultiInstanceArrayIndex { get; set; }
        public int ConsecutiveHeadstageIndex { get; set; }
        public int Gain { get; set; }
        public int AdcRange { get; set; }
        public int AdcBits { get; set; }
        public int DacVoltageRange { get; set; }
        public int DacVoltageResolution { get; set; }
        public int DacCurrentRange { get; set; }
        public int DacCurrentResolution { get; set; }
        public int DacBits { get; set; }
    }
}
