/*
 * Trims the stored average for one channel of one well to the pre/post window in the averager
 * settings, for every segment of every dose, and writes the shorter average back into the shared
 * results. Averages that are missing or have zero samples are skipped. A requested window wider
 * than the stored one throws. Cancellation is checked only before each dose.
 */
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using System;
using System.Threading;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
    class CardioAverageChannelRunner : BaseInstrumentChannelRunner
    {
        public CardioAverageChannelRunner(ResultsCompound results, AveragerAnalysisSettings settings, WellIdentifier well, int chID)
            : base(results, settings, well, chID)
        {

        }

        public override void Run(CancellationToken token)
        {
            foreach (var stimulus in this.results.Doses.Keys)
            {
                if (token.IsCancellationRequested) return;

                foreach (var segment in results.Doses[stimulus].Wells[this.well].Segments.Values)
                {

                    var ra = segment.Channels[this.channelID].GetResultAddress();
                    var avg = this.results.GetAverage(ra);
                    if (avg == null) continue;
                    if (avg.Samples == 0) continue;

                    // Negating makes the window start at or before zero, so both bounds compare as
                    // signed offsets.
                    long preInterval = -(analyzerSettings as AveragerAnalysisSettings).PreInterval;      // us, must be negative, signed!
                    long postInterval = (analyzerSettings as AveragerAnalysisSettings).PostInterval;    // us, signed!


                    // Trimming can only shrink the window, e.g. stored -500..1000 with requested
                    // -200..500 passes.
                    if ((preInterval < avg.PreInterval) || (postInterval > avg.PostInterval))
                    {
                        throw new ArgumentOutOfRangeException("token", "Pre and post interval can not be larger than the current settings!");
                    }

                    // Window length in ticks, e.g. (200 + 500) / 100 = 7 samples.
                    var size = (-preInterval + postInterval) / analyzerSettings.Tick;
                    var mean = new int[size];
                    var stdDev = new int[size];


                    // Offset of the new start inside the stored arrays, e.g. |(-500 - -200) / 100|
                    // = 3.
                    var idx = Math.Abs((avg.PreInterval - preInterval) / analyzerSettings.Tick);
                    Array.Copy(avg.Mean, idx, mean, 0, size);
                    Array.Copy(avg.StdDev, idx, stdDev, 0, size);

                    // From, To and Samples carry over unchanged; only the window and arrays
                    // change.
                    var newAvg = new Average(avg.From, avg.To, mean, stdDev, avg.Samples, preInterval, postInterval);
                    this.results.SetAverage(ra, newAvg);
                }
            }
        }


    }
}
