using System;
using System.Collections.Generic;
using Branelor.DataStream;


namespace WelviNia
{
    /// <summary>
    /// Base class for batch readers supporting .raw raw data files
    /// The information passed is packed into the structures and classes of the BranelorDataStream DLL.
    /// For a detailed documentation of BaseLib/BranelorDataStream classes please look in
    /// mcsdatastreamdocumentation-1.1.8
    /// </summary>
    public abstract class DispatcherBase
    {
        /// <summary>
        /// Event representing the arrival of new Int32 channel data packets in acquisition order
        /// </summary>
        public event Action<Guid, RawDataPacket<Int32>> EvtRawDataInt32;
        /// <summary>
        /// Event representing the arrival of new Int16 channel data packets in acquisition order
        /// </summary>
        public event Action<Guid, RawDataPacket<Int16>> EvtRawDataInt16;


        /// <summary>
        /// Event representing the arrival of new timestamp data in acquisition order
        /// </summary>
        public event Action<Guid, long, long, Dictionary<int, DataTimeStamp>> EvtTimestamp;

        /// <summary>
        /// Event representing the arrival of new Int32 segment packets in acquisition order.
        /// For large data some segments may be missing, i. e. received values and segmentIDs may not be monotone.
        /// </summary>
        public event Action<Guid, long, long, Dictionary<int, List<DataSegment<Int32>>>> EvtSegments;

        /// <summary>
        /// Event representing the arrival of new Int32 average data packets in acquisition order
        /// </summary>
        public event Action<Guid, long, long, Dictionary<int, List<DataAverage<Int32>>>> EvtAverages;

        /// <summary>
        /// Event representing the arrival of new Int32 event data packets in acquisition order
        /// </summary>
        public event Action<Guid, long, long, Dictionary<int, List<DataEvent<Int32>>>> EvtDataEvents;

        /// <summary>
        /// Event signaling the end of stream reached.
        /// </summary>
        public event Action<Guid> EvtStreamFinished;

        /// <summary>
        /// Possible authomatic dispatcher state changes
        /// </summary>
        public enum enState
        {
            /// <summary>
            /// The event is generated when a new Recording has been read.
            /// In dispatch mode depending on the settings a new recording start
            /// must be issued to continue reading
            /// </summary>
            NextRecording,
            /// <summary>
            /// The event is generated when a new region of interest has been read.
            /// In dispatch mode depending on the settings a new ROI start
            /// must be issued to continue reading
            /// </summary>
            NextROI,
            /// <summary>
            /// The event is generated when reading of a ROI has finished. 
            /// </summary>
            FinishROI,
            /// <summary>
            /// The event is generated when the reading has finished
            /// </summary>
            FinishRecording
        }

        /// <summary>
        /// Event Arguments with a new status
        /// </summary>
        public class StateEventArgs : EventArgs
        {
            /// <summary>
            /// Recording the state belongs to
            /// </summary>
            public int Recording { get; private set; }
            /// <summary>
            /// Status of the state when new status is issued
            /// </summary>
            public enState State { get; private set; }
            /// <summary>
            /// Parameterized Constructor
            /// </summary>
            /// <param name="recording">Recording the state belongs to</param>
            /// <param name="state">Status of the state</param>
            public StateEventArgs(int recording, enState state)
            {
                // The setters are private, so the arguments cannot be changed after they are
                // raised to handlers.
                Recording = recording;
                State = state;
            }
        }    

        /// <summary>
        /// Definition of the status handler
        /// </summary>
        /// <param name="sender">Dispatcher the status was issued from</param>
        /// <param name="e">Arguments containing further information about status</param>
        public delegate void StateEventHandler(Object sender, StateEventArgs e);

        /// <summary>
        /// Status change event handler
        /// </summary>
        public event StateEventHandler EvtState;

        /// <summary>
        /// True when a file is opened
        /// </summary>
        public bool IsFileOpen { get; protected set; }

