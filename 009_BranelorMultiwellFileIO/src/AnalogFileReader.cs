using Branelor.DataStream;
using WelviNia;
using Branelor.Multiwell.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using static WelviNia.DispatcherBase;

namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    /// Defines event args for new raw data packets.
    /// </summary>
    public class RawDataEventArgs : EventArgs
    {
        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        /// <param name="stream"> The ID of the stream to which this packet belongs. </param>
        /// <param name="data"> The new raw data packet. </param>
        public RawDataEventArgs(Guid stream, RawDataPacket<int> data)
        {
            Stream = stream;
            Data = data;
        }

        /// <summary>
        /// The ID of the stream that generated these data packet.
        /// </summary>
        public Guid Stream { get; private set; }

        /// <summary>
        /// The new raw data packet.
        /// </summary>
        public RawDataPacket<int> Data { get; private set; }
    }

    /// <summary>
    /// MCData file reader component.
    /// </summary>
    /// It has the capability to define time ranges that are replayed multiple times.
    /// This feature can be used to simply re-iterate over the same data or apply filtering to various divisions of the data stream.
    /// <see cref="AddReplayLapForAll(long, long)"/> and <see cref="ReplayLapsCount"/> for details. 
    public class AnalogFileReader : WelviNia.Dispatcher, IAnalogReader, IEventReader, IFileReader
    {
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
        /// Constructor.
        /// </summary>
        public AnalogFileReader()
        {
            RecordingID = 0;

            ReplayUntilStop = false;

            // Subscribing in the constructor means every packet the dispatcher reads as 32-bit
            // data is re-raised through EvtRawData, together with the stream ID it belongs to.
            EvtRawDataInt32 += OnRawData;
            EvtState += OnEventState;
            // The dispatcher checks opened files against this marker, so this reader handles only
            // Multiwell files and the Cardio2D reader uses its own marker.
            FileMagic = "Multiwell";
        }

        #region events

        /// <summary> Raw data event, called when a complete data packet for a data stream could be read. </summary>
        public event EventHandler<RawDataEventArgs> EvtRawData;

        /// <summary> 
        /// MCD reader state. Called when the reader state changed. E.g., "Started", "Finnished". 
        /// See <see cref="DispatcherBase.StateEventArgs"/>.
        /// </summary> 
        public event EventHandler<DispatcherBase.StateEventArgs> EvtReaderState;

        /// <summary>
        /// Forwards the dispatcher's state event.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The state event arguments. </param>
        private void OnEventState(object sender, DispatcherBase.StateEventArgs e)
        {
            // The reader, not the dispatcher, is passed as sender, so listeners see the object
            // they subscribed to; the state arguments pass through unchanged.
            EvtReaderState?.Invoke(this, e);
        }

        /// <summary>
        /// Forwards the dispatcher's data event.
        /// </summary>
        /// <param name="stream"> The ID of the stream. </param>
        /// <param name="packet"> The packet. </param>
        private void OnRawData(Guid stream, RawDataPacket<int> packet)
        {
            // A new args object is built for each packet; with no subscribers the null-conditional
            // call skips the invoke, although the args are still allocated.
            EvtRawData?.Invoke(this, new RawDataEventArgs(stream, packet));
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
            // The recording IDs are the keys of the header dictionary, so the list order follows
            // that dictionary and no particular ordering is guaranteed.
            return RecordingHeader.Keys.ToList();
        }

        /// <summary>
        /// Returns a list of all available event streams for a given recording.
        /// </summary>
        /// <returns> The list of streams. </returns>
        public Dictionary<Guid, InfoStreamEvent> GetEventStreams()
        {
            // This indexes the header directly, so an unknown RecordingID throws
            // KeyNotFoundException here, unlike GetAnalogStreams, which returns an empty
            // dictionary.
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
            // An unknown RecordingID yields an empty dictionary rather than an exception, so
            // HasElectrodeData and the header getters below fall back to their defaults.
            if (!RecordingHeader.ContainsKey(RecordingID))
            {
                return new Dictionary<Guid, InfoStreamAnalog>();
            }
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
            // Each region of interest is paired with the same stream and with its own channel
            // list.
            Start(RecordingID, rois.Select(x => (x.roi, stream, x.Channels)).ToList(), RoiEndSendsPacketWithLastFlag);
        }

        /// <summary>
        /// Determines if the recording has electrode data or if it's just AUX or digital data.
        /// </summary>
        /// <remarks> Should this be in here? </remarks>
        /// <returns> True if there is electrode data. Otherwise, false. </returns>
        public bool HasElectrodeData() => GetAnalogStreams().Values.Any(x => x.DataSubType == enAnalogSubType.Electrode);

        /// <summary>
        /// Gets the conversion factor from the extracted file header.
        /// </summary>
        /// <remarks> Should this be in here? </remarks>
        /// <returns> Conversion factor extracted from recording header. </returns>
        public long GetConversionFactor()
        {
            // Only the first electrode stream and its first entity are read, on the assumption
            // that all electrodes share one conversion factor; with no such stream or no entities,
            // 1 is returned.
            var s = GetAnalogStreams().Values.FirstOrDefault(x => x.DataSubType == enAnalogSubType.Electrode);
            if (s == null || s.Entities.Count == 0)
                return 1;
            return s.Entities.GetItems().First().Value.ConversionFactor;
        }

        /// <summary>
        /// Gets tick from extracted file header; there are different ticks for each electrode, but an overall tick are assumed to be the same for all electrodes,
        /// </summary>
        public long GetTick()
        {
            // The first electrode entity stands for all electrodes; with no electrode stream or no
            // entities, a tick of 1 is returned.
            var s = GetAnalogStreams().Values.FirstOrDefault(x => x.DataSubType == enAnalogSubType.Electrode);
            if (s == null || s.Entities.Count == 0)
                return 1;
            return s.Entities.GetItems().First().Value.Tick;
        }

        /// <summary>
        /// Gets exponent from extracted file header; there are different exponents for each electrode, but an overall exponent are assumed to be the same for all electrodes,
        /// </summary>
        public int GetSignalExponent()
        {
            var s = GetAnalogStreams().Values.FirstOrDefault(x => x.DataSubType == enAnalogSubType.Electrode);
            // With no electrode data the exponent defaults to -12, so values are scaled by 10^-12.
            if (s == null || s.Entities.Count == 0)
                return -12;
            return s.Entities.GetItems().First().Value.Unit.Exponent;
        }
    }
}
