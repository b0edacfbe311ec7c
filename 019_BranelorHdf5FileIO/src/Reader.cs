using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BranelorHdf5;
using Branelor.Hdf5.FileIO.Helpers;
using Branelor.DataStream;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Provides methods to open a native hdf5 file and convert it to c#.
    /// </summary>
    public class Reader : BaseH5IO, IDisposable
    {
        #region C o n s t r u c t o r & D e s t r u c t o r

        ///<summary>
        ///Constructor
        ///</summary>
        public Reader()
            : base()
        {
            AllowParallelAccess = false;
            File = new BranelorHdfFile();
        } 

        #endregion

        #region P r o p e r t i e s

        /// <summary>
        /// Set to true to enable concurrent access to the file. 
        /// Read access can be made by each class on each thread when the file is opened. 
        /// Only concurrent read access is available.
        /// </summary>
        public bool AllowParallelAccess
        {
            get;
            set;
        } 

        #endregion

        #region O p e n      &      C l o s e

        /// <summary>
        /// Opens an import file
        /// </summary>
        public Hdf5File OpenImport(string fileName)
        {
            // The import path only opens the file read-only. It does not check the identifier or
            // build the model.
            h5File = new Hdf5File();
            h5File.Open(fileName, Hdf5File.enFileOpenAccess.ReadOnly);
            return h5File;
        }

        /// <summary>
        /// Closes an import file
        /// </summary>
        public void CloseImport()
        {
            // CloseImport does nothing if OpenImport was never called. Open uses the same h5File
            // field, so this also closes a file opened by Open.
            if (h5File != null)
            {
                h5File.Close();
                h5File.Dispose();
            }
        }

        /// <summary>
        /// Opens access to an hdf5 file.
        /// </summary>
        /// <param name="fileName">Name of the file to load.</param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public bool Open(string fileName)
        {
            // The lock is taken before CloseInternal(false) so that closing the previous file and
            // opening the new one happen under a single hold. CloseInternal is passed false
            // because it would otherwise try to take the same lock again.
            if (!AllowParallelAccess)
            {
                AccessLock.Lock();
            }
            // Any previously opened file is closed before h5File is replaced, so reopening on the
            // same Reader starts from a fresh model.
            CloseInternal(false);
            try
            {
                h5File = new Hdf5File();
                h5File.Open(fileName, Hdf5File.enFileOpenAccess.ReadOnly);
                // Files without the identifier are closed at once and rejected with false, and no
                // part of the model is filled in.
                if (h5File.HasBranelorIdentifier())
                {
                    // The HDF5 objects must be loaded before the groups are walked, since
                    // RetrieveGroup reads the Groups, Datasets and Attributes collections.
                    h5File.LoadHdf5Objects();
                    // IsOpen and FileID are set before the groups are walked. Top-level groups use
                    // FileID.InstanceID as their parent id.
                    File.IsOpen = true;
                    File.FileID = h5File.BranelorID;
                    File.Meta.Read(h5File);
                    File.RootDataSets = h5File.Datasets;
                    foreach (Hdf5Group group in h5File.Groups)
                    {
                        RetrieveGroup(group, File.FileID.InstanceID);
                    }

                    return true;
                }
                else
                {
                    h5File.Close();
                    return false;
                }
            }
            catch (Exception)
            {
                h5File.Close();
            }
            finally 
            {
                if (!AllowParallelAccess)
                {
                    AccessLock.Release();
                }
            }
            return false;
        }

        /// <summary>
        /// Closes access to the file.   
        /// </summary>
        public void Close()
        {
            CloseInternal(true);
        }
        /// <summary>
        /// useLocking is false only when the caller already holds AccessLock. Open does this, and
        /// the flag keeps Open from taking the lock a second time.
        /// </summary>
        private void CloseInternal(bool useLocking)
        {
            // The non-short-circuit & evaluates both operands. Both operands are plain bools, so
            // the result is the same as with &&.
            if (!AllowParallelAccess & useLocking)
            {
                AccessLock.Lock();
            }
            try
            {
                base.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (!AllowParallelAccess & useLocking)
                {
                    AccessLock.Release();
                }
            }
        } 
        #endregion

        #region R e a d i n g    F i l e    H i e r a r c h i e s
        /// <summary>
        /// Iterates over the file hierachies and reads the meta data sets and the data arrays
        /// </summary>
        private void RetrieveGroup(Hdf5Group group, Guid parentGuid)
        {
            //Datasets
            Identifier ident = new Identifier();
            ident.Read(group);

            bool seekChilds = false;
            // A second acquisition group would replace File.Acquisition, and the streams collected
            // so far would be lost.
            if (ident.TypeID == TypeIDAcquisition) //Root Group, Acquisition
            {
                File.Acquisition = new Acquisition();
                File.Acquisition.Meta.Read(group);
                seekChilds = true;
            }
            else if (ident.TypeID == TypeIDAcqSettings) //Acquisition
            {
                File.Acquisition.Settings = group;
            }
            else if (ident.TypeID == TypeIDSensorStream) //Stream SensorData
            {
                SensorStream stream = RetrieveSensorStream(group);
                // Streams are keyed by the group's InstanceID. A duplicate id makes Dictionary.Add
                // throw, and Open then returns false.
                File.Acquisition.SensorData.Add(ident.InstanceID, stream);
            }
            else if (ident.TypeID == TypeIDChannelStream) //Stream ChannelData
            {
                ChannelStream stream = RetrieveChannelStream(group);
                File.Acquisition.ChannelData.Add(ident.InstanceID, stream);
            }
            else if (ident.TypeID == TypeIDEventStream) //Stream EventData
            {
                EventStream stream = RetrieveEventStream(group);
                File.Acquisition.EventData.Add(ident.InstanceID, stream);
            }
            else if (ident.TypeID == TypeIDSpikeStream) //Stream SpikeData
            {
                SpikeStream stream = RetrieveSpikeStream(group);
                File.Acquisition.SpikeData.Add(ident.InstanceID, stream);
            }
            else if (ident.TypeID == TypeIDMarkerStream) //Stream MarkerData
            {
                MarkerStream stream = RetrieveMarkerStream(group);
                File.Acquisition.MarkerData.Add(ident.InstanceID, stream);
            }
            else if (ident.TypeID == TypeIDTimeValueStream) //Stream TimeValueData
            {
                TimeValueStream stream = RetrieveTimeValueStream(group);
                File.Acquisition.TimeValueData.Add(ident.InstanceID, stream);
            }
            else if (ident.TypeID == TypeIDSegmentStream) //Stream SegmentData
            {
                SegmentStream stream = RetrieveSegmentStream(group);
                File.Acquisition.SegmentData.Add(ident.InstanceID, stream);
            }
            else //Custom
            {
                // Groups of unknown type are kept as raw groups, and the reader does not go down
                // into them.
                File.CustomData.Add(ident.InstanceID, group);

                seekChilds = false;
            }

            if (seekChilds)
            {
                for (int i = 0; i < group.Groups.Count; i++)
                {
                    Hdf5Group g = group.Groups[i];
                    RetrieveGroup(g, ident.InstanceID);
                }
            }
        }


        /// <summary>
        /// Each metadata dataset holds records of a fixed size, packed one after another. Record i
        /// starts at byte i * DataType.Size. For example, with 3 records of 24 bytes, the offsets
        /// are 0, 24 and 48. The "Version" attribute tells ToObject how to decode each record. The
        /// item buffer is reused for every record, so ToObject has to take what it needs from it
        /// before the next copy. A duplicate record ID makes Add throw.
        /// </summary>
        private Dictionary<int, InfoFrame> ReadSensorDataMeta(Hdf5Group group)
        {
            Dictionary<int, InfoFrame> metadata = new Dictionary<int,InfoFrame>();
            for (int m = 0; m < group.Datasets.Count; m++)
            {
                Hdf5Dataset mds = group.Datasets[m];
                Identifier id = new Identifier();
                id.Read(mds);

                if (id.TypeID == TypeIDSensorEntityMeta)
                {
                    mds.Open();
                    DatasetPacket<byte> packed = mds.ReadByteArray();
                    int index = 0;
                    int structSize = mds.DataType.Size;
                    byte[] item = new byte[structSize];
                    int version = (int)mds.Attributes["Version"].Value;
                    // Dims[0] is the record count. A dataset that is empty gives no entries.
                    for (ulong i = 0; i < packed.Dims[0]; i++)
                    {
                        Buffer.BlockCopy(packed.Data, index, item, 0, structSize);
                        InfoFrame im = new InfoFrame();
                        im.ToObject(item, version);
                        metadata.Add(im.ID, im);
                        index += structSize;
                    }
                }
            }
            return metadata;
        }
        /// <summary>
        /// The sub-type attribute has to hold an enFrameSubType name, otherwise Enum.Parse throws.
        /// Data datasets are grouped first by the "RegionID" attribute and then by "DataChunkID".
        /// Each region id must have a matching metadata record, or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private SensorStream RetrieveSensorStream(Hdf5Group group)
        {
            SensorStream stream = new SensorStream((enFrameSubType)Enum.Parse(typeof(enFrameSubType), (string)group.Attributes[StreamSubType].Value));
            Dictionary<int, InfoFrame> metadata = ReadSensorDataMeta(group);
            for (int m = 0; m < group.Datasets.Count; m++)
            {
                Hdf5Dataset ds = group.Datasets[m];
                Identifier id = new Identifier();
                id.Read(ds);

                if (id.TypeID == TypeIDSensorEntityData)
                {
                    int regionId = (int)ds.Attributes["RegionID"].Value;
                    int dataChunkId = (int)ds.Attributes["DataChunkID"].Value;
                    ds.Open();
                    DataIOArray frame = new DataIOArray(metadata[regionId]);
                    frame.SetDataset(ds);

                    // The inner dictionary for a region is created the first time that region
                    // appears. A repeated chunk id in the same region makes Add throw.
                    if (!stream.DataIO.ContainsKey(regionId))
                    {
                        stream.DataIO.Add(regionId, new Dictionary<int, DataIOArray>());
                    }
                    stream.DataIO[regionId].Add(dataChunkId, frame);
                }
            }
            return stream;
        }


        private Dictionary<int, InfoChannel> ReadChannelMeta(Hdf5Group group)
        {
            Dictionary<int, InfoChannel> metadata = new Dictionary<int, InfoChannel>();
            for (int m = 0; m < group.Datasets.Count; m++)
            {
                Hdf5Dataset mds = group.Datasets[m];
                Identifier id = new Identifier();
                id.Read(mds);

                if (id.TypeID == TypeIDChannelEntityMeta)
                {
                    mds.Open();
                    DatasetPacket<byte> packed = mds.ReadByteArray();
                    int index = 0;
                    int structSize = mds.DataType.Size;
                    byte[] item = new byte[structSize];
                    int version = (int)mds.Attributes["Version"].Value;
                    for (ulong i = 0; i < packed.Dims[0]; i++)
                    {
                        Buffer.BlockCopy(packed.Data, index, item, 0, structSize);
                        InfoChannel im = new InfoChannel();
                        im.ToObject(item, version);
                        metadata.Add(im.ID, im);
                        index += structSize;
                    }
                }
            }
            return metadata;
        }
        private ChannelStream RetrieveChannelStream(Hdf5Group group)
        {
            ChannelStream stream = new ChannelStream((enAnalogSubType)Enum.Parse(typeof(enAnalogSubType), (string)group.Attributes[StreamSubType].Value));
            Dictionary<int, InfoChannel> metadata = ReadChannelMeta(group);
            for (int m = 0; m < group.Datasets.Count; m++)
            {
                Hdf5Dataset ds = group.Datasets[m];
                Identifier id = new Identifier();
                id.Read(ds);

                if (id.TypeID == TypeIDChannelEntityData)
                {
                    int dataChunkID = (int)ds.Attributes["DataChunkID"].Value;
                    ds.Open();
                    // Every chunk shares the same channel metadata dictionary, and chunks are
                    // keyed by "DataChunkID".
                    DataIOChannels frame = new DataIOChannels(metadata);
                    frame.SetDataset(ds);

                    stream.DataIO.Add(dataChunkID, frame);
                }
            }
            return stream;
        }


        private Dictionary<int, InfoEvent> ReadEventMeta(Hdf5Group group)
        {
            Dictionary<int, InfoEvent> metadata = new Dictionary<int, InfoEvent>();
            for (int m = 0; m < group.Datasets.Count; m++)
            {
                Hdf5Dataset mds = group.Datasets[m];
                Identifier id = new Identifier();
                id.Read(mds);

                if (id.TypeID == TypeIDEventEntityMeta)
                {
                    mds.Open();
                    DatasetPacket<byte> packed = mds.ReadByteArray();
                    int index = 0;
                    int structSize = mds.DataType.Size;
                    byte[] item = new byte[structSize];
                    int version = (int)mds.Attributes["Version"].Value;
                    for (ulong i = 0; i < packed.Dims[0]; i++)
                    {
                        Buffer.BlockCopy(packed.Data, index, item, 0, structSize);
                        InfoEvent im = new InfoEvent();
                        im.ToObject(item, version);
                        metadata.Add(im.ID, im);
                        index += structSize;
                    }
                }
            }
            return metadata;
        }
        private EventStream RetrieveEventStream(Hdf5Group group)
        {
            EventStream stream = new EventStream((enEventSubType)Enum.Parse(typeof(enEventSubType), (string)group.Attributes[StreamSubType].Value));
            Dictionary<int, InfoEvent> metadata = ReadEventMeta(group);
            for (int m = 0; m < group.Datasets.Count; m++)
            {
                Hdf5Dataset ds = group.Datasets[m];
                Identifier id = new Identifier();
                id.Read(ds);

                if (id.TypeID == TypeIDEventEntityData)
                {
                    ds.Open();
                    // If there are several event data datasets, only the last one read is kept.
                    // The same holds for the marker, spike and time-value streams.
                    stream.DataIO = new DataIOEvent(metadata);
                    stream.DataIO.SetDataset(ds);
                }
            }
            return stream;
        }


        private Dictionary<int, InfoMarker> ReadMarkerMeta(Hdf5Group group)
        {
            Dictionary<int, InfoMarker> metadata = new Dictionary<int, InfoMarker>();
            for (int m = 0; m < group.Datasets.Count; m++)
            {
                Hdf5Dataset ds = group.Datasets[m];
                Identifier id = new Identifier();
                id.Read(ds);

                if (id.TypeID == TypeIDMarkerEntityMeta)
                {
                    ds.Open();
                    DatasetPacket<byte> packed = ds.ReadByteArray();
                    int index = 0;
                    int structSize = ds.DataType.Size;
                    byte[] item = new byte[structSize];
                    int version = (int)ds.Attributes["Version"].Value;
                    for (ulong i = 0; i < packed.Dims[0]; i++)
                    {
                        Buffer.BlockCopy(packed.Data, index, item, 0, structSize);
                        InfoMarker im = new InfoMarker();
                        im.ToObject(item, version);
                        metadata.Add(im.ID, im);
                        index += structSize;
                    }
                }
            }
            return metadata;
        }
        private MarkerStream RetrieveMarkerStream(Hdf5Group group)
        {
            MarkerStream stream = new MarkerStream((enMarkerSubType)Enum.Parse(typeof(enMarkerSubType), (string)group.Attributes[StreamSubType].Value));
            Dictionary<int, InfoMarker> metadata = ReadMarkerMeta(group);
            for (int m = 0; m < group.Datasets.Count; m++)
            {
                Hdf5Dataset ds = group.Datasets[m];
                Identifier id = new Identifier();
                id.Read(ds);

                if (id.TypeID == TypeIDMarkerEntityData)
                {
                    ds.Open();
                    stream.DataIO = new DataIOMarker(metadata);
                    stream.DataIO.SetDataset(ds);
                }
            }
            return stream;
        }


        private Dictionary<int, InfoSpike> ReadSpikeMeta(Hdf5Group group)
        {
            Dictionary<int, InfoSpike> metadata = new Dictionary<int, InfoSpike>();
            for (int m = 0; m < group.Datasets.Count; m++)
            {
                Hdf5Dataset ds = group.Datasets[m];
                Identifier id = new Identifier();
                id.Read(ds);

                if (id.TypeID == TypeIDSpikeEntityMeta)
                {
                    ds.Open();
                    DatasetPacket<byte> packed = ds.ReadByteArray();
                    int index = 0;
                    int structSize = ds.DataType.Size;
                    byte[] item = new byte[structSize];
                    int version = (int)ds.Attributes["Version"].Value;
                    for (ulong i = 0; i < packed.Dims[0]; i++)
                    {
                        Buffer.BlockCopy(packed.Data, index, item, 0, structSize);
                        InfoSpike im = new InfoSpike();
                        im.ToObject(item, version);
                        metadata.Add(im.ID, im);
                        index += structSize;
                    }
                }
            }
            return metadata;
        }
        private SpikeStream RetrieveSpikeStream(Hdf5Group group)
        {
            SpikeStream stream = new SpikeStream((enSpikeSubType)Enum.Parse(typeof(enSpikeSubType), (string)group.Attributes[StreamSubType].Value));
            Dictionary<int, InfoSpike> metadata = ReadSpikeMeta(group);
            for (int m = 0; m < group.Datasets.Count; m++)
            {
                Hdf5Dataset ds = group.Datasets[m];
                Identifier id = new Identifier();
                id.Read(ds);

                if (id.TypeID == TypeIDSpikeEntityData)
                {
                    ds.Open();
                    stream.DataIO = new DataIOSpikes(metadata);
                    stream.DataIO.SetDataset(ds);
                }
            }
            return stream;
        }


        private Dictionary<int, InfoTimeValue> ReadTimeValueMeta(Hdf5Group group)
        {
            Dictionary<int, InfoTimeValue> metadata = new Dictionary<int, InfoTimeValue>();
            for (int m = 0; m < group.Datasets.Count; m++)
            {
                Hdf5Dataset ds = group.Datasets[m];
                Identifier id = new Identifier();
                id.Read(ds);

                if (id.TypeID == TypeIDTimeValueEntityMeta)
                {
                    ds.Open();
                    DatasetPacket<byte> packed = ds.ReadByteArray();
                    int index = 0;
                    int structSize = ds.DataType.Size;
                    byte[] item = new byte[structSize];
                    int version = (int)ds.Attributes["Version"].Value;
                    for (ulong i = 0; i < packed.Dims[0]; i++)
                    {
                        Buffer.BlockCopy(packed.Data, index, item, 0, structSize);
                        InfoTimeValue im = new InfoTimeValue();
                        im.ToObject(item, version);
                        metadata.Add(im.ID, im);
                        index += structSize;
                    }
                }
            }
            return metadata;
        }
        private TimeValueStream RetrieveTimeValueStream(Hdf5Group group)
        {
            TimeValueStream stream = new TimeValueStream((enTimeValueSubType)Enum.Parse(typeof(enTimeValueSubType), (string)group.Attributes[StreamSubType].Value));
            Dictionary<int, InfoTimeValue> metadata = ReadTimeValueMeta(group);
            for (int m = 0; m < group.Datasets.Count; m++)
            {
                Hdf5Dataset ds = group.Datasets[m];
                Identifier id = new Identifier();
                id.Read(ds);

                // The datasets are matched on TypeIDTimeValueStream, which is the stream-group
                // type id, not on an entity-data id.
                if (id.TypeID == TypeIDTimeValueStream)
                {
                    ds.Open();
                    stream.DataIO = new DataIOTimeValue(metadata);
                    stream.DataIO.SetDataset(ds);
                }
            }
            return stream;
        }
        /// <summary>
        /// Metadata and timestamp datasets are gathered before the data datasets are walked. Each
        /// data dataset's "SegmentID" must be present in both, or the indexer throws. An entry with
        /// a repeated SegmentID replaces the earlier one, because this uses indexer assignment.
        /// </summary>
        private SegmentStream RetrieveSegmentStream(Hdf5Group group)
        {
            SegmentStream stream = new SegmentStream((enSegmentSubType)Enum.Parse(typeof(enSegmentSubType), (string)group.Attributes[StreamSubType].Value));
            var metadata = ReadSegmentMeta(group);
            var timestampDatasets = ReadSegmentTimestampDatasets(group);
            foreach (Hdf5Dataset ds in group.Datasets)
            {
                Identifier id = new Identifier();
                id.Read(ds);

                if (id.TypeID == TypeIDSegmentEntityData)
                {
                    ds.Open();
                    int segmentId = (int)ds.Attributes["SegmentID"].Value;
                    stream.DataIO[segmentId] = new DataIOSegment(metadata[segmentId]);
                    stream.DataIO[segmentId].SetDataset(ds);
                    stream.DataIO[segmentId].SetTimestampDataset(timestampDatasets[segmentId]);
                }
            }
            return stream;
        }
        /// <summary>
        /// Segment records may refer to the sensor and channel metadata stored in the same group,
        /// so those are decoded first and passed to ToObject.
        /// </summary>
        private Dictionary<int, InfoSegment> ReadSegmentMeta(Hdf5Group group)
        {
            Dictionary<int, InfoSegment> metadata = new Dictionary<int, InfoSegment>();
            Dictionary<int, InfoFrame> sensordataMd = ReadSensorDataMeta(group);
            Dictionary<int, InfoChannel> channelMd = ReadChannelMeta(group);
            for (int m = 0; m < group.Datasets.Count; m++)
            {
                Hdf5Dataset ds = group.Datasets[m];
                Identifier id = new Identifier();
                id.Read(ds);

                if (id.TypeID == TypeIDSegmentEntityMeta)
                {
                    ds.Open();
                    DatasetPacket<byte> packed = ds.ReadByteArray();
                    int index = 0;
                    int structSize = ds.DataType.Size;
                    byte[] item = new byte[structSize];
                    int version = (int)ds.Attributes["Version"].Value;
                    for (ulong i = 0; i < packed.Dims[0]; i++)
                    {
                        Buffer.BlockCopy(packed.Data, index, item, 0, structSize);
                        InfoSegment info = new InfoSegment();
                        info.ToObject(item, sensordataMd, channelMd, version);
                        metadata.Add(info.ID, info);
                        index += structSize;
                    }
                }
            }
            return metadata;
        }
        /// <summary>
        /// Only the last timestamp dataset read for each SegmentID is kept. The "Version" value is
        /// read from it, but this method does not use it.
        /// </summary>
        private Dictionary<int, Hdf5Dataset> ReadSegmentTimestampDatasets(Hdf5Group group)
        {
            var timestampDatasets = new Dictionary<int, Hdf5Dataset>();
            foreach (Hdf5Dataset ds in group.Datasets)
            {
                Identifier id = new Identifier();
                id.Read(ds);

                if (id.TypeID == TypeIDSegmentTimestampEntityData)
                {
                    ds.Open();
                    int version = (int)ds.Attributes["Version"].Value;
                    int segmentId = (int)ds.Attributes["SegmentID"].Value;
                    timestampDatasets[segmentId] = ds;
                }
            }
            return timestampDatasets;
        }

        #endregion

        #region R e a d i n g    D a t a    M e t h o d s
        /// <summary>
        /// Reads data from the SensorData stream.
        /// </summary>
        /// <typeparam name="T">The data type to deliver.</typeparam>
        /// <param name="stream">The id of wanted source data stream.</param>
        /// <param name="entityID">The id of a sensor region.</param>
        /// <param name="datasetID">The id of the data chunk in the specified region.</param>
        /// <param name="frame">The wanted time frame to read.</param>
        /// <returns>A task for the requested datablock.</returns>
        public async Task<DataBlock<T>> ReadSensorDataAsync<T>(Guid stream, int entityID, int datasetID, Frame frame)
        {
            // Each id is resolved inside the locked delegate. An unknown stream, region or chunk
            // id throws there, and the caller receives null.
            return await ReadFromFileWithLock(() => File.Acquisition.SensorData[stream].DataIO[entityID][datasetID].Read<T>(frame)).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads data from the SensorData stream.
        /// </summary>
        /// <typeparam name="T">The data type to deliver.</typeparam>
        /// <param name="stream">The id of wanted source data stream.</param>
        /// <param name="entityID">The id of a sensor region.</param>
        /// <param name="datasetID">The id of the data chunk in the specified region.</param>
        /// <param name="frame">The wanted time frame to read.</param>
        /// <param name="array">The data array reuse.</param>
        /// <returns>A task for the requested datablock.</returns>
        public async Task<DataBlock<T>> ReadSensorDataAsync<T>(Guid stream, int entityID, int datasetID, Frame frame, T[] array)
        {
            // array is passed by reference to Read so that a buffer can be reused. Any array Read
            // puts in its place stays inside the lambda and does not reach the caller's variable.
            return await ReadFromFileWithLock(() => File.Acquisition.SensorData[stream].DataIO[entityID][datasetID].Read<T>(frame, ref array)).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads data from the SensorData stream.
        /// </summary>
        /// <typeparam name="T">The data type to deliver.</typeparam>
        /// <param name="stream">The id of wanted source data stream.</param>
        /// <param name="entityID">The id of a sensor region.</param>
        /// <param name="datasetID">The id of the data chunk in the specified region.</param>
        /// <param name="frame">The wanted time frame to read.</param>
        /// <param name="from">The first value to read.</param>
        /// <param name="to">The last value to read.</param>
        /// <returns>A task for the requested datablock.</returns>
        public async Task<DataBlock<T>> ReadSensorDataAsync<T>(Guid stream, int entityID, int datasetID, Frame frame, long from, long to)
        {
            return await ReadFromFileWithLock(() => File.Acquisition.SensorData[stream].DataIO[entityID][datasetID].Read<T>(frame, from, to)).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads data from the SensorData stream.
        /// </summary>
        /// <typeparam name="T">The data type to deliver.</typeparam>
        /// <param name="stream">The id of wanted source data stream.</param>
        /// <param name="entityID">The id of a sensor region.</param>
        /// <param name="datasetID">The id of the data chunk in the specified region.</param>
        /// <param name="frame">The wanted time frame to read.</param>
        /// <param name="from">The first value to read.</param>
        /// <param name="to">The last value to read.</param>
        /// <param name="array">The data array reuse.</param>
        /// <returns>A task for the requested datablock.</returns>
        public async Task<DataBlock<T>> ReadSensorDataAsync<T>(Guid stream, int entityID, int datasetID, Frame frame, long from, long to, T[] array)
        {
            return await ReadFromFileWithLock(() => File.Acquisition.SensorData[stream].DataIO[entityID][datasetID].Read<T>(frame, from, to, ref array)).ConfigureAwait(false);
        }


        /// <summary>
        /// Reads data from the ChannelData stream.
        /// </summary>
        /// <typeparam name="T">The data type to deliver.</typeparam>
        /// <param name="stream">The id of wanted source data stream.</param>
        /// <param name="datasetID">The id of the data chunk.</param>
        /// <returns>A task for the requested datablock.</returns>
        public async Task<Dictionary<int, T[]>> ReadChannelDataAsync<T>(Guid stream, int datasetID)
        {
            return await ReadFromFileWithLock(() => File.Acquisition.ChannelData[stream].DataIO[datasetID].Read<T>()).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads data from the ChannelData stream.
        /// </summary>
        /// <typeparam name="T">The data type to deliver.</typeparam>
        /// <param name="stream">The id of wanted source data stream.</param>
        /// <param name="datasetID">The id of the data chunk.</param>
        /// <param name="from">The first value to read.</param>
        /// <param name="to">The last value to read.</param>
        /// <returns>A task for the requested datablock.</returns>
        public async Task<Dictionary<int, T[]>> ReadChannelDataAsync<T>(Guid stream, int datasetID, long from, long to)
        {
            return await ReadFromFileWithLock(() => File.Acquisition.ChannelData[stream].DataIO[datasetID].Read<T>(from, to)).ConfigureAwait(false);
        }


        /// <summary>
        /// Reads data from the EventData stream.
        /// </summary>
        /// <typeparam name="T">The data type to deliver.</typeparam>
        /// <param name="stream">The id of wanted source data stream.</param>
        /// <returns>A task for the requested datablock.</returns>
        public async Task<Dictionary<int, List<DataEvent<T>>>> ReadEventsAsync<T>(Guid stream) where T : struct
        {
            return await ReadFromFileWithLock(() => File.Acquisition.EventData[stream].DataIO.Read<T>()).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads data from the SegmentData stream.
        /// </summary>
        /// <typeparam name="T">The data type to deliver.</typeparam>
        /// <param name="stream">The id of wanted source data stream.</param>
        /// <param name="entityID">The id of the segment to read the data from.</param>
        /// <returns>A task for the requested datablock.</returns>
        public async Task<List<DataSegment<T>>> ReadSegmentsAsync<T>(Guid stream, int entityID) where T : struct
        {
            return await ReadFromFileWithLock(() => File.Acquisition.SegmentData[stream].DataIO[entityID].Read<T>()).ConfigureAwait(false);
        }


        /// <summary>
        /// Reads data from the SpikeData stream.
        /// </summary>
        /// <param name="stream">The id of wanted source data stream.</param>
        /// <returns>A task for the requested datablock.</returns>
        public async Task<Dictionary<int, List<DataSpike>>> ReadSpikesAsync(Guid stream)
        {
            return await ReadFromFileWithLock(() => File.Acquisition.SpikeData[stream].DataIO.Read()).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads data from the MarkerData stream.
        /// </summary>
        /// <param name="stream">The id of wanted source data stream.</param>
        /// <returns>A task for the requested datablock.</returns>
        public async Task<Dictionary<int, List<DataMarker>>> ReadMarkerAsync(Guid stream)
        {
            return await ReadFromFileWithLock(() => File.Acquisition.MarkerData[stream].DataIO.Read()).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads data from the TimeValueData stream.
        /// </summary>
        /// <param name="stream">The id of wanted source data stream.</param>
        /// <returns>A task for the requested datablock.</returns>
        public async Task<Dictionary<int, List<DataTimeValue>>> ReadTimeValuesAsync(Guid stream)
        {
            return await ReadFromFileWithLock(() => File.Acquisition.TimeValueData[stream].DataIO.Read()).ConfigureAwait(false);
        }

        /// <summary>
        /// Every public read goes through here. When AllowParallelAccess is false, the lock is held
        /// for the whole awaited read, so only one read touches the file at a time. Any exception
        /// thrown by the access function is swallowed, and the caller gets default(T) instead,
        /// which is null for the dictionary and block result types. A caller therefore cannot tell
        /// an unknown stream or entity id from a failed read.
        /// </summary>
        private async Task<T> ReadFromFileWithLock<T>(Func<T> accessFunction)
        {
            if (!AllowParallelAccess)
            {
                AccessLock.Lock();
            }
            try
            {
                // The synchronous read runs on a pool thread. The await keeps the lock held until
                // that read completes, and the finally block releases the lock only after it.
                return await Task.Factory.StartNew(accessFunction).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (!AllowParallelAccess)
                {
                    AccessLock.Release();
                }
            }
            // This is reached only after an exception was caught, because a successful read
            // returns from inside the try block.
            return default(T);
        }

        #endregion

        #region L i n k s

        public string GetAcquisitionTargetPath()
        {
            // If the acquisition is an external link, its target path is returned, or null when
            // the link cannot be resolved. Otherwise the acquisition is inside this file, and this
            // file's name is returned. h5File must already be set by Open or OpenImport.
            if (LinkHelper.IsExternalLink(h5File, TypeAcquisition))
            {
                try
                {
                    return LinkHelper.GetExternalLinkTarget(h5File, TypeAcquisition);

                }
                catch (Hdf5LinkAccessException)
                {
                    return null;
                }
            }
            else
            {
                return h5File.FileName;
            }
        }
        #endregion

        #region I n t e r f a c e

        public void Dispose()
        {
            Close();
        }
        #endregion
    }
}
