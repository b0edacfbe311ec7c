// Stand-in for Branelor.RawDataFileIO (the maker's library, not served): Reader, reads a raw data file in
// the layout of FileFormat. Opening reads all headers and notes where each entity's averages and other data
// records lie; the data are read from the file when asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    public class Reader : IRawDataReader
    {
        private BinaryReader file;
        // file positions of the averages of each recording, segment stream and entity, in file order
        private readonly Dictionary<Tuple<int, Guid, int>, List<long>> averages = new Dictionary<Tuple<int, Guid, int>, List<long>>();
        private int readerRecording = -1;
        private readonly Dictionary<Tuple<Guid, int>, int> next = new Dictionary<Tuple<Guid, int>, int>();
        private readonly Dictionary<Tuple<Guid, int>, int> nextSegment = new Dictionary<Tuple<Guid, int>, int>();
        // the channel, event and segment records of each recording, stream and entity, in file order: file
        // position, time stamp and (for channel data) the time after the last sample
        private readonly Dictionary<Tuple<int, Guid, int>, List<(long Pos, long Time, long End)>> records = new Dictionary<Tuple<int, Guid, int>, List<(long Pos, long Time, long End)>>();
        // recording and index of the next channel chunk (or frame row) to read, set by SetReaderPosition
        private readonly Dictionary<Tuple<Guid, int>, Tuple<int, int>> channelPosition = new Dictionary<Tuple<Guid, int>, Tuple<int, int>>();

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
            nextSegment.Clear();
            records.Clear();
            channelPosition.Clear();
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
                    for (int i = file.ReadInt32(); i > 0; i--)
                    {
                        var stream = FileFormat.ReadAnalogStream(file);
                        recording.AnalogStreams.Add(stream.Stream, stream);
                    }
                    for (int i = file.ReadInt32(); i > 0; i--)
                    {
                        var stream = FileFormat.ReadEventStream(file);
                        recording.EventStreams.Add(stream.Stream, stream);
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
                else if (tag == FileFormat.TagChannelData || tag == FileFormat.TagEvent || tag == FileFormat.TagSegment)
                {
                    long pos = s.Position;
                    var key = Tuple.Create(recording.RecordingID, new Guid(file.ReadBytes(16)), file.ReadInt32());
                    long time = file.ReadInt64();
                    long end = time;
                    if (tag == FileFormat.TagChannelData)
                    {
                        int sizeT = file.ReadInt32();
                        int bytes = file.ReadInt32();
                        s.Seek(bytes, SeekOrigin.Current);
                        // a channel chunk ends one tick after its last sample, a frame row one tick after its time
                        end += recording.FrameStreams.ContainsKey(key.Item2)
                            ? recording.FrameStreams[key.Item2].Entities.GetItem(key.Item3).Tick
                            : bytes / sizeT * recording.AnalogStreams[key.Item2].Entities.GetItem(key.Item3).Tick;
                    }
                    else if (tag == FileFormat.TagEvent)
                    {
                        file.ReadInt64();
                        file.ReadInt32();
                        s.Seek(file.ReadInt32(), SeekOrigin.Current);
                    }
                    else
                    {
                        file.ReadInt32();
                        file.ReadInt32();
                        for (int i = file.ReadInt32(); i > 0; i--)
                        {
                            file.ReadInt32();
                            s.Seek(file.ReadInt32(), SeekOrigin.Current);
                        }
                    }
                    if (!records.ContainsKey(key))
                        records.Add(key, new List<(long Pos, long Time, long End)>());
                    records[key].Add((pos, time, end));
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
        /// Points the reader at the first average and the first segment of entity id in a segment stream of a
        /// recording; false when the entity has neither there.
        /// </summary>
        public bool SetReaderPosition(int recordingID, Guid stream, int id)
        {
            if (!averages.ContainsKey(Tuple.Create(recordingID, stream, id)) && !records.ContainsKey(Tuple.Create(recordingID, stream, id)))
                return false;
            readerRecording = recordingID;
            next[Tuple.Create(stream, id)] = 0;
            nextSegment[Tuple.Create(stream, id)] = 0;
            return true;
        }

        /// <summary>The next segment of entity id, or null after its last one; the values are read as stored.</summary>
        public DataSegment<T> ReadNextSegment<T>(Guid stream, int id, int sizeT) where T : struct
        {
            var cursor = Tuple.Create(stream, id);
            List<(long Pos, long Time, long End)> segments = Records(readerRecording, stream, id);
            if (!nextSegment.TryGetValue(cursor, out int index) || index >= segments.Count)
                return null;
            nextSegment[cursor] = index + 1;
            return ReadSegment<T>(segments[index].Pos, id, index == segments.Count - 1);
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

        /// <summary>The magic and version of a file, or "" and -1 when it does not exist or has none.</summary>
        public InfoFile GetFileInfo(string fileName)
        {
            if (!File.Exists(fileName))
                return new InfoFile("", -1);
            using (var info = new BinaryReader(File.OpenRead(fileName)))
            {
                string magic = FileFormat.ReadField(info, "FileID");
                string version = FileFormat.ReadField(info, "FileVersion");
                return new InfoFile(magic ?? "", int.TryParse(version, out int v) ? v : -1);
            }
        }

        public void SetReaderPosition(int recording, Guid stream, long from)
        {
            RecordingHeader hdr = RecordingHdr[recording];
            List<int> ids = hdr.AnalogStreams.ContainsKey(stream) ? hdr.AnalogStreams[stream].Entities.GetIDs()
                : hdr.FrameStreams.ContainsKey(stream) ? hdr.FrameStreams[stream].Entities.GetIDs() : new List<int>();
            SetReaderPosition(recording, stream, ids, from);
        }

        /// <summary>The next chunk read of each entity is the first that ends after from.</summary>
        public void SetReaderPosition(int recording, Guid stream, List<int> ids, long from)
        {
            foreach (int id in ids)
            {
                int index = Records(recording, stream, id).FindIndex(x => x.End > from);
                channelPosition[Tuple.Create(stream, id)] = Tuple.Create(recording, index < 0 ? Records(recording, stream, id).Count : index);
            }
        }

        /// <summary>The values are read as stored; rawDataBytes (the width of T) is not needed for that.</summary>
        public DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int rawDataBytes) where T : struct => ReadNextChunk<T>(stream, id);

        public DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int rawDataBytes) where T : struct => ReadNextChunk<T>(stream, id);

        public List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int id) where T : struct
        {
            List<DataEvent<T>> events = Records(recording, stream, id).Select(x => ReadEvent<T>(x.Pos, id)).ToList();
            if (events.Count > 0)
                events[events.Count - 1].Last = true;
            return events;
        }

        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int id, long from, long to) where T : struct
        {
            long tick = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(id).Tick;
            var data = new Dictionary<long, T[]>();
            foreach (var chunk in Records(recording, stream, id).Where(x => x.End > from && x.Time < to))
            {
                T[] samples = At(chunk.Pos + 28, r => FileFormat.ReadValues<T>(r, r.ReadInt32()));
                long first = Math.Max(0, (from - chunk.Time + tick - 1) / tick);
                long last = Math.Min(samples.Length, (to - chunk.Time + tick - 1) / tick);
                if (last > first)
                    data[chunk.Time + first * tick] = samples.Skip((int)first).Take((int)(last - first)).ToArray();
            }
            return data;
        }

        /// <summary>Files of this layout hold no time stamp streams (Writer writes none), so no block is found.</summary>
        public DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int id, long from, long to, long dispatchTo, bool stopAtDispatchTo)
        {
            return null;
        }

        public (bool, List<DataSegment<int>>) GetDataSegment(int recording, Guid stream, int id, long from, long to, long dispatchTo, bool stopAtDispatchTo, ref bool iteration)
        {
            var window = Window(Records(recording, stream, id), from, to, dispatchTo, stopAtDispatchTo, out bool more);
            iteration |= more;
            var segments = new List<DataSegment<int>>();
            for (int i = 0; i < window.Count; i++)
            {
                segments.Add(ReadSegment<int>(window[i].Pos, id, !more && i == window.Count - 1));
            }
            return (stopAtDispatchTo && to >= dispatchTo, segments);
        }

        public (bool, List<DataAverage<int>>) GetDataAverage(int recording, Guid stream, int id, long from, long to, long dispatchTo, bool stopAtDispatchTo, ref bool iteration)
        {
            averages.TryGetValue(Tuple.Create(recording, stream, id), out List<long> positions);
            var items = (positions ?? new List<long>()).Select(p => (Pos: p, Time: At(p + 20, r => r.ReadInt64()), End: 0L));
            var window = Window(items, from, to, dispatchTo, stopAtDispatchTo, out bool more);
            iteration |= more;
            var result = new List<DataAverage<int>>();
            for (int i = 0; i < window.Count; i++)
            {
                bool last = !more && i == window.Count - 1;
                result.Add(At(window[i].Pos + 20, r =>
                {
                    long avgFrom = r.ReadInt64();
                    long avgTo = r.ReadInt64();
                    int samples = r.ReadInt32();
                    int[] mean = FileFormat.ReadArray<int>(r, sizeof(int));
                    return new DataAverage<int>(avgFrom, avgTo, mean, FileFormat.ReadArray<int>(r, sizeof(int)), samples, last);
                }));
            }
            return (stopAtDispatchTo && to >= dispatchTo, result);
        }

        public List<DataEvent<int>> GetDataEvents(int recording, Guid stream, int id, long from, long to, long dispatchTo, bool stopAtDispatchTo)
        {
            var window = Window(Records(recording, stream, id), from, to, dispatchTo, stopAtDispatchTo, out bool more);
            if (window.Count == 0 && !more)
                return null;
            List<DataEvent<int>> events = window.Select(x => ReadEvent<int>(x.Pos, id)).ToList();
            if (events.Count > 0)
                events[events.Count - 1].Last = !more;
            return events;
        }

        private List<(long Pos, long Time, long End)> Records(int recording, Guid stream, int id)
        {
            return records.TryGetValue(Tuple.Create(recording, stream, id), out var list) ? list : new List<(long Pos, long Time, long End)>();
        }

        /// <summary>
        /// The items with a time in [from, to); with stopAtDispatchTo those after dispatchTo do not count.
        /// more tells whether counted items follow the window.
        /// </summary>
        private static List<(long Pos, long Time, long End)> Window(IEnumerable<(long Pos, long Time, long End)> items, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool more)
        {
            long limit = stopAtDispatchTo ? dispatchTo : long.MaxValue;
            var counted = items.Where(x => x.Time <= limit).ToList();
            more = counted.Any(x => x.Time >= to);
            return counted.Where(x => x.Time >= from && x.Time < to).ToList();
        }

        /// <summary>Reads at a file position; the lock keeps a dispatching thread and other callers apart.</summary>
        private TResult At<TResult>(long pos, Func<BinaryReader, TResult> read)
        {
            lock (file)
            {
                file.BaseStream.Seek(pos, SeekOrigin.Begin);
                return read(file);
            }
        }

        private DataChunk<T> ReadNextChunk<T>(Guid stream, int id) where T : struct
        {
            if (!channelPosition.TryGetValue(Tuple.Create(stream, id), out Tuple<int, int> position))
                return null;
            List<(long Pos, long Time, long End)> chunks = Records(position.Item1, stream, id);
            if (position.Item2 >= chunks.Count)
                return null;
            channelPosition[Tuple.Create(stream, id)] = Tuple.Create(position.Item1, position.Item2 + 1);
            var chunk = chunks[position.Item2];
            T[] data = At(chunk.Pos + 28, r => FileFormat.ReadValues<T>(r, r.ReadInt32()));
            return new DataChunk<T>(id, chunk.Time, position.Item2 == chunks.Count - 1, data);
        }

        private DataSegment<T> ReadSegment<T>(long pos, int id, bool last) where T : struct
        {
            return At(pos + 20, r =>
            {
                long timeStamp = r.ReadInt64();
                int tag = r.ReadInt32();
                int sizeT = r.ReadInt32();
                var channels = new Dictionary<int, T[]>();
                for (int c = r.ReadInt32(); c > 0; c--)
                    channels.Add(r.ReadInt32(), FileFormat.ReadValues<T>(r, sizeT));
                return new DataSegment<T>(id, timeStamp, last, channels) { Tag = tag };
            });
        }

        private DataEvent<T> ReadEvent<T>(long pos, int id) where T : struct
        {
            return At(pos + 20, r =>
            {
                long timeStamp = r.ReadInt64();
                long duration = r.ReadInt64();
                return new DataEvent<T>(id, timeStamp, duration, FileFormat.ReadValues<T>(r, r.ReadInt32()));
            });
        }
    }
}
