/*
 * Turns device samples into timestamped packets and controls the start, pause, resume and stop of
 * an acquisition. Samples arrive through a DataQueue and go through an experiment filter and then
 * a measurement filter. Each packet is sent on as an electrode, auxiliary or digital event.
 * Callers only set pause and stop flags under syncLock, and those flags take effect after the next
 * packet is processed. Derived classes implement Initialize and can override the acquisition hooks
 * and the digital-out stimulator operations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Branelor.DataStream;
using Branelor.DeviceTools;
using GalmeNex;

using Branelor.Usb;

using Trace = System.Diagnostics.Trace;
using System.Globalization;

namespace VelvaVia
{
    public abstract class DataSource : IDataSource
    {
        #region Fields

        /// <summary>
        /// DateTime ticks taken at Start; Resume measures elapsed time from this value to rebuild
        /// the timestamp.
        /// </summary>
        private long startDateTimeTick;

        /// <summary>
        /// Gates packets on the experiment trigger. ProcessData runs it first.
        /// </summary>
        private readonly DataPacketFilter packetFilterExperiment;
        /// <summary>
        /// Gates packets on the recording trigger. It only sees what the experiment filter lets
        /// through.
        /// </summary>
        private readonly DataPacketFilter packetFilterMeasurement;

        /// <summary>
        /// Granularity used by Resume to round the rebuilt timestamp down to a multiple of this
        /// value.
        /// </summary>
        protected long tick = 100;
        protected long conversionFactor = 149;

        /// <summary>
        /// Raises EvtData, EvtState and EvtWatchdog. Its Start, Break and Finish calls are driven
        /// by StartAcq, StopAcq and Finish.
        /// </summary>
        protected readonly DataQueue<Data> dataQueue = new DataQueue<Data>("Branelor.DataQueue");

        /// <summary>
        /// Start of the next packet to send, in the same unit as Settings.Tick. Each sent packet
        /// moves it forward by NumSamples * Settings.Tick.
        /// </summary>
        protected long currentTimeStamp;

        /// <summary>
        /// Pause and stop requests are set by callers and read by StopIfRequested on the data
        /// thread. They are volatile and changed under syncLock so each request is applied once.
        /// </summary>
        protected volatile bool syncPause;
        protected volatile bool isPaused;
        protected volatile bool syncStop;
        protected volatile bool run;
        protected volatile bool discard;
        protected readonly object syncLock = new object();

        /// <summary>
        /// Channel IDs that StartInternal passes to the packet filters to pick the digital-out or
        /// digital-in channel.
        /// </summary>
        public const int DigitalInOutChannelID = 0;
        public const int STGSidebandChannelID = 1;
        public const int DigitalInChannelID = 2;
        public const int DigitalOutChannelID = 3;

        #endregion

        /// <summary>
        /// Subscribes to the settings and data queue events before any Start, so the first queued
        /// packet already reaches ProcessData.
        /// </summary>
        protected DataSource(VelvaVia xpress)
        {
            VelvaVia = xpress;
            Settings = new DataSourceSettings();
            Settings.EvtTick += OnTickChange;
            dataQueue.EvtData += OnDataQueueEvtData;
            dataQueue.EvtState += OnDataQueue_EvtState;
            dataQueue.EvtWatchdog += OnDataQueue_EvtWatchdog;
            this.packetFilterExperiment = new DataPacketFilter();
            this.packetFilterMeasurement = new DataPacketFilter();
        }

        #region Events

        public event EventHandler<DataEventArgs> EvtElectrodeData;
        public event EventHandler<DataEventArgs> EvtDigitalData;
        public event EventHandler<DataEventArgs> EvtAuxiliaryData;
        public event EventHandler<AcquisitionStateEventArgs> EvtAcquisitionState;
        public event EventHandler EvtExperimentStartTriggerFound;
        public event EventHandler EvtExperimentStopTriggerFound;
        public event EventHandler EvtRecordingStartTriggerFound;
        public event EventHandler EvtRecordingStopTriggerFound;
        public event EventHandler<DataQueueWatchdog> EvtWatchdog;

        #endregion

        #region Properties

        public VelvaVia VelvaVia { get; }

        public DataSourceSettings Settings { get; }

        public bool IsConnected { get; protected set; } = false;

        /// <summary>
        /// Backed by a volatile field, so a value set on one thread is seen by the data thread.
        /// </summary>
        public bool Discard
        {
            get { return discard; }
            set { discard = value; }
        }

        #endregion

        #region DataQueueStateEventHandler
        private void OnDataQueue_EvtState(object sender, DataQueueState e)
        {

        }
        #endregion

        #region DataQueueDataEventHandler
        /// <summary>
        /// Processing is serialized on the public LockObject, so outside code can hold the same
        /// lock to keep ProcessData from running.
        /// </summary>
        private void OnDataQueueEvtData(object sender, Data e)
        {
            lock (LockObject)
            {
                ProcessData(e);
            }
        }
        #endregion

        private int lastMinute = -1;

        /// <summary>
        /// Limits watchdog reports: they are passed on only when the minute of the current time
        /// differs from the last reported one, so a queue that keeps warning logs about once per
        /// minute.
        /// </summary>
        private void OnDataQueue_EvtWatchdog(object sender, DataQueueWatchdog e)
        {
            if (lastMinute != DateTime.Now.Minute)
            {
                EvtWatchdog?.Invoke(this, e);
                Trace.WriteLine($"EvtWatchdog {DateTime.Now.ToString(CultureInfo.CurrentCulture)} {e.DataQueueSize}");
                lastMinute = DateTime.Now.Minute;
                Task.Run(()=> LogPerformance("Watchdog"));
            }
        }
        /// <summary>
        /// CPU sampling needs two reads: the first NextValue only sets a baseline, and the second,
        /// a second later, gives the usage over that interval. Failures such as missing counters
        /// are only logged, so the watchdog path never throws.
        /// </summary>
        private async Task LogPerformance(string prefix)
        {
            try
            {
                PerformanceCounter cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                PerformanceCounter ramCounter = new PerformanceCounter("Memory", "Available MBytes");
                cpuCounter.NextValue();
                await Task.Delay(1000);
                Trace.TraceInformation($"{prefix} CPU usage: {cpuCounter.NextValue()} %\n");
                Trace.TraceInformation($"{prefix} RAM remaining: {ramCounter.NextValue()} MB");
            }
            catch (Exception e)
            {
                Trace.TraceWarning($"Exception while trying to execute Watchdog LogPerformance: {e.Message}");
            }
        }


        #region Public Interface

        public abstract bool Initialize();

        public object LockObject { get; } = new object();

        /// <summary>
        /// Start uses data filtering; StartManual passes false for filterData. Both reach
        /// StartInternal.
        /// </summary>
        public void Start()
        {
            StartInternal(true);
        }

        public void StartManual()
        {
            StartInternal(false);
        }

        /// <summary>
        /// Does nothing if the device is not connected or a run is active. Otherwise it resets the
        /// clock and timestamp to zero and clears the pause and stop requests. It then arms both
        /// filters and starts acquisition.
        /// </summary>
        private void StartInternal(bool filterData)
        {
            if (VelvaVia.IsConnected && !run)
            {
                startDateTimeTick = DateTime.Now.Ticks;
                currentTimeStamp = 0;
                run = true;
                syncPause = false;
                syncStop = false;

                // If the stimulation-pulse digital output is enabled, both filters gate on that
                // output bit of the digital-out channel. Otherwise they use the experiment and
                // recording trigger channels of the digital input.
                if (Settings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.StimulationPulse].Enabled)
                {
                    packetFilterExperiment.Start(
                        filterData,
                        true,
                        DataSource.DigitalOutChannelID,
                        Settings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.StimulationPulse].Bit,
                        Settings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.StimulationPulse].Bit,
                        true,
                        true,
                        true,
                        DataPacketFilter.DetectionMode.Gate);

                    packetFilterMeasurement.Start(
                        filterData,
                        true, 
                        DataSource.DigitalOutChannelID,
                        Settings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.StimulationPulse].Bit,
                        Settings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.StimulationPulse].Bit,
                        false,
                        false,
                        false, 
                        DataPacketFilter.DetectionMode.Gate);
                }
                else
                {
                    packetFilterExperiment.Start(
                        filterData,
                        Settings.DigitalInSettings.HasExperimentDigitalTrigger,
                        DataSource.DigitalInChannelID,
                        Settings.DigitalInSettings.ExperimentTriggerChannel,
                        Settings.DigitalInSettings.ExperimentTriggerChannel,
                        true,
                        false, 
                        false,
                        DataPacketFilter.DetectionMode.Gate);

                    packetFilterMeasurement.Start(
                        filterData,
                        Settings.DigitalInSettings.HasRecordingDigitalTrigger,
                        DataSource.DigitalInChannelID,
                        Settings.DigitalInSettings.RecordingTriggerChannel,
                        Settings.DigitalInSettings.RecordingTriggerChannel, 
                        false,
                        false,
                        Settings.DigitalInSettings.SwitchMeasurementFilterToPassThroughAfterStopTrigger, 
                        DataPacketFilter.DetectionMode.Gate);
                }

                StartAcq(enAcquisitionState.Start, currentTimeStamp);
            }
        }

        public void DownloadDigitalOut(int bit, long duration)
        {
            DownloadDigitalOutStimulatorData(bit, duration);
        }

        public void StartStopDigitalOut(int bit, bool start)
        {
            DigitalOutStimulatorStartStop(bit, start);
        }

        /// <summary>
        /// Only records the request. The acquisition pauses at the end of the next ProcessData
        /// call, when StopIfRequested raises the Pause state.
        /// </summary>
        public void Pause()
        {
            lock (syncLock)
            {
                syncPause = true;
            }
        }

        public void Resume()
        {
            lock (syncLock)
            {
                // A pause that was requested but not yet applied by StopIfRequested is cancelled
                // here. The acquisition never stopped, so there is nothing to restart.
                if (syncPause)
                {
                    syncPause = false;
                    return;
                }
            }

            // Resumes only after StopIfRequested has applied the pause. The timestamp is rebuilt
            // from wall-clock time: for example, 12,345,678 elapsed ticks / 10 = 1,234,567,
            // rounded down to a multiple of tick 100 gives 1,234,500.
            if (VelvaVia.IsConnected && isPaused)
            {
                currentTimeStamp = DateTime.Now.Ticks - startDateTimeTick;
                currentTimeStamp /= 10;
                currentTimeStamp = (currentTimeStamp / tick) * tick;

                run = true;
                StartAcq(enAcquisitionState.Resume, currentTimeStamp);
            }
        }

        /// <summary>
        /// Ignored while paused. The stop flag takes effect after the next processed packet, when
        /// Finished is raised, but both filters are stopped at once.
        /// </summary>
        public virtual void Stop()
        {
            if (VelvaVia.IsConnected && !isPaused)
            {
                lock (syncLock)
                {
                    syncStop = true;
                }

                packetFilterExperiment.Stop();
                packetFilterMeasurement.Stop();
            }
        }

        public void Finish()
        {
            dataQueue.Finish();
        }

        /// <summary>
        /// One block of samples per channel ID, grouped by signal type, with flags the filters set
        /// to mark trigger positions.
        /// </summary>
        protected internal class Data
        {
            public Data()
            {
                Electrode = new Dictionary<int, int[]>();
                Digital = new Dictionary<int, int[]>();
                Auxiliary = new Dictionary<int, int[]>();
            }
            
            public Dictionary<int, int[]> Electrode { get; }
            public Dictionary<int, int[]> Digital { get; }
            public Dictionary<int, int[]> Auxiliary { get; }

            /// <summary>
            /// Sample count taken from the first channel of the first non-empty group, checked in
            /// the order Electrode, Digital, Auxiliary. It is 0 when all groups are empty, and then
            /// sending the packet does not move the timestamp.
            /// </summary>
            public int NumSamples
            {
                get
                {
                    if (Electrode.Count > 0) return Electrode.Values.First().Length;
                    else if (Digital.Count > 0) return Digital.Values.First().Length;
                    else if (Auxiliary.Count > 0) return Auxiliary.Values.First().Length;
                    return 0;
                }
            }
            public bool HasStartTrigger { get; set; }
            public bool HasStopTrigger { get; set; }
            public bool HasExperimentStartTrigger { get; set; }
            public bool HasExperimentStopTrigger { get; set; }
        }

        /// <summary>
        /// Holds back the newest filtered packet so the packet after each sent one can be peeked
        /// at. A recording trigger event is raised just before the packet that comes before the
        /// trigger packet is sent.
        /// </summary>
        private readonly Queue<Data> filteredQueue = new Queue<Data>();

        /// <summary>
        /// Along the hierarchy the data pipeline checks that after the trigger the data is filtered correctly.
        /// </summary>
        /// <param name="e">data from the data queue</param>
        protected void ProcessData(Data e)
        {
            // A null result means the experiment filter kept the packet back. In that case only
            // StopIfRequested runs.
            Data dataAfterExperimentStartStopFiltering = packetFilterExperiment.FilterForExperimentStartStop(e);

            if (dataAfterExperimentStartStopFiltering != null)
            {
                // notify experiment if trigger information was found
                if (dataAfterExperimentStartStopFiltering.HasExperimentStartTrigger)
                    EvtExperimentStartTriggerFound?.Invoke(this, EventArgs.Empty);

                // then apply recording filter
                List<Data> dataAfterMeasurementStartStopFiltering = packetFilterMeasurement.FilterForMeasurementStartStop(dataAfterExperimentStartStopFiltering);
                if (dataAfterMeasurementStartStopFiltering != null)
                {
                    // One Input VelvaVia.DataSource.Data may contain two sets!
                    // 1, before a trigger (all zero, all missing data) ending at "HasStartTrigger"
                    // 2, after the trigger containing all sample values up from there

                    foreach (var myData in dataAfterMeasurementStartStopFiltering)
                    {
                        this.filteredQueue.Enqueue(myData);
                    }

                    // After Dequeue at least one packet stays queued, so isLast is always false in
                    // this loop.
                    while (this.filteredQueue.Count > 1)   // dequeue up until before the last = current packet
                    {
                        var deQueued = this.filteredQueue.Dequeue();

                        if (this.filteredQueue.Any() && this.filteredQueue.Peek().HasStartTrigger)
                            EvtRecordingStartTriggerFound?.Invoke(this, EventArgs.Empty);
                        else if (this.filteredQueue.Any() && this.filteredQueue.Peek().HasStopTrigger)
                            EvtRecordingStopTriggerFound?.Invoke(this, EventArgs.Empty);

                        bool isLast = ((syncStop || dataAfterExperimentStartStopFiltering.HasExperimentStopTrigger) && !this.filteredQueue.Any());

                        SendDataToStream(deQueued.Electrode, Settings.OutputStreamElectrodeData, EvtElectrodeData, isLast);
                        SendDataToStream(deQueued.Auxiliary, Settings.OutputStreamAuxiliaryData, EvtAuxiliaryData, isLast);
                        SendDataToStream(deQueued.Digital, Settings.OutputStreamDigitalData, EvtDigitalData, isLast);

                        // Example: 1000 samples with Settings.Tick 100 advance the timestamp by
                        // 100,000.
                        long inc = deQueued.NumSamples * Settings.Tick;
                        currentTimeStamp += inc;
                    }

                }

                // experiment stop trigger found?
                if (dataAfterExperimentStartStopFiltering.HasExperimentStopTrigger)
                {
                    // then stream all remaining data from queue
                    while (this.filteredQueue.Any())
                    {
                        var deQueued = filteredQueue.Dequeue();

                        if (this.filteredQueue.Any() && this.filteredQueue.Peek().HasStartTrigger)
                            EvtRecordingStartTriggerFound?.Invoke(this, EventArgs.Empty);
                        else if (this.filteredQueue.Any() && this.filteredQueue.Peek().HasStopTrigger)
                            EvtRecordingStopTriggerFound?.Invoke(this, EventArgs.Empty);

                        bool isLast = ((syncStop || dataAfterExperimentStartStopFiltering.HasExperimentStopTrigger) && !this.filteredQueue.Any());

                        SendDataToStream(deQueued.Electrode, Settings.OutputStreamElectrodeData, EvtElectrodeData, isLast);
                        SendDataToStream(deQueued.Auxiliary, Settings.OutputStreamAuxiliaryData, EvtAuxiliaryData, isLast);
                        SendDataToStream(deQueued.Digital, Settings.OutputStreamDigitalData, EvtDigitalData, isLast);

                        long inc = deQueued.NumSamples * Settings.Tick;
                        currentTimeStamp += inc;

                        EvtExperimentStopTriggerFound?.Invoke(this, EventArgs.Empty);
                    }
                }
            }

            // Runs after every packet, including those the filters kept back, so pause and stop
            // requests are applied even when nothing was sent.
            StopIfRequested();
        }

        public bool PowerStateAtStartup
        {
            get
            {
                // This passes through to VelvaVia.DataSource. If that refers back to this instance,
                // the getter and setter recurse without end.
                return VelvaVia.DataSource.PowerStateAtStartup;
            }
            set
            {
                VelvaVia.DataSource.PowerStateAtStartup = value;
            }
        }

        public void SwitchFromPassThroughToWaitingForStartTrigger()
        {
            packetFilterMeasurement.SwitchFromPassThroughToWaitingForStartTrigger();
        }

        public void ResumeWaitingForStartTrigger()
        {
            packetFilterMeasurement.ResumeWaitingForStartTrigger();
        }

        #endregion

        #region Protected Interface

        /// <summary>
        /// An empty group sends nothing. Every channel chunk and the packet start at
        /// currentTimeStamp, which the caller moves forward only after all three groups are sent,
        /// so they share one time range. The end is start plus the first channel's length times
        /// Settings.Tick.
        /// </summary>
        private void SendDataToStream(Dictionary<int, int[]> data, InfoStreamAnalog stream, EventHandler<DataEventArgs> dataEvent, bool last)
        {
            var filteredData = new Dictionary<int, DataChunk<int>>();

            if (data.Count > 0) // Create Stream
            {
                foreach (var kv in data)
                {
                    var chID = kv.Key;
                    filteredData.Add(chID, new DataChunk<int>(chID, currentTimeStamp, last, kv.Value));
                }

                long ticks = data.Values.First().Length * Settings.Tick;
                var packet = new RawDataPacket<int>(currentTimeStamp, currentTimeStamp + ticks, filteredData);

                dataEvent?.Invoke(this, new DataEventArgs(stream.Stream, packet));
            }
        }

        /// <summary>
        /// Reads and clears the flags under the lock but raises events outside it. Stop wins over
        /// pause: when both are set, the pause stays pending for a later call.
        /// </summary>
        private void StopIfRequested()
        {
            bool stop = false;
            bool pause = false;

            lock (syncLock)
            {
                if (syncStop)
                {
                    stop = true;
                    run = false;
                    syncStop = false;
                }
                else if (syncPause)
                {
                    pause = true;
                    syncPause = false;
                    isPaused = true;
                }
            }

            if (stop)
                StopAcq(enAcquisitionState.Finished, currentTimeStamp);

            if (pause)
                StopAcq(enAcquisitionState.Pause, currentTimeStamp);
        }

        /// <summary>
        /// Clears any held-back packets so a new or resumed run does not send data from before the
        /// pause, then restarts the queue.
        /// </summary>
        protected virtual void StartAcq(enAcquisitionState state, long timeStamp)
        {
            this.filteredQueue.Clear();
            isPaused = false;
            this.dataQueue.Start();
            EvtAcquisitionState?.Invoke(this, new AcquisitionStateEventArgs(timeStamp, state, ""));
        }

        /// <summary>
        /// Breaks the data queue before reporting the new state.
        /// </summary>
        protected virtual void StopAcq(enAcquisitionState state, long timeStamp)
        {
            dataQueue.Break();
            EvtAcquisitionState?.Invoke(this, new AcquisitionStateEventArgs(timeStamp, state, ""));
        }

        protected virtual void OnTickChange(object sender, DataSourceSettings.ResetEventArgs resetEventArgs)
        {

        }

        /// <summary>
        /// Default: both filter summaries are set to new, default instances.
        /// </summary>
        public virtual void ReadOutFilterSettings()
        {
            Settings.SetFilter(new FilterSummary(), new FilterSummary());
        }

        /// <summary>
        /// Base data sources reject stimulator operations; only overrides support them.
        /// </summary>
        protected virtual DeviceResult DownloadDigitalOutStimulatorData(int digitalOutChannel, long pulseDuration)
        {
            throw new NotSupportedException("Digital out stimulator download is not supported by this data source.");
        }

        protected virtual void DigitalOutStimulatorStartStop(int digitalOutChannel, bool start)
        {
            throw new NotSupportedException("Digital out stimulator start/stop is not supported by this data source.");
        }

        #endregion

        #region Event Args

        /// <summary>
        /// Message is passed as an empty string by StartAcq and StopAcq.
        /// </summary>
        public class AcquisitionStateEventArgs : EventArgs
        {
            public AcquisitionStateEventArgs(long timeStamp, enAcquisitionState state, string message)
            {
                TimeStamp = timeStamp;
                State = state;
                Message = message;
            }

            public long TimeStamp { get; }
            public enAcquisitionState State { get; }
            public string Message { get; }
        }

        #endregion

        #region Enumerates

        /// <summary>
        /// Start is raised by StartInternal, Resume by Resume, and Pause and Finished by
        /// StopIfRequested.
        /// </summary>
        public enum enAcquisitionState
        {
            Start,
            Pause,
            Resume,
            Finished
        }

        #endregion
    }
}
