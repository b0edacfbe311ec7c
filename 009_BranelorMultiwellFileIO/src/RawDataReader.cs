/*
 * Serves raw electrode data for wells and doses from recording files through one shared analog
 * reader, and also reads dilution series and stimulation timestamps from those files. Each request
 * first takes a start gate (waitForReaderStart, polled in 100 ms steps under openLock) and opens
 * the needed file. It then either starts the reader on regions of interest or gives the gate back,
 * and the reader's NextRecording state reopens the gate once acquisition has begun. Incoming
 * packets trim the regions of the current request. When the reader reports FinishRecording,
 * requests stacked for other recording IDs are started in turn, and EvtRequestFinished fires only
 * when none are left. A running acquisition is interrupted by setting requestIsCancelled before
 * Stop, so the finish handler then only releases the stop waiters.
 */
namespace Branelor.Multiwell.FileIO
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Dispatcher = WelviNia;
    using Multiwell.FileIO;
    using Multiwell.Settings;
    using Tools = Branelor.Multiwell.Utilities;
    using Utilities;


    /// <summary>
    /// Drives one IAnalogReader; all of the reader's packets and state changes come back through
    /// the two handlers subscribed in the constructor.
    /// </summary>
    public class RawDataReader : IRawDataProvider, IDisposable
    {
        #region Constructors

        public RawDataReader(AnalyzerSettingsCollection settings, IAnalogReader reader)
        {
            this.settings = settings;
            this.reader = reader;
            // The placeholder request has an empty stream GUID, so OnRawData trims nothing until a
            // real request has been set up.
            currentRequest = new FileRequest(0);
            StimulationTimestamps = new List<long>();
            LedStimulationTimestamps = new Dictionary<int, List<(long, long)>>();
            reader.EvtRawData += OnRawData;
            reader.EvtReaderState += OnReaderState;
        }

        #endregion

        #region Events

        /// <summary>
        /// Re-raises every packet from the reader, whether or not it belongs to the current
        /// request.
        /// </summary>
        public event EventHandler<RawDataEventArgs> EvtRawData;

        /// <summary>
        /// Raised from OnReaderState once the reader has finished and no stacked request with a
        /// needed region remains; it is not raised when the finish follows a cancellation.
        /// </summary>
        public event EventHandler<EventArgs> EvtRequestFinished;

        #endregion

        #region Methods

        /// <summary>
        /// The callback decides for each region whether reading it is still needed;
        /// RequestIsWaiting, ReadRoi and ReadRois call it without a null check, so it must be set
        /// before any request is made.
        /// </summary>
        public void SetCallback(RequestNecessaryCallback callback) { this.isRequestNecessary = callback; }

        private void OnReaderState(object sender, Dispatcher.DispatcherBase.StateEventArgs e)
        {
            Console.WriteLine(e.State);
            // FinishRecording means the reader has stopped. On a cancelled request the waiters are only
            // released; otherwise the next stacked request that still has a needed region is
            // started, and the finished event fires only when none is left.
            if (e.State == Dispatcher.DispatcherBase.enState.FinishRecording)
            {
                if (requestIsCancelled)
                    lock (stopLock)
                    {
                        // Clearing the flag lets the next FinishRecording take the normal path
                        // again.
                        requestIsCancelled = false;
                        acquisitionIsRunning = false;
                        // Setting the stop event wakes WaitUntilReaderStop, which then sees
                        // acquisitionIsRunning false and returns true.
                        waitForReaderStop.Set();
                    }
                else
                {
                    // read raw data according to currentRequest
                    if (RequestIsWaiting(ref currentRequest))
                    {
                        // StartRequest runs inside this handler and blocks here until the start
                        // gate is free.
                        StartRequest(currentRequest);
                    }
                    else
                    {
                        lock (stopLock)
                        {
                            SignalRequestFinished();
                            acquisitionIsRunning = false;
                            waitForReaderStop.Set();
                        }
                    }
                }
            }
            else if (e.State == Dispatcher.DispatcherBase.enState.NextRecording)
            {
                // NextRecording means the reader has begun acquiring: the stop event is reset so
                // WaitUntilReaderStop blocks, and the gate is opened so the next requester may
                // proceed, possibly by interrupting this acquisition.
                waitForReaderStop.Reset();
                acquisitionIsRunning = true;
                waitForReaderStart.Set();
            }
        }

        /// <summary>
        /// Pops stacked requests until one has a region the callback still needs, and returns false
        /// once the stack is empty. Requests whose regions are all unneeded are dropped. Because
        /// the caller passes currentRequest by reference, every popped request becomes current,
        /// including a discarded one.
        /// </summary>
        private bool RequestIsWaiting(ref FileRequest nextRequest)
        {
            while (requestStack.Count > 0)
            {
                nextRequest = requestStack.Pop();
                if (nextRequest.Rois.Any(roi => isRequestNecessary(roi)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the start gate just as the public requests do, so a stacked request cannot start
        /// while another caller is opening a file.
        /// </summary>
        private void StartRequest(FileRequest request)
        {
            lock (openLock)
            {
                var wait = false;
                while(!wait)
                    wait = waitForReaderStart.WaitOne(100);
                waitForReaderStart.Reset();
            }
            // A stacked request only fits the file it was made for. If another file is open now,
            // the request is dropped, the running flag is cleared and the gate is handed back.
            if (openFileName != request.FileName)
            {
                acquisitionIsRunning = false;
                waitForReaderStart.Set();
                return;
            }
            reader.RecordingID = request.RecordingID;
            reader.Start(request.Stream, request.ChannelIDs, request.Rois.ToList());
        }

        private void SignalRequestFinished()
        {
            EvtRequestFinished?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// If the incoming raw data are not in the given stream, raw data are not relevant. That is
        /// why a check is carried out first.
        /// </summary>
        private void OnRawData(object sender, RawDataEventArgs e)
        {
            // Guid.Empty marks the placeholder request from the constructor and Reset, so packets
            // that arrive while no request is set leave it untouched.
            if (currentRequest.Stream != Guid.Empty && e.Stream == currentRequest.Stream)
            {
                UpdateCurrentRequest(e.Data);
            }
            EvtRawData?.Invoke(this, e);
        }

        /// <summary>
        /// Removes the span covered by a packet from the first region of the current request that
        /// fully contains it. Example: region 0..1000 with packet 200..300 becomes 300..1000 plus a
        /// new region 0..200; packet 0..300 leaves 300..1000; packet 700..1000 leaves 0..700;
        /// packet 0..1000 removes the region. A packet not fully inside any region changes nothing.
        /// </summary>
        private void UpdateCurrentRequest(DataStream.RawDataPacket<int> packet)
        {
            Dispatcher.DispatcherBase.RegionOfInterest fulfilledRoi = null;
            Dispatcher.DispatcherBase.RegionOfInterest newRoi = null;

            lock (stopLock)
            {
                // Both are read under stopLock, the same lock that ReadRoi and ReadRois hold while
                // they replace currentRequest.
                if (currentRequest == null || currentRequest.Rois == null)
                    return;

                foreach (var roi in currentRequest.Rois)
                {
                    if (roi.From <= packet.From && roi.To >= packet.To)
                    {
                        if (roi.From < packet.From && roi.To > packet.To)
                        {
                            newRoi = new RecordingRoi();
                            newRoi.From = roi.From;
                            newRoi.To = packet.From;
                            roi.From = packet.To;
                        }
                        else if (roi.From < packet.From && roi.To == packet.To)
                            roi.To = packet.From;
                        else if (roi.From == packet.From && roi.To > packet.To)
                            roi.From = packet.To;
                        else if (roi.From == packet.From && roi.To == packet.To)
                            fulfilledRoi = roi;
                        // Only the first region that contains the packet is changed, even if
                        // regions overlap.
                        break;
                    }

                }

                // Removal and addition wait until after the loop because the list cannot be
                // changed while foreach enumerates it.
                if (fulfilledRoi != null)
                    currentRequest.Rois.Remove(fulfilledRoi);

                if (newRoi != null)
                    currentRequest.Rois.Add(newRoi);
            }
        }

        /// <summary>
        /// The requests are dropped under stopLock first, so UpdateCurrentRequest cannot edit the
        /// old request while it is being replaced.
        /// </summary>
        public void Reset()
        {
            lock (stopLock)
            {
                currentRequest = new FileRequest(0);
                requestStack.Clear();
            }
            if (reader.IsFileOpen)
            {
                if (acquisitionIsRunning)
                {
                    // Setting the cancel flag before Stop makes OnReaderState only release the
                    // stop waiters, instead of starting a stacked request or raising
                    // EvtRequestFinished.
                    requestIsCancelled = true;
                    reader.Stop();
                    // A false result only means the reader did not report finishing within the
                    // wait; the file is closed regardless.
                    var isValid = WaitUntilReaderStop(Branelor.Tools.Convert.Time("1 s"));
                    if (!isValid)
                        Console.WriteLine("reset: not valid");
                }

                Console.WriteLine("reset: close");
                CloseFile();
            }
        }

        /// <summary>
        /// Groups the doses by raw data file and reads each group on a worker thread, one file
        /// after another, because each Task.Run is awaited before the next starts. The token is
        /// captured once, so after CancelRequests the await for the next file throws, and the catch
        /// releases the gates. As an async void method, it must handle every exception here because
        /// no caller can observe them.
        /// </summary>
        public async void RequestRawDataAsync(Tools.WellIdentifier well, List<int> channels, List<DoseRequest> doseRequests)
        {
            try
            {
                var fileNames = GetRawDataFilenames(well, doseRequests);
                var token = cts.Token;
                foreach ((string fileName, List<DoseRequest> requests) in fileNames)
                {
                    await Task.Run(() => RequestRawDataInternal(fileName, well, ConvertChannelsToIdsinFile(well, channels), requests, token), token);
                }
            }
            catch (Exception e)
            {
                ReleaseAfterError();
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Synchronous counterpart that blocks the caller on the start gate for each file and
        /// cannot be cancelled.
        /// </summary>
        public void RequestRawData(Tools.WellIdentifier well, List<int> channels, List<DoseRequest> doseRequests)
        {
            try
            {
                var fileNames = GetRawDataFilenames(well, doseRequests);
                foreach ((string fileName, List<DoseRequest> requests) in fileNames)
                {
                    lock (openLock)
                    {
                        var wait = false;
                        while (!wait)
                            wait = waitForReaderStart.WaitOne(100);
                        waitForReaderStart.Reset();
                        // OpenFileInReader may interrupt a running acquisition and push its
                        // request onto the stack so it can resume later.
                        OpenFileInReader(fileName);
                    }
                    lock (stopLock)
                    {
                        var channelIds = ConvertChannelsToIdsinFile(well, channels);
                        var rois = requests.Select(req => PrepareRoi(well, req)).ToList();
                        // ReadRois either starts the reader, which reopens the gate through
                        // NextRecording, or reopens the gate itself.
                        ReadRois(rois, channelIds, fileName);
                    }
                }
            }
            catch (Exception e)
            {
                ReleaseAfterError();
                Console.WriteLine(e.Message);
            }
        }

        public async void RequestRawDataAsync(Tools.WellIdentifier well, List<int> channels, DoseRequest doseRequest)
        {
            try
            {
                var fileName = GetRawDataFileName(well, doseRequest);
                // cts.Token is read when this line runs, so a CancelRequests call made earlier
                // does not affect this request.
                await Task.Run(() => RequestRawDataInternal(fileName, well, ConvertChannelsToIdsinFile(well, channels), doseRequest, cts.Token), cts.Token);
            }
            catch (Exception e)
            {
                ReleaseAfterError();
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Single-dose synchronous form; it blocks on the start gate and has no cancellation.
        /// </summary>
        public void RequestRawData(Tools.WellIdentifier well, List<int> channels, DoseRequest doseRequest)
        {
            try
            {
                var rawDataFileName = GetRawDataFileName(well, doseRequest);
                lock (openLock)
                {
                    var wait = false;
                    while (!wait)
                        wait = waitForReaderStart.WaitOne(100);
                    waitForReaderStart.Reset();
                    OpenFileInReader(rawDataFileName);
                }
                lock (stopLock)
                {
                    var channelIds = ConvertChannelsToIdsinFile(well, channels);
                    var roi = PrepareRoi(well, doseRequest);
                    ReadRoi(roi, channelIds, rawDataFileName);
                }
            }
            catch (Exception e)
            {
                ReleaseAfterError();
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Like the variant above, but it reads every channel of the well instead of a given list.
        /// </summary>
        public async void RequestRawDataAsync(Tools.WellIdentifier well, DoseRequest doseRequest)
        {
            try
            {
                var fileName = GetRawDataFileName(well, doseRequest);
                await Task.Run(() => RequestRawDataInternal(fileName, well, GetChannels(well), doseRequest, cts.Token), cts.Token);
            }
            catch (Exception e)
            {
                ReleaseAfterError();
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Synchronous form that reads every channel of the well for one dose.
        /// </summary>
        public void RequestRawData(Tools.WellIdentifier well, DoseRequest doseRequest)
        {
            try
            {
                var rawDataFileName = GetRawDataFileName(well, doseRequest);
                lock (openLock)
                {
                    var wait = false;
                    while (!wait)
                        wait = waitForReaderStart.WaitOne(100);
                    waitForReaderStart.Reset();
                    OpenFileInReader(rawDataFileName);
                }
                lock (stopLock)
                {
                    var roi = PrepareRoi(well, doseRequest);
                    ReadRoi(roi, GetChannels(well), rawDataFileName);
                }
            }
            catch (Exception e)
            {
                ReleaseAfterError();
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Worker body for one dose. It polls the start gate in 100 ms steps so that cancellation
        /// is noticed. If the gate has just been taken when cancellation is seen, it is set again
        /// so other requesters are not blocked.
        /// </summary>
        private void RequestRawDataInternal(string fileName, Tools.WellIdentifier well, List<int> channels,
            DoseRequest doseRequest, CancellationToken token)
        {
            lock (openLock)
            {
                var wait = false;
                var counter = 0;
                while (!wait)
                {
                    wait = waitForReaderStart.WaitOne(100);
                    if (token.IsCancellationRequested)
                    {
                        if (wait)
                            waitForReaderStart.Set();
                        return;
                    }
                    // After 100 polls, roughly ten seconds, the file name, dose and first channel
                    // are written once to the console as a sign of a long wait.
                    if (++counter == 100)
                        Console.WriteLine(fileName + "\n" + doseRequest.Dose + " " + channels[0]);
                }
                waitForReaderStart.Reset();
                OpenFileInReader(fileName);
            }
            // If cancellation arrives during the open, the file just opened is closed and the gate
            // is returned, so no read starts.
            if (token.IsCancellationRequested)
            {
                if (reader.IsFileOpen)
                    CloseFile();
                waitForReaderStart.Set();
                return;
            }
            lock (stopLock)
            {
                var roi = PrepareRoi(well, doseRequest);
                ReadRoi(roi, channels, fileName);
            }
        }

        /// <summary>
        /// Same flow as the single-dose worker, but all regions of one file go to ReadRois so they
        /// can be grouped by recording.
        /// </summary>
        private void RequestRawDataInternal(string fileName, Tools.WellIdentifier well, List<int> channels,
            List<DoseRequest> doseRequests, CancellationToken token)
        {
            lock (openLock)
            {
                var wait = false;
                var counter = 0;
                while (!wait)
                {
                    wait = waitForReaderStart.WaitOne(100);
                    if (token.IsCancellationRequested)
                    {
                        if(wait)
                            waitForReaderStart.Set();
                        return;
                    }
                    if (++counter == 100)
                        Console.WriteLine(fileName + "\n" + doseRequests[0].Dose + " " + channels[0]);
                }
                waitForReaderStart.Reset();
                OpenFileInReader(fileName);
            }
            if (token.IsCancellationRequested)
            {
                if (reader.IsFileOpen)
                    CloseFile();
                waitForReaderStart.Set();
                return;
            }
            lock (stopLock)
            {
                var rois = doseRequests.Select(req => PrepareRoi(well, req)).ToList();
                ReadRois(rois, channels, fileName);
            }
        }

        /// <summary>
        /// Makes room before opening fileName. A running acquisition is cancelled and waited for,
        /// and its request is pushed back onto the stack so a later finish can resume it with its
        /// remaining regions. A different open file is then closed.
        /// </summary>
        private void OpenFileInReader(string fileName)
        {
            if (reader.IsFileOpen)
            {
                if (acquisitionIsRunning)
                {
                    lock (stopLock)
                    {
                        requestIsCancelled = true;
                        reader.Stop();
                    }
                    WaitUntilReaderStop(Branelor.Tools.Convert.Time("1 s"));
                    requestStack.Push(currentRequest);
                }
                if (fileName != openFileName)
                    CloseFile();
            }

            // WaitUntilReaderStop returns at once when no acquisition is running or no file is
            // open.
            WaitUntilReaderStop(Branelor.Tools.Convert.Time("1 s"));
            if (openFileName != null && fileName != openFileName)
                CloseFile();
            if (!reader.IsFileOpen)
                OpenFile(fileName);
        }

        /// <summary>
        /// Waits up to 100 ms at a time on the stop event while a file is open and acquisition is
        /// running, for at most timeOut / 100000 steps. A timeOut of 1000000 gives cnt 10, so at
        /// most ten waits; below 100000, no wait happens at all. Returns true only if acquisition
        /// has stopped.
        /// </summary>
        private bool WaitUntilReaderStop(long timeOut)
        {
            var i = 0;
            var cnt = timeOut / 100000;
            while (reader.IsFileOpen && acquisitionIsRunning && i < cnt)
            {
                waitForReaderStop.WaitOne(100);
                i++;
            }
            return !acquisitionIsRunning;
        }

        /// <summary>
        /// Clamps the dose window to the recording's own span. With recording 5000..9000 and
        /// request 4000..6000, the region is 5000..6000. For Cardio2D sources the bounds are then
        /// made relative to the recording start, giving 0..1000. The recording is looked up by dose
        /// in the well series of the first compound only.
        /// </summary>
        private RecordingRoi PrepareRoi(Tools.WellIdentifier well, DoseRequest doseRequest)
        {
            var settingsForWell = settings.GetSettingsForWell(well);
            var recording = settingsForWell.ExperimentSettings.Compounds[0].WellSeries(well.ID)[doseRequest.Dose];
            var from = Math.Max(doseRequest.From, recording.From);
            var to = Math.Min(doseRequest.To, recording.To);
            if (settingsForWell.RawDataSource == AnalyzerSettings.enDataSource.Cardio2D)
            {
                from -= recording.From;
                to -= recording.From;
            }

            var roi = new RecordingRoi { From = from, To = to, RecordingID = recording.RecordingID };

            return roi;
        }

        /// <summary>
        /// currentRequest is replaced even when the region is not needed; in that case the gate is
        /// reopened without starting the reader.
        /// </summary>
        private void ReadRoi(RecordingRoi roi, List<int> channels, string fileName)
        {
            // Without an electrode stream nothing can be read, so the gate taken by the caller is
            // returned.
            if (!HasElectrodeStream())
            {
                waitForReaderStart.Set();
                return;
            }

            currentRequest = new FileRequest(roi.RecordingID, fileName, ElectrodeStreamGuid());
            currentRequest.Rois = new List<Dispatcher.DispatcherBase.RegionOfInterest> { roi };
            currentRequest.ChannelIDs = channels;
            // The reader gets a separate list holding the same region object, while
            // UpdateCurrentRequest edits currentRequest.Rois.
            var rois = new List<Dispatcher.DispatcherBase.RegionOfInterest> { roi };
            if (isRequestNecessary(roi))
            {
                reader.RecordingID = roi.RecordingID;
                reader.Start(currentRequest.Stream, currentRequest.ChannelIDs, rois);
            }
            else
            {
                waitForReaderStart.Set();
            }
        }

        /// <summary>
        /// Keeps only the regions the callback still needs and groups them by recording ID. The
        /// recording of the first needed region becomes the current request and is started now.
        /// Each other recording becomes a stacked FileRequest that OnReaderState starts after the
        /// reader finishes. Needed regions with IDs 3, 3, 5 and 7 give a current request for 3 with
        /// two regions and stacked requests for 5 and 7.
        /// </summary>
        private void ReadRois(List<RecordingRoi> rois, List<int> channels, string fileName)
        {
            if (!HasElectrodeStream())
            {
                waitForReaderStart.Set();
                return;
            }

            if (rois.Any(roi => isRequestNecessary(roi)))
            {
                var recordingId = rois.First(roi => isRequestNecessary(roi)).RecordingID;
                currentRequest = new FileRequest(recordingId, fileName, ElectrodeStreamGuid());
                var otherRecordingIds = new Dictionary<int, FileRequest>();
                foreach (var roi in rois.Where(roi => isRequestNecessary(roi)))
                {
                    if (roi.RecordingID == recordingId)
                    {
                        currentRequest.Rois.Add(roi);
                        currentRequest.ChannelIDs = channels;
                    }
                    else
                    {
                        if (!otherRecordingIds.ContainsKey(roi.RecordingID))
                        {
                            var request = new FileRequest(roi.RecordingID, fileName, ElectrodeStreamGuid());
                            otherRecordingIds.Add(roi.RecordingID, request);
                        }

                        otherRecordingIds[roi.RecordingID].Rois.Add(roi);
                        otherRecordingIds[roi.RecordingID].ChannelIDs = channels;
                    }
                }

                // The stack pops these in the reverse of their push order.
                foreach (var request in otherRecordingIds.Values)
                {
                    requestStack.Push(request);
                }


                // ToList gives the reader its own list, so regions added to or removed from
                // currentRequest.Rois do not change what the reader was given.
                var tmpRois = currentRequest.Rois.ToList();
                reader.RecordingID = currentRequest.RecordingID;
                reader.Start(currentRequest.Stream, currentRequest.ChannelIDs, tmpRois);
            }
            else
            {
                waitForReaderStart.Set();
            }
        }

        /// <summary>
        /// First throws when no electrode stream exists, which is why ReadRoi and ReadRois check
        /// HasElectrodeStream before calling this.
        /// </summary>
        private Guid ElectrodeStreamGuid()
        {
            return reader.GetAnalogStreams().Values.First(x => x.DataSubType == DataStream.enAnalogSubType.Electrode).Stream;
        }

        public bool HasElectrodeStream()
        {
            return reader.GetAnalogStreams().Values.Any(x => x.DataSubType == DataStream.enAnalogSubType.Electrode);
        }

        /// <summary>
        /// Single-file experiments read the whole series from the first raw data file; otherwise
        /// each file is read with its own doses.
        /// </summary>
        public void ReadDilutionSeries(AnalyzerSettings settings)
        {
            if (settings.ExperimentDefinition.Recording == ExperimentDefinitionSettings.enRecording.SingleFile)
                ReadDilutionSeriesFromSingleRecording(settings);
            else
                ReadDilutionSeriesFromMultiRecording(settings);
        }

        /// <summary>
        /// Holds the gate for the whole read. acquisitionIsRunning is set and the stop event reset,
        /// so concurrent WaitUntilReaderStop calls treat the reader as busy while the series is
        /// read directly.
        /// </summary>
        private void ReadDilutionSeriesFromSingleRecording(AnalyzerSettings settings)
        {
            lock (openLock)
            {
                var wait = false;
                while (!wait)
                    wait = waitForReaderStart.WaitOne(100);
                waitForReaderStart.Reset();
                if (acquisitionIsRunning)
                {
                    requestIsCancelled = true;
                    reader.Stop();
                    WaitUntilReaderStop(Branelor.Tools.Convert.Time("1 s"));
                }

                lock (stopLock)
                {
                    acquisitionIsRunning = true;
                    waitForReaderStop.Reset();
                    if (reader.IsFileOpen)
                        CloseFile();
                    // In single-file mode only the first raw data file is used.
                    OpenFile(settings.FileNameInfos.GetRawDataFileNames().First());
                    try
                    {
                        var dilutionSeriesReader = DilutionSeriesReaderFactory.MakeDilutionSeriesReader(reader, settings.ExperimentSettings);
                        dilutionSeriesReader.ReadRecordingSeries(true);
                    }
                    finally
                    {
                        // The finally block closes the file and reopens the gates even when
                        // reading throws, because the exception then leaves this method.
                        CloseFile();
                        acquisitionIsRunning = false;
                        waitForReaderStop.Set();
                        waitForReaderStart.Set();
                    }
                }
            }
            // The gate is set once more after openLock is released; if the finally block has
            // already set it, this has no effect.
            waitForReaderStart.Set();
        }

        private void ReadDilutionSeriesFromMultiRecording(AnalyzerSettings settings)
        {
            lock (openLock)
            {
                var wait = false;
                while (!wait)
                    wait = waitForReaderStart.WaitOne(100);
                waitForReaderStart.Reset();
                if (acquisitionIsRunning)
                {
                    requestIsCancelled = true;
                    reader.Stop();
                    WaitUntilReaderStop(Branelor.Tools.Convert.Time("1 s"));
                }

                // One multi-recording reader collects every file, so RemoveMissingDoses runs once
                // after all files have been read.
                var rawDataReader = new DilutionSeriesReaderMultiRecording(settings);
                foreach (var dosesByFile in settings.FileNameInfos.GetDosesByRawDataFileName())
                {
                    lock (stopLock)
                    {
                        acquisitionIsRunning = true;
                        waitForReaderStop.Reset();
                        if (reader.IsFileOpen)
                            CloseFile();
                        OpenFile(dosesByFile.Key);
                        try
                        {
                            rawDataReader.ReadRecordingSeries(reader, dosesByFile.Value);
                        }
                        finally
                        {
                            CloseFile();
                            acquisitionIsRunning = false;
                            waitForReaderStop.Set();
                            // Other requesters wait on the gate only while holding openLock, so
                            // reopening it here does not let them in until the loop ends and the
                            // lock is released.
                            waitForReaderStart.Set();
                        }
                    }
                }

                rawDataReader.RemoveMissingDoses();
            }
            waitForReaderStart.Set();
        }

        /// <summary>
        /// Collects the stimulation timestamps of every existing raw data file into one list, in
        /// file order, and skips missing files. Each file is opened and closed while the gate is
        /// held, so no acquisition runs meanwhile.
        /// </summary>
        public void ReadStimulationTimestamps(AnalyzerSettings settings)
        {
            lock (openLock)
            {
                StimulationTimestamps.Clear();
                var fileNames = settings.FileNameInfos.GetRawDataFileNames();
                foreach (string fileName in fileNames)
                {
                    if (System.IO.File.Exists(fileName))
                    {
                        var wait = false;
                        while (!wait)
                            wait = waitForReaderStart.WaitOne(100);
                        waitForReaderStart.Reset();
                        OpenFile(fileName);
                        var stimulationReader = new StimulationEventReader(reader);
                        StimulationTimestamps.AddRange(stimulationReader.GetStimulationTimestamps());
                        CloseFile();
                        waitForReaderStart.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Returns early when no LED is enabled, leaving the previous dictionary unchanged. For
        /// each enabled LED that has info, the events from all files are merged per LED.
        /// </summary>
        public void ReadLedStimulationTimestamps(AnalyzerSettings settings)
        {
            if (!settings.ApplicationSettings.LedStimulatorSettings.StimulusDefinition.GetEnabledLeds().Any())
                return;

            lock (openLock)
            {
                LedStimulationTimestamps.Clear();
                var fileNames = settings.FileNameInfos.GetRawDataFileNames();
                foreach (string fileName in fileNames)
                {
                    if (System.IO.File.Exists(fileName))
                    {
                        var wait = false;
                        while (!wait)
                            wait = waitForReaderStart.WaitOne(100);
                        waitForReaderStart.Reset();
                        OpenFile(fileName);
                        var stimulationReader = new StimulationEventReader(reader);
                        foreach (var i in settings.ApplicationSettings.LedStimulatorSettings.StimulusDefinition.GetEnabledLeds())
                        {
                            var ledInfo = settings.ApplicationSettings.LedStimulatorSettings.LedStimulator.GetLedInfo(i);
                            if (ledInfo != null)
                            {
                                var stimEvents = stimulationReader.GetLedStimulationTimeStamps(ledInfo);
                                // A missing or empty entry is replaced by this file's list;
                                // otherwise the file's events are appended to the existing list.
                                if (!LedStimulationTimestamps.ContainsKey(i) || LedStimulationTimestamps[i].Count == 0)
                                {
                                    LedStimulationTimestamps[i] = stimEvents;
                                }
                                else
                                {
                                    LedStimulationTimestamps[i].AddRange(stimEvents);
                                }
                            }
                        }

                        CloseFile();
                        waitForReaderStart.Set();
                    }
                }
            }
        }

        public List<long> StimulationTimestamps { get; private set; }

        public Dictionary<int, List<(long, long)>> LedStimulationTimestamps { get; private set; }

        #endregion

        #region Private helpers

        /// <summary>
        /// Waits without a timeout until waitForFileClose is set, then claims it. Every OpenFile
        /// must be followed by CloseFile, or the next OpenFile blocks forever.
        /// </summary>
        private void OpenFile(string fileName)
        {
            waitForFileClose.WaitOne();
            waitForFileClose.Reset();
            reader.FileOpen(fileName);
            openFileName = fileName;
        }

        private void CloseFile()
        {
            reader.FileClose();
            // After a close the name is an empty string, which never matches a real file name, so
            // StartRequest drops stacked requests until the same file is opened again.
            openFileName = "";
            waitForFileClose.Set();
        }

        /// <summary>
        /// After a failed request the file-close event (when no file is open) and the start gate
        /// are set again, so later requests do not wait forever.
        /// </summary>
        private void ReleaseAfterError()
        {
            if (!reader.IsFileOpen)
                waitForFileClose.Set();
            waitForReaderStart.Set();
        }

        /// <summary>
        /// Groups requests by raw data file in order of first appearance. Doses A, B and C, where A
        /// and C lie in file f1 and B in f2, give [(f1, [A, C]), (f2, [B])].
        /// </summary>
        private List<(string, List<DoseRequest>)> GetRawDataFilenames(Tools.WellIdentifier well, List<DoseRequest> requests)
        {
            var collector = new Dictionary<string, List<DoseRequest>>();
            var returnList = new List<(string, List<DoseRequest>)>();
            foreach (var request in requests)
            {
                var fileName = GetRawDataFileName(well, request);
                if (!collector.ContainsKey(fileName))
                {
                    var fileRequests = new List<DoseRequest>();
                    collector.Add(fileName, fileRequests);
                    returnList.Add((fileName, fileRequests));
                }
                // Each list is shared by the dictionary and the result tuple, so adding through
                // collector also fills the returned entry.
                collector[fileName].Add(request);
            }

            return returnList;
        }

        private string GetRawDataFileName(Tools.WellIdentifier well, DoseRequest request)
        {
            return settings.GetSettingsForWell(well).FileNameInfos.GetRawDataFileName(request.Dose);
        }

        /// <summary>
        /// Maps the caller's channel numbers to the IDs used inside the file, using the settings of
        /// this well.
        /// </summary>
        private List<int> ConvertChannelsToIdsinFile(Tools.WellIdentifier well, List<int> channels)
        {
            return settings.GetSettingsForWell(well).ConvertToChannelIdsInFile(channels).ToList();
        }

        /// <summary>
        /// Returns every channel of the well, already converted to IDs in the file.
        /// </summary>
        private List<int> GetChannels(Tools.WellIdentifier well)
        {
            var settingsPerWell = settings.GetSettingsForWell(well);
            var channels = settingsPerWell.GetChannelsForWell(well);
            var channelIdInFile = settingsPerWell.ConvertToChannelIdsInFile(channels).ToList();
            return channelIdInFile;
        }

        /// <summary>
        /// Clears stacked requests and cancels the token, so pending async requests stop at their
        /// next check, and stops any running acquisition. A fresh token source is created
        /// afterwards so later requests are not cancelled at once.
        /// </summary>
        public void CancelRequests()
        {
            requestStack.Clear();
            cts.Cancel();
            if (reader.IsFileOpen && acquisitionIsRunning)
            {
                requestIsCancelled = true;
                reader.Stop();
                var isValid = WaitUntilReaderStop(Branelor.Tools.Convert.Time("1 s"));
                Console.WriteLine("CancelRequests valid: " + isValid);
            }

            cts = new CancellationTokenSource();
        }

        #endregion

        #region Protected helpers

        /// <summary>
        /// Releases only the wait handles and the token source; the reader is not disposed here and
        /// its event handlers stay subscribed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources
                    waitForFileClose.Dispose();
                    waitForReaderStop.Dispose();
                    waitForReaderStart.Dispose();
                    cts.Dispose();
                }
                disposed = true;
            }
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Fields

        private AnalyzerSettingsCollection settings;
        private IAnalogReader reader;

        /// <summary>
        /// One unit of reading work for one recording in one file: the stream, the channel IDs and
        /// the remaining regions, which shrink as packets arrive.
        /// </summary>
        internal class FileRequest
        {
            /// <summary>
            /// Placeholder form with no file name and Guid.Empty as stream, which OnRawData treats
            /// as no active request.
            /// </summary>
            public FileRequest(int recordingID)
            {
                RecordingID = recordingID;
                Stream = Guid.Empty;
                Rois = new List<Dispatcher.DispatcherBase.RegionOfInterest>();
                ChannelIDs = null;
            }

            public FileRequest(int recordingID, string fileName, Guid stream)
            {
                RecordingID = recordingID;
                FileName = fileName;
                Stream = stream;
                Rois = new List<Dispatcher.DispatcherBase.RegionOfInterest>();
                ChannelIDs = null;
            }

            public string FileName { get; }
            public Guid Stream { get; }
            public List<int> ChannelIDs { get; set; }
            public List<Dispatcher.DispatcherBase.RegionOfInterest> Rois { get; set; }
            public int RecordingID { get; }
        }

        /// <summary>
        /// A region that also carries the recording it belongs to, so ReadRois can group regions
        /// into per-recording requests.
        /// </summary>
        private class RecordingRoi : Dispatcher.DispatcherBase.RegionOfInterest
        {
            public int RecordingID { get; set; }
        }

        private FileRequest currentRequest;
        /// <summary>
        /// Both flags are written and read from requester threads and from the reader's event
        /// handler.
        /// </summary>
        private volatile bool requestIsCancelled;
        /// <summary>
        /// All three events start set: no file is held, no acquisition is running and the start
        /// gate is free.
        /// </summary>
        private ManualResetEvent waitForFileClose = new ManualResetEvent(true);
        private ManualResetEvent waitForReaderStop = new ManualResetEvent(true);
        /// <summary>
        /// The start gate is taken by waiting and resetting it, and is reopened on NextRecording,
        /// after errors, or whenever no acquisition was started.
        /// </summary>
        private ManualResetEvent waitForReaderStart = new ManualResetEvent(true);
        /// <summary>
        /// stopLock guards currentRequest edits and cancellation; openLock serializes every caller
        /// that waits on the start gate.
        /// </summary>
        private readonly object stopLock = new object();
        private readonly object openLock = new object();
        /// <summary>
        /// Holds requests for further recordings of the open file, popped by OnReaderState after
        /// each finish.
        /// </summary>
        private Stack<FileRequest> requestStack = new Stack<FileRequest>();
        private RequestNecessaryCallback isRequestNecessary;
        /// <summary>
        /// Null until the first OpenFile call; CloseFile sets it to an empty string.
        /// </summary>
        private string openFileName;
        private volatile bool acquisitionIsRunning;
        private CancellationTokenSource cts = new CancellationTokenSource();
        private bool disposed;

        #endregion
    }
}
