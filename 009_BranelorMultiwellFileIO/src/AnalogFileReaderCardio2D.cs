using Branelor.DataStream;
using WelviNia;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;
using static WelviNia.DispatcherBase;

namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    /// MCData file reader component.
    /// </summary>
    /// It has the capability to define time ranges that are replayed multiple times.
    /// This feature can be used to simply re-iterate over the same data or apply filtering to various divisions of the data stream.
    /// <see cref="DispatcherBase.AddReplayLapForAll(long, long)"/> and <see cref="DispatcherBase.ReplayLapsCount"/> for details. 
    public class AnalogFileReaderCardio2D : WelviNia.Dispatcher, IAnalogReader, IEventReader, IFileReader
    {
        private readonly InfoWell well;
        private readonly DilutionSeries series;
        private readonly Dictionary<int, string> recordingIdToDose;

        /// <summary>
        /// Recording-ID of the current recording.
        /// </summary>
        public int RecordingID { get; set; }

        /// <summary>
        /// When an ROI end is sent, if there is no pending data to be sent (that exactly ended on the end of the ROI),
        /// then no packet will be sent. With this option there will always be one last data packet.
        /// </summary>
        public bool RoiEndSendsPacketWithLastFlag { set; get; }

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        /// <param name="well"> Settings file for the well. This one needs to have a dilution series defined. </param>
        /// <param name="series"> The series information for the extraction of the data. </param>
        public AnalogFileReaderCardio2D(InfoWell well, DilutionSeries series)
        {
            this.well = well;
            this.series = series;
            // ToDictionary throws if two series entries share a RecordingID, so each recording
            // must map to exactly one dose label.
            recordingIdToDose = series.ToDictionary(x => x.RecordingID, x => x.Label);

            RecordingID = 0;
            
            ReplayUntilStop = false;

            // Both sample widths are subscribed, and both handlers republish through the same
            // int-typed EvtRawData event.
            EvtRawDataInt16 += OnRawData16;
            EvtRawDataInt32 += OnRawData32;
            EvtState += OnEventState;
            // The dispatcher checks opened files against this marker, so this reader handles only
            // Cardio2D files.
            FileMagic = "Cardio2D";
        }
        #region events

        /// <summary> Raw data event, called when a complete data packet for a data stream could be read. </summary>
        public event EventHandler<RawDataEventArgs> EvtRawData;

        /// <summary> 
        /// MCD reader state. Called when the reader state changed. E.g., "Started", "Finnished". 
        /// </summary> 
        public event EventHandler<DispatcherBase.StateEventArgs> EvtReaderState;

        /// <summary>
        /// Handles the 16-bit raw data from the Dispatcher.
        /// </summary>
        /// <remarks>
        /// Converts the data to 32-bit data so it can be sent to the viewer.
        /// </remarks>
        /// <param name="stream"> The ID of the stream. </param>
        /// <param name="rawDataPacket"> The packet. </param>
        private void OnRawData16(Guid stream, RawDataPacket<short> rawDataPacket)
        {
            var chunks = new Dictionary<int, DataChunk<int>>();

            // Every timestamp is moved by the start of the current recording's dose, which places
            // all doses on one timeline; for example, with From 5000 a chunk at 200 is sent at
            // 5200. A RecordingID with no series entry throws KeyNotFoundException here.
            long offset = series[recordingIdToDose[RecordingID]].From;

            foreach (var kvp in rawDataPacket.Data)
            {
                // The electrode ID from the file is mapped to the well's channel ID; if no
                // recording electrode matches, Find returns null and the property access throws.
                int channelId = well.RecordingElectrodes.Find(x => x.ID == kvp.Key).ChannelID;

                // Each 16-bit sample is widened to int, which keeps its value, because listeners
                // only receive 32-bit packets.
                var chunk = new DataChunk<int>(channelId, kvp.Value.TimeStamp + offset, kvp.Value.Last,
            kvp.Value.Data.Select(x => (int)x).ToArray());
            
                // Add throws if two electrodes map to the same channel ID, so the
                // electrode-to-channel mapping must be one-to-one.
                chunks.Add(channelId, chunk);
            }   
            // The packet bounds are shifted by the same offset as the chunk timestamps, so the
            // packet's range and its chunks stay consistent.
            var packet = new RawDataPacket<int>(rawDataPacket.From + offset, rawDataPacket.To + offset, chunks);

            EvtRawData?.Invoke(this, new RawDataEventArgs(stream, packet));
        }

        /// <summary>
        /// Forwards the dispatcher's data event.
        /// </summary>
        /// <param name="stream"> The ID of the stream. </param>
        /// <param name="rawDataPacket"> The packet. </param>
        private void OnRawData32(Guid stream, RawDataPacket<int> rawDataPacket)
        {
            var chunks = new Dictionary<int, DataChunk<int>>();

            // This uses the same dose offset as the 16-bit path; both handlers must shift by the
            // same amount so the two sample widths line up in time.
            long offset = series[recordingIdToDose[RecordingID]].From;

            foreach (var kvp in rawDataPacket.Data)
            {
                int channelId = well.RecordingElectrodes.Find(x => x.ID == kvp.Key).ChannelID;

                // The sample array is passed on unchanged, not copied, so only the channel ID and
                // the timestamp differ from the incoming chunk.
                var chunk = new DataChunk<int>(channelId, kvp.Value.TimeStamp + offset, kvp.Value.Last, kvp.Value.Data);

                chunks.Add(channelId, chunk);
            }

            var packet = new RawDataPacket<int>(rawDataPacket.From + offset, rawDataPacket.To + offset, chunks);

            EvtRawData?.Invoke(this, new RawDataEventArgs(stream, packet));
        }

        /// <summary>
        /// Forwards the dispatcher's state event.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The state event arguments. </param>
        private void OnEventState(object sender, DispatcherBase.StateEventArgs e)
        {
            // The reader, not the dispatcher, is passed as sender, so listeners see the object
            // they subscribed to.
            EvtReaderState?.Invoke(this, e);
        }

        #endregion events

        /// <summary>
        /// Whether a file is currently open.
        /// </summary>
        bool IAnalogReader.IsFileOpen
        {
            get { return IsFileOpen; }
        }

        /// <summary>
        /// Returns the IDs of all recordings in the file.
        /// </summary>
        /// <returns> The list of recording IDs. </returns>
        public List<int> GetRecordings()
        {
            return RecordingHeader.Keys.ToList();
        }

        /// <summary>
        /// Returns a list of all available event streams for a given recording.
        /// </summary>
        /// <returns> The list of streams. </returns>
        public Dictionary<Guid, InfoStreamEvent> GetEventStreams()
        {
            return RecordingHeader[RecordingID].EventStreams;
        }

        /// <summary>
        /// Gets all events of a given stream and channel.
        /// </summary>
        /// <param name="stream"> The ID of the stream. </param>
        /// <param name="id"> The ID of the channel. </param>
        /// <returns> A list of lists of events. The list has one entry per data chunk. Each chunk has a list of events which may be empty. </returns>
        public List<DataEvent<long>> GetEvents(Guid stream, int id)
        {
            return GetEvents<long>(RecordingID, stream, id);
        }

        /// <summary>
        /// Returns a list of all available analog streams for a given recording.
        /// </summary>
        /// <returns> The list of streams. </returns>
        public Dictionary<Guid, InfoStreamAnalog> GetAnalogStreams()
        {
            // There is no guard here, so an unknown RecordingID throws; the header getters below
            // depend on this call.
            return RecordingHeader[RecordingID].AnalogStreams;
        }

        /// <summary>
        /// Start the iteration with default values for channels.
        /// </summary>
        /// <param name="streams"> The streams to read. </param>
        /// <param name="roi"> The regions of interest. </param>
        public void Start(List<Guid> streams, List<RegionOfInterest> roi)
        {
            // A null channel list for a stream stands for the dispatcher's default channel
            // selection for that stream.
            Start(streams.Select(x => (x, (List<int>)null)).ToList(), roi);
        }

        /// <summary>
        /// Start the iteration with default values for channels.
        /// </summary>
        /// <param name="stream"> The streams to read. </param>
        /// <param name="roi"> The regions of interest. </param>
        public void Start(Guid stream, RegionOfInterest roi)
        {
            Start(new List<Guid>() { stream }, roi);
        }

        /// <summary>
        /// Start the iteration with default values for channels.
        /// </summary>
        /// <param name="stream"> The streams to read. </param>
        /// <param name="roi"> The regions of interest. </param>
        public void Start(Guid stream, List<RegionOfInterest> roi)
        {
            Start(new List<Guid>() { stream }, roi);
        }

        /// <summary>
        /// Start the iteration.
        /// </summary>
        /// <param name="stream"> The streams to read. </param>
        /// <param name="roi"> The regions of interest. </param>
        /// <param name="channels"> The id of the channels per stream. </param>
        public void Start(Guid stream, List<int> channels, RegionOfInterest roi)
        {
            Start(new List<(Guid, List<int>)>() { (stream, channels) }, roi);
        }

        /// <summary>
        /// Start the iteration.
        /// </summary>
        /// <param name="stream"> The streams to read. </param>
        /// <param name="roi"> The regions of interest. </param>
        /// <param name="channels"> The id of the channels per stream. </param>
        public void Start(Guid stream, List<int> channels, List<RegionOfInterest> roi)
        {
            Start(new List<(Guid, List<int>)>() { (stream, channels) }, roi);
        }

        /// <summary>
        /// Start the iteration with default values for channels.
        /// </summary>
        /// <param name="streams"> The streams to read. </param>
        /// <param name="roi"> The region of interest. </param>
        public void Start(List<Guid> streams, RegionOfInterest roi)
        {
            Start(streams, new List<RegionOfInterest>() { roi });
        }

        /// <summary>
        /// Start the iteration.
        /// </summary>
        /// <param name="streams"> The streams and their channels to read. </param>
        /// <param name="roi"> The region of interest. </param>
        public void Start(List<(Guid Id, List<int> Channels)> streams, RegionOfInterest roi)
        {
            Start(streams, new List<RegionOfInterest>() { roi });
        }

        /// <summary>
        /// Start the iteration.
        /// </summary>
        /// <param name="streams"> The streams and their channels to read. </param>
        /// <param name="roi"> The regions of interest. </param>
        public void Start(List<(Guid Id, List<int> Channels)> streams, List<RegionOfInterest> roi)
        {
            // Every Start overload ends here, so the current RecordingID and the
            // RoiEndSendsPacketWithLastFlag setting are read at the moment Start is called.
            Start(RecordingID, streams, roi, RoiEndSendsPacketWithLastFlag);
        }

        /// <summary>
        /// Start the iteration.
        /// </summary>
        /// <param name="stream"> The id of the stream to read. </param>
        /// <param name="rois"> The regions of interest and their channels. </param>
        public void Start(Guid stream, List<(RegionOfInterest roi, List<int> Channels)> rois)
        {
            // Item1 and Item2 are the region of interest and its channel list; the same stream is
            // attached to each pair.
            Start(RecordingID, rois.Select(x => (x.Item1, stream, x.Item2)).ToList(), RoiEndSendsPacketWithLastFlag);
        }

       /// <summary>
        /// Gets the conversion factor from the extracted file header.
        /// </summary>
        /// <remarks> Should this be in here? </remarks>
        /// <returns> Conversion factor extracted from recording header. </returns>
        public long GetConversionFactor()
        {
            // First throws InvalidOperationException when the recording has no electrode stream;
            // only an electrode stream with no entities falls back to 1.
            var s = GetAnalogStreams().Values.First(x => x.DataSubType == enAnalogSubType.Electrode);
            if (s.Entities.Count == 0)
                return 1;
            return s.Entities.GetItems().First().Value.ConversionFactor;
        }

        /// <summary>
        /// Gets tick from extracted file header; there are different ticks for each electrode, but an overall tick are assumed to be the same for all electrodes,
        /// </summary>
        public long GetTick()
        {
            // This throws if there is no electrode stream; otherwise the first entity's tick
            // stands for all electrodes.
            var s = GetAnalogStreams().Values.First(x => x.DataSubType == enAnalogSubType.Electrode);
            if (s.Entities.Count == 0)
                return 1;
            return s.Entities.GetItems().First().Value.Tick;
        }

        /// <summary>
        /// Gets exponent from extracted file header; there are different exponents for each electrode, but an overall exponent are assumed to be the same for all electrodes,
        /// </summary>
        public int GetSignalExponent()
        {
            // This throws if there is no electrode stream; an electrode stream with no entities
            // gives the default exponent of -12.
            var s = GetAnalogStreams().Values.First(x => x.DataSubType == enAnalogSubType.Electrode);
            if (s.Entities.Count == 0)
                return -12;
            return s.Entities.GetItems().First().Value.Unit.Exponent;
        }
    }
};
