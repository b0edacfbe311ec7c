// Stand-in for Branelor.DataStream (the maker's library, not served): enSegmentSubType, what a segment stream carries.
namespace Branelor.DataStream
{
    public enum enSegmentSubType
    {
        Average,
        AverageMinMax,
        ASIC2_ASIC3_ElAvg,
        AnalogDataSegment,
        Spike,
        Wave,
        NeuroCutout = Spike,
        US = Spike,
        DataTypeSpike = Spike,
        INSPECT_DATASUBTYPE_3DSPIKE = Spike,
        Averages = Average,
        AnalogSgmtVoltage32BitLittleEndian = Average,
        INSPECT_DATASUBTYPE_1DSTATEVECTOR = Average,
        WaveformAvgMinMax = AverageMinMax
    }
}