        /// <summary>
        /// Header in the RawDataFile (set when file was opened)
        /// </summary>
        public Branelor.RawDataFileIO.FileHeader FileHeader { get; protected set; }
        /// <summary>
        /// All recording headers in a dictionary with the key being the RecordingID
        /// </summary>
        public Dictionary<Int32, Branelor.RawDataFileIO.RecordingHeader> RecordingHeader { get; protected set; }
        /// <summary>
        /// Number of recordings in the file
        /// </summary>
        public Int32 Recordings { get; protected set; }
        /// <summary>
        /// Current recording the dispatcher reads from (value is -1 when no file is opened)
        /// </summary>
        public Int32 Recording { get; protected set; }
        /// <summary>
        /// Region of interest definition
        /// From and To are specified in microseconds (relative from recording start)
        /// </summary>
        public class RegionOfInterest
        {
            /// <summary>
            /// Start time of the interval (microseconds from recording start)
            /// </summary>
            public Int64 From { get; set; }
            /// <summary>
            /// End time of the interval (microseconds from recording start)
            /// </summary>
            public Int64 To { get; set; }
            /// <summary>
            /// Default constructor
            /// </summary>
            public RegionOfInterest()
            {
                // The default region is the empty interval from 0 to 0 microseconds and has to be
                // filled in before use.
                From = 0;
                To = 0;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        protected DispatcherBase()
        {
            // Starts closed, so GetRecordingIDs returns an empty list until a derived FileOpen
            // sets IsFileOpen.
            IsFileOpen = false;
            // A value of -1 marks "no recording", which callers can test for before any file is
            // opened.
            Recording = -1;
        }

        /// <summary>
        /// Gets information from a Raw Data File
        /// </summary>
        /// <param name="fileName">The BranelorFile being analyzed</param>
        public abstract Branelor.RawDataFileIO.InfoFile GetFileInfo(string fileName);

        /// <summary>
        /// Opens a Raw Data File
        /// </summary>
        /// <param name="fileName">The BranelorFile being opened</param>
        public abstract void FileOpen(string fileName);

        /// <summary>
        /// Opens a McRack file and uses state file to reconstruct its classification
        /// </summary>
        /// <param name="fileName">Data file being opened</param>
        /// <param name="pathToConfigFiles">Folder with the MCRack files to load</param>
        public abstract void FileOpenMcd(string fileName, string pathToConfigFiles);

        /// <summary>
        /// Closes the current file
        /// Reading is stopped, threads are terminated, buffers are cleared and
        /// resources are released
        /// </summary>
        public abstract void FileClose();

        /// <summary>
        /// Gets a list of the recording IDs in the file
        /// </summary>
        public List<int> GetRecordingIDs()
        {
            // An empty list is returned instead of null when no file is open, so callers can
            // iterate without checking IsFileOpen.
            List<int> recIds = new List<int>();
            if (IsFileOpen)
            {
                // This is a copy of the keys, so changing the returned list does not alter
                // RecordingHeader. The order follows the dictionary's enumeration, which is not
                // guaranteed to be sorted.
                recIds = new List<int>(RecordingHeader.Keys);
            }
            return recIds;
        }

        /// <summary>
        /// Raises EvtState synchronously on the calling thread, so a handler runs before the
        /// derived reader continues. With no subscribers the null-conditional call does nothing,
        /// which lets a dispatcher run without listeners.
        /// </summary>
        protected void DispatchEvtState(int recording, enState state)
        {
            // The handler receives this dispatcher as sender. A handler that throws propagates the
            // exception back into the caller of DispatchEvtState.
            EvtState?.Invoke(this, new StateEventArgs(recording, state));
        }

        /// <summary>
        /// Forwards a packet to every EvtRawDataInt32 subscriber in subscription order. The same
        /// packet instance goes to every handler, so a handler that changes it affects the handlers
        /// after it.
        /// </summary>
        protected void DispatchEvtDataInt32(Guid stream, RawDataPacket<int> packet)
        {
            EvtRawDataInt32?.Invoke(stream, packet);
        }

        /// <summary>
        /// Forwards a packet to every EvtRawDataInt16 subscriber, with the same threading and
        /// exception behaviour as the Int32 variant.
        /// </summary>
        protected void DispatchEvtDataInt16(Guid stream, RawDataPacket<short> packet)
        {
            EvtRawDataInt16?.Invoke(stream, packet);
        }

        /// <summary>
        /// The from and to values are passed through unchanged, and their meaning is set by the
        /// derived reader. The dictionary is keyed by entity ID and is handed over by reference,
        /// not copied.
        /// </summary>
        protected void DispatchEvtTimestamps(Guid stream, long from, long to, Dictionary<int, DataTimeStamp> timeStamps)
        {
            EvtTimestamp?.Invoke(stream, from, to, timeStamps);
        }

        /// <summary>
        /// The from and to values are passed unchanged. Each entity ID maps to a list of segments,
        /// and per the event docs the segment IDs may skip values.
        /// </summary>
        protected void DispatchEvtSegments(Guid stream, long from, long to, Dictionary<int, List<DataSegment<int>>> segments)
        {
            EvtSegments?.Invoke(stream, from, to, segments);
        }

        /// <summary>
        /// Passes the averages dictionary by reference to every EvtAverages subscriber, keyed by
        /// entity ID.
        /// </summary>
        protected void DispatchEvtAverages(Guid stream, long from, long to, Dictionary<int, List<DataAverage<int>>> averages)
        {
            EvtAverages?.Invoke(stream, from, to, averages);
        }

        /// <summary>
        /// Passes the data events dictionary by reference to every EvtDataEvents subscriber, keyed
        /// by entity ID.
        /// </summary>
        protected void DispatchEvtDataEvents(Guid stream, long from, long to, Dictionary<int, List<DataEvent<int>>> dataEvents)
        {
            EvtDataEvents?.Invoke(stream, from, to, dataEvents);
        }

        /// <summary>
        /// Signals that the given stream has no more data. Raising it more than once for a stream,
        /// or not at all, is up to the derived reader.
        /// </summary>
        protected void DispatchEvtStreamFinished(Guid stream)
        {
            EvtStreamFinished?.Invoke(stream);
        }
        /// <summary>
        /// Dispatcher replays the given recording as defined in the  streams of the Raw Data File.
        /// All values are integers (other data formats are scaled and offset corrected)
        /// All channel are replayed, segments, averages even audio data is replayed with the irecording time
        /// To control the replay speed use the Start, Play, Pause, Stop interface
        /// </summary>
        /// <param name="recording">Recording to replay</param>
        /// <param name="streams">
        /// Stream definition.
        /// The List contains the stream data, each line contains the StreamGUID and a list of the entity IDs
        /// For channel data the ChannelIDs are used. To retrieve all channel streams use BranelorDataStream DataManager class
        /// If no list is given no data is replayed
        /// </param>
        /// <param name="rois">
        /// Definition of the regions which should be read.
        /// If null is supplied, the entire recording is read.
        /// </param>
        public abstract void Replay(Int32 recording, List<(Guid Stream, List<int> IDs)> streams, List<RegionOfInterest> rois);
        /// <summary>
        /// Dispatcher replays the given recording as defined in the passed streams of the Raw Data File.
        /// All values are integers (other data formats are scaled and offset corrected)
        /// All channel are replayed, segments, averages even audio data is replayed with the irecording time
        /// To control the replay speed use the Start, Play, Pause, Stop interface
        /// </summary>
        /// <param name="recording">Recording to replay</param>
        /// <param name="streams">
        /// Stream definition.
        /// The List contains the stream data, each line contains the StreamGUID and a list of the entity IDs
        /// For channel data the ChannelIDs are used. To retrieve all channel streams use BranelorDataStream DataManager class
        /// If no list is given no data is replayed
        /// </param>
        public abstract void Replay(Int32 recording, List<(Guid, List<int>)> streams);

        /// <summary>
        /// Start dispatcher with a single stream containing 0..n entity (channel) indices.
        /// Actions is initiated when StartPlay is called.
        /// </summary>
        /// <param name="recording">The recording to play (normally 0)</param>
        /// <param name="stream">
        /// Specifies the stream to dispatch.
        /// Item1 contains the streamID (use BranelorContracts DataManager to get raw data streams)
        /// Item2 contains the 0-based channel indices (0..HWChannelCount-1).
        /// If no list or empty list is given no channel data is replayed
        /// </param>
        public abstract void Start(Int32 recording, (Guid Stream, List<int> IDs) stream);

        /// <summary>
        /// Start dispatcher with a single stream containing 0..n entity (channel) indices.
        /// Actions is initiated when StartPlay is called.
        /// </summary>
        /// <param name="recording">The recording to play (normally 0)</param>
        /// <param name="stream">
        /// Specifies the stream to dispatch.
        /// Item1 contains the streamID (use BranelorContracts DataManager to get raw data streams)
        /// Item2 contains the 0-based channel indices (0..HWChannelCount-1).
        /// If no list or empty list is given no channel data is replayed
        /// </param>
        /// <param name="rois">
        /// Definition of the regions which should be read.
        /// </param>
        /// <param name="stopBeforeEof">
        /// If true the dispatcher ends before files end to allow simulation of stream stops
        /// </param>
        public abstract void Start(Int32 recording, (Guid Stream, List<int> IDs) stream, List<RegionOfInterest> rois, bool stopBeforeEof);

        /// <summary>
        /// Start dispatcher with several streams containing 0..n entity (channel) indices.
        /// Actions is initiated when StartPlay is called.
        /// </summary>
        /// <param name="recording">The recording to play (normally 0)</param>
        /// <param name="streams">
        /// Specification of the streams to dispatch.
        /// </param>
        public abstract void Start(Int32 recording, List<(Guid, List<int>)> streams);
        /// <summary>
        /// Starts several streams that share one list of regions of interest. The stopBeforeEof
        /// flag has the same meaning as in the single-stream overload.
        /// </summary>
        public abstract void Start(Int32 recording, List<(Guid Stream, List<int> IDs)> streams, List<RegionOfInterest> rois, bool stopBeforeEof);
        /// <summary>
        /// Each tuple pairs one region with one stream and its entity IDs, so different streams can
        /// be read over different regions.
        /// </summary>
        public abstract void Start(Int32 recording, List<(RegionOfInterest Roi, Guid Stream, List<int> IDs)> rois, bool stopBeforeEof);
        /// <summary>
        /// Each region carries its own list of streams and their entity IDs.
        /// </summary>
        public abstract void Start(Int32 recording, List<(RegionOfInterest Roi, List<(Guid Stream, List<int> IDs)>)> rois, bool stopBeforeEof);
        /// <summary>
        /// Stops dispatching. The state the reader is left in after a stop is defined by the
        /// derived reader.
        /// </summary>
        public abstract void Stop();
        /// <summary>
        /// Returns the events of one entity in a stream. The type parameter T is limited to value
        /// types.
        /// </summary>
        public abstract List<DataEvent<T>> GetEvents<T>(Int32 recording, Guid stream, Int32 id) where T : struct;
        /// <summary>
        /// The result is keyed by an Int64, and each value is an array of samples of type T.
        /// </summary>
        public abstract Dictionary<Int64, T[]> GetChannelData<T>(int recording, Guid stream, int id) where T : struct;
        /// <summary>
        /// The from and to arguments restrict the returned data to a range. Their unit is set by
        /// the derived reader.
        /// </summary>
        public abstract Dictionary<Int64, T[]> GetChannelData<T>(int recording, Guid stream, int id, Int64 from, Int64 to) where T : struct;

    }
}
