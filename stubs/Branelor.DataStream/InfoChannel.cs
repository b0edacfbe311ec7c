// Stand-in for Branelor.DataStream (the maker's library, not served): InfoChannel, the description of one analog channel (filters, sampling tick, AD conversion, unit).
namespace Branelor.DataStream
{
    public class InfoChannel : InfoEntity
    {
        public decimal HighPassFilterCutOffFrequency { get; set; }
        public int HighPassFilterOrder { get; set; }
        public string HighPassFilterType { get; set; }
        public decimal LowPassFilterCutOffFrequency { get; set; }
        public int LowPassFilterOrder { get; set; }
        public string LowPassFilterType { get; set; }
        public long Tick { get; set; }
        public enRawDataType RawDataType { get; set; }
        public long ADZero { get; set; }
        public long ConversionFactor { get; set; }
        public int ADCBits { get; set; }
        public Unit Unit { get; set; }
    }
}
