// Stand-in for Branelor.RawDataFileIO (the maker's library, not served): Writer, writes a raw data file in
// the layout of FileFormat: file header, then per recording its header, its data records and its end.
using System;
using System.Collections.Generic;
using System.IO;

namespace Branelor.RawDataFileIO
{
    public class Writer
    {
        private BinaryWriter file;

        /// <summary>The file ID written at the start of the file; set before Open.</summary>
        public string Magic { get; set; } = "";

        public void Open(string fileName)
        {
            file = new BinaryWriter(File.Create(fileName));
            FileFormat.WriteField(file, "FileID", Magic);
            FileFormat.WriteField(file, "FileVersion", FileFormat.Version.ToString());
        }

        public void WriteFileHdr(FileHeader hdr)
        {
            file.Write(FileFormat.TagFileHeader);
            FileFormat.WriteString(file, hdr.MeaName);
            file.Write(hdr.DateTicks);
            FileFormat.WriteString(file, hdr.ProgramName);
            FileFormat.WriteString(file, hdr.ProgramVersion);
            file.Write(hdr.Guid.ToByteArray());
            FileFormat.WriteString(file, hdr.Comment);
            file.Write(hdr.CheckSum);
        }

        /// <summary>Starts a recording; the averages written up to FinishRecording belong to it.</summary>
        public void WriteRecordingHdr(RecordingHeader hdr)
        {
            file.Write(FileFormat.TagRecordingHeader);
            file.Write(hdr.RecordingID);
            FileFormat.WriteString(file, hdr.RecordingType);
            file.Write(hdr.TimeStamp);
            file.Write(hdr.Duration);
            FileFormat.WriteString(file, hdr.Label);
            FileFormat.WriteString(file, hdr.Comment);
            file.Write(hdr.SegmentStreams.Count);
            foreach (var stream in hdr.SegmentStreams.Values)
                FileFormat.WriteSegmentStream(file, stream);
            file.Write(hdr.AnalogStreams.Count);
            foreach (var stream in hdr.AnalogStreams.Values)
                FileFormat.WriteAnalogStream(file, stream);
            file.Write(hdr.EventStreams.Count);
            foreach (var stream in hdr.EventStreams.Values)
                FileFormat.WriteEventStream(file, stream);
        }

        /// <summary>A chunk of channel id: its samples from timeStamp on, one tick apart, sizeT bytes each.</summary>
        public void WriteAnalog<T>(Guid stream, int id, long timeStamp, T[] data, int sizeT) where T : struct
        {
            file.Write(FileFormat.TagChannelData);
            file.Write(stream.ToByteArray());
            file.Write(id);
            file.Write(timeStamp);
            file.Write(sizeT);
            FileFormat.WriteValues(file, data, sizeT);
        }

        /// <summary>One event of entity id with its info values, sizeT bytes each.</summary>
        public void WriteEvent<T>(Guid stream, int id, long timeStamp, long duration, T[] info, int sizeT) where T : struct
        {
            file.Write(FileFormat.TagEvent);
            file.Write(stream.ToByteArray());
            file.Write(id);
            file.Write(timeStamp);
            file.Write(duration);
            file.Write(sizeT);
            FileFormat.WriteValues(file, info, sizeT);
        }

        /// <summary>One segment of entity id: the cutout of each channel, sizeT bytes a value.</summary>
        public void WriteSegment<T>(Guid stream, int id, long timeStamp, Dictionary<int, T[]> segments, int sizeT, int tag) where T : struct
        {
            file.Write(FileFormat.TagSegment);
            file.Write(stream.ToByteArray());
            file.Write(id);
            file.Write(timeStamp);
            file.Write(tag);
            file.Write(sizeT);
            file.Write(segments.Count);
            foreach (var segment in segments)
            {
                file.Write(segment.Key);
                FileFormat.WriteValues(file, segment.Value, sizeT);
            }
        }

        /// <summary>One average of entity id in a segment stream; sizeT is the byte width of T.</summary>
        public void WriteAverage<T>(Guid stream, int id, long from, long to, T[] mean, T[] stdDev, int samples, int sizeT) where T : struct
        {
            file.Write(FileFormat.TagAverage);
            file.Write(stream.ToByteArray());
            file.Write(id);
            file.Write(from);
            file.Write(to);
            file.Write(samples);
            FileFormat.WriteArray(file, mean, sizeT);
            FileFormat.WriteArray(file, stdDev, sizeT);
        }

        /// <summary>Ends the current recording and gives its duration.</summary>
        public void FinishRecording(long duration)
        {
            file.Write(FileFormat.TagRecordingEnd);
            file.Write(duration);
        }

        public void Close()
        {
            file.Close();
        }
    }
}
