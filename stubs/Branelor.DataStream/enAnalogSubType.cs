// Stand-in for Branelor.DataStream (the maker's library, not served): enAnalogSubType, what an analog stream carries.
namespace Branelor.DataStream
{
    public enum enAnalogSubType
    {
        Electrode,
        Auxiliary,
        Digital,
        LongDataVoltage,
        ElectrodeRaw,
        US,
        Voltage,
        STG,
        AA = Auxiliary,
        DIG = Digital,
        WaveformData = Electrode,
        Raw = Electrode,
        ADC = Electrode
    }
}
