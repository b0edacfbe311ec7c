// Stand-in for Branelor.DataStream (the maker's library, not served): InfoFrame, the description of a sensor region (frame, tick, sample type, conversion factor of each sensor).
using System.IO;

namespace Branelor.DataStream
{
    public class InfoFrame : InfoEntity
    {
        public long Tick { get; set; }
        public Frame Frame { get; set; }
        public enRawDataType RawDataType { get; set; }

        /// <summary>Bytes of one sample of RawDataType.</summary>
        public int RawDataBytes => RawDataTypeSize.Of(RawDataType);

        /// <summary>Conversion factor of each sensor, indexed relative to the frame: [x - Left, y - Top].</summary>
        public long[,] SensorConversionFactors { get; set; }

        /// <summary>The factor of the sensor at absolute column x, row y.</summary>
        public long GetSensorConversionFactor(int x, int y)
        {
            return SensorConversionFactors[x - Frame.Left, y - Frame.Top];
        }

        /// <summary>Reads the record ID, group, tick, sample type, frame and one conversion factor for all sensors.</summary>
        public void ToObject(byte[] buffer, int version)
        {
            using (var reader = new BinaryReader(new MemoryStream(buffer)))
            {
                ID = reader.ReadInt32();
                GroupID = reader.ReadInt32();
                Tick = reader.ReadInt64();
                RawDataType = (enRawDataType)reader.ReadInt32();
                Frame = new Frame(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                long factor = reader.ReadInt64();
                SensorConversionFactors = new long[Frame.Width, Frame.Height];
                for (int x = 0; x < Frame.Width; x++)
                    for (int y = 0; y < Frame.Height; y++)
                        SensorConversionFactors[x, y] = factor;
            }
        }
    }
}