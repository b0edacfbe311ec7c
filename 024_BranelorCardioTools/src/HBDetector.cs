/*
 * Detects heartbeats in a stream of integer samples for one channel and reports each beat's
 * extremes, steepest fall and beat-to-beat interval through events. Chunks passed to AddRawData go
 * into a ring buffer, and the buffer's new-data handler does the work under the updateSetting
 * lock. In signal-defined mode the first chunks only feed a threshold estimate. After that, Detect
 * scans each chunk for a steep rise. Once half the search interval has passed a detection,
 * ExtractHB reads the window around it from the buffer and raises EvtNaPeak and EvtHBTimeStamp.
 * Detection state carries over from chunk to chunk, while setters recompute derived sample counts
 * and the raw amplitude threshold under the same lock.
 */
using System;
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.MathTools;
using JetBrains.Annotations;

namespace Branelor.CardioTools
{
    public class HBDetector : CardioTool
    {
        /// <summary>
        /// Selects which point of an extracted beat (minimum, maximum or steepest fall)
        /// GetHBTimeStampEventArgs reports as the beat time and amplitude; the constructor sets
        /// Minimum.
        /// </summary>
        public enHBTimeStampType HBTimeStampType { get; set; }
        /// <summary>
        /// Minimum time after a detection before Detect looks for the next one, in the same time
        /// units as Tick; 10000 by default.
        /// </summary>
        public long DeadTime
        {
            get { return deadTime; }
            set
            {
                lock (updateSetting)
                {
                    deadTime = value;
                }
            }
        }
        /// <summary>
        /// Time per sample; every timestamp in Detect and ExtractHB is derived as a chunk or window
        /// start plus index times Tick.
        /// </summary>
        public long Tick
        {
            get { return tick; }
            set
            {
                lock (updateSetting)
                {
                    tick = value;
                    if (tick != 0)
                    {
                        // Rise times become sample counts by integer division, e.g. MinRiseTime
                        // 3000 or 3500 with Tick 1000 both give 3; a Tick of 0 leaves the old
                        // counts until a nonzero Tick arrives.
                        minRiseTimeTicks = (int) (MinRiseTime/tick);
                        maxRiseTimeTicks = (int) (MaxRiseTime/tick);
                    }
                }
            }
        }
        /// <summary>
        /// Multiplier from raw sample counts to the amplitude units stored in NaPeak; it also
        /// divides the user threshold down to raw counts.
        /// </summary>
        public long ConversionFactor
        {
            get { return conversionFactor; }
            set
            {
                lock (updateSetting)
                {
                    conversionFactor = value;

                    if (hbDetectMode == enHBDetectMode.UserDefinedThreshold && conversionFactor != 0)
                    {
                        // Long division truncates before the cast: threshold 2500 with factor 1000
                        // gives minAmpDiff 2.
                        minAmpDiff = (int)(userDefinedThreshold / conversionFactor);
                    }
                }
            }
        }
        /// <summary>
        /// Only the tick count derived here is used by Detect; while Tick is 0 it keeps its
        /// previous value.
        /// </summary>
        public long MaxRiseTime
        {
            get { return maxRiseTime; }
            set
            {
                lock (updateSetting)
                {
                    maxRiseTime = value;
                    if (Tick != 0)
                    {
                        maxRiseTimeTicks = (int) (MaxRiseTime/Tick);
                    }
                }
            }
        }

