/*
 * Fixed channel limits and reserved IDs. Auxiliary analog channels start at 960, twice the
 * electrode count. The digital channels take 968 and 969, right after the 8 auxiliary slots.
 */
namespace Branelor.CardioFileIO
{
    public static class Define
    {
        public static int InvalidChID => -1;

        public static int MonitoringRecordingID => -1;

        public static int MaxElectrodeChannelCount => 480;

        public static int MaxAuxAnalogChannelCount => 8;

        public static int MaxAnalogChannelCount => MaxElectrodeChannelCount + MaxAuxAnalogChannelCount;

        public static int AuxAnalogChannelOffset => 2 * MaxElectrodeChannelCount;

        public static int DigitalChannelID => 2 * MaxElectrodeChannelCount + MaxAuxAnalogChannelCount;

        public static int DigitalChannelID_B => DigitalChannelID +1;
    }
}
