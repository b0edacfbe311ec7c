/*
 * Builds an HDF5 recording file step by step and mirrors each step into the in-memory File object.
 * Open must come first: it creates the file behind h5File and writes the file identifier and meta.
 * AddAcquisition then sets acquisitionGroup, which UpdateAcquisitionDuration needs. AddStream
 * creates a stream group with its meta dataset and, for event and spike streams, its data dataset;
 * analog streams get their data datasets, one per chunk, from AddStreamDatasets. The Write methods
 * find a stream's data writer by its Guid in File.Acquisition, so each stream must be added before
 * data is written to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Writes a recording into an HDF5 file in the layout that Reader reads: the file identifier and
    /// FileMeta on the root, an acquisition group with its settings group and one group per stream.
    /// Each stream group carries its identifier (InstanceID = stream Guid), its sub-type, a meta
    /// dataset of entity records and its data datasets.
    /// </summary>
    public class Writer : BaseH5IO
    {
        /// <summary>
        /// Passed unchanged to every data dataset this writer creates, so all streams share one
        /// filter set.
        /// </summary>
        private readonly Dictionary<Filter.TypeId, Filter> filterPipeline = new Dictionary<Filter.TypeId, Filter>();
        /// <summary>
        /// Set only by AddAcquisition; UpdateAcquisitionDuration reads its attributes, so calling
        /// that first dereferences null.
        /// </summary>
        private Hdf5Group acquisitionGroup;

        public Writer()
        {
            File = new BranelorHdfFile();
        }

        /// <summary>
        /// Creates the file; an existing file is replaced only when overwrite is set, else
        /// Hdf5FileExistsException is thrown.
        /// </summary>
        public void Open(string fileName, FileMeta meta, bool overwrite)
        {
            // The check must come before Create, because Create opens with truncation and would
            // wipe an existing file.
            if (System.IO.File.Exists(fileName) && !overwrite)
                throw new Hdf5FileExistsException();
            h5File = new Hdf5File();
            h5File.Create(fileName);
            // The instance is the file name without its folder, and each new file gets a fresh
            // Guid.
            var id = new Identifier(DataFileType, DataFileTypeID, System.IO.Path.GetFileName(fileName), Guid.NewGuid());
            id.Write(h5File);
            meta.Write(h5File);
            // The in-memory File gets the same identifier and meta that were just written to disk.
            File.FileID = id;
            File.Meta = meta;
            File.IsOpen = true;
        }

        public void WriteCustomDataset2Root(Identifier id, int version, List<Tuple<string, enRawDataType>> dataType, ulong[] dims, byte[] data)
        {
            WriteCustomDataset(h5File.Datasets, id, version, dataType, dims, data);
        }

        public void WriteCustomDataset(Hdf5Group group, Identifier id, int version, List<Tuple<string, enRawDataType>> dataType, ulong[] dims, byte[] data)
        {
            WriteCustomDataset(group.Datasets, id, version, dataType, dims, data);
        }

        /// <summary>
        /// The dataset is named after id.Instance and gets dims as both current and maximum extent,
        /// so its size is fixed. Its first dimension gives the record count written, e.g. dims {4}
        /// writes 4 records from data. The dataset is closed right after the write.
        /// </summary>
        private static void WriteCustomDataset(Hdf5Datasets datasets, Identifier id, int version, List<Tuple<string, enRawDataType>> dataType, ulong[] dims, byte[] data)
        {
            Hdf5Dataset dataset = datasets.Add(id.Instance);
            dataset.Initialize(null, dataType, dims, dims, null);
            id.Write(dataset);
            dataset.Attributes.Add("Version", version);
            dataset.WriteToBuffer(data, (int)dims[0]);
            dataset.Close();
        }

        public Hdf5Group AddAcquisition(string name, DataSourceMeta meta)
        {
            // The group sits directly under the root, and its name doubles as the instance name of
            // its identifier.
            acquisitionGroup = AddGroup(h5File.Groups, h5File.Path, name, TypeAcquisition, TypeIDAcquisition, name, Guid.NewGuid());
            meta.Write(acquisitionGroup);
            File.Acquisition.Meta = meta;
            return acquisitionGroup;
        }

        public Hdf5Group AddSettingsGroup(Hdf5Group parent, string name)
        {
            Hdf5Group group = AddGroup(parent.Groups, parent.Path, name, TypeAcqSettings, TypeIDAcqSettings, name, Guid.NewGuid());
            File.Acquisition.Settings = group;
            return group;
        }

        /// <summary>
        /// Adds the group and the channel meta data of an analog stream; its data datasets follow
        /// with AddStreamDatasets.
        /// </summary>
        public Hdf5Group AddStream(Hdf5Group parent, InfoStreamAnalog info)
        {
            // Only the group and channel meta are written here; no data dataset exists until
            // AddStreamDatasets is called for this stream.
            Hdf5Group group = AddStreamGroup(parent, TypeChannelStream, TypeIDChannelStream, info, info.DataSubType.ToString());
            WriteMeta(group, TypeChannelEntityMeta, TypeIDChannelEntityMeta, info.Entities.GetItems().Values.Select(e => e.ToArray()));
            File.Acquisition.ChannelData.Add(info.Stream, new ChannelStream(info.DataSubType));
            return group;
        }

        public Hdf5Group AddStream(Hdf5Group parent, InfoStreamEvent info)
        {
            Hdf5Group group = AddStreamGroup(parent, TypeEventStream, TypeIDEventStream, info, info.DataSubType.ToString());
            Dictionary<int, InfoEvent> entities = info.Entities.GetItems();
            WriteMeta(group, TypeEventEntityMeta, TypeIDEventEntityMeta, entities.Values.Select(e => e.ToArray()));
            var stream = new EventStream(info.DataSubType) { DataIO = new DataIOEvent(entities) };
            // Unlike analog streams, event data goes into one dataset created right away, named by
            // TypeEventEntityData alone.
            stream.DataIO.CreateDataset(group, TypeEventEntityData, filterPipeline);
            File.Acquisition.EventData.Add(info.Stream, stream);
            return group;
        }

        public Hdf5Group AddStream(Hdf5Group parent, InfoStreamSpike info)
        {
            Hdf5Group group = AddStreamGroup(parent, TypeSpikeStream, TypeIDSpikeStream, info, info.DataSubType.ToString());
            Dictionary<int, InfoSpike> entities = info.Entities.GetItems();
            WriteMeta(group, TypeSpikeEntityMeta, TypeIDSpikeEntityMeta, entities.Values.Select(e => e.ToArray()));
            var stream = new SpikeStream(info.DataSubType) { DataIO = new DataIOSpikes(entities) };
            stream.DataIO.CreateDataset(group, TypeSpikeEntityData, filterPipeline);
            File.Acquisition.SpikeData.Add(info.Stream, stream);
            return group;
        }

        /// <summary>
        /// Adds the next data chunk (one per call, e.g. per dose) of an analog stream; channel data is
        /// written into the chunk added last.
        /// </summary>
        public void AddStreamDatasets(Hdf5Group group, InfoStreamAnalog info)
        {
            ChannelStream stream = File.Acquisition.ChannelData[info.Stream];
            // The chunk number is the count of chunks so far, so the keys run 0, 1, 2 and the
            // first call creates the dataset with suffix "_0", the next "_1". LastDataChunk relies
            // on this numbering.
            int dataChunkID = stream.DataIO.Count;
            var dataIO = new DataIOChannels(info.Entities.GetItems(), dataChunkID);
            dataIO.CreateDataset(group, TypeChannelEntityData + "_" + dataChunkID, filterPipeline);
            stream.DataIO.Add(dataChunkID, dataIO);
        }

        public void WriteChannel<T>(Guid stream, long timeStamp, Dictionary<int, T[]> data) where T : struct
        {
            LastDataChunk(stream).Write(timeStamp, data);
        }

        public void WriteChannel<T>(Guid stream, long timeStamp, RawDataPacket<T> packet) where T : struct
        {
            LastDataChunk(stream).Write(timeStamp, packet.Data);
        }

        private DataIOChannels LastDataChunk(Guid stream)
        {
            Dictionary<int, DataIOChannels> dataIO = File.Acquisition.ChannelData[stream].DataIO;
            // With keys 0 to Count-1, the highest key is the chunk added last. Before any
            // AddStreamDatasets call Count is 0, key -1 is absent, and the lookup throws
            // KeyNotFoundException.
            return dataIO[dataIO.Count - 1];
        }

        public void WriteEvent<T>(Guid stream, int eventID, long timeStamp, long duration, T[] info = null) where T : struct
        {
            File.Acquisition.EventData[stream].DataIO.Write(eventID, timeStamp, duration, info);
        }

        public void WriteMarker(Guid stream, int markerID, long timeStamp, EnMarkerSource source, EnMarkerType type, string label)
        {
            File.Acquisition.MarkerData[stream].DataIO.Write(markerID, timeStamp, source, type, label);
        }

        public void WriteSegment<T>(Guid stream, int id, DataSegment<T> segment) where T : struct
        {
            File.Acquisition.SegmentData[stream].DataIO[id].Write(segment);
        }

        public void WriteSpike<T>(Guid stream, int sensorID, long timeStamp, T[] waveform) where T : struct
        {
            File.Acquisition.SpikeData[stream].DataIO.Write(sensorID, timeStamp, waveform);
        }

        public void WriteTimeValue(Guid stream, int id, long timeStamp, double value)
        {
            File.Acquisition.TimeValueData[stream].DataIO.Write(id, timeStamp, value);
        }

        /// <summary>
        /// Sets To of the acquisition to From + duration, in memory and in the file.
        /// </summary>
        public void UpdateAcquisitionDuration(long duration)
        {
            // For example, From 1000 and duration 500 give To 1500; the duration is counted from
            // From, not added to an earlier To.
            File.Acquisition.Meta.To = File.Acquisition.Meta.From + duration;
            // The existing To attribute is removed first, so that the file ends up holding only
            // the new value.
            acquisitionGroup.Attributes.Remove("To");
            acquisitionGroup.Attributes.Add("To", File.Acquisition.Meta.To);
        }

        private Hdf5Group AddGroup(NamedItemList<Hdf5Group> groups, Hdf5Path parentPath, string name, string type, Guid typeID, string instance, Guid instanceID)
        {
            // The group is created in the file and appended to groups before its identifier
            // attributes are written onto it.
            Hdf5Group group = GroupHelper.CreateGroupAddToList(groups, h5File.Id, parentPath, name);
            new Identifier(type, typeID, instance, instanceID).Write(group);
            return group;
        }

        private Hdf5Group AddStreamGroup(Hdf5Group parent, string type, Guid typeID, InfoStreamBase info, string subType)
        {
            // The name takes the number of sibling groups already under parent, of any type: a
            // parent holding two groups gets "<type>_2". A null label becomes an empty instance
            // name, and the instance ID is the stream Guid.
            Hdf5Group group = AddGroup(parent.Groups, parent.Path, type + "_" + parent.Groups.Count, type, typeID, info.Label ?? "", info.Stream);
            group.Attributes.Add(StreamSubType, subType);
            return group;
        }

        /// <summary>
        /// Stores the entity records of a stream, one fixed-size record each, as its meta dataset.
        /// </summary>
        private static void WriteMeta(Hdf5Group group, string type, Guid typeID, IEnumerable<byte[]> records)
        {
            List<byte[]> list = records.ToList();
            Hdf5Dataset dataset = group.Datasets.Add(type);
            // Every record must have the length of the first, since they are concatenated without
            // separators. With no records, a record size of 1 and a length of 0 are passed, giving
            // an empty dataset.
            dataset.Initialize(list.Count == 0 ? 1 : list[0].Length, new ulong[] { (ulong)list.Count });
            new Identifier(type, typeID, type, Guid.NewGuid()).Write(dataset);
            dataset.Attributes.Add("Version", 1);
            // Three 16-byte records, for example, become one 48-byte buffer written as 3 records.
            dataset.WriteToBuffer(list.SelectMany(r => r).ToArray(), list.Count);
            dataset.Close();
        }
    }
}