        public long MinRiseTime
        {
            get { return minRiseTime; }
            set
            {
                lock (updateSetting)
                {
                    minRiseTime = value;
                    if (Tick != 0)
                    {
                        minRiseTimeTicks = (int) (MinRiseTime/Tick);
                    }
                }
            }
        }
        /// <summary>
        /// Threshold in converted amplitude units; it becomes minAmpDiff only in
        /// UserDefinedThreshold mode and, in this setter, only for a positive ConversionFactor.
        /// </summary>
        public long UserDefinedThreshold
        {
            get { return userDefinedThreshold; }
            set
            {
                lock (updateSetting)
                {
                    userDefinedThreshold = value;

                    if (hbDetectMode == enHBDetectMode.UserDefinedThreshold && conversionFactor > 0)
                    {
                        minAmpDiff = (int)(userDefinedThreshold / conversionFactor);
                    }
                }
            }
        }
        /// <summary>
        /// Multiplier applied to the standard deviation of the collected samples to form minAmpDiff
        /// in signal-defined mode.
        /// </summary>
        public long SignalDefinedThreshold
        {
            get { return signalDefinedThreshold; }
            set
            {
                lock (updateSetting)
                {
                    signalDefinedThreshold = value;
                }
                // Dropping the collected samples and raising setThreshold makes the following
                // chunks start a new estimate with the changed setting.
                dataThreshold.Clear();
                if (hbDetectMode == enHBDetectMode.SignalDefinedThreshold)
                {
                    setThreshold = true;
                }
            }
        }
        /// <summary>
        /// Length of the sample stretch collected for the signal-defined threshold, in Tick units;
        /// 500000 by default.
        /// </summary>
        public long SignalDefinedThresholdDuration
        {
            get { return signalDefinedThresholdDuration; }
            set
            {
                lock (updateSetting)
                {
                    signalDefinedThresholdDuration = value;
                }
                dataThreshold.Clear();
                if (hbDetectMode == enHBDetectMode.SignalDefinedThreshold)
                {
                    setThreshold = true;
                }
            }
        }
        /// <summary>
        /// Width of the window ExtractHB reads around a detection; half of it is also how long
        /// Detect waits past a detection before extracting, and how far progress reports lag the
        /// chunk end.
        /// </summary>
        public long DetectSearchInterval
        {
            get { return detectSearchInterval; }
            set
            {
                lock (updateSetting)
                {
                    detectSearchInterval = value;
                }
            }
        }
        /// <summary>
        /// Changing the mode runs Reset, so detection restarts and, in signal-defined mode, a new
        /// threshold estimate begins.
        /// </summary>
        public enHBDetectMode HBDetectMode
        {
            get { return hbDetectMode; }
            set
            {
                lock (updateSetting)
                {
                    hbDetectMode = value;
                }
                
                Reset();
            }
        }
        /// <summary>
        /// Global searches the whole extraction window for extremes; Local walks outward from the
        /// middle along the falling edge.
        /// </summary>
        public enHBMinMaxMode HBMinMaxMode
        {
            get { return hbMinMaxMode; }
            set
            {
                lock (updateSetting)
                {
                    hbMinMaxMode = value;
                }
            }
        }

        public int SignalExponent
        {
            get
            {
                return signalExponent;
            }

            set
            {
                if (signalExponent != value)
                {
                    // The old exponent is still in place here, so the threshold is scaled by 10 to
                    // the power old minus new: going from -9 to -6 turns 4000000 into 4000;
                    // assigning through the property also recomputes minAmpDiff.
                    UserDefinedThreshold = (long) (UserDefinedThreshold*Math.Pow(10, (signalExponent-value)));
                    signalExponent = value;
                }
            }
        }

        /// <summary>
        /// -1 means no beat has been reported since the last reset, so the next beat gets no RR
        /// interval.
        /// </summary>
        private long lastTimeStamp = -1;
        /// <summary>
        /// Guards the settings and the values derived from them; Detect and ExtractHB copy what
        /// they need while holding it.
        /// </summary>
        private object updateSetting = new object();
        /// <summary>
        /// Passed to TBUtil.Ave together with the collected threshold samples.
        /// </summary>
        private const int outlier = 3;
        /// <summary>
        /// Raw samples gathered for the signal-defined threshold; they remain after the estimate
        /// and are cleared only by Reset or the threshold setters.
        /// </summary>
        private List<double> dataThreshold = new List<double>();
        private enHBDetectMode hbDetectMode = enHBDetectMode.SignalDefinedThreshold;
        private enHBMinMaxMode hbMinMaxMode = enHBMinMaxMode.Global;
        private long signalDefinedThresholdDuration = 500000;
        /// <summary>
        /// Time covered so far by the collected samples, grown by one Tick per sample.
        /// </summary>
        private long currentThresholdTime;
        private long userDefinedThreshold;
        private long signalDefinedThreshold;
        private long minRiseTime;
        private long maxRiseTime;
        /// <summary>
        /// While true, incoming chunks feed CalculateThreshold instead of Detect.
        /// </summary>
        private bool setThreshold = true;
        private int minRiseTimeTicks ;
        private int maxRiseTimeTicks;

