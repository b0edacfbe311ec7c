using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Branelor.Tools;

namespace WelviNia
{
    /// <summary>
    /// This is a sample dispatcher implementation used for reading and dispatching events from a RawDataFile.
    /// Because this dispatcher uses a RawDataFile as its input, the method names are based on Raw Data File Input/Output.
    /// Also, the behaviours are behaviours that have been defined for a Raw Data File.
    /// </summary>
    public class Dispatcher : DispatcherBase
    {
        /// <summary>
        /// This file is used for reading the Raw Data File.
        /// </summary>
        private IRawDataReader reader = new Branelor.RawDataFileIO.Reader();

        /// <summary>
        /// Timestamps are set relatively during dispatching to allow for replaying a file multiple times.
        /// During dispatching, the event stream that has the smallest next event dispatching timestamp is the one that
        /// is dispatched as next. This dictionary keeps track of the next event dispatching timestamps.
        /// </summary>
        private Dictionary<Guid, long> lastTimeStamp;

        /// <summary>
        /// Timestamps are set relatively during dispatching to allow for replaying a file multiple times.
        /// This dictionary stores the timestamp base of each stream.
        /// </summary>
        private Dictionary<Guid, long> baseTimeStamp;

        /// <summary>
        /// This thread is used for dispatching / replaying.
        /// </summary>
        private Thread dispatchThreadData;

        /// <summary>
        /// This timer is used for replaying.
        /// </summary>
        private System.Threading.Timer replayTimer;

        /// <summary>
        /// This stopwatch is used for replaying.
        /// </summary>
        private readonly Stopwatch stopWatch = new Stopwatch();

        /// <summary>
        /// The recording list containing all stream IDs that are currently read from a Raw Data File.
        /// </summary>
        private readonly List<(Guid streamID, List<int> entityIDs)> replayStreams = 
            new List<(Guid streamID, List<int> entityIDs)>();

        /// <summary>
        /// The recording ID that is currently read from a Raw Data File and replayed.
        /// </summary>
        private int replayRecording = -1;

        /// <summary>
        /// The recording ID that is currently read from a Raw Data File and dispatched.
        /// </summary>
        private int dispatchRecording = -1;

        /// <summary>
        /// The region of interest list.
        /// </summary>
        private List<(RegionOfInterest roi, List<(Guid, List<int>)>)> dispatchRois =
            new List<(RegionOfInterest roi, List<(Guid, List<int>)>)>();

        /// <summary>
        /// Index list that tracks the current region of interest.
        /// </summary>
        private int currentRoiIndex;

        /// <summary>
        /// Packet duration in μs of one loop's replay of a file.
        /// </summary>
        private long dataPacketDuration = 100 * 1000;

        /// <summary>
        /// Starting timestamp in μs of the current region of interest.
        /// </summary>
        private long dispatchFrom = -1;

        /// <summary>
        /// Ending timestamp in μs of the current region of interest.
        /// </summary>
        private long dispatchTo = -1;

        /// <summary>
        /// Interval in μs used for dispatching timestamp streams while dispatching a Raw Data File. 
        /// </summary>
        public const long TimeStampDispatchInterval = 1000 * 1000;

        /// <summary>
        /// Interval in μs used for dispatching segment streams while dispatching a Raw Data File.
        /// </summary>
        public const long SegmentDispatchInterval = 1000 * 1000;

        /// <summary>
        /// Interval in μs used for dispatching event streams while dispatching a Raw Data File. 
        /// </summary>
        public const long EventDispatchInterval = 1000 * 1000;

        /// <summary>
        /// The dispatching flag.
        /// </summary>
        private volatile bool isDispatching;

        /// <summary>
        /// This flag is used to stop the dispatching of the currently dispatching Raw Data File.
        /// </summary>
        private volatile bool stop;

        /// <summary>
        /// Specifies whether dispatching stops before the end of file or whether it continues.
        /// </summary>
        private bool stopAtDispatchTo;

        /// <summary>
        /// A magic ID which is checked before opening a RawDataFile. 
        /// The FileOpen method will throw an exception if the magic ID does not match the one from the File Info.
        /// </summary>
        public string FileMagic { get; set; } = "";


        /// <summary>
        /// When true, will loop the dispatching until Stop is called or dispatching onwards from a specified
        /// timestamp got stopped before the end of file.
        /// </summary>
        public bool ReplayUntilStop { get; set; } = true;


        /// <summary>
        /// When true, the timestamps are incremented after each loop by the recording duration 
        /// (the timestamp of the last data point in a recording). 
        /// This can be useful in case a timestamp based trigger should be used while replaying a file.
        /// </summary>
        public bool IncrementTimeAfterEachLoop { get; set; }

        /// <summary>
        /// Gets the information on the file name supplied.
        /// </summary>
        /// <param name="fileName">File to gather file information on.</param>
        /// <returns>The information on the file name supplied.</returns>
        public override InfoFile GetFileInfo(string fileName)
        {
            return reader.GetFileInfo(fileName);
        }

        /// <summary>
        /// Opens a file. This method checks it this file has the expected .NET/MEA-REC database file version and
        /// that the file is not already open. 
        /// If it is, a fileclose() will be performed before continuing.
        /// </summary>
        /// <param name="fileName">The file name of the file to open.</param>
        /// <exception cref="ExcFileIO">Throws an exception if the file does not exist or a file version number is wrong.</exception>
        public override void FileOpen(string fileName)
        {
            if (IsFileOpen)
            {
                FileClose();
            }
            if (File.Exists(fileName))
            {
                InfoFile fi = reader.GetFileInfo(fileName);

                // An empty FileMagic only matches files whose info holds an empty magic.
                if (fi.Magic == FileMagic)
                {
                    if (fi.Version >= 5)
                    {
                        reader.FileOpen(fileName);
                        FileHeader = reader.FileHdr;
                        RecordingHeader = reader.RecordingHdr;
                        Recordings = reader.Recordings.Count;
                        IsFileOpen = true;
                    }
                    else
                    {
                        throw new ExcFileIO("File: " + fileName + " has file version < 5.");
                    }
                }
                else
                {
                    throw new ExcFileIO("File: " + fileName + " has wrong file magic.");
                }
            }
            else
            {
                throw new ExcFileIO("File: " + fileName + " does not exist.");
            }
        }

