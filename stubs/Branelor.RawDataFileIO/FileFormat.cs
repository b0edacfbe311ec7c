// Stand-in for Branelor.RawDataFileIO (the maker's library, not served): FileFormat, the layout that Writer
// writes and Reader reads. A file opens with two 50-character text fields, "FileID=<magic>" and
// "FileVersion=5" (blank-padded, ended by "\r\n"), as older raw data files do; binary records follow, each a
// tag byte and its content: the file header, then per recording its header, its data records and its end.
// Data records start with the stream (16 bytes) and the entity ID (4 bytes), then:
//   'A' average: from, to (8 each), samples (4), mean and standard deviation (arrays)
//   'C' channel chunk (or frame row): time of the first sample (8), bytes a value (4), the values (array)
//   'V' event: time stamp, duration (8 each), bytes a value (4), the info values (array)
//   'S' segment: time stamp (8), tag (4), bytes a value (4), channel count (4), per channel its ID (4) and values (array)
using System;
using System.Collections.Generic;
using System.IO;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    internal static class FileFormat
    {
        public const int FieldSize = 50;
        public const string Eol = "\r\n";
        public const int Version = 5;

        public const byte TagFileHeader = (byte)'F';
        public const byte TagRecordingHeader = (byte)'R';
        public const byte TagAverage = (byte)'A';
        public const byte TagRecordingEnd = (byte)'E';
        public const byte TagChannelData = (byte)'C';
        public const byte TagEvent = (byte)'V';
        public const byte TagSegment = (byte)'S';

        public static void WriteField(BinaryWriter writer, string key, string value)
        {
            string field = key + "=" + value;
            writer.Write(field.PadRight(FieldSize - Eol.Length).Substring(0, FieldSize - Eol.Length).ToCharArray());
            writer.Write(Eol.ToCharArray());
        }

        /// <summary>The value of the field if its key is the given one, else null.</summary>
        public static string ReadField(BinaryReader reader, string key)
        {
            string[] arr = new string(reader.ReadChars(FieldSize)).TrimEnd(' ', '\r', '\n').Split(new[] { '=' }, 2);
            return arr.Length > 1 && arr[0] == key ? arr[1] : null;
        }

        public static void WriteString(BinaryWriter writer, string s) => writer.Write(s ?? "");

        /// <summary>An array is stored as its byte count (-1 for null) and its bytes, sizeT bytes a value.</summary>
        public static void WriteArray<T>(BinaryWriter writer, T[] values, int sizeT) where T : struct
        {
            if (values == null)
            {
                writer.Write(-1);
                return;
            }
            var bytes = new byte[values.Length * sizeT];
            System.Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        public static T[] ReadArray<T>(BinaryReader reader, int sizeT) where T : struct
        {
            int length = reader.ReadInt32();
            if (length < 0)
                return null;
            byte[] bytes = reader.ReadBytes(length);
            var values = new T[bytes.Length / sizeT];
            System.Buffer.BlockCopy(bytes, 0, values, 0, values.Length * sizeT);
            return values;
        }

        /// <summary>Like WriteArray, but T values of another width than sizeT are stored as sizeT-byte integers.</summary>
        public static void WriteValues<T>(BinaryWriter writer, T[] values, int sizeT) where T : struct
        {
            if (values == null || System.Runtime.InteropServices.Marshal.SizeOf(typeof(T)) == sizeT)
            {
                WriteArray(writer, values, sizeT);
                return;
            }
            writer.Write(values.Length * sizeT);
            foreach (T value in values)
                writer.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, sizeT);
        }

        /// <summary>Like ReadArray, but values stored sizeT bytes wide are converted when T has another width.</summary>
        public static T[] ReadValues<T>(BinaryReader reader, int sizeT) where T : struct
        {
            if (System.Runtime.InteropServices.Marshal.SizeOf(typeof(T)) == sizeT)
                return ReadArray<T>(reader, sizeT);
            byte[] bytes = reader.ReadBytes(reader.ReadInt32());
            var values = new T[bytes.Length / sizeT];
            for (int i = 0; i < values.Length; i++)
            {
                long value = sizeT == 8 ? BitConverter.ToInt64(bytes, i * 8) : sizeT == 4 ? BitConverter.ToInt32(bytes, i * 4)
                    : sizeT == 2 ? BitConverter.ToInt16(bytes, i * 2) : bytes[i];
                values[i] = (T)Convert.ChangeType(value, typeof(T));
            }
            return values;
        }

        public static void WriteChannel(BinaryWriter writer, InfoChannel ch)
        {
            writer.Write(ch.ID);
            WriteString(writer, ch.Label);
            writer.Write(ch.GroupID);
            writer.Write(ch.Tick);
            writer.Write((int)ch.RawDataType);
            writer.Write(ch.ADZero);
            writer.Write(ch.ConversionFactor);
            writer.Write(ch.ADCBits);
            WriteString(writer, ch.HighPassFilterType);
            writer.Write(ch.HighPassFilterOrder);
            writer.Write(ch.HighPassFilterCutOffFrequency);
            WriteString(writer, ch.LowPassFilterType);
            writer.Write(ch.LowPassFilterOrder);
            writer.Write(ch.LowPassFilterCutOffFrequency);
            writer.Write(ch.Unit != null);
            if (ch.Unit != null)
            {
                writer.Write((int)ch.Unit.Type);
                writer.Write(ch.Unit.Exponent);
            }
        }

        public static InfoChannel ReadChannel(BinaryReader reader)
        {
            var ch = new InfoChannel
            {
                ID = reader.ReadInt32(),
                Label = reader.ReadString(),
                GroupID = reader.ReadInt32(),
                Tick = reader.ReadInt64(),
                RawDataType = (enRawDataType)reader.ReadInt32(),
                ADZero = reader.ReadInt64(),
                ConversionFactor = reader.ReadInt64(),
                ADCBits = reader.ReadInt32(),
                HighPassFilterType = reader.ReadString(),
                HighPassFilterOrder = reader.ReadInt32(),
                HighPassFilterCutOffFrequency = reader.ReadDecimal(),
                LowPassFilterType = reader.ReadString(),
                LowPassFilterOrder = reader.ReadInt32(),
                LowPassFilterCutOffFrequency = reader.ReadDecimal(),
            };
            if (reader.ReadBoolean())
                ch.Unit = new Unit((enUnit)reader.ReadInt32(), reader.ReadInt32());
            return ch;
        }

        public static void WriteSegmentStream(BinaryWriter writer, InfoStreamSegment stream)
        {
            writer.Write(stream.Stream.ToByteArray());
            writer.Write(stream.SourceStream.ToByteArray());
            writer.Write((int)stream.DataSubType);
            WriteString(writer, stream.Label);
            Dictionary<int, InfoSegment> segments = stream.Entities.GetItems();
            writer.Write(segments.Count);
            foreach (InfoSegment seg in segments.Values)
            {
                writer.Write(seg.ID);
                WriteString(writer, seg.Label);
                writer.Write(seg.GroupID);
                writer.Write(seg.PreInterval);
                writer.Write(seg.PostInterval);
                writer.Write((int)seg.SegmentType);
                writer.Write(seg.SourceChannels.Count);
                foreach (InfoChannel ch in seg.SourceChannels.Values)
                    WriteChannel(writer, ch);
            }
        }

        public static InfoStreamSegment ReadSegmentStream(BinaryReader reader)
        {
            var stream = new InfoStreamSegment
            {
                Stream = new Guid(reader.ReadBytes(16)),
                SourceStream = new Guid(reader.ReadBytes(16)),
                DataSubType = (enSegmentSubType)reader.ReadInt32(),
                Label = reader.ReadString()
            };
            int segments = reader.ReadInt32();
            for (int i = 0; i < segments; i++)
            {
                var seg = new InfoSegment
                {
                    ID = reader.ReadInt32(),
                    Label = reader.ReadString(),
                    GroupID = reader.ReadInt32(),
                    PreInterval = reader.ReadInt64(),
                    PostInterval = reader.ReadInt64(),
                    SegmentType = (enSegmentType)reader.ReadInt32()
                };
                int channels = reader.ReadInt32();
                for (int j = 0; j < channels; j++)
                {
                    InfoChannel ch = ReadChannel(reader);
                    seg.SourceChannels.Add(ch.ID, ch);
                }
                seg.SegmentCount = seg.SourceChannels.Count;
                stream.Entities.Add(seg);
            }
            return stream;
        }

        public static void WriteAnalogStream(BinaryWriter writer, InfoStreamAnalog stream)
        {
            writer.Write(stream.Stream.ToByteArray());
            writer.Write(stream.SourceStream.ToByteArray());
            writer.Write((int)stream.DataSubType);
            WriteString(writer, stream.Label);
            Dictionary<int, InfoChannel> channels = stream.Entities.GetItems();
            writer.Write(channels.Count);
            foreach (InfoChannel ch in channels.Values)
                WriteChannel(writer, ch);
        }

        public static InfoStreamAnalog ReadAnalogStream(BinaryReader reader)
        {
            var stream = new InfoStreamAnalog
            {
                Stream = new Guid(reader.ReadBytes(16)),
                SourceStream = new Guid(reader.ReadBytes(16)),
                DataSubType = (enAnalogSubType)reader.ReadInt32(),
                Label = reader.ReadString()
            };
            int channels = reader.ReadInt32();
            for (int i = 0; i < channels; i++)
                stream.Entities.Add(ReadChannel(reader));
            return stream;
        }

        public static void WriteEventStream(BinaryWriter writer, InfoStreamEvent stream)
        {
            writer.Write(stream.Stream.ToByteArray());
            writer.Write(stream.SourceStream.ToByteArray());
            writer.Write((int)stream.DataSubType);
            WriteString(writer, stream.Label);
            Dictionary<int, InfoEvent> events = stream.Entities.GetItems();
            writer.Write(events.Count);
            foreach (InfoEvent evt in events.Values)
            {
                writer.Write(evt.ID);
                WriteString(writer, evt.Label);
                writer.Write(evt.GroupID);
                writer.Write((int)evt.RawDataType);
            }
        }

        public static InfoStreamEvent ReadEventStream(BinaryReader reader)
        {
            var stream = new InfoStreamEvent
            {
                Stream = new Guid(reader.ReadBytes(16)),
                SourceStream = new Guid(reader.ReadBytes(16)),
                DataSubType = (enEventSubType)reader.ReadInt32(),
                Label = reader.ReadString()
            };
            int events = reader.ReadInt32();
            for (int i = 0; i < events; i++)
                stream.Entities.Add(new InfoEvent
                {
                    ID = reader.ReadInt32(),
                    Label = reader.ReadString(),
                    GroupID = reader.ReadInt32(),
                    RawDataType = (enRawDataType)reader.ReadInt32()
                });
            return stream;
        }
    }
}
