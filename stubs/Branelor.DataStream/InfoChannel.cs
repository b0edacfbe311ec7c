// Stand-in for Branelor.DataStream (the maker's library, not served): InfoChannel, the description of one analog channel (filters, sampling tick, AD conversion, unit).
namespace Branelor.DataStream
{
    public class InfoChannel : InfoBaseAnalog
    {
        public decimal HighPassFilterCutOffFrequency { get; set; }
        public int HighPassFilterOrder { get; set; }
        public string HighPassFilterType { get; set; }
        public decimal LowPassFilterCutOffFrequency { get; set; }
        public int LowPassFilterOrder { get; set; }
        public string LowPassFilterType { get; set; }
        public enRawDataType RawDataType { get; set; }
        public long ADZero { get; set; }
        public long ConversionFactor { get; set; }
        public int ADCBits { get; set; }

        /// <summary>A new channel with the same description.</summary>
        public InfoChannel Copy()
        {
            return (InfoChannel)MemberwiseClone();
        }

        /// <summary>Takes over the description of source.</summary>
        public void Copy(InfoChannel source)
        {
            ID = source.ID;
            Label = source.Label;
            GroupID = source.GroupID;
            Tick = source.Tick;
            Unit = source.Unit;
            HighPassFilterCutOffFrequency = source.HighPassFilterCutOffFrequency;
            HighPassFilterOrder = source.HighPassFilterOrder;
            HighPassFilterType = source.HighPassFilterType;
            LowPassFilterCutOffFrequency = source.LowPassFilterCutOffFrequency;
            LowPassFilterOrder = source.LowPassFilterOrder;
            LowPassFilterType = source.LowPassFilterType;
            RawDataType = source.RawDataType;
            ADZero = source.ADZero;
            ConversionFactor = source.ConversionFactor;
            ADCBits = source.ADCBits;
        }

        /// <summary>Bytes of one sample of RawDataType.</summary>
        public int RawDataBytes => RawDataTypeSize.Of(RawDataType);

        /// <summary>The fixed-size record that an HDF5 file stores for this channel; ToObject reads it back.</summary>
        public byte[] ToArray()
        {
            var stream = new System.IO.MemoryStream();
            using (var writer = new System.IO.BinaryWriter(stream))
            {
                writer.Write(ID);
                writer.Write(GroupID);
                writer.Write(Tick);
                writer.Write((int)RawDataType);
                writer.Write(ADZero);
                writer.Write(ConversionFactor);
            }
            return stream.ToArray();
        }

        public void ToObject(byte[] buffer, int version)
        {
            using (var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(buffer)))
            {
                ID = reader.ReadInt32();
                GroupID = reader.ReadInt32();
                Tick = reader.ReadInt64();
                RawDataType = (enRawDataType)reader.ReadInt32();
                ADZero = reader.ReadInt64();
                ConversionFactor = reader.ReadInt64();
            }
        }
    }
}