        /// <summary>
        /// Opens a mcd file. This method checks it this file has the expected .NET/MEA-REC database file version and
        /// that the file is not already open. 
        /// If it is, a FileClose() will be performed before continuing.
        /// </summary>
        /// <param name="fileName">The file name of the file to open.</param>
        /// <param name="pathToConfigFiles">Path to configuration files of the CMOS MEA System.</param>
        /// <exception cref="ExcFileIO">Throws if the file does not exist.</exception>
        public override void FileOpenMcd(string fileName, string pathToConfigFiles)
        {
            if (IsFileOpen)
            {
                FileClose();
            }
            if (File.Exists(fileName))
            {
                string fileDirectory = Path.GetDirectoryName(fileName);
                string fileNameToUse = Path.GetFileName(fileName);
                // This replaces the reader for the rest of the object's life. Later raw-file opens
                // also go through this handler.
                reader = new McdFileHandler(pathToConfigFiles);
                ResultTuple result =
                    ((McdFileHandler)reader).OpenMcdFile(new ExperimentFileInfo() { FileDirectory = fileDirectory, FileName = fileNameToUse }, false, out _);

                // A failed open does not throw; IsFileOpen stays false and Start later returns
                // without dispatching.
                IsFileOpen = result.IsOK();
            }
            else
            {
                throw new ExcFileIO("File: " + fileName + " does not exist.");
            }
        }

        /// <summary>
        /// Closes the currently open file.
        /// </summary>
        public override void FileClose()
        {
            reader?.FileClose();
            IsFileOpen = false;
            Recording = -1;
            Recordings = -1;
            FileHeader = null;
            // RecordingHeader is cleared rather than set to null, which assumes it is non-null
            // here, even when no file was opened.
            RecordingHeader.Clear();
        }

        /// <summary>
        /// Replays a file. This method replays a file as if all stream events were recorded current.
        /// </summary>
        /// <param name="recording">The ID of the recording to dispatch as current recording.</param>
        /// <param name="streams">The list of stream IDs to be dispatched.</param>
        public override void Replay(int recording, List<(Guid, List<int>)> streams)
        {
            // This clear is redundant with the overload called next, which replaces dispatchRois.
            dispatchRois.Clear();
            RegionOfInterest roi = new RegionOfInterest()
                { From = 0, To = reader.RecordingHdr[recording].Duration };

            Replay(recording, streams, new List<RegionOfInterest>() { roi });
        }

        /// <summary>
        /// Replays a file. This method replays a file as if all stream events were recorded current.
        /// </summary>
        /// <param name="recording">The ID of the recording to dispatch as current recording.</param>
        /// <param name="streams">The list of stream IDs to be dispatched.</param>
        /// <param name="rois">The list of regions of interest to dispatch.</param>
        public override void Replay(int recording, List<(Guid Stream, List<int> IDs)> streams,
            List<RegionOfInterest> rois)
        {
            baseTimeStamp = new Dictionary<Guid, long>();
            lastTimeStamp = new Dictionary<Guid, long>();
            // Both dictionaries are filled before the recording check, so they always hold every
            // requested stream, even if Replay returns early.
            foreach ((Guid streamId, _) in streams)
            {
                baseTimeStamp.Add(streamId, 0);
                lastTimeStamp.Add(streamId, -1);
            }

            if (!reader.RecordingHdr.ContainsKey(recording))
            {
                return;
            }

            stop = false;
            replayRecording = recording;
            replayStreams.Clear();
            // Every region shares the same stream list. Only analog and frame streams are kept for
            // replay; other types are ignored.
            dispatchRois = rois.Select(x => (x, streams)).ToList();

            foreach ((Guid streamId, List<int> channels) in streams)
            {
                enStreamType streamType = reader.RecordingHdr[replayRecording].GetStreamType(streamId);
                switch (streamType)
                {
                    case enStreamType.Analog:
                        replayStreams.Add((streamId, channels));
                        break;
                    case enStreamType.Frame:
                        replayStreams.Add((streamId, channels));
                        break;
                }
            }

            // With an empty region list, nothing is positioned, no state events are raised and no
            // timer starts.
            if (dispatchRois.Count > 0)
            {
                dispatchFrom = dispatchRois[0].roi.From;
                dispatchTo = dispatchRois[0].roi.To;
                currentRoiIndex = 0;

                foreach ((Guid streamId, List<int> channels) in replayStreams)
                {
                    reader.SetReaderPosition(replayRecording, streamId, channels, dispatchFrom);
                }

                isDispatching = true;
                DispatchEvtState(replayRecording, enState.NextRecording);
                // NextROI is raised with dispatchRecording, which during replay is whatever the
                // last Start set, or -1 if Start was never called.
                DispatchEvtState(dispatchRecording, enState.NextROI);
                replayTimer = new System.Threading.Timer(OnTimerElapsed);
                // The timer is one-shot: period Infinite, first due time 0. Each callback
                // reschedules the next one, so callbacks never overlap.
                replayTimer.Change(0, Timeout.Infinite);
            }
        }

