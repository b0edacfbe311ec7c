// Stand-in for Branelor.RawDataFileIO (the maker's library, not served): Reader, reads a raw data file in
// the layout of FileFormat. Opening reads all headers and notes where each entity's averages lie.
using System;
using System.Collections.Generic;
using System.IO;

namespace Branelor.RawDataFileIO
{
    public class Reader
    {
        private BinaryReader file;
        // file positions of the averages of each recording, segment stream and entity, in file order
        private readonly Dictionary<Tuple<int, Guid, int>, List<long>> averages = new Dictionary<Tuple<int, Guid, int>, List<long>>();
        private int readerRecording = -1;
        private readonly Dictionary<Tuple<Guid, int>, int> next = new Dictionary<Tuple<Guid, int>, int>();

        public bool IsFileOpen { get; private set; }
        public FileHeader FileHdr { get; private set; }
        public Dictionary<int, RecordingHeader> RecordingHdr { get; } = new Dictionary<int, RecordingHeader>();
        public List<int> Recordings { get; } = new List<int>();

        /// <summary>Throws when the file does not start with the fields that Writer writes.</summary>
        public void FileOpen(string fileName)
        {
            RecordingHdr.Clear();
            Recordings.Clear();
            averages.Clear();
            next.Clear();
            file = new BinaryReader(File.OpenRead(fileName));
            if (FileFormat.ReadField(file, "FileID") == null || FileFormat.ReadField(file, "FileVersion") == null)
                throw new InvalidDataException("File: " + fileName + " is no raw data file.");

            RecordingHeader recording = null;
            Stream s = file.BaseStream;
            while (s.Position < s.Length)
            {
                byte tag = file.ReadByte();
                if (tag == FileFormat.TagFileHeader)
                {
                    FileHdr = new FileHeader
                    {
                        MeaName = file.ReadString(),
                        DateTicks = file.ReadInt64(),
                        ProgramName = file.ReadString(),
                        ProgramVersion = file.ReadString(),
                        Guid = new Guid(file.ReadBytes(16)),
                        Comment = file.ReadString(),
                        CheckSum = file.ReadInt64()
                    };
                }
                else if (tag == FileFormat.TagRecordingHeader)
                {
                    recording = new RecordingHeader
                    {
                        RecordingID = file.ReadInt32(),
                        RecordingType = file.ReadString(),
                        TimeStamp = file.ReadInt64(),
                        Duration = file.ReadInt64(),
                        Label = file.ReadString(),
                        Comment = file.ReadString()
                    };
                    int streams = file.ReadInt32();
                    for (int i = 0; i < streams; i++)
                    {
                        var stream = FileFormat.ReadSegmentStream(file);
                        recording.SegmentStreams.Add(stream.Stream, stream);
                    }
                    RecordingHdr[recording.RecordingID] = recording;
                    Recordings.Add(recording.RecordingID);
                }
                else if (tag == FileFormat.TagAverage)
                {
                    long pos = s.Position;
                    var key = Tuple.Create(recording.RecordingID, new Guid(file.ReadBytes(16)), file.ReadInt32());
                    if (!averages.ContainsKey(key))
                        averages.Add(key, new List<long>());
                    averages[key].Add(pos);
                    file.ReadInt64();
                    file.ReadInt64();
                    file.ReadInt32();
                    s.Seek(Math.Max(0, file.ReadInt32()), SeekOrigin.Current); // mean
                    s.Seek(Math.Max(0, file.ReadInt32()), SeekOrigin.Current); // standard deviation
                }
                else if (tag == FileFormat.TagRecordingEnd)
                {
                    recording.Duration = file.ReadInt64();
                }
                else
                    throw new InvalidDataException("File: " + fileName + " is damaged.");
            }
            IsFileOpen = true;
        }

        public void FileClose()
        {
            IsFileOpen = false;
            FileHdr = null;
            file.Close();
        }

        /// <summary>
        /// Points the reader at the first average of entity id in a segment stream of a recording;
        /// false when the entity has no averages there.
        /// </summary>
        public bool SetReaderPosition(int recordingID, Guid stream, int id)
        {
            if (!averages.ContainsKey(Tuple.Create(recordingID, stream, id)))
                return false;
            readerRecording = recordingID;
            next[Tuple.Create(stream, id)] = 0;
            return true;
        }

        /// <summary>The next average of entity id, or null after its last one; sizeT is the byte width of T.</summary>
        public DataAverage<T> ReadNextAverage<T>(Guid stream, int id, int sizeT) where T : struct
        {
            var key = Tuple.Create(readerRecording, stream, id);
            var cursor = Tuple.Create(stream, id);
            if (!averages.ContainsKey(key) || !next.ContainsKey(cursor) || next[cursor] >= averages[key].Count)
                return null;

            int index = next[cursor]++;
            file.BaseStream.Seek(averages[key][index] + 16 + 4, SeekOrigin.Begin);
            long from = file.ReadInt64();
            long to = file.ReadInt64();
            int samples = file.ReadInt32();
            T[] mean = FileFormat.ReadArray<T>(file, sizeT);
            T[] stdDev = FileFormat.ReadArray<T>(file, sizeT);
            return new DataAverage<T>(from, to, mean, stdDev, samples, index == averages[key].Count - 1);
        }
    }
}