        /// <summary>
        /// Together with extractHB this forms the detector state: either searching for a rise, or
        /// waiting to extract the beat found at lastDetectionTime.
        /// </summary>
        private bool detectHB = true;
        private bool extractHB;
        /// <summary>
        /// Timestamp of the sample at the latest detection; the dead time is counted from it.
        /// </summary>
        private long lastDetectionTime;
        private long detectSearchInterval = 10000;
        private long deadTime = 10000;
        private long tick;
        private long conversionFactor;
        /// <summary>
        /// Threshold in raw sample counts that Detect compares against rise differences.
        /// </summary>
        private int minAmpDiff;
        private RingBuffer<int> buffer;
        private int signalExponent = -9;
        private const int bufferSize = 50;

        public event Action<NaPeakEventArgs> EvtNaPeak;

        public event Action<HBTimeStampEventArgs> EvtHBTimeStamp;
        public event Action<ProgressEventArgs> EvtProgress;

        /// <summary>
        /// Only the buffer event is wired here; Tick, the rise times and the thresholds start at
        /// zero and are supplied through the properties.
        /// </summary>
        public HBDetector(int chID, int exponent=-9)
        {
            ChID = chID;
            signalExponent = exponent;
            HBTimeStampType = enHBTimeStampType.Minimum;
            buffer = new RingBuffer<int>();
            buffer.EvtNewData += OnBufferEvtNewData;
        }

        /// <summary>
        /// Runs for each chunk written to the buffer and holds the lock for the whole step, so
        /// locked setter code waits until the chunk is processed.
        /// </summary>
        private void OnBufferEvtNewData(object sender,
                                        RingBuffer<int>.NewDataEventArgs e)
        {
            lock (updateSetting)
            {
                if (setThreshold)
                {
                    // Keeps collecting until CalculateThreshold returns false; the chunk that
                    // completes the estimate is not also scanned for beats.
                    setThreshold = CalculateThreshold(buffer.GetCurrentChunk());
                    return;
                }
                try
                {
                    Detect(buffer.GetCurrentChunk());

                    // Half the search interval is subtracted because a beat is extracted only
                    // after data that far past its detection has arrived, so earlier times are
                    // finished.
                    long progressTimeStamp = e.To - detectSearchInterval/2;
                    if (progressTimeStamp > 0)
                    {
                        EvtProgress?.Invoke(new ProgressEventArgs(ChID,
                                                                  progressTimeStamp));
                    }
                }
                catch (Exception)
                {
                    // Any exception from detection, extraction or an event subscriber ends the
                    // handling of this chunk without propagating further.
                    return;
                }
            }
        }



        /// <summary>
        /// Returns true while more samples are needed. Example: Tick 1000 and duration 500000
        /// collect 500 samples; at the 500th, minAmpDiff becomes SignalDefinedThreshold times the
        /// stdDev from TBUtil.Ave, and the rest of that chunk is ignored. With Tick 0 or less
        /// nothing is collected and the result stays true.
        /// </summary>
        private bool CalculateThreshold(DataChunk<int> dataChunk)
        {
            lock (updateSetting)
            {
                bool calcul = true;
                if (Tick>0)
                {
                    foreach (var dat in dataChunk.Data)
                    {
                        dataThreshold.Add(dat);
                        currentThresholdTime += Tick;

                        if (currentThresholdTime >= signalDefinedThresholdDuration)
                        {
                            var result = TBUtil.Ave(dataThreshold.ToArray(), outlier);
                            minAmpDiff = (int) (signalDefinedThreshold*result.stdDev);
                            calcul = false;
                            break;
                        }
                    }
                }
                if (!calcul)
                {
                    // Zeroing the counted time lets a later estimate start from scratch.
                    currentThresholdTime = 0;
                }
                return calcul;
            }
        }