        /// <summary>
        /// This event is raised after the replayTimer has been elapsed. 
        /// </summary>
        /// <param name="o">Unused state object.</param>
        private void OnTimerElapsed(object o)
        {
            // Starts as true, so a stopped replay skips the dispatch loop and goes straight to the
            // stop branch below.
            bool proc = true;
            stopWatch.Reset();
            stopWatch.Start();
            long minPacketDuration = -1;

            if (!stop)
            {
                foreach ((Guid streamId, List<int> channels) in replayStreams)
                {
                    if (reader.RecordingHdr[replayRecording].GetStreamType(streamId) == enStreamType.Analog)
                    {
                        // proc keeps only the result of the last stream in the list. An earlier
                        // stream reaching its end is not seen when a later one still has data.
                        proc = DispatchNextChannelPacket(replayRecording, streamId, channels, out long packetDuration);

                        // The timer period follows the first analog stream's packet duration.
                        // Frame streams use dataPacketDuration instead.
                        if (minPacketDuration == -1)
                        {
                            minPacketDuration = packetDuration;
                        }
                    }
                    else if (reader.RecordingHdr[replayRecording].GetStreamType(streamId) == enStreamType.Frame)
                    {
                        proc = DispatchNextFramePacket(replayRecording, streamId, dataPacketDuration);
                    }
                }
            }

            // The current region is exhausted. Replay moves to the next region, restarts at the
            // first one when ReplayUntilStop is set, or else stops.
            if (!proc)
            {
                DispatchEvtState(dispatchRecording, enState.FinishROI);
                if (currentRoiIndex < dispatchRois.Count - 1)
                {
                    currentRoiIndex++;
                    dispatchFrom = dispatchRois[currentRoiIndex].roi.From;
                    dispatchTo = dispatchRois[currentRoiIndex].roi.To;
                    foreach ((Guid streamId, List<int> channels) in replayStreams)
                    {
                        reader.SetReaderPosition(replayRecording, streamId,
                            channels, dispatchFrom);
                    }
                    DispatchEvtState(dispatchRecording, enState.NextROI);
                }
                else if (ReplayUntilStop)
                {
                    currentRoiIndex = 0;
                    dispatchFrom = dispatchRois[0].roi.From;
                    dispatchTo = dispatchRois[0].roi.To;
                    foreach ((Guid streamId, List<int> channels) in replayStreams)
                    {
                        reader.SetReaderPosition(replayRecording, streamId, 
                            channels, dispatchFrom);
                    }
                    DispatchEvtState(dispatchRecording, enState.NextROI);
                }
                else
                {
                    stop = true;
                }
            }


            if (stop)
            {
                DispatchEvtState(dispatchRecording, enState.FinishRecording);
                // The timer is disposed from inside its own callback. A later Replay call creates
                // a new one.
                replayTimer.Dispose();
                isDispatching = false;
            }
            else
            {
                stopWatch.Stop();

                // The next tick is delayed by the packet duration minus the processing time, so
                // data leaves at about real-time speed. Example: a 100,000 μs packet that took 30
                // ms schedules the next tick in 70 ms. Overruns fire again at once.
                long elapsed = stopWatch.ElapsedMilliseconds;
                if (minPacketDuration == -1)
                {
                    // if all replayStreams are of type Frame packet sizes might vary
                    if (elapsed < (dataPacketDuration / 1000))
                    {
                        replayTimer.Change((int)(dataPacketDuration / 1000
                            - elapsed), Timeout.Infinite);
                    }
                    else
                    {
                        replayTimer.Change(0, Timeout.Infinite);
                    }
                }
                else if (elapsed < minPacketDuration / 1000)
                {
                    replayTimer.Change((int)(minPacketDuration / 1000 
                        - elapsed), Timeout.Infinite);
                }
                else
                {
                    replayTimer.Change(0, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// This method starts the dispatching of the already opened .raw file with the parameter passed to the method.
        /// </summary>
        /// <param name="recording">The ID of the recording which is to be dispatched as current recording today.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        public override void Start(int recording, (Guid Stream, List<int> IDs) stream)
        {
            RegionOfInterest roi = new RegionOfInterest()
                { From = 0, To = reader.RecordingHdr[recording].Duration };
            List<(Guid, List<int>)> streams = new List<(Guid, List<int>)>() { stream };

            Start(recording, streams, new List<RegionOfInterest>() { roi }, false);
        }

        /// <summary>
        /// This method starts the dispatching of the already opened .raw file with the parameter passed to the method.
        /// </summary>
        /// <param name="recording">The ID of the recording which is to be dispatched as current recording today.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="rois">The list of ROIs to dispatch.</param>
        /// <param name="stopBeforeEof">Determines whether the dispatching should stop at 
        /// DispatchTo (true) before or at EOF (false).</param>
        public override void Start(int recording, (Guid Stream, List<int> IDs) stream,
            List<RegionOfInterest> rois, bool stopBeforeEof)
        {
            List<(Guid, List<int>)> streams = new List<(Guid, List<int>)>() { stream };

            Start(recording, streams, rois, stopBeforeEof);
        }

        /// <summary>
        /// This method starts the dispatching of the already opened .raw file with the parameter passed to the method.
        /// </summary>
        /// <param name="recording">The ID of the recording which is to be dispatched as current recording today.</param>
        /// <param name="streams">The list of stream IDs to be dispatched.</param>
        public override void Start(int recording, List<(Guid, List<int>)> streams)
        {
            RegionOfInterest roi = new RegionOfInterest() { From = 0, To = reader.RecordingHdr[recording].Duration };
            Start(recording, streams, new List<RegionOfInterest>() { roi }, false);
        }

        /// <summary>
        /// This method starts the dispatching of the already opened .raw file with the parameter passed to the method.
        /// </summary>
        /// <param name="recording">The ID of the recording which is to be dispatched as current recording today.</param>
        /// <param name="streams">The list of stream IDs to be dispatched.</param>
        /// <param name="rois">The list of ROIs to dispatch.</param>
        /// <param name="stopBeforeEof">Determines whether the dispatching should stop at 
        /// DispatchTo (true) before or at EOF (false).</param>
        public override void Start(int recording, List<(Guid Stream, List<int> IDs)> streams,
            List<RegionOfInterest> rois,
            bool stopBeforeEof)
        {
            Start(recording, rois.Select(x => (x, streams)).ToList(), stopBeforeEof);
        }

        /// <summary>
        /// This method starts the dispatching of the already opened .raw file with the parameter passed to the method.
        /// </summary>
        /// <param name="recording">The ID of the recording which is to be dispatched as current recording today.</param>
        /// <param name="rois">The rois by roi -> stream -> entities</param>
        /// <param name="stopBeforeEof">Determines whether the dispatching should stop at 
        /// DispatchTo (true) before or at EOF (false).</param>
        public override void Start(int recording, List<(RegionOfInterest, Guid, List<int>)> rois, bool stopBeforeEof)
        {
            Start(recording, rois.Select(x =>
                (x.Item1, new List<(Guid, List<int>)>() { (x.Item2, x.Item3) })).ToList(), stopBeforeEof);
        }

        /// <summary>
        /// This method starts the dispatching of the already opened .raw file with the parameter passed to the method.
        /// </summary>
        /// <param name="recording">The ID of the recording which is to be dispatched as current recording today.</param>
        /// <param name="rois">The rois</param>
        /// <param name="stopBeforeEof">Determines whether the dispatching should stop at 
        /// DispatchTo (true) before or at EOF (false).</param>
        public override void Start(int recording, List<(RegionOfInterest, List<(Guid, List<int>)>)> rois,
            bool stopBeforeEof)
        {
            // Only one dispatch runs at a time. A second Start while dispatching returns silently,
            // as do calls with no open file or an unknown recording.
            if (isDispatching) return;

            if (!IsFileOpen)
            {
                return;
            }

            if (!reader.RecordingHdr.ContainsKey(recording))
            {
                return;
            }

            stop = false;
            stopAtDispatchTo = stopBeforeEof;
            dispatchRecording = recording;
            // The caller's list is stored by reference and read on the background thread.
            dispatchRois = rois;
            dispatchThreadData = new Thread(Dispatch);
            dispatchThreadData.Start();
        }


        /// <summary>
        /// Stops the dispatching of the file.
        /// </summary>
        public override void Stop()
        {
            stop = true;
        }

        /// <summary>
        /// This method returns a list of data events if stream type if of type event.
        /// </summary>
        /// <param name="recording">The recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="id">Entity ID of the event to be returned.</param>
        /// <returns>A list of data events.</returns>
        public override List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int id)
        {
            return reader.GetEvents<T>(recording, stream, id);
        }

        /// <summary>
        /// This method returns the first n data packets of a channel.
        /// Method should not be used if memory limitations exist!
        /// </summary>
        /// <param name="recording">The ID of the recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="id">The id of the channel entity to be returned.</param>
        /// <returns>The channel data grouped by timestamp.</returns>
        public override Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int id)
        {
            return GetChannelData<T>(recording, stream, id, 0, reader.RecordingHdr[recording].Duration);
        }

        /// <summary>
        /// This method returns the first n data packets of a channel.
        /// Method should not be used if memory limitations exist!
        /// </summary>
        /// <param name="recording">The ID of the recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="id">The id of the channel entity to be returned.</param>
        /// <param name="from">Starting offset in μs.</param>
        /// <param name="to">Ending offset in μs.</param>
        /// <returns>The channel data grouped by timestamp.</returns>
        public override Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int id, long from, long to)
        {
            return reader.GetChannelData<T>(recording, stream, id, from, to);
        }

        /// <summary>
        /// This method dispatches the currently opened .raw file.
        /// </summary>
        private void Dispatch()
        {
            // Clearing these makes the channel helpers emit raw file timestamps, with no loop
            // offset, during plain dispatching.
            baseTimeStamp = null;
            lastTimeStamp = null;
            Dictionary<Guid, bool> proc = new Dictionary<Guid, bool>();
            Dictionary<Guid, long> tsTimeStamps = new Dictionary<Guid, long>();
            Dictionary<Guid, long> segTimeStamps = new Dictionary<Guid, long>();
            Dictionary<Guid, long> evtTimeStamps = new Dictionary<Guid, long>();
            isDispatching = true;

            DispatchEvtState(dispatchRecording, enState.NextRecording);

            foreach ((RegionOfInterest roi, List<(Guid, List<int>)> roiStreams) in dispatchRois)
            {
                dispatchFrom = roi.From;
                dispatchTo = roi.To;

                // A region with a negative start or with From greater than To is skipped with no
                // state events.
                if (dispatchFrom >= 0 && dispatchFrom <= dispatchTo)
                {
                    DispatchEvtState(dispatchRecording, enState.NextROI);
                    foreach ((Guid streamId, List<int> channels) in roiStreams)
                    {
                        if (channels == null)
                        {
                            // A null entity list means the whole stream. The reader is positioned
                            // for all entities, and the dispatch helpers below enumerate the IDs
                            // from the header.
                            reader.SetReaderPosition(dispatchRecording, streamId, dispatchFrom);
                        }
                        else
                        {
                            reader.SetReaderPosition(dispatchRecording, streamId, channels, dispatchFrom);
                        }

                        // Every stream starts active in each region. The loop below runs until
                        // every stream has reported its end or Stop is called.
                        proc[streamId] = true;
                        enStreamType type = reader.RecordingHdr[dispatchRecording].GetStreamType(streamId);

                        switch (type)
                        {
                            case enStreamType.Segment:
                                // Segment, timestamp and event streams are read in fixed windows
                                // starting at the region start. Each pass moves the window by its
                                // interval, for example 0–1 s, then 1–2 s.
                                segTimeStamps[streamId] = dispatchFrom;
                                break;
                            case enStreamType.TimeStamp:
                                tsTimeStamps[streamId] = dispatchFrom;
                                break;
                            case enStreamType.Event:
                                evtTimeStamps[streamId] = dispatchFrom;
                                break;
                        }
                    }

                    do
                    {
                        foreach ((Guid streamId, List<int> channels) in roiStreams)
                        {
                            if (proc[streamId])
                            {
                                bool res;
                                enStreamType type = reader.RecordingHdr[dispatchRecording].GetStreamType(streamId);

                                switch (type)
                                {
                                    case enStreamType.Analog:
                                        if (channels == null)
                                        {
                                            res = DispatchNextChannelPacket(dispatchRecording, streamId, out _);
                                        }
                                        else
                                        {
                                            res = DispatchNextChannelPacket(dispatchRecording, streamId, channels,
                                                out _);
                                        }

                                        break;

                                    case enStreamType.Segment:
                                        enSegmentSubType subType = reader
                                            .RecordingHdr[dispatchRecording].SegmentStreams[streamId].DataSubType;
                                        switch (subType)
                                        {
                                            case enSegmentSubType.Spike:
                                            case enSegmentSubType.Wave:
                                                if (channels == null)
                                                {
                                                    res = DispatchNextSegments(dispatchRecording, streamId,
                                                        segTimeStamps[streamId]);
                                                }
                                                else
                                                {
                                                    res = DispatchNextSegments(dispatchRecording, streamId, channels,
                                                        segTimeStamps[streamId]);
                                                }

                                                segTimeStamps[streamId] += SegmentDispatchInterval;
                                                break;
                                            case enSegmentSubType.Average:
                                                if (channels == null)
                                                {
                                                    res = DispatchNextAverages(dispatchRecording, streamId,
                                                        segTimeStamps[streamId]);
                                                }
                                                else
                                                {
                                                    res = DispatchNextAverages(dispatchRecording, streamId, channels,
                                                        segTimeStamps[streamId]);
                                                }

                                                segTimeStamps[streamId] += SegmentDispatchInterval;
                                                break;
                                            default:
                                                // An unsupported segment subtype ends the whole
                                                // dispatch, including the remaining regions, after
                                                // raising FinishROI and FinishRecording.
                                                isDispatching = false;
                                                DispatchEvtState(dispatchRecording, enState.FinishROI);
                                                DispatchEvtState(dispatchRecording, enState.FinishRecording);
                                                return;
                                        }

                                        break;

                                    case enStreamType.TimeStamp:
                                        if (channels == null)
                                        {
                                            res = DispatchNextTimestamps(dispatchRecording,
                                                streamId, tsTimeStamps[streamId]);
                                        }
                                        else
                                        {
                                            res = DispatchNextTimestamps(dispatchRecording,
                                                streamId, channels, tsTimeStamps[streamId]);
                                        }

                                        tsTimeStamps[streamId] += TimeStampDispatchInterval;
                                        break;

                                    case enStreamType.Event:
                                        if (channels == null)
                                        {
                                            res = DispatchNextDataEvents(dispatchRecording,
                                                streamId, evtTimeStamps[streamId]);
                                        }
                                        else
                                        {
                                            res = DispatchNextDataEvents(dispatchRecording,
                                                streamId, channels, evtTimeStamps[streamId]);
                                        }

                                        evtTimeStamps[streamId] += EventDispatchInterval;
                                        break;

                                    case enStreamType.Frame:
                                        res = DispatchNextFramePacket(dispatchRecording, streamId,
                                            100 * 1000);
                                        break;

                                    // An unsupported stream type ends the whole dispatch,
                                    // including the remaining regions, after raising FinishROI and
                                    // FinishRecording.
                                    default:
                                        isDispatching = false;
                                        DispatchEvtState(dispatchRecording, enState.FinishROI);
                                        DispatchEvtState(dispatchRecording, enState.FinishRecording);
                                        return;
                                }

                                if (proc[streamId])
                                {
                                    if (!res)
                                    {
                                        // no more data in this stream
                                        proc[streamId] = false;
                                        DispatchEvtStreamFinished(streamId);
                                    }
                                }
                            }
                        }
                    } while (proc.Any(i => i.Value) && !stop);

                    // Streams cut short by Stop still receive their finished event, so every
                    // stream that started gets exactly one.
                    foreach ((Guid streamId, List<int> _) in roiStreams)
                    {
                        if (proc[streamId])
                        {
                            DispatchEvtStreamFinished(streamId);
                        }
                    }

                    DispatchEvtState(dispatchRecording, enState.FinishROI);

                    // Stop is checked after FinishROI, so the current region always finishes its
                    // events before later regions are skipped.
                    if (stop)
                    {
                        break;
                    }
                }
            }

            isDispatching = false;
            DispatchEvtState(dispatchRecording, enState.FinishRecording);
        }


        /// <summary>
        /// This method dispatches all data points of all channels with the next timestamps in the file.
        /// </summary>
        /// <param name="recording">The recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="packetDuration">The duration of dispatched packet in μs</param>
        /// <returns>True if successfully dispatched / false if end of file reached.</returns>
        private bool DispatchNextChannelPacket(int recording, Guid stream,
            out long packetDuration)
        {
            Dictionary<int, DataChunk<int>> packet = new Dictionary<int, DataChunk<int>>();
            long timeStamp = -1;
            long elapsedTime = -1;
            List<int> chnls = reader.RecordingHdr[recording].AnalogStreams[stream].Entities.GetIDs();
            bool proc = ReadChannelData(recording, stream, chnls, ref timeStamp, ref elapsedTime, packet);

            if (baseTimeStamp != null && lastTimeStamp != null)
            {
                // A timestamp lower than the previous packet's end means the reader wrapped to an
                // earlier position, either on a loop or on the next region. The previous end is
                // added to the base so that timestamps keep rising when IncrementTimeAfterEachLoop
                // is set.
                if (lastTimeStamp[stream] > timeStamp)
                {
                    baseTimeStamp[stream] += lastTimeStamp[stream];
                    lastTimeStamp[stream] = -1;
                }
            }

            // baseTimeStamp and lastTimeStamp are non-null only during Replay, because Dispatch
            // sets them to null. Offsetting therefore applies to replay only.
            if (baseTimeStamp != null && lastTimeStamp != null && IncrementTimeAfterEachLoop)
            {
                DispatchEvtDataInt32(stream,
                    new RawDataPacket<int>(baseTimeStamp[stream] + timeStamp,
                        baseTimeStamp[stream] + timeStamp + elapsedTime, packet));
            }
            else
            {
                DispatchEvtDataInt32(stream,
                    new RawDataPacket<int>(timeStamp, timeStamp + elapsedTime, packet));
            }

            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (lastTimeStamp != null)
            {
                // This stores the end of the packet just sent. The next call compares against it
                // to detect a wrap.
                lastTimeStamp[stream] = (timeStamp + elapsedTime);
            }

            packetDuration = elapsedTime;
            return proc;
        }


        /// <summary>
        /// This method dispatches all data points of channels with the next timestamps in the file.
        /// </summary>
        /// <param name="recording">The recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="channelIDs">The IDs of the stream.</param>
        /// <param name="packetDuration">The duration of dispatched packet in μs</param>
        /// <returns>True if successfully dispatched / false if end of file reached.</returns>
        private bool DispatchNextChannelPacket(int recording, Guid stream, List<int> channelIDs, out long packetDuration)
        {
            Dictionary<int, DataChunk<int>> packet = new Dictionary<int, DataChunk<int>>();
            long timeStamp = -1;
            long elapsedTime = -1;
            bool proc = ReadChannelData(recording, stream, channelIDs, ref timeStamp, ref elapsedTime, packet);

            if (baseTimeStamp != null && lastTimeStamp != null)
            {
                // A timestamp lower than the previous packet's end means the reader wrapped to an
                // earlier position, either on a loop or on the next region. The previous end is
                // added to the base so that timestamps keep rising when IncrementTimeAfterEachLoop
                // is set.
                if (lastTimeStamp[stream] > timeStamp)
                {
                    baseTimeStamp[stream] += lastTimeStamp[stream];
                    lastTimeStamp[stream] = -1;
                }
            }

            // baseTimeStamp and lastTimeStamp are non-null only during Replay, because Dispatch
            // sets them to null. Offsetting therefore applies to replay only.
            if (baseTimeStamp != null && lastTimeStamp != null && IncrementTimeAfterEachLoop)
            {
                DispatchEvtDataInt32(stream,
                    new RawDataPacket<int>(baseTimeStamp[stream] + timeStamp,
                        baseTimeStamp[stream] + timeStamp + elapsedTime, packet));
            }
            else
            {
                DispatchEvtDataInt32(stream,
                    new RawDataPacket<int>(timeStamp, timeStamp + elapsedTime, packet));
            }

            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (lastTimeStamp != null)
            {
                // This stores the end of the packet just sent. The next call compares against it
                // to detect a wrap.
                lastTimeStamp[stream] = (timeStamp + elapsedTime);
            }

            packetDuration = elapsedTime;
            return proc;
        }

        /// <summary>
        /// This method reads the channel data of a stream.
        /// </summary>
        /// <param name="recording">The recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="channelIDs">The IDs of the stream.</param>
        /// <param name="timeStamp">Reference to the timestamp to be set.</param>
        /// <param name="elapsedTime">Reference to the elapsed during reading.</param>
        /// <param name="packet">The packet to be dispatched.</param>
        /// <returns>True if successfully dispatched / false if end of file reached.</returns>
        private bool ReadChannelData(int recording, Guid stream, List<int> channelIDs, ref long timeStamp,
            ref long elapsedTime, Dictionary<int, DataChunk<int>> packet)
        {
            bool proc = true;

            foreach (int channel in channelIDs)
            {
                InfoChannel info = reader.RecordingHdr[recording].AnalogStreams[stream].Entities
                    .GetItem(channel);
                DataChunk<int> dataPacket = null;

                if (info.RawDataType == enRawDataType.SInt32)
                {
                    dataPacket = reader.ReadNextAnalog<int>(stream, channel, info.RawDataBytes);
                }
                else if (info.RawDataType == enRawDataType.UInt16)
                {
                    DataChunk<ushort> unSignedSmallIntDataPacket = reader.ReadNextAnalog<ushort>(stream,
                        channel, info.RawDataBytes);

                    if (unSignedSmallIntDataPacket != null)
                    {
                        dataPacket = new DataChunk<int>(unSignedSmallIntDataPacket.ID, unSignedSmallIntDataPacket.TimeStamp,
                            unSignedSmallIntDataPacket.Last,
                            Array.ConvertAll(unSignedSmallIntDataPacket.Data, x => (int)(x - info.ADZero)));
                    }
                }
                else if (info.RawDataType == enRawDataType.SInt16)
                {
                    DataChunk<short> smallIntDataPacket = reader.ReadNextAnalog<short>(stream, channel, info.RawDataBytes);

                    if (smallIntDataPacket != null)
                    {
                        dataPacket = new DataChunk<int>(smallIntDataPacket.ID, smallIntDataPacket.TimeStamp,
                            smallIntDataPacket.Last,
                            Array.ConvertAll(smallIntDataPacket.Data, x => (int)x));
                    }
                }

                if (dataPacket != null)
                {
                    // The reader may return a chunk that starts before the region start after
                    // repositioning, so the leading samples are dropped. Example: with a tick of
                    // 50 μs, a chunk at 9,900 μs and dispatchFrom 10,000 μs gives an offset of 2
                    // samples.
                    if (dataPacket.TimeStamp < dispatchFrom)
                    {
                        long offset = (dispatchFrom - dataPacket.TimeStamp) / info.Tick;
                        long length = dataPacket.Data.Length - offset;
                        int[] data = new int[length];
                        Array.Copy(dataPacket.Data, offset, data, 0, length);
                        dataPacket = new DataChunk<int>(dataPacket.ID, dispatchFrom,
                            dataPacket.Last, data);
                    }

                    // This trims the tail only when the chunk runs past dispatchTo and starts at
                    // or before it. Example: with a tick of 50 μs, a chunk at 10,000 μs and
                    // dispatchTo 10,300 μs keeps (10,300 - 10,000) / 50 = 6 samples.
                    if (dataPacket.TimeStamp + dataPacket.Data.Length * info.Tick > dispatchTo
                        && dispatchTo - dataPacket.TimeStamp >= 0)
                    {
                        long length = (dispatchTo - dataPacket.TimeStamp) / info.Tick;
                        int[] data = new int[length];

                        Array.Copy(dataPacket.Data, 0, data, 0, length);
                        dataPacket = new DataChunk<int>(dataPacket.ID, dataPacket.TimeStamp,
                            dataPacket.Last, data);
                    }

                    // The packet timestamp comes from the first channel that returns data, and
                    // elapsedTime from the last one. Channels are therefore assumed to be aligned
                    // in time and to have equal length.
                    if (timeStamp == -1)
                    {
                        timeStamp = dataPacket.TimeStamp;
                    }

                    packet.Add(info.ID, dataPacket);
                    elapsedTime = dataPacket.Data.Length * info.Tick;

                    // The stream ends here if the reader marks the chunk as last, or if one more
                    // tick would reach dispatchTo. SetLast flags the chunk so listeners see the
                    // end of the region.
                    if (dataPacket.Last || dataPacket.TimeStamp + elapsedTime + info.Tick >= dispatchTo)
                    {
                        proc = false;
                        dataPacket.SetLast();
                    }
                }
                else
                {
                    // A null chunk from any channel ends the whole packet. The other channels'
                    // chunks are still added and dispatched.
                    proc = false;
                }
            }

            return proc;
        }

        /// <summary>
        /// This method dispatches all data points of all frames with the next timestamps in the file.
        /// </summary>
        /// <param name="recording">The recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="packetDuration">The duration of the packet to retrieve. This should always be a multiple of the tick.
        /// Otherwise the algorithm may not be effective.</param>
        /// <returns>True if successfully dispatched / false if end of file reached.</returns>
        private bool DispatchNextFramePacket(int recording, Guid stream, long packetDuration)
        {
            // this method assumes that all of the frames ticks are the same (see asserts in the Writer or MCData Tool)
            bool proc = true;
            Dictionary<int, DataChunk<short>> packet = new Dictionary<int, DataChunk<short>>();
            long timeStamp = -1;
            long lastTS = -1;
            int rowBase = 0;
            List<int> frmIDs = reader.RecordingHdr[recording].FrameStreams[stream].Entities.GetIDs();

            foreach (int frame in frmIDs)
            {
                InfoFrame info = reader.RecordingHdr[recording].FrameStreams[stream].Entities.GetItem(frame);

                // Only SInt16 frames are supported; any other type ends the stream at once.
                if (info.RawDataType != enRawDataType.SInt16)
                {
                    return false;
                }

                // The number of frames read per call is the packet duration divided by the tick.
                // Example: 100,000 μs / 50 μs = 2,000 rows. With a tick larger than the duration,
                // no rows are read and the packet stays empty.
                int rows = (int)(packetDuration / info.Tick);

                for (int row = 0; row < rows; row++)
                {
                    DataChunk<short> res = reader.ReadNextFrame<short>(stream, frame, info.RawDataBytes);

                    if (res != null)
                    {
                        // assumption all frames are written in the correct order concerning the ticks
                        if (row == 0)
                        {
                            timeStamp = res.TimeStamp;
                        }

                        // Frames before dispatchFrom are read and discarded, which advances the
                        // reader without dispatching anything. The first frame after dispatchTo
                        // ends the stream for this region.
                        if (res.TimeStamp >= dispatchFrom)
                        {
                            if (res.TimeStamp > dispatchTo)
                            {
                                proc = false;
                                break;
                            }
                            else
                            {
                                lastTS = res.TimeStamp;
                            }

                            // The row index, offset by the rows of the earlier frame entities, is
                            // the packet key.
                            packet.Add(rowBase + row, res);
                        }
                    }
                    else
                    {
                        proc = false;
                    }
                }

                rowBase += rows;
            }

            // An empty packet, for example when every frame lay before dispatchFrom, raises no
            // data event.
            if (packet.Count > 0)
            {
                DispatchEvtDataInt16(stream, new RawDataPacket<short>(timeStamp, lastTS, packet));
            }

            return proc;
        }

        /// <summary>
        /// This method dispatches all data points of the next timestamps in the file.
        /// </summary>
        /// <param name="recording">The recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="from">The starting parameter for the event.</param>
        /// <returns>True if successfully dispatched / false if end of file reached.</returns>
        private bool DispatchNextTimestamps(int recording, Guid stream, long from)
        {
            bool proc = false;
            List<int> timestampIDs = reader.RecordingHdr[recording].TimeStampStreams[stream].Entities.GetIDs();
            Dictionary<int, DataTimeStamp> timestamps = new Dictionary<int, DataTimeStamp>();

            foreach (int timestampId in timestampIDs)
            {
                DataTimeStamp dataTimeStamp = reader.GetDataTimeStamp(recording, stream, timestampId,
                    from, from + TimeStampDispatchInterval, dispatchTo, stopAtDispatchTo);

                // The stream stays active while any entity returns a timestamp block not marked
                // last. Null blocks leave the flag unchanged.
                proc = AddTimeStampData(dataTimeStamp, timestamps, timestampId, proc);
            }

            // The window is dispatched even when no entity returned data, so listeners receive
            // every interval.
            DispatchEvtTimestamps(stream, from, from + TimeStampDispatchInterval,
                timestamps);
            return proc;
        }

        /// <summary>
        /// Adds timestamp data to the timestamps dictionary.
        /// </summary>
        /// <param name="dataTimeStamp">The current data timestamp.</param>
        /// <param name="timestamps">The collection of timestamps to store the data in.</param>
        /// <param name="timestampId">The ID of the timestamp stream.</param>
        /// <param name="proc">Is true if next time asked from stream, else false.</param>
        /// <returns>True or false.</returns>
        private bool AddTimeStampData(DataTimeStamp dataTimeStamp, Dictionary<int,
            DataTimeStamp> timestamps, int timestampId, bool proc)
        {
            bool res = proc;

            if (dataTimeStamp != null)
            {
                // Add throws if the same timestamp ID appears twice in the list passed in.
                timestamps.Add(timestampId, dataTimeStamp);
                if (!dataTimeStamp.Last)
                {
                    res = true;
                }
            }

            return res;
        }

        /// <summary>
        /// This method dispatches all data points of the next timestamps in the file.
        /// </summary>
        /// <param name="recording">The recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="timestampIDs">The timestamp IDs of the stream.</param>
        /// <param name="from">The starting parameter for the event.</param>
        /// <returns>True if successfully dispatched / false if end of file reached.</returns>
        private bool DispatchNextTimestamps(int recording, Guid stream, List<int> timestampIDs, long from)
        {
            bool proc = false;
            Dictionary<int, DataTimeStamp> timestamps = new Dictionary<int, DataTimeStamp>();

            foreach (int timestampId in timestampIDs)
            {
                DataTimeStamp dataTimeStamp = reader.GetDataTimeStamp(recording, stream, timestampId,
                    from, from + TimeStampDispatchInterval, dispatchTo, stopAtDispatchTo);

                proc = AddTimeStampData(dataTimeStamp, timestamps, timestampId, proc);
            }

            DispatchEvtTimestamps(stream, from, from + TimeStampDispatchInterval,
                timestamps);
            return proc;
        }

        /// <summary>
        /// This method dispatches all data points of all channels with the next timestamps in the file.
        /// </summary>
        /// <param name="recording">The recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="from">The starting parameter for the event.</param>
        /// <returns>True if successfully dispatched / false if end of file reached.</returns>
        private bool DispatchNextSegments(int recording, Guid stream, long from)
        {
            bool proc = false;
            List<int> segIDs = reader.RecordingHdr[recording].SegmentStreams[stream].Entities.GetIDs();
            Dictionary<int, List<DataSegment<int>>> segments = new Dictionary<int, List<DataSegment<int>>>();
            bool iteration = false;

            foreach (int segmentId in segIDs)
            {
                (bool stopAtDispatch, List<DataSegment<int>> allSegments) res = reader.GetDataSegment(recording, stream,
                    segmentId, from, from + SegmentDispatchInterval,
                    dispatchTo, stopAtDispatchTo, ref iteration);

                // if not stopping at timestamp (==dispatchTo), transitions are already counted here
                // else stopAtDispatch is used itself
                if (stopAtDispatchTo)
                {
                    if (res.stopAtDispatch)
                    {
                        proc = false;
                    }
                    else if (iteration)
                    {
                        proc = true;
                    }
                }
                else
                {
                    if (iteration)
                    {
                        proc = true;
                    }
                }

                if (res.allSegments != null && res.allSegments.Count > 0)
                {
                    segments.Add(segmentId, res.allSegments);
                    // Segments not ending in a last-marked item keep the stream active.
                    if (!res.allSegments.Last().Last)
                    {
                        proc = true;
                    }
                }
            }

            DispatchEvtSegments(stream, from, from + SegmentDispatchInterval, segments);

            return proc;
        }

        /// <summary>
        /// This method dispatches all data points of all channels with the next timestamps in the file.
        /// </summary>
        /// <param name="recording">The recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="segmentIDs">The ID of the segments for this stream.</param>
        /// <param name="from">The starting parameter for the event.</param>
        /// <returns>True if successfully dispatched / false if end of file reached.</returns>
        private bool DispatchNextSegments(int recording, Guid stream, List<int> segmentIDs, long from)
        {
            bool proc = false;
            Dictionary<int, List<DataSegment<int>>> segments = new Dictionary<int, List<DataSegment<int>>>();
            bool iteration = false;

            foreach (int segmentId in segmentIDs)
            {
                (bool stopAtDispatch, List<DataSegment<int>> allSegments) res = reader.GetDataSegment(recording, stream,
                    segmentId, from, from + SegmentDispatchInterval,
                    dispatchTo, stopAtDispatchTo, ref iteration);

                // In these overloads, a stop from the reader clears the flag whatever the mode,
                // and it suppresses reactivation from this entity's data.
                if (res.stopAtDispatch)
                {
                    proc = false;
                }

                if (!res.stopAtDispatch && iteration)
                {
                    proc = true;
                }

                if (res.allSegments != null && res.allSegments.Count > 0)
                {
                    segments.Add(segmentId, res.allSegments);
                    if (!res.stopAtDispatch && !res.allSegments.Last().Last)
                    {
                        proc = true;
                    }
                }
            }

            DispatchEvtSegments(stream, from, from + SegmentDispatchInterval, segments);

            return proc;
        }

        /// <summary>
        /// This method dispatches all data points of all channels with the next timestamps in the file.
        /// </summary>
        /// <param name="recording">The recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="from">The starting parameter for the average.</param>
        /// <returns></returns>
        private bool DispatchNextAverages(int recording, Guid stream, long from)
        {
            bool proc = false;
            List<int> segIDs = reader.RecordingHdr[recording].SegmentStreams[stream].Entities.GetIDs();
            Dictionary<int, List<DataAverage<int>>> segments = new Dictionary<int, List<DataAverage<int>>>();
            bool iteration = false;

            foreach (int segmentId in segIDs)
            {
                (bool stopAtDispatch, List<DataAverage<int>> allAverages) res = reader.GetDataAverage(recording, stream,
                    segmentId, from, from + SegmentDispatchInterval,
                    dispatchTo, stopAtDispatchTo, ref iteration);

                // if not stopping at timestamp (==dispatchTo), transitions are already counted here
                // else stopAtDispatch is used itself
                if (stopAtDispatchTo)
                {
                    if (res.stopAtDispatch)
                    {
                        proc = false;
                    }
                    else if (iteration)
                    {
                        proc = true;
                    }
                }
                else
                {
                    if (iteration)
                    {
                        proc = true;
                    }
                }

                if (res.allAverages != null && res.allAverages.Count > 0)
                {
                    segments.Add(segmentId, res.allAverages);
                    if (!res.allAverages.Last().Last)
                    {
                        proc = true;
                    }
                }
            }

            DispatchEvtAverages(stream, from, from + SegmentDispatchInterval, segments);

            return proc;
        }

        /// <summary>
        /// This method dispatches all data points of all channels with the next timestamps in the file.
        /// </summary>
        /// <param name="recording">The recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="segmentIDs">The ID of the segments for this stream.</param>
        /// <param name="from">The starting parameter for the segment.</param>
        /// <returns>True if successfully dispatched / false if end of file reached.</returns>
        private bool DispatchNextAverages(int recording, Guid stream, List<int> segmentIDs, long from)
        {
            bool proc = false;
            Dictionary<int, List<DataAverage<int>>> segments = new Dictionary<int, List<DataAverage<int>>>();
            bool iteration = false;

            foreach (int segmentId in segmentIDs)
            {
                (bool stopAtDispatch, List<DataAverage<int>> allAverages) res = reader.GetDataAverage(recording, stream,
                    segmentId, from, from + SegmentDispatchInterval,
                    dispatchTo, stopAtDispatchTo, ref iteration);

                // In these overloads, a stop from the reader clears the flag whatever the mode,
                // and it suppresses reactivation from this entity's data.
                if (res.stopAtDispatch)
                {
                    proc = false;
                }

                if (!res.stopAtDispatch && iteration)
                {
                    proc = true;
                }

                if (res.allAverages != null && res.allAverages.Count > 0)
                {
                    segments.Add(segmentId, res.allAverages);
                    if (!res.stopAtDispatch && !res.allAverages.Last().Last)
                    {
                        proc = true;
                    }
                }
            }

            DispatchEvtAverages(stream, from, from + SegmentDispatchInterval, segments);

            return proc;
        }

        /// <summary>
        /// This method dispatches all data points of the next timestamps in the file.
        /// </summary>
        /// <param name="recording">The recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="from">The starting parameter for the event.</param>
        /// <returns>True if successfully dispatched / false if end of file reached.</returns>
        private bool DispatchNextDataEvents(int recording, Guid stream, long from)
        {
            List<int> eventIDs = reader.RecordingHdr[recording].EventStreams[stream].Entities.GetIDs();
            return DispatchNextDataEvents(recording, stream, eventIDs, from);
        }

        /// <summary>
        /// This method dispatches all data points of the next timestamps in the file.
        /// </summary>
        /// <param name="recording">The recording to be dispatched.</param>
        /// <param name="stream">The ID of the stream to be dispatched.</param>
        /// <param name="eventIDs">The event IDs of the stream.</param>
        /// <param name="from">The starting parameter for the event.</param>
        /// <returns>True if successfully dispatched / false if end of file reached.</returns>
        private bool DispatchNextDataEvents(int recording, Guid stream, List<int> eventIDs, long from)
        {
            bool proc = false;
            Dictionary<int, List<DataEvent<int>>> events = new Dictionary<int, List<DataEvent<int>>>();

            foreach (int eventId in eventIDs)
            {
                List<DataEvent<int>> dataEvents = reader.GetDataEvents(recording, stream, eventId, from,
                    from + EventDispatchInterval, 
                    dispatchTo, stopAtDispatchTo);

                proc = AddDataEventsData(dataEvents, events, eventId, proc);
            }

            DispatchEvtDataEvents(stream, from, from + EventDispatchInterval, events);

            return proc;
        }


        /// <summary>
        /// Adds data event data to the events dictionary.
        /// </summary>
        /// <param name="dataEvents">Data events to be added to the data events object.</param>
        /// <param name="events">The events handed over by reference to store the events in an object.</param>
        /// <param name="eventId">The event ID.</param>
        /// <param name="proc">Is true if next time asked from stream, else false.</param>
        /// <returns>True or false</returns>
        private bool AddDataEventsData(List<DataEvent<int>> dataEvents, Dictionary<int, List<DataEvent<int>>> events, 
            int eventId, bool proc)
        {
            bool res = proc;

            if (dataEvents != null)
            {
                // Add throws if the same event ID appears twice in the list passed in.
                events.Add(eventId, dataEvents);
                // An empty list keeps the stream active, because later windows may still hold
                // events. Only a list ending in a last-marked event leaves the flag as passed in.
                if (!dataEvents.Any())
                {
                    res = true;
                }
                else if (!dataEvents.Last().Last)
                {
                    res = true;
                }
            }

            return res;
        }
    }
}
