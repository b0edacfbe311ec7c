/*
 * Finds T extremes in one heartbeat interval. Detect cuts a search window out of the interval and
 * takes a smoothed first derivative with DiffQTScreenStyle, which is built on
 * LineFitQTScreenStyle. ExtractMajorPeaks groups the slopes into same-sign runs and keeps the
 * strong ones. FindTExtrema then places a maximum or minimum between each close pair of opposite
 * runs. Three events report the window with its derivative, every detection, and the one detection
 * chosen by TDetectionMode. The whole pass and every settings setter share one lock, and the last
 * window, derivative and major peaks stay in fields until the next Detect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MathTools;

namespace Branelor.CardioTools
{
    public class TDetectorAve : CardioTool
    {
        public event TComponentSearchIntervalEventHandler EvtTComponentSearchInterval;

        public event TDetectionsEventHandler EvtTDetections;

        public event TDetectionEventHandler EvtTDetection;

        /// <summary>
        /// Guards the settings and the whole Detect pass; Detect raises its events while holding
        /// it, so a handler on another thread that sets a property waits until Detect returns.
        /// </summary>
        private object updateSetting = new object();

        private long tick;
        /// <summary>
        /// Time between samples, in the same units as the offsets and preHBInterval; Detect divides
        /// by it, so it must not be zero.
        /// </summary>
        public long Tick
        {
            get { return tick; }
            set { lock (this.updateSetting) { tick = value; } }
        }

        private long conversionFactor;
        /// <summary>
        /// Scales samples only inside the derivative; detection amplitudes are read from the raw
        /// window and stay unscaled.
        /// </summary>
        public long ConversionFactor
        {
            get { return conversionFactor; }
            set { lock (this.updateSetting) { conversionFactor = value; } }
        }

        /// <summary>
        /// Set together with the stop offset only through SetSearchInterval, under the lock, so
        /// Detect never sees one new and one old offset.
        /// </summary>
        private long searchIntervalStartOffset;
        public long SearchIntervalStartOffset
        {
            get { return searchIntervalStartOffset; }
            private set { searchIntervalStartOffset = value; }
        }

        private long searchIntervalStopOffset;
        public long SearchIntervalStopOffset
        {
            get { return searchIntervalStopOffset; }
            private set { searchIntervalStopOffset = value; }
        }

        /// <summary>
        /// Samples taken on each side of the centre in the derivative's line fit; 0 means a plain
        /// two-point difference.
        /// </summary>
        private int firstDiffNeighbours = 1;
        public int FirstDiffNeighbours
        {
            get { return firstDiffNeighbours; }
            set { lock (this.updateSetting) { firstDiffNeighbours = value; } }
        }

        /// <summary>
        /// Exposed in thousandths: setting 1500 stores 1.5, and the getter rounds back with
        /// Convert.ToInt32, so the default 1.0 reads as 1000.
        /// </summary>
        private double peakFactor = 1.0;
        public int PeakFactor
        {
            get { return Convert.ToInt32(peakFactor * 1000.0); }
            set { lock (this.updateSetting) { peakFactor = value / 1000.0; } }
        }

        /// <summary>
        /// Largest gap allowed between the end of one major derivative peak and the start of the
        /// next for FindTExtrema to pair them.
        /// </summary>
        private long interPeakNoiseTime;
        public long InterPeakNoiseTime
        {
            get { return interPeakNoiseTime; }
            set { lock (this.updateSetting) { interPeakNoiseTime = value; } }
        }

        /// <summary>
        /// Shortest run, in time units, that a derivative peak needs to count as major.
        /// </summary>
        private long minPeakDuration;
        public long MinPeakDuration
        {
            get { return minPeakDuration; }
            set { lock (this.updateSetting) { minPeakDuration = value; } }
        }

        private enTDetectionTarget detectionMode;
        public enTDetectionTarget TDetectionMode
        {
            get { return detectionMode; }
            set { lock (this.updateSetting) { detectionMode = value; } }
        }

        /// <summary>
        /// Results of the last Detect; each call allocates new arrays, so arrays already handed to
        /// event subscribers are not overwritten.
        /// </summary>
        private long[] roi;
        private long roiTimeStamp;

        private double[] firstDerivative;
        private long firstDerivativeTimeStamp;

        private Peak[] firstDerivativeMajorPeaks;

        public TDetectorAve()
        {
            ChID = -1;
        }

        public override void Reset()
        {
        }

        public void SetSearchInterval(long startOffset, long stopOffset)
        {
            lock (this.updateSetting)
            {
                this.SearchIntervalStartOffset = startOffset;
                this.SearchIntervalStopOffset = stopOffset;
            }
        }

        public void Detect(long[] hbInterval, long preHBInterval)
        {
            lock (this.updateSetting)
            {
                // calc search interval indices
                long siStart = (preHBInterval + this.SearchIntervalStartOffset) / this.Tick;
                // Indices count from the start of hbInterval: preHBInterval 200, offsets 100 and
                // 400, Tick 10 give indices 30 to 60, a 30-sample window. The stop offset must not
                // lie before the start offset, or the allocation below throws.
                long siStop = (preHBInterval + this.SearchIntervalStopOffset) / this.Tick;

                this.roi = new long[siStop - siStart];

                // store search interval for TUI displaying
                for (long i = siStart; i < siStop; i++)
                {
                    this.roi[i - siStart] = hbInterval[i];
                }
                // Timestamps from here on are relative to the point preHBInterval into hbInterval,
                // so the window starts at the start offset itself.
                this.roiTimeStamp = this.SearchIntervalStartOffset;

                // if interval length is too small, abord!
                if (this.roi.Length < 2)
                {
                    // Leaves roi updated but raises no event and keeps the earlier derivative and
                    // peaks.
                    return;
                }

                // calculate first derivative
                this.firstDerivative = DiffQTScreenStyle(this.roi, this.FirstDiffNeighbours, this.Tick, this.ConversionFactor);
                // The first slope is centred FirstDiffNeighbours samples into the window, so the
                // derivative's timestamp is shifted by that many ticks; with 0 neighbours it stays
                // at the window start.
                this.firstDerivativeTimeStamp = this.roiTimeStamp + this.FirstDiffNeighbours * this.Tick;

                // raise event search interval covered
                if (this.EvtTComponentSearchInterval != null)
                {
                    this.EvtTComponentSearchInterval(this, new TComponentSearchIntervalEventArgs(this.ChID, this.roi, this.roiTimeStamp, this.firstDerivative, this.firstDerivativeTimeStamp));
                }

                // extract major peaks out of first derivative (amplitude and duration above threshold)
                this.firstDerivativeMajorPeaks = ExtractMajorPeaks(this.firstDerivative, this.firstDerivativeTimeStamp, tick, this.peakFactor, this.minPeakDuration);

                // searches the cut out for T dips and T maxima
                TDetection[] tDetections = FindTExtrema(this.roi, this.roiTimeStamp, this.firstDerivativeMajorPeaks, this.tick, this.interPeakNoiseTime);

                // raise event all detection are evaluated
                if (this.EvtTDetections != null)
                {
                    this.EvtTDetections(this, new TDetectionsEventArgs(this.ChID, tDetections));
                }

                // raise event only the selected (by detection target) detection found
                if (this.EvtTDetection != null)
                {
                    // Default reported when nothing qualifies: amplitude 0, timestamp -1, so
                    // subscribers can test TimeStamp for -1.
                    TDetection target = new TDetection();
                    target.Amplitude = 0;
                    target.TimeStamp = -1;

                    switch (this.TDetectionMode)
                    {
                        case enTDetectionTarget.GlobalExtremum:
                            // Largest absolute amplitude of either type; the strict comparison
                            // keeps the first of equal ones, and an amplitude of 0 never replaces
                            // the default.
                            foreach (var tDetection in tDetections)
                            {
                                if (Math.Abs(tDetection.Amplitude) > Math.Abs(target.Amplitude))
                                {
                                    target = tDetection;
                                }
                            }
                            break;
                        case enTDetectionTarget.GlobalMax:
                            // Starting from amplitude 0 means only maxima above 0 can be chosen;
                            // GlobalMin likewise takes only minima below 0.
                            foreach (var tDetection in tDetections)
                            {
                                if (tDetection.Amplitude > target.Amplitude && tDetection.Type == enTDetectionType.Maximum)
                                {
                                    target = tDetection;
                                }
                            }
                            break;
                        case enTDetectionTarget.GlobalMin:
                            foreach (var tDetection in tDetections)
                            {
                                if (tDetection.Amplitude < target.Amplitude && tDetection.Type == enTDetectionType.Minimum)
                                {
                                    target = tDetection;
                                }
                            }
                            break;
                        case enTDetectionTarget.LatestMax:
                            // Latest by timestamp; starting from -1 means a detection whose
                            // relative timestamp is -1 or earlier is never picked.
                            foreach (var tDetection in tDetections)
                            {
                                if (tDetection.TimeStamp > target.TimeStamp && tDetection.Type == enTDetectionType.Maximum)
                                {
                                    target = tDetection;
                                }
                            }
                            break;
                        case enTDetectionTarget.LatestMin:
                            foreach (var tDetection in tDetections)
                            {
                                if (tDetection.TimeStamp > target.TimeStamp && tDetection.Type == enTDetectionType.Minimum)
                                {
                                    target = tDetection;
                                }
                            }
                            break;
                        case enTDetectionTarget.LatestDetection:
                            foreach (var tDetection in tDetections)
                            {
                                if (tDetection.TimeStamp > target.TimeStamp)
                                {
                                    target = tDetection;
                                }
                            }
                            break;
                        // PeakToBaseline and any other value end here and report the default
                        // target.
                        default:
                            break;
                    }


                    // Raised whenever there is a subscriber, also when no detection qualified.
                    this.EvtTDetection(this, new TDetectionEventArgs(this.ChID, target));
                }
            }
        }

        /// <summary>
        /// Splits the slopes into runs of one sign, negative or non-negative, and keeps runs whose
        /// summed slope is large and long enough. Each run is keyed by its start timestamp in four
        /// dictionaries holding the sum, the duration, the most extreme slope and that slope's
        /// timestamp. Tick must be positive, or two runs would share a key and Add would throw.
        /// </summary>
        private Peak[] ExtractMajorPeaks(double[] slopes, long timeStamp, long tick, double peakFactor, double minimumPeakDuration)
        {
            var peaks = new Dictionary<long, double>(); // peak timestamp and integral value
            var durations = new Dictionary<long, long>(); // peak timestamp and duration
            var extremaAmplitudes = new Dictionary<long, double>(); // peak timestamps and extrema amplitudes
            var extremaTimeStamps = new Dictionary<long, long>(); // peak timestamps and extrema timestamps
            bool negativeSlopesDetected;
            // Seeding the sign from the first slope means index 0 never counts as a sign change,
            // so the first run adds into the entry created below at the start timestamp.
            if (slopes[0] < 0)
            {
                negativeSlopesDetected = true;
            }
            else
            {
                negativeSlopesDetected = false;
            }
            long peakTimeStamp = timeStamp;
            peaks.Add(timeStamp, 0); // initialize with same timestamp as in slopes
            durations.Add(timeStamp, 0);
            extremaAmplitudes.Add(timeStamp, 0);
            // Unlike later runs, the first run's extreme timestamp starts at 0; it stays 0 only if
            // every slope in that run is 0.
            extremaTimeStamps.Add(timeStamp, 0);

            // step through 1st derivative
            for (int i = 0; i < slopes.Length; i++)
            {
                // A non-negative slope after negative ones, or the reverse below, opens a new run
                // at this sample's timestamp.
                if (negativeSlopesDetected && slopes[i] >= 0)        // positive peak (sign change)
                {
                    negativeSlopesDetected = false;
                    peakTimeStamp = timeStamp + (i * tick);
                    peaks.Add(peakTimeStamp, 0);
                    durations.Add(peakTimeStamp, 0);
                    extremaAmplitudes.Add(peakTimeStamp, 0);
                    extremaTimeStamps.Add(peakTimeStamp, peakTimeStamp);
                }

                if (!negativeSlopesDetected && slopes[i] < 0)        // negative peak (sign change)
                {
                    negativeSlopesDetected = true;
                    peakTimeStamp = timeStamp + (i * tick);
                    peaks.Add(peakTimeStamp, 0);
                    durations.Add(peakTimeStamp, 0);
                    extremaAmplitudes.Add(peakTimeStamp, 0);
                    extremaTimeStamps.Add(peakTimeStamp, peakTimeStamp);
                }

                peaks[peakTimeStamp] += slopes[i];
                durations[peakTimeStamp] += tick;
                // Extremes start at 0, so the first slope of a negative run always replaces it,
                // while a run of all-zero slopes keeps 0 and its start timestamp.
                if ((negativeSlopesDetected && slopes[i] < extremaAmplitudes[peakTimeStamp]) ||
                    (!negativeSlopesDetected && slopes[i] > extremaAmplitudes[peakTimeStamp]))
                {
                    extremaAmplitudes[peakTimeStamp] = slopes[i];
                    extremaTimeStamps[peakTimeStamp] = timeStamp + (i * tick);
                }
            }

            // calculate ave and std dev of peaks
            double ave = 0.0;
            double sum2 = 0.0;
            foreach (var value in peaks.Values)
            {
                ave += value;
                sum2 += Math.Pow(value, 2.0);
            }

            int nbOfPeaks = peaks.Count;
            // Mean and sample standard deviation of the signed run sums. With a single run both
            // the numerator and the divisor are 0, the deviation is NaN, and no run passes the
            // test below.
            double PHPPeakAve = ave / nbOfPeaks;
            double PHPPeakStdDev = Math.Sqrt((sum2 - (nbOfPeaks * Math.Pow(PHPPeakAve, 2.0))) / (nbOfPeaks - 1));

            // keep only peaks above ave + n * std dev
            var majorPeaks = new List<Peak>();
            foreach (var dict in peaks)
            {
                // The absolute sum is tested against the signed mean: sums 10, -12, 2, -1 give
                // mean -0.25 and deviation about 9.11. With factor 1 the threshold is about 8.86,
                // so only the runs of 10 and -12 stay, provided each lasts the minimum duration.
                if (Math.Abs(dict.Value) > PHPPeakAve + (peakFactor * PHPPeakStdDev) && durations[dict.Key] >= minimumPeakDuration)
                {
                    Peak majorPeak = new Peak();
                    majorPeak.StartTimeStamp = dict.Key;
                    majorPeak.Integral = dict.Value;
                    majorPeak.Duration = durations[dict.Key];
                    majorPeak.PeakAmplitude = extremaAmplitudes[dict.Key];
                    majorPeak.PeakTimeStamp = extremaTimeStamps[dict.Key];
                    majorPeaks.Add(majorPeak);
                }
            }

            return majorPeaks.ToArray();
        }

        /// <summary>
        /// Walks pairs of neighbouring major peaks, taking the next one as later in time. A pair
        /// within noiseTime with opposite signed sums yields a maximum (positive then negative) or
        /// a minimum (negative then positive) in the middle of the gap between them. Same-sign or
        /// distant pairs yield nothing, and fewer than two peaks give an empty result.
        /// </summary>
        private TDetection[] FindTExtrema(long[] cutout, long cutoutTimeStamp, Peak[] firstDerivativePeaks, long tick, long noiseTime)
        {
            var tDetections = new List<TDetection>();
            var maxPeakLocations = new List<long>();
            for (int i = 0; i < (firstDerivativePeaks.Length - 1); i++)
            {
                Peak currentPeak = firstDerivativePeaks[i];
                Peak nextPeak = firstDerivativePeaks[i + 1];

                // The gap runs from the first sample after the current run to the next run's
                // start; 0 means the runs touch.
                if ((currentPeak.StartTimeStamp + currentPeak.Duration + noiseTime) >= nextPeak.StartTimeStamp)
                {
                    if (currentPeak.Integral > 0 && nextPeak.Integral < 0) // positive then negative
                    {
                        // Midpoint of the gap in whole ticks, with halves rounded away from zero.
                        // End 150, next start 190, tick 10 gives a 4-tick gap and so 170; a 3-tick
                        // gap rounds 1.5 up to 2 ticks.
                        long indexOfMax = nextPeak.StartTimeStamp - (currentPeak.StartTimeStamp + currentPeak.Duration);
                        indexOfMax /= tick;
                        indexOfMax = (long)Math.Round(indexOfMax / 2.0, MidpointRounding.AwayFromZero);
                        indexOfMax *= tick;
                        indexOfMax += currentPeak.StartTimeStamp + currentPeak.Duration;

                        TDetection tDetection = new TDetection();
                        tDetection.TimeStamp = indexOfMax;
                        // Slope timestamps already carry the FirstDiffNeighbours shift, so
                        // subtracting the window start lands on the roi sample at the centre of
                        // the fit.
                        tDetection.Amplitude = cutout[(indexOfMax - cutoutTimeStamp) / tick];
                        tDetection.Type = enTDetectionType.Maximum;

                        tDetections.Add(tDetection);
                        maxPeakLocations.Add(indexOfMax);
                    }
                    else if (currentPeak.Integral < 0 && nextPeak.Integral > 0) // negative then positive
                    {
                        long indexOfMin = nextPeak.StartTimeStamp - (currentPeak.StartTimeStamp + currentPeak.Duration);
                        indexOfMin /= tick;
                        indexOfMin = (long)Math.Round(indexOfMin / 2.0, MidpointRounding.AwayFromZero);
                        indexOfMin *= tick;
                        indexOfMin += currentPeak.StartTimeStamp + currentPeak.Duration;

                        TDetection tDetection = new TDetection();
                        tDetection.TimeStamp = indexOfMin;
                        tDetection.Amplitude = cutout[(indexOfMin - cutoutTimeStamp) / tick];
                        tDetection.Type = enTDetectionType.Minimum;

                        tDetections.Add(tDetection);
                        maxPeakLocations.Add(indexOfMin);
                    }
                }
            }

            tDetections.Sort();
            return tDetections.ToArray();
        }

        /// <summary>
        /// Each slope is the least-squares line through a sample and neighbours samples on each
        /// side, after scaling values by conversionFactor. The result has data.Length -
        /// 2*neighbours entries; with 0 neighbours it has data.Length - 1, each the difference of
        /// two consecutive samples over tick.
        /// </summary>
        private double[] DiffQTScreenStyle(long[] data, int neighbours, long tick, long conversionFactor)
        {
            double[] slopes;

            if (neighbours == 0)
            {
                slopes = new double[data.Length - 1];

                for (int i = 0; i < (data.Length - 1); i++)
                {
                    double[] tmpValue = new double[2];
                    tmpValue[0] = data[i] * conversionFactor;
                    tmpValue[1] = data[i + 1] * conversionFactor;
                    long[] tmpTS = new long[2];
                    tmpTS[0] = i * tick;
                    tmpTS[1] = (i + 1) * tick;
                    slopes[i] = LineFitQTScreenStyle(tmpTS, tmpValue);
                }
            }
            else
            {
                slopes = new double[data.Length - (2 * neighbours)];

                for (int i = neighbours; i < (data.Length - neighbours); i++)
                {
                    double[] tmpValue = new double[(2 * neighbours) + 1];
                    long[] tmpTS = new long[(2 * neighbours) + 1];
                    for (int j = 0; j <= (2 * neighbours); j++)
                    {
                        tmpValue[j] = data[i + j - neighbours] * conversionFactor;
                        // These times sit a constant 2*neighbours*tick past the samples' own
                        // positions, and a least-squares slope ignores a constant shift. For
                        // example, neighbours 1, tick 10 and values 0, 10, 40 give 400 / 200 = 2.
                        tmpTS[j] = (i + j + neighbours) * tick;
                    }
                    slopes[i - neighbours] = LineFitQTScreenStyle(tmpTS, tmpValue);
                }
            }
            return slopes;
        }

        /// <summary>
        /// Returns sum((t - mean t) * y) / sum((t - mean t)^2); since the centred times sum to
        /// zero, the mean of y need not be subtracted. If all times are equal the denominator is 0
        /// and the result is NaN or infinite.
        /// </summary>
        private double LineFitQTScreenStyle(long[] time, double[] data)
        {
            double b = 0;

            int n = data.Length;
            double sumX = 0;
            double sumY = 0;
            for (int i = 0; i < data.Length; i++)
            {
                sumX += time[i];
                sumY += data[i];
            }
            double TimeAve = sumX / n;
            double xmxAve = 0;
            double xmxAveSquare = 0;
            for (int i = 0; i < data.Length; i++)
            {
                xmxAve = time[i] - TimeAve;
                xmxAveSquare += xmxAve * xmxAve;
                b += xmxAve * data[i];
            }
            b = b / xmxAveSquare;

            return b;
        }


        /// <summary>
        /// Window and derivative with their start timestamps, both relative to the point
        /// preHBInterval into the interval.
        /// </summary>
        public class TComponentSearchIntervalEventArgs : EventArgs
        {
            public int ChID { get; private set; }

            public long[] SearchInterval { get; private set; }

            public long SearchIntervalTimeStamp { get; private set; }

            public double[] FirstDerivative { get; private set; }

            public long FirstDerivativeTimeStamp { get; private set; }

            public TComponentSearchIntervalEventArgs(int chID, long[] searchInterval, long searchIntervalTimeStamp, double[] firstDerivative,
                                                     long firstDerivativeTimeStamp)
            {
                ChID = chID;
                SearchInterval = searchInterval;
                SearchIntervalTimeStamp = searchIntervalTimeStamp;
                FirstDerivative = firstDerivative;
                FirstDerivativeTimeStamp = firstDerivativeTimeStamp;
            }
        }

        public class TDetectionsEventArgs : EventArgs
        {
            public int ChID { get; private set; }

            public TDetection[] TDetections { get; private set; }

            public TDetectionsEventArgs(int chID, TDetection[] tDetections)
            {
                ChID = chID;
                TDetections = tDetections;
            }
        }

        public class TDetectionEventArgs : EventArgs
        {
            public int ChID { get; private set; }

            public TDetection TDetection { get; private set; }

            public TDetectionEventArgs(int chID, TDetection tDetection)
            {
                ChID = chID;
                TDetection = tDetection;
            }
        }

        public delegate void TComponentSearchIntervalEventHandler(object sender, TComponentSearchIntervalEventArgs e);

        public delegate void TDetectionsEventHandler(object sender, TDetectionsEventArgs e);

        public delegate void TDetectionEventHandler(object sender, TDetectionEventArgs e);

    }
}
