/*
 * Finds the largest and smallest sample in a time window after each heartbeat in a raw sample
 * stream and keeps running statistics of where and how high they fall. Start sets the window
 * relative to a heartbeat and turns on intake. AddRawData writes chunks into a ring buffer,
 * AddHBTimeStamp arms one window, and the buffer's new-data event runs SearchForT once the
 * buffered range covers it. SearchForT optionally smooths the window and accepts each extreme only
 * inside the window's middle. It folds accepted extremes into running means and deviations,
 * disarms, and raises a per-window and a cumulative event.
 */
using System;
using System.Linq;
using Branelor.DataStream;
using Branelor.MathTools;

namespace Branelor.CardioTools
{
    public class TDetectorRaw : CardioTool
    {
        public event Action<TDetectionStatisticsEventArgs> EvtTDetectionStatistics;

        public event Action<MinMaxInRawDataEventArgs> EvtTDetectionSingleMinMax;

        /// <summary>
        /// Passed with Tick to the ring buffer whenever Reset or ResetBuffer sizes it.
        /// </summary>
        private const int bufferSize = 50;

        private long tick = 100;
        public long Tick
        {
            get { return tick; }
            set { tick = value; }
        }

        private bool running;
        public bool Running
        {
            get { return running; }
        }
        
        private RingBuffer<int> buffer = new RingBuffer<int>();

        /// <summary>
        /// True while one window is armed; further heartbeats are ignored until it is cleared.
        /// </summary>
        private bool analyzing;
        /// <summary>
        /// Span of data taken in since Start, reported with the statistics; Stop sets both back to
        /// -1.
        /// </summary>
        private long analysisStartedTimeStamp = -1;
        private long analysisStoppedTimeStamp = -1;

