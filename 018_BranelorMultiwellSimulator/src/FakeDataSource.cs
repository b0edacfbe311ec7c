/*
 * Simulates a multiwell recording device: a timer builds one chunk of synthetic samples about
 * every 100 ms and puts it on a data queue, and the queue's handler turns each chunk into
 * electrode, auxiliary and digital data events. Start resets the timestamp and the queue before
 * arming the timer, Stop breaks the queue, and Pause and Resume only stop and restart the timer.
 * Timestamps are in microseconds and advance by one chunk duration per delivered chunk, not by
 * wall-clock time. Headstage power and link flags, and the time of the last link, decide whether
 * an offset is added to the generated signal.
 */
using Branelor.DataStream;
using Branelor.Tools;
using VelvaVia;
using static VelvaVia.DataSource;
using GalmeNex;
using MathNet.Numerics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace Branelor.Multiwell.Simulator
{
    internal class FakeDataSource : IMultiwellDataSource
    {
        //100 ms
        private const long dataChunkDuration = 100_000;

        /// <summary>
        /// AutoReset is off, so every elapsed handler must re-enable the timer itself.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Decouples chunk creation on the timer thread from event delivery in OnDataQueueData.
        /// </summary>
        private readonly DataQueue<Data> dataQueue;

        /// <summary>
        /// Start time of the next chunk to deliver, in microseconds; reset to 0 by Start.
        /// </summary>
        private long currentTimeStamp;
        /// <summary>
        /// Subtracted from each output-stream channel ID before the lookup in the generated
        /// electrode map, so stream IDs can be shifted against the generated ones.
        /// </summary>
        private int channelNumberOffset = 0;
        private DataSourceSettings settings;
        private FakeHeadstageState connectedHeadStage = null;

        public event EventHandler<DataEventArgs> EvtElectrodeData;
        public event EventHandler<DataEventArgs> EvtDigitalData;
        public event EventHandler<DataEventArgs> EvtAuxiliaryData;

        public event EventHandler<AcquisitionStateEventArgs> EvtAcquisitionState;
        public event EventHandler EvtExperimentStartTriggerFound;
        public event EventHandler EvtExperimentStopTriggerFound;
        public event EventHandler EvtRecordingStartTriggerFound;
        public event EventHandler EvtRecordingStopTriggerFound;

        public FakeHeadstageState ConnectedHeadStage
        {
            get => connectedHeadStage;
            // A non-null headstage copies its settings, including the serial number, into this
            // source; setting null leaves the current settings in place and only makes IsConnected
            // false.
            set
            {
                connectedHeadStage = value;
                if (connectedHeadStage != null)
                {
                    settings.Copy(connectedHeadStage.Settings);
                    settings.SerialNumber = connectedHeadStage.Settings.SerialNumber;
                }
            }
        }

        public object LockObject { get; } = new object();

        public bool IsConnected => ConnectedHeadStage != null;

        public bool Discard { get; set; } = false;

        public DataSourceSettings Settings => settings;

        public bool IsPowered { get; set; } = false;
        public bool IsLinked { get; set; } = false;

        public event EventHandler<MultiwellDataSource.PowerEventArgs> EvtHeadstagePower;
        public event EventHandler<MultiwellDataSource.DeviceErrorArgs> EvtDeviceError;

        public int ChannelOffset { get; set; }
        public bool HasIFBIOLevel { get; set; }

        public bool PowerStateAtStartup { get; set; }

        public FakeDataSource()
        {
            // 100 ms, matching dataChunkDuration, so chunks are made at roughly the rate the
            // timestamps advance.
            timer = new System.Timers.Timer(100);
            timer.Elapsed += OnTimerElapsed;
            timer.AutoReset = false;

            IsPowered = true;
            IsLinked = true;

            dataQueue = new DataQueue<Data>("Branelor.DataQueue");
            dataQueue.EvtData += OnDataQueueData;

            settings = new DataSourceSettings();
            // Aux channels built in Initialize take this exponent for their volt unit.
            settings.SignalExponent = -12;

            HasIFBIOLevel = true;
        }

        /// <summary>
        /// All three streams are sent with the same currentTimeStamp, and it is advanced only
        /// afterwards, so they share one time window per chunk.
        /// </summary>
        private void OnDataQueueData(object sender, Data e)
        {
            SendDataToStream(e.Electrode, Settings.OutputStreamElectrodeData, EvtElectrodeData);

            SendDataToStream(e.Auxiliary, Settings.OutputStreamAuxiliaryData, EvtAuxiliaryData);

            SendDataToStream(e.Digital, Settings.OutputStreamDigitalData, EvtDigitalData);

            currentTimeStamp += dataChunkDuration;
        }

        /// <summary>
        /// Builds one DataChunk per channel and raises a single event whose packet covers
        /// currentTimeStamp to currentTimeStamp + 100000; an empty map raises nothing.
        /// </summary>
        private void SendDataToStream(Dictionary<int, int[]> data, InfoStreamAnalog stream, EventHandler<DataEventArgs> dataEvent)
        {
            if (data.Count > 0)
            {
                Dictionary<int, DataChunk<int>> chunks = new Dictionary<int, DataChunk<int>>();

                foreach (var ch in data)
                {
                    var channelID = ch.Key;
                    chunks.Add(channelID, new DataChunk<int>(channelID, currentTimeStamp, false, ch.Value));
                }

                var handle = dataEvent;
                handle?.Invoke(this, new DataEventArgs(stream.Stream, new RawDataPacket<int>(currentTimeStamp, currentTimeStamp + dataChunkDuration, chunks)));
            }
        }

        /// <summary>
        /// Returns a settling time in microseconds, as the caller divides it by 1000 for
        /// milliseconds: one second plus two periods of the first electrode's high-pass cutoff, or
        /// four seconds when the cutoff is zero or negative. For a cutoff of 10: 1000000 + 2 ×
        /// 100000 = 1200000 µs, that is 1200 ms.
        /// </summary>
        private long GetFilterWait()
        {
            var hpCutOff = Settings.OutputStreamElectrodeData.Entities.First().HighPassFilterCutOffFrequency;

            if (hpCutOff > 0)
            {
                return Tools.Convert.Time("1 s") + 2 * (long)(1e6 / (double)hpCutOff);
            }

            return Tools.Convert.Time("4 s");
        }

        /// <summary>
        /// Reset when BootHeadstage finishes linking; until GetFilterWait has passed since then,
        /// chunks carry a +500 offset.
        /// </summary>
        private DateTime lastLinkTime = DateTime.Now;
        /// <summary>
        /// Counts built chunks; chunks 0, 10, 20 and so on get the peak, which at integer division
        /// goes 5000, 10000, 15000, 20000, 15000, 10000, 5000 deep.
        /// </summary>
        private int chunkNumber;

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // While data is discarded no chunk is made, but the timer is re-armed, so chunks come
            // again once Discard is cleared.
            if (Discard)
            {
                timer.Enabled = true;
                return;
            }

            var startTime = DateTime.Now;

            // Samples per chunk follow the tick: a tick of 50 µs gives 100000 / 50 = 2000 samples,
            // and a sampling rate of 1e6 / 50 = 20000 Hz for the sinusoid.
            var samples = (int)(dataChunkDuration / Settings.Tick);
            double amplitude = 700;
            double frequency = 50;

            // Uniform values in [0, 1) shifted and scaled to integer noise of about ±5.
            var noise = MathNet.Numerics.Generate.Uniform(samples).Select(x => (int)((x - 0.5) * 10)).ToArray();
            var sinus = MathNet.Numerics.Generate.Sinusoidal(samples, 1e6 / Settings.Tick, frequency, amplitude);

            int[] oneChunkWithSomePeaks;
            // Within the settling time after the last link, the whole chunk is raised by 500
            // before truncation to int.
            if ((startTime - lastLinkTime) < TimeSpan.FromMilliseconds(GetFilterWait() / 1000.0))
            {
                oneChunkWithSomePeaks = sinus.Zip(noise, (s, n) => (int)(s + n + 500.0)).ToArray();
            }
            else
            {
                oneChunkWithSomePeaks = sinus.Zip(noise, (s, n) => (int)(s + n)).ToArray();
            }

            // One peak a second (in every tenth chunk, a beat rate of 1 Hz), falling in four samples
            // and rising in four, far beyond the spike (±5 SD) and beat (-10 SD) thresholds.
            if (chunkNumber++ % 10 == 0)
                for (int i = 0; i < 7; i++)
                    oneChunkWithSomePeaks[samples / 2 + i] -= 20000 * (4 - Math.Abs(i - 3)) / 4;

            // Zero samples, used for both digital inputs and the digital output.
            int[] oneChunkWithoutPeaks = new int[samples];

            Dictionary<int, int[]> electrodes = new Dictionary<int, int[]>();
            // Every electrode and aux channel shares the same array instance, so changing one
            // channel's samples would change all of them. Keys run from ChannelOffset to
            // ChannelOffset + 287.
            for (int ch = 0; ch < 288; ch++)
            {
                electrodes.Add(ch + ChannelOffset, oneChunkWithSomePeaks);
            }

            Dictionary<int, int[]> aux = new Dictionary<int, int[]>();
            for (int ch = 0; ch < 8; ch++)
            {
                aux.Add(ch, oneChunkWithSomePeaks);
            }

            Dictionary<int, int[]> dioIn = new Dictionary<int, int[]>();
            for (int bit = 0; bit < 2; bit++)
            {
                dioIn.Add(bit, oneChunkWithoutPeaks);
            }

            Dictionary<int, int[]> dioOut = new Dictionary<int, int[]>();
            dioOut.Add(0, oneChunkWithoutPeaks);

            var data = new Data();

            List<int> channelIDs;
            // The stream is locked while its IDs are read, as the entity list is also accessed
            // from other code.
            lock (Settings.OutputStreamElectrodeData)
            {
                channelIDs = Settings.OutputStreamElectrodeData.Entities.GetIDs();
            }

            // Only IDs requested by the output stream are filled. With ChannelOffset 0 and
            // channelNumberOffset 0, IDs 0 to 287 get data and ID 300 is skipped.
            foreach (int id in channelIDs)
            {
                if (electrodes.ContainsKey(id - channelNumberOffset))
                {
                    data.Electrode[id] = electrodes[id - channelNumberOffset];
                }
            }

            // Aux IDs are looked up unshifted, so only IDs 0 to 7 get data.
            foreach (int id in Settings.OutputStreamAuxiliaryData.Entities.GetIDs())
            {
                if (aux.ContainsKey(id))
                {
                    data.Auxiliary[id] = aux[id];
                }
            }

            //the digital channels have IDs 1,2 and 3
            data.Digital[1] = dioOut.Values.First();
            data.Digital[2] = dioIn[0];
            data.Digital[3] = dioIn[1];

            dataQueue.Add(data);

            var duration = DateTime.Now - startTime;

            // Subtracts the build time from the 100 ms period, with at least 1 ms: a build of 30
            // ms gives an interval of 70 ms.
            timer.Interval = Math.Max(1, 100 - duration.TotalMilliseconds);
            // AutoReset is off, so the timer is re-armed only here (and while data is discarded).
            timer.Enabled = true;
        }

        internal void SetChannelNumberOffset(int offset)
        {
            channelNumberOffset = offset;
        }

        public void Finish()
        {
            // Only stops the timer; the queue and isRunning stay as they are.
            timer.Stop();
        }

        public void SwitchFromPassThroughToWaitingForStartTrigger()
        {
            //nothing to do here
        }

        public void ResumeWaitingForStartTrigger()
        {
            //nothing to do here
        }

        public bool Initialize()
        {
            // Tick and conversion factor are set before the aux channels are built, as
            // InitializeAuxStream copies both into each channel.
            Settings.SetTick(Settings.Tick);
            Settings.SetConversionFactor(59_604);
            Settings.ADCBits = 24;

            // Only the available list is cleared; the output stream's digital list is added to
            // without clearing.
            Settings.AvailableDigitalDataChannels.Entities.Clear();
            InitializeDigitalChannel(1, "STG Sideband Data");
            InitializeDigitalChannel(2, "Digital In Data");
            InitializeDigitalChannel(3, "Digital Out Data");
            InitializeAuxStream(8);

            SetFilter(new FilterSummary(1000) { FilterFamily = FilterSummary.enFilterFamily.Butterworth, Order = 2 },
                      new FilterSummary(3500000) { FilterFamily = FilterSummary.enFilterFamily.Butterworth, Order = 4 });

            return true;
        }

        /// <summary>
        /// The same InfoChannel instance goes into both the available list and the output stream.
        /// </summary>
        private void InitializeDigitalChannel(int chID, string label)
        {
            var ch = new InfoChannel
            {
                ID = chID,
                Label = label,
                GroupID = -1,
                HighPassFilterCutOffFrequency = -1,
                HighPassFilterOrder = -1,
                HighPassFilterType = "undefined",
                LowPassFilterCutOffFrequency = -1,
                LowPassFilterOrder = -1,
                LowPassFilterType = "undefined",
                ADZero = 0,
                ConversionFactor = 1,
                Tick = Settings.Tick,
                RawDataType = enRawDataType.Int32_t,
                ADCBits = -1,
                Unit = new Unit(enUnit.None, 0),
            };

            Settings.AvailableDigitalDataChannels.Entities.Add(ch);
            Settings.OutputStreamDigitalData.Entities.Add(ch);
        }

        /// <summary>
        /// Builds channels with IDs 0 to nChannels - 1, labelled "Aux0" and upward, and adds each
        /// to both aux lists.
        /// </summary>
        private void InitializeAuxStream(int nChannels)
        {
            for (int i = 0; i < nChannels; i++)
            {
                var ch = new InfoChannel
                {
                    ID = i,
                    Label = "Aux" + i,
                    GroupID = -1,
                    HighPassFilterCutOffFrequency = -1,
                    HighPassFilterOrder = -1,
                    HighPassFilterType = "undefined",
                    LowPassFilterCutOffFrequency = -1,
                    LowPassFilterOrder = -1,
                    LowPassFilterType = "undefined",
                    ADZero = 0,
                    ConversionFactor = Settings.ConversionFactor,
                    Tick = Settings.Tick,
                    RawDataType = enRawDataType.Int32_t,
                    ADCBits = 24,
                    Unit = new Unit(enUnit.Volt, Settings.SignalExponent),
                };

                Settings.AvailableAuxiliaryDataChannels.Entities.Add(ch);
                Settings.OutputStreamAuxiliaryData.Entities.Add(ch);
            }
        }

        /// <summary>
        /// Stops the timer without changing isRunning, so Start does nothing until Stop is called,
        /// and Resume restarts chunk creation.
        /// </summary>
        public void Pause()
        {
            timer.Stop();
            EvtAcquisitionState?.Invoke(this, new AcquisitionStateEventArgs(currentTimeStamp, enAcquisitionState.Pause, "Paused"));
        }

        public void ReadOutFilterSettings()
        {
            //nothing to do here
        }

        public void Resume()
        {
            timer.Start();
            EvtAcquisitionState?.Invoke(this, new AcquisitionStateEventArgs(currentTimeStamp, enAcquisitionState.Resume, "Resumed"));
        }
        private bool isRunning = false;

        /// <summary>
        /// The isRunning guard makes repeated calls do nothing; the queue is cleared and restarted
        /// so no chunk of an earlier run is delivered with the new timestamps.
        /// </summary>
        public void Start()
        {
            if (!isRunning)
            {
                currentTimeStamp = 0;
                dataQueue.Clear();
                dataQueue.Start();
                isRunning = true;
                EvtAcquisitionState?.Invoke(this, new AcquisitionStateEventArgs(0, enAcquisitionState.Start, "Started"));
                // As the device's acquisition (MultiwellDataSource.StartAcq), chunks come only after the
                // start is reported: the Screen starts its experiment and recorder there, from time 0.
                timer.Start();
            }
        }

        public void DownloadDigitalOut(int bit, long duration)
        {
            //nothing to do here
        }

        public void StartStopDigitalOut(int bit, bool start)
        {
            //nothing to do here
        }

        public void StartManual()
        {
            Start();
        }

        public void Stop()
        {
            if (isRunning)
            {
                timer.Stop();
                // Breaking the queue ends delivery, and the next Start restarts it.
                dataQueue.Break();
                isRunning = false;
                EvtAcquisitionState?.Invoke(this, new AcquisitionStateEventArgs(currentTimeStamp, enAcquisitionState.Finished, "Stopped"));
            }
        }

        public void MakeHighpassFilterPermanent()
        {
            //nothing to do here
        }

        public void MakeLowpassFilterPermanent()
        {
            //nothing to do here
        }

        public void SetFilter(FilterSummary hpFilter, FilterSummary lpFilter)
        {
            Settings.SetFilter(hpFilter, lpFilter);
        }

        /// <summary>
        /// The constructor sets IsLinked, so this runs only after PowerDownHeadstage. It returns at
        /// once, and the power event fires 2 s later and the link 1 s after that, on a pool thread.
        /// </summary>
        public void BootHeadstage()
        {
            if (IsLinked)
                return;

            Task.Run(async () =>
            {
                await Task.Delay(2000);

                IsPowered = true;
                
                EvtHeadstagePower?.Invoke(this, new MultiwellDataSource.PowerEventArgs(IsPowered));

                await Task.Delay(1000);

                IsLinked = true;
                // Restarts the settling window in which chunks carry the +500 offset.
                lastLinkTime = DateTime.Now;
            });
        }

        public void PowerDownHeadstage()
        {
            IsPowered = false;
            IsLinked = false;
            
            EvtHeadstagePower?.Invoke(this, new MultiwellDataSource.PowerEventArgs(IsPowered));
        }

        /// <summary>
        /// Returns the flag that the constructor and SetIFBIOLevel set to true.
        /// </summary>
        public bool HasCorrectIFBIOLevel()
        {
            return HasIFBIOLevel;
        }

        public void SetIFBIOLevel()
        {
            HasIFBIOLevel = true;
        }

        public void SignalStopTriggerFound()
        {
            EvtExperimentStopTriggerFound?.Invoke(this, EventArgs.Empty);
        }

        public void SignalStartTriggerFound()
        {
            EvtExperimentStartTriggerFound?.Invoke(this, EventArgs.Empty);
        }

        public void SwitchToPassThroughAndResumeWaitingForStartTrigger()
        {
            return;
        }

        public void PowerHeadstageAndWaitIfNecessary()
        {
            // Always throws NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// One chunk's samples per stream, keyed by channel ID.
        /// </summary>
        private class Data
        {
            public Dictionary<int, int[]> Electrode { get; }

            public Dictionary<int, int[]> Digital { get; }

            public Dictionary<int, int[]> Auxiliary { get; }

            public Data()
            {
                Electrode = new Dictionary<int, int[]>();
                Digital = new Dictionary<int, int[]>();
                Auxiliary = new Dictionary<int, int[]>();
            }
        }
    }
}