        /// <summary>
        /// Looks for a sample whose rise over the last minRiseTimeTicks samples exceeds minAmpDiff
        /// while the rise over the last maxRiseTimeTicks samples stays below it, then extracts that
        /// beat once half the search interval has passed; because the state lives in fields, a
        /// detection near a chunk end is extracted in a later chunk.
        /// </summary>
        private void Detect(DataChunk<int> dataChunk)
        {
            long localDeadTime;
            int localMinRiseTimeTicks;
            int localMaxRiseTimeTicks;
            int localMinAmpDiff;

            // Copies the settings once so the whole scan uses one consistent set of values.
            lock (updateSetting)
            {
                localDeadTime = deadTime;
                localMinRiseTimeTicks = minRiseTimeTicks;
                localMaxRiseTimeTicks = maxRiseTimeTicks;
                localMinAmpDiff = minAmpDiff;
            }

            // Time just past the last sample: a chunk starting at 200000 with 50 samples and Tick
            // 1000 ends at 250000.
            long chunkTimeStampTo = dataChunk.TimeStamp + dataChunk.Data.Length*Tick;
            // Earliest time for the next detection: with lastDetectionTime 100000 and DeadTime
            // 10000, samples at or before 110000 are skipped.
            long localDetectionTime = lastDetectionTime + localDeadTime;

            if (detectHB && localDetectionTime > chunkTimeStampTo)
            {
                return;
            }

            int startIndex = 0;

            if (detectHB && localDetectionTime > dataChunk.TimeStamp)
            {
                // Jumps to the sample at that time: with chunk start 100000, Tick 1000 and
                // detection time 110000 the scan starts at index 10, which still fails the strict
                // test below, so index 11 is the first candidate.
                startIndex = (int) ((localDetectionTime - dataChunk.TimeStamp)/Tick);
            }
         

            var data = dataChunk.Data;

            for (int i = startIndex; i < data.Length; i++)
            {
                if (detectHB)
                {
                    // detection search
                    if (dataChunk.TimeStamp + Tick*i > localDetectionTime)
                    {
                        int amplitudeDifference = 0;
                        // When the look-back reaches before this chunk, the sample comes from the
                        // buffer's previous chunk: i 2 with 5 ticks back uses index Length minus 3
                        // there; without a previous chunk, or with one too short, the difference
                        // stays 0.
                        if (i - localMaxRiseTimeTicks < 0)
                        {
                            var previousChunk = buffer.GetPreviousChunk();
                            if (previousChunk != null)
                            {
                                int previousIndex = previousChunk.Data.Length - (localMaxRiseTimeTicks - i);
                                if (previousIndex >= 0)
                                {
                                    amplitudeDifference = data[i] -
                                                          previousChunk.Data[previousIndex];
                                }
                            }
                        }
                        else
                        {
                            amplitudeDifference = data[i] -
                                                  data[i - localMaxRiseTimeTicks];
                        }

                        // Same look-back, over the shorter minimum rise time.
                        int minAmplitudeDifference = 0;
                        if (i - localMinRiseTimeTicks < 0)
                        {
                            var previousChunk = buffer.GetPreviousChunk();
                            if (previousChunk != null)
                            {
                                int previousIndex = previousChunk.Data.Length - (localMinRiseTimeTicks - i);
                                if (previousIndex >= 0)
                                {
                                    minAmplitudeDifference = data[i] -
                                                             previousChunk.Data[previousIndex];
                                }
                            }
                        }
                        else
                        {
                            minAmplitudeDifference = data[i] -
                                                     data[i - localMinRiseTimeTicks];
                        }

                        // With minAmpDiff 100, a rise of 150 over the short window and 80 over the
                        // long one counts as a detection; a missing look-back gives 0, which
                        // passes the long-window test for any positive threshold.
                        if (amplitudeDifference < localMinAmpDiff &&
                            minAmplitudeDifference > localMinAmpDiff)
                        {
                            // In extraction mode the remaining samples only mark time until the
                            // window past this detection is complete.
                            lastDetectionTime = dataChunk.TimeStamp + Tick*i;
                            detectHB = false;
                            extractHB = true;
                        }
                    }
                }
                else
                {
                    // Waits for a sample more than half the search interval after the detection,
                    // so the buffer holds the whole window centred on it.
                    if (extractHB && dataChunk.TimeStamp + i*Tick -
                        lastDetectionTime >
                        detectSearchInterval/2)
                    {
                        ExtractHB(lastDetectionTime,
                                  detectSearchInterval);
                        detectHB = true;
                        extractHB = false;
                        // The dead time restarts from the detection, not from the current sample;
                        // if it reaches past this chunk, the rest of the chunk is skipped.
                        localDetectionTime = lastDetectionTime + localDeadTime;
                        if (localDetectionTime > chunkTimeStampTo)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the DetectSearchInterval window centred on the detection, finds the maximum, the
        /// minimum and the steepest sample-to-sample fall, and scales amplitudes by the conversion
        /// factor; nothing is emitted when the buffer returns null or when minimum and maximum
        /// share a timestamp or a value.
        /// </summary>
        private void ExtractHB(long detectionTimeStamp,
                               long detectSearchInterval)
        {
            int minAmplitude = int.MaxValue;
            long minTimeStamp = 0;
            int maxAmplitude = int.MinValue;
            long maxTimeStamp = 0;
            int maxSlopeAmplitude = 0;
            int maxSlope = 0;
            long maxSlopeTimeStamp = 0;
            long localConversionFactor;

            lock (updateSetting)
            {
                localConversionFactor = conversionFactor;
            }

            long searchIntervalFrom = detectionTimeStamp - detectSearchInterval/2;
            long searchIntervalTo = detectionTimeStamp + detectSearchInterval/2;
            var heartBeat = buffer.Read(searchIntervalFrom,
                                        searchIntervalTo);

            if (heartBeat == null)
            {
                return;
            }

            if (hbMinMaxMode == enHBMinMaxMode.Global)
            {
                // Strict comparisons keep the first occurrence of each extreme; maxSlope starts at
                // 0, so only falls are recorded, and the first step compares a sample with itself.
                int previousValue = heartBeat[0];
                for (int i = 0; i < heartBeat.Length; i++)
                {
                    int currentValue = heartBeat[i];
                    if (currentValue > maxAmplitude)
                    {
                        maxAmplitude = currentValue;
                        // Timestamps assume the returned array starts at searchIntervalFrom.
                        maxTimeStamp = searchIntervalFrom + i*tick;
                    }
                    if (currentValue < minAmplitude)
                    {
                        minAmplitude = currentValue;
                        minTimeStamp = searchIntervalFrom + i*tick;
                    }

                    int amplitudeDifference = currentValue - previousValue;
                    previousValue = currentValue;

                    if (amplitudeDifference < maxSlope)
                    {
                        maxSlope = amplitudeDifference;
                        maxSlopeAmplitude = currentValue;
                        maxSlopeTimeStamp = searchIntervalFrom + i*tick;
                    }
                }
            }
            else if (hbMinMaxMode == enHBMinMaxMode.Local)
            {
                // Walks right from just past the middle down the falling edge to the first rise,
                // taking the minimum and steepest fall, then walks left up to the first drop,
                // taking the maximum.
                int middle = heartBeat.Length/2 + 1; //eine Stelle r. v Mitte

                int previousValue;

                //Ab Mitte nach rechts durchlaufen
                previousValue = heartBeat[middle];
                for (int i = middle; i < heartBeat.Length; i++)
                {
                    int currentValue = heartBeat[i];

                    if (currentValue > previousValue) //Suche aufsteigend
                        break;
                    if (currentValue < minAmplitude)
                    {
                        minAmplitude = currentValue;
                        minTimeStamp = searchIntervalFrom + i*tick;
                    }

                    int amplitudeDifference = currentValue - previousValue;
                    if (amplitudeDifference < maxSlope)
                    {
                        maxSlope = amplitudeDifference;
                        maxSlopeAmplitude = currentValue;
                        maxSlopeTimeStamp = searchIntervalFrom + i*tick;
                    }

                    previousValue = currentValue;
                }
                //Ab Mitte nach links durchlaufen
                previousValue = heartBeat[middle];
                // Both walks include the middle sample, so on a signal still rising at the middle
                // the minimum and maximum both land there and no peak is emitted.
                for (int i = middle; i >= 0; i--)
                {
                    int currentValue = heartBeat[i];

                    if (currentValue < previousValue) //Suche abfallend
                        break;
                    if (currentValue > maxAmplitude)
                    {
                        maxAmplitude = currentValue;
                        maxTimeStamp = searchIntervalFrom + i*tick;
                    }
                    previousValue = currentValue;
                }
            }

            if (minTimeStamp != maxTimeStamp &&
                maxAmplitude != minAmplitude)
            {
                NaPeak naPeak = new NaPeak(SignalExponent);
                naPeak.MaximumAmplitude = maxAmplitude*localConversionFactor;
                naPeak.MaximumTimeStamp = maxTimeStamp;
                naPeak.MinimumAmplitude = minAmplitude*localConversionFactor;
                naPeak.MinimumTimeStamp = minTimeStamp;
                naPeak.SlopeAtAmplitude = maxSlopeAmplitude*localConversionFactor;
                naPeak.SlopeAtTimeStamp = maxSlopeTimeStamp;
                // Steepest fall per tick in converted units, divided by 10 to the power -6 minus
                // the exponent: fall -20, factor 1000, exponent -9 and Tick 100 give
                // -20*1000/1000/100 = -0.2.
                naPeak.Slope = maxSlope*(double) localConversionFactor/Math.Pow(10,
                                                                                -6 - signalExponent)/tick;
                
                EvtNaPeak?.Invoke(new NaPeakEventArgs(ChID,
                                                      naPeak));

                var heartBeatTimeStamp = GetHBTimeStampEventArgs(naPeak);
                // lastTimeStamp is updated before the event is raised, so the next beat's RR
                // interval is measured from this one.
                lastTimeStamp = heartBeatTimeStamp.HBTimeStamp;
                EvtHBTimeStamp?.Invoke(heartBeatTimeStamp);
            }
        }

        /// <summary>
        /// Entry point for samples; threshold estimation and detection run in the buffer's new-data
        /// handler.
        /// </summary>
        public void AddRawData(DataChunk<int> dataChunk)
        {
            buffer.Write(dataChunk);
        }

        public class NaPeakEventArgs : EventArgs
        {
            public int ChID { get; }
            public NaPeak HBNaPeak { get; }

            public NaPeakEventArgs(int chID,
                                   NaPeak hbNaPeak)
            {
                ChID = chID;
                HBNaPeak = hbNaPeak;
            }
        }

        public class HBTimeStampEventArgs : EventArgs
        {
            public int ChID { get; }
            public long HBTimeStamp { get; }
            public long HBAmplitude { get; }

            /// <summary>
            /// Interval to the previous beat; non-positive values were already turned into null by
            /// the constructor.
            /// </summary>
            [CanBeNull]
            public long? HBRRI
            {
                get
                {
                    return (hbRRI > 0) ? hbRRI : null;
                }
            }

            private readonly long? hbRRI;

            [CanBeNull]
            public double? HeartRate
            {
                // 1e6 divided by the interval: an interval of 800000 gives 1.25, and a null
                // interval gives null.
                get { return (HBRRI > 0) ? 1e6/HBRRI : null; }
            }

            public HBTimeStampEventArgs(int chID,
                                        long hbTimeStamp,
                                        long hbAmplitude,
                                        long? hbRRI)
            {
                ChID = chID;
                HBTimeStamp = hbTimeStamp;
                HBAmplitude = hbAmplitude;
                this.hbRRI = hbRRI > 0 ? hbRRI : null;
            }
        }

        /// <summary>
        /// Takes the beat time and amplitude from the NaPeak according to HBTimeStampType and
        /// measures the RR interval from lastTimeStamp without updating it (ExtractHB does that):
        /// previous 1000000 and current 1800000 give 800000. An unlisted type leaves both values at
        /// -1.
        /// </summary>
        public HBTimeStampEventArgs GetHBTimeStampEventArgs(NaPeak naPeak)
        {
            long timeStamp = -1;
            long amplitude = -1;

            switch (HBTimeStampType)
            {
                    case enHBTimeStampType.Minimum:
                    timeStamp = naPeak.MinimumTimeStamp;
                    amplitude = naPeak.MinimumAmplitude;
                    break;
                    case enHBTimeStampType.Maximum:
                    timeStamp = naPeak.MaximumTimeStamp;
                    amplitude = naPeak.MaximumAmplitude;
                    break;
                    case enHBTimeStampType.MaxSlope:
                    timeStamp = naPeak.SlopeAtTimeStamp;
                    amplitude = naPeak.SlopeAtAmplitude;
                    break;
            }

            long? hbRRI = null;
            if (lastTimeStamp != -1)
            {
                hbRRI = timeStamp - lastTimeStamp;
            }

            return new HBTimeStampEventArgs(ChID,
                                            timeStamp,
                                            amplitude,
                                            hbRRI);
        }

        /// <summary>
        /// Restarts detection and forgets the last beat, keeping buffered data. Signal-defined mode
        /// starts a new threshold estimate and sets lastDetectionTime to the estimate duration, so
        /// the first detection must lie after that duration plus DeadTime. User-defined mode
        /// detects at once, with minAmpDiff taken from the user threshold.
        /// </summary>
        public override void Reset()
        {
            lock (updateSetting)
            {
                dataThreshold.Clear();

                lastTimeStamp = -1;
                detectHB = true;
                extractHB = false;
                if (hbDetectMode == enHBDetectMode.SignalDefinedThreshold)
                {
                    setThreshold = true;
                    lastDetectionTime = signalDefinedThresholdDuration;
                    
                }
                else
                {
                    setThreshold = false;
                    lastDetectionTime = 0;
                    if (conversionFactor != 0)
                    {
                        minAmpDiff = (int)(userDefinedThreshold / conversionFactor);
                    }
                }
            }
        }

        /// <summary>
        /// Reinitialises the buffer with bufferSize and the Tick current at the time of the call,
        /// and returns to detection; lastDetectionTime and the threshold are kept.
        /// </summary>
        public void ResetBuffer()
        {
            lock (updateSetting)
            {
                buffer.Reset(bufferSize,
                             Tick);
                detectHB = true;
                extractHB = false;
            }
        }

        /// <summary>
        /// Clears the last beat and detection times, so the next beat has no RR interval and
        /// detection may begin after DeadTime.
        /// </summary>
        public void ResetDetectionTime()
        {
            lock (updateSetting)
            {
                lastTimeStamp = -1;
                lastDetectionTime = 0;
            }
        }

        /// <summary>
        /// TimeStampTo is the chunk end minus half the search interval, as raised from the buffer
        /// handler.
        /// </summary>
        public class ProgressEventArgs : EventArgs
        {
            public int ChID { get; }
            public long TimeStampTo { get; }

            public ProgressEventArgs(int chID,
                                     long timeStampTo)
            {
                ChID = chID;
                TimeStampTo = timeStampTo;
            }
        }
    }
}