        private int pointsToAverage = 1;
        public int PointsToAverage
        {
            get { return pointsToAverage; }
            // Ignored while running and for values below 1, so the smoothing width stays fixed
            // during a run.
            set
            {
                lock (updateSettings)
                {
                    if (!this.running)
                    {
                        if (value > 0)
                        {
                            pointsToAverage = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Window bounds relative to the heartbeat, set by Start; the absolute pair is the
        /// heartbeat plus these, or -1 when no window is armed.
        /// </summary>
        private long searchFromRelative = -1;
        private long searchToRelative = -1;

        private long searchFromAbsolute = -1;
        private long searchToAbsolute = -1;

        /// <summary>
        /// Running mean, deviation and count for the extremes' timestamps and amplitudes, each with
        /// the sum of squares of accepted values for its deviation; Reset zeroes them all.
        /// </summary>
        private AveResult maxTimeStamp = new AveResult();
        private long sumOfSquaredValuesMaxTS = -1;
        private AveResult maxAmplitude = new AveResult();
        private long sumOfSquaredValuesMaxAmp = -1;
        private AveResult minTimeStamp = new AveResult();
        private long sumOfSquaredValuesMinTS = -1;
        private AveResult minAmplitude = new AveResult();
        private long sumOfSquaredValuesMinAmp = -1;

        private readonly object updateSettings = new object();

        public TDetectorRaw(int channelID)
        {
            ChID = channelID;
            this.PointsToAverage = 1;
            this.buffer.EvtNewData += this.OnBufferEvtNewData; 
        }

        public void Start(long searchIntervalFrom, long searchIntervalTo)
        {
            lock (updateSettings)
            {
                searchFromRelative = searchIntervalFrom;
                searchToRelative = searchIntervalTo;
                searchFromAbsolute = -1;
                searchToAbsolute = -1;
                // Clearing analyzing here drops any window still armed from before Stop.
                analyzing = false;
                running = true;  
            }
        }

        public void Stop()
        {
            lock (updateSettings)
            {
                running = false;
                buffer.Reset();
                analysisStartedTimeStamp = -1;
                analysisStoppedTimeStamp = -1;
            }
        }

        public void AddRawData(DataChunk<int> chunk)
        {
            if (running == true)
            {
                if (this.analysisStartedTimeStamp == -1)
                {
                    this.analysisStartedTimeStamp = chunk.TimeStamp;
                }

                // Timestamp just after the chunk's last sample: a chunk at 1000 with 20 samples
                // and Tick 100 ends at 3000.
                this.analysisStoppedTimeStamp = chunk.TimeStamp + chunk.Data.Length * Tick;

                this.buffer.Write(chunk);
            }
        }

        public void AddHBTimeStamp(long hbTimeStamp)
        {
            lock (updateSettings)
            {
                if (running == true)
                {
                    if (analyzing == false)
                    {
                        // Only the first heartbeat while idle arms a window: heartbeat 5000 with
                        // relative bounds 300 and 800 gives 5300 to 5800.
                        this.analyzing = true;

                        this.searchFromAbsolute = hbTimeStamp + this.searchFromRelative;
                        this.searchToAbsolute = hbTimeStamp + this.searchToRelative;
                    }
                }
            }
        }

        private void OnBufferEvtNewData(object sender, RingBuffer<int>.NewDataEventArgs e)
        {
            if (!this.analyzing)
            {
                return;
            }

            // Searches once the event's From..To range covers the whole window. A window that
            // starts before From is dropped instead, so the next heartbeat can arm a new one;
            // otherwise the check repeats on later data.
            if (e.From <= this.searchFromAbsolute && e.To >= this.searchToAbsolute)
            {
                SearchForT();
            }
            else
            {
                if (this.searchFromAbsolute < e.From)
                {
                    this.searchFromAbsolute = -1; 
                    this.searchToAbsolute = -1;
                    this.analyzing = false;
                }
            }
        }

        private void SearchForT()
        {
            long currentMax = long.MinValue;
            long timeStampMax = -1;
            long currentMin = long.MaxValue;
            long timeStampMin = -1;

            lock (updateSettings) 
            {
                int[] data = this.buffer.Read(this.searchFromAbsolute, this.searchToAbsolute);

                // Moving average over pointsToAverage samples, kept in a small ring indexed by i
                // modulo N. The result is N - 1 samples shorter, so the window must hold at least
                // N samples; N 3 and 1, 2, 6, 3 give 3 and 3.67, rounded to 3 and 4.
                if (this.pointsToAverage > 1)
                {
                    int[] averagedData = new int[data.Length - this.pointsToAverage + 1];
                    int[] chunk = new int[this.pointsToAverage];
                    for (int i = 0; i < data.Length; i++)
                    {
                        // add channel to circular buffer of size N
                        chunk[i % this.pointsToAverage] = data[i];

                        // if buffer is full, average over values in buffer
                        if (i >= this.pointsToAverage - 1)
                        {
                            double average = 0.0;
                            foreach (int value in chunk)
                            {
                                average += value;
                            }
                            average = average / this.pointsToAverage;
                            // add at the beginning of the array
                            averagedData[i + 1 - this.pointsToAverage] = (int)Math.Round(average);
                        }
                    }

                    data = averagedData.ToArray();
                }

                for (int i = 0; i < data.Length; i++)
                {
                    // Strict comparisons keep the earliest of equal extremes.
                    if (data[i] > currentMax)
                    {
                        currentMax = data[i];
                        // Adds half the averaging width in whole samples, so N 3 adds 1 tick and N
                        // 4 adds 2, placing an averaged value at its window's middle.
                        timeStampMax = this.searchFromAbsolute + ((i + this.pointsToAverage / 2) * this.Tick);
                    }
                    if (data[i] < currentMin)
                    {
                        currentMin = data[i];
                        timeStampMin = this.searchFromAbsolute + ((i + this.pointsToAverage / 2) * this.Tick);
                    }
                }

                // make sure the search interval is not too small and located in the middle +- 5%
                long interval5Percent = (long)((this.searchToAbsolute - this.searchFromAbsolute) / 100.0 * 5.0);
                // An extreme counts only strictly inside the window less 5% at each end,
                // truncated: window 5300 to 5800 accepts 5326 to 5774.
                long searchFromAbsoluteChecked = this.searchFromAbsolute + interval5Percent;
                long searchToAbsoluteChecked = this.searchToAbsolute - interval5Percent;
                // check if values are inside of search interval
                bool isMaxPeak = (timeStampMax > searchFromAbsoluteChecked && timeStampMax < searchToAbsoluteChecked);
                bool isMinPeak = (timeStampMin > searchFromAbsoluteChecked && timeStampMin < searchToAbsoluteChecked);
                // Twice the truncated 5% is always below a positive window length, so this holds
                // only when the window's end is not after its start; both extremes are then
                // accepted.
                if (searchFromAbsoluteChecked >= searchToAbsoluteChecked)
                {
                    // set p bool in order to evaluate p values filled with signal flat line
                    isMaxPeak = true;
                    isMinPeak = true;
                }

                if (isMaxPeak)
                {
                    // transform timestamp back from absolute to relative
                    timeStampMax = timeStampMax - this.searchFromAbsolute + this.searchFromRelative;
                    // The timestamp is now relative to the heartbeat, so 5450 in the window above
                    // becomes 450, and the amplitude is scaled by ConversionFactor.
                    currentMax = currentMax * this.ConversionFactor;

                    this.maxTimeStamp.samples++;
                    // Incremental mean: (old mean × (n - 1) + value) / n.
                    this.maxTimeStamp.mean = ((this.maxTimeStamp.mean * (this.maxTimeStamp.samples - 1)) + timeStampMax) / this.maxTimeStamp.samples;
                    // The deviation is computed before this value's square joins the sum, since
                    // CalculateStdDev adds that square itself.
                    this.maxTimeStamp.stdDev = this.CalculateStdDev(this.sumOfSquaredValuesMaxTS, timeStampMax, this.maxTimeStamp.mean, this.maxTimeStamp.samples);
                    this.sumOfSquaredValuesMaxTS += timeStampMax * timeStampMax;

                    this.maxAmplitude.samples++;
                    this.maxAmplitude.mean = ((this.maxAmplitude.mean * (this.maxAmplitude.samples - 1)) + currentMax) / this.maxAmplitude.samples;
                    this.maxAmplitude.stdDev = this.CalculateStdDev(this.sumOfSquaredValuesMaxAmp, currentMax, this.maxAmplitude.mean, this.maxAmplitude.samples);
                    this.sumOfSquaredValuesMaxAmp += currentMax * currentMax;
                }

                if (isMinPeak)
                {
                    // transform timestamp back from absolute to relative
                    timeStampMin = timeStampMin - this.searchFromAbsolute + this.searchFromRelative;
                    currentMin = currentMin * this.ConversionFactor;

                    this.minTimeStamp.samples++;
                    this.minTimeStamp.mean = ((this.minTimeStamp.mean * (this.minTimeStamp.samples - 1)) + timeStampMin) / this.minTimeStamp.samples;
                    this.minTimeStamp.stdDev = this.CalculateStdDev(this.sumOfSquaredValuesMinTS, timeStampMin, this.minTimeStamp.mean, this.minTimeStamp.samples);
                    this.sumOfSquaredValuesMinTS += timeStampMin * timeStampMin;

                    this.minAmplitude.samples++;
                    this.minAmplitude.mean = ((this.minAmplitude.mean * (this.minAmplitude.samples - 1)) + currentMin) / this.minAmplitude.samples;
                    this.minAmplitude.stdDev = this.CalculateStdDev(this.sumOfSquaredValuesMinAmp, currentMin, this.minAmplitude.mean, this.minAmplitude.samples);
                    this.sumOfSquaredValuesMinAmp += currentMin * currentMin;
                }

                // Disarm so the next heartbeat can start a new window.
                this.searchFromAbsolute = -1; 
                this.searchToAbsolute = -1;
                this.analyzing = false;
            }

            // Raised for every searched window. For an extreme that failed the range check, the
            // timestamp is still absolute and the amplitude unscaled, and an empty window reports
            // -1 timestamps.
            if (this.EvtTDetectionSingleMinMax != null)
            {
                this.EvtTDetectionSingleMinMax(new MinMaxInRawDataEventArgs(ChID, timeStampMax, currentMax, timeStampMin, currentMin));
            }

            if (this.EvtTDetectionStatistics != null)
            {
                // Cumulative results since the last Reset, each rounded half away from zero to a
                // whole number, sent with the span of data taken in since Start.
                QTIntervalRaw statistics = new QTIntervalRaw();
                statistics.Maximum.Samples = this.maxTimeStamp.samples;
                statistics.Maximum.AmplitudeMean = (long)Math.Round(this.maxAmplitude.mean, MidpointRounding.AwayFromZero);
                statistics.Maximum.AmplitudeStdDev = (long)Math.Round(this.maxAmplitude.stdDev, MidpointRounding.AwayFromZero);
                statistics.Maximum.TimeStampMean = (long)Math.Round(this.maxTimeStamp.mean, MidpointRounding.AwayFromZero);
                statistics.Maximum.TimeStampStdDev = (long)Math.Round(this.maxTimeStamp.stdDev, MidpointRounding.AwayFromZero);
                statistics.Minimum.Samples = this.minTimeStamp.samples;
                statistics.Minimum.AmplitudeMean = (long)Math.Round(this.minAmplitude.mean, MidpointRounding.AwayFromZero);
                statistics.Minimum.AmplitudeStdDev = (long)Math.Round(this.minAmplitude.stdDev, MidpointRounding.AwayFromZero);
                statistics.Minimum.TimeStampMean = (long)Math.Round(this.minTimeStamp.mean, MidpointRounding.AwayFromZero);
                statistics.Minimum.TimeStampStdDev = (long)Math.Round(this.minTimeStamp.stdDev, MidpointRounding.AwayFromZero);

                EvtTDetectionStatistics(new TDetectionStatisticsEventArgs(ChID, this.analysisStartedTimeStamp, this.analysisStoppedTimeStamp, statistics));
            }
        }

        /// <summary>
        /// Sample standard deviation from the sum of squares, sqrt((Σx² - n·mean²) / (n - 1)),
        /// truncated to a whole number. For 400 then 500: (160000 + 250000 - 2 × 450²) / 1 = 5000,
        /// sqrt about 70.7, returned as 70. A single sample gives 0.
        /// </summary>
        private double CalculateStdDev(long oldSum, long newValue, double newMean, int newSampleCount)
        {
            if (newSampleCount == 1)
            {
                return 0.0;
            }
            // sqrt((oldSum + newValue^2 - newSamplecount * newMean^2) / (newSamplecount - 1))
            return (long)Math.Sqrt(((double)oldSum + (double)(newValue * newValue) - newSampleCount * newMean * newMean) / (newSampleCount - 1));
        }

        /// <summary>
        /// Stops intake, clears the statistics and any armed window, then resizes the buffer with
        /// the current Tick; analysisStartedTimeStamp and analysisStoppedTimeStamp are left as they
        /// are.
        /// </summary>
        public override void Reset()
        {
            lock (updateSettings)
            {
                this.running = false;

                this.maxTimeStamp.mean = 0;
                this.maxTimeStamp.stdDev = 0;
                this.maxTimeStamp.samples = 0;
                this.sumOfSquaredValuesMaxTS = 0;
                this.maxAmplitude.mean = 0;
                this.maxAmplitude.stdDev = 0;
                this.maxAmplitude.samples = 0;
                this.sumOfSquaredValuesMaxAmp = 0;

                this.minTimeStamp.mean = 0;
                this.minTimeStamp.stdDev = 0;
                this.minTimeStamp.samples = 0;
                this.sumOfSquaredValuesMinTS = 0;
                this.minAmplitude.mean = 0;
                this.minAmplitude.stdDev = 0;
                this.minAmplitude.samples = 0;
                this.sumOfSquaredValuesMinAmp = 0;

                this.searchFromAbsolute = -1;
                this.searchToAbsolute = -1;
                this.analyzing = false;

                this.buffer.Reset(bufferSize, this.Tick);
            }
        }

        /// <summary>
        /// Like Reset but keeps running and the statistics; only the armed window is cleared and
        /// the buffer resized.
        /// </summary>
        public void ResetBuffer()
        {
            lock (updateSettings)
            {
                this.searchFromAbsolute = -1;
                this.searchToAbsolute = -1;
                this.analyzing = false;
                this.buffer.Reset(bufferSize, this.Tick);
            }
        }

        public class TDetectionStatisticsEventArgs : EventArgs
        {
            public int ChannelID { get; private set; }
            public long From { get; private set; }
            public long To { get; private set; }
            public QTIntervalRaw TDetectionStatistics { get; private set; }

            public TDetectionStatisticsEventArgs(int channelID, long from, long to, QTIntervalRaw tDetectionStatistics)
            {
                ChannelID = channelID;
                From = from;
                To = to;
                TDetectionStatistics = tDetectionStatistics;
            }
        }

        public class MinMaxInRawDataEventArgs : EventArgs
        {
            public int ChannelID { get; private set; }
            public long MaxTimeStamp { get; private set; }
            public long MaxAmplitude { get; private set; }
            public long MinTimeStamp { get; private set; }
            public long MinAmplitude { get; private set; }

            public MinMaxInRawDataEventArgs(int channelID, long maxTimeStamp, long maxAmplitude, long minTimeStamp, long minAmplitude)
            {
                ChannelID = channelID;
                MaxTimeStamp = maxTimeStamp;
                MaxAmplitude = maxAmplitude;
                MinTimeStamp = minTimeStamp;
                MinAmplitude = minAmplitude;
            }
        }
    }
}
