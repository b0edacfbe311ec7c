/*
 * Finds two-dimensional heartbeat clusters in a well by grouping per-channel Na peaks that occur
 * close together in time, then attaches a propagation path to each cluster. The constructor
 * registers each channel's electrode position with both a ClusterAnalyzer and a PathAnalyzer. Run
 * walks every dose and segment of the well and clears that segment's stored 2D peaks. It then
 * feeds time-sorted peak batches to the cluster analyzer. The analyzer's EvtNaPeak2D handler
 * stores each result, with path data, under the segment address that Run last set in the shared
 * address field.
 */
using System.Collections.Generic;
using System.Threading;
using Branelor.CardioTools;
using Branelor.Multiwell.Cardio;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
    internal class Cardio2DWellRunner : BaseInstrumentWellRunner
    {
        private Branelor.CardioTools.ClusterAnalyzer hb2DDetector;
        private Branelor.CardioTools.PathAnalyzer pathAnalyzer;
        /// <summary>
        /// Shared between Run, GetPeakTimeStamps and OnNaPeak2D; it holds the segment currently
        /// being processed, so it must be set before any peaks are read or clusters are reported.
        /// </summary>
        private SegmentResultAddress address;
        /// <summary>
        /// Upper span of one batch, measured from the batch's first timestamp, in the units
        /// Convert.Time returns; peak timestamps are compared against it directly.
        /// </summary>
        private readonly long maxClusterSize = Convert.Time("100 ms");

        public Cardio2DWellRunner(ResultsCompound results, HB2DAnalysisSettings settings, WellIdentifier well, List<int> channels, GalmeNex.InfoWell wellInfo) : base(results, settings, well, channels)
        {
            hb2DDetector = new Branelor.CardioTools.ClusterAnalyzer(well.ID);
            hb2DDetector.EvtNaPeak2D += OnNaPeak2D;

            pathAnalyzer = new Branelor.CardioTools.PathAnalyzer();

            // Each channel must have a matching entry in wellInfo.RecordingElectrodes, because its
            // X/Y location is read from the Find result without a check.
            foreach (var channel in channels)
            {
                var location = wellInfo.RecordingElectrodes.Find(x => x.ChannelID == channel);
                hb2DDetector.AddChannel(channel, location.Location.X, location.Location.Y, true);
                pathAnalyzer.AddChannel(channel, location.Location.X, location.Location.Y);
            }

            UpdateDetectorSettings(settings);
        }

        /// <summary>
        /// Resets the path analyzer for each cluster so that no state carries over from the
        /// previous cluster, computes the path, and appends the pair to the current segment's 2D
        /// peak list.
        /// </summary>
        private void OnNaPeak2D(ClusterAnalyzer.NaPeak2DEventArgs e)
        {
            pathAnalyzer.Reset();
            var path = pathAnalyzer.Data(e.NaPeak2D);
            results.AddNaPeak2D(address, new NaPeak2DWithVelocity(e.NaPeak2D, path));
        }

        private void UpdateDetectorSettings(HB2DAnalysisSettings settings)
        {
            hb2DDetector.Tick = settings.Tick;
            hb2DDetector.PropagationTime = settings.PropagationTime;
            hb2DDetector.MinimumClusterChannels = settings.MinimumClusterChannels;

            // These two path options are fixed here, whatever the settings object holds; only the
            // three cluster parameters come from settings.
            pathAnalyzer.PropagationPath = enPropagationPath.MinMax;
            pathAnalyzer.MultipleHitHandling = enPropagationMultipleHitHandling.DetermineAverage;
        }

        public override void Run(CancellationToken token)
        {
           foreach (var virtualDose in results.Doses.Keys)
           {
                // Cancellation is checked only between doses, so a dose that has already started
                // finishes all its segments.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                if (SkipDose(virtualDose))
                {
                    continue;
                }

                foreach (var segment in results.Doses[virtualDose].Wells[well].Segments.Values)
                {
                    address = segment.GetResultAddress();
                    // Reset existing 2D peaks
                    results.SetNaPeaks2D(address, new List<NaPeak2DWithVelocity>());
                    hb2DDetector.Reset();

                    // Get all peak timestamps organized in a list
                    var peakTimeStamps = GetPeakTimeStamps();

                    // Group peaks into clusters based on their timestamps
                    var currentIndex = 0;
                    var nextBatch = new Dictionary<int, long>();
                    // Splits the sorted peaks into batches, with at most one peak per channel in
                    // each batch. Example with a window of 100: (ch1,0),(ch2,5),(ch1,20),(ch3,150)
                    // gives {ch1:0, ch2:5}, which ends because ch1 repeats. It then gives
                    // {ch1:20}, which ends because 150 > 20+100, and finally {ch3:150}.
                    while (currentIndex < peakTimeStamps.Count)
                    {
                        nextBatch.Clear();
                        var batchStart = -1L;
                        while (currentIndex < peakTimeStamps.Count && !nextBatch.ContainsKey(peakTimeStamps[currentIndex].Channel))
                        {
                            // The first peak of each batch sets batchStart and always passes the
                            // window test. Each batch therefore takes at least one peak, and the
                            // outer loop always advances.
                            if (batchStart == -1)
                            {
                                batchStart = peakTimeStamps[currentIndex].TimeStamp;
                            }

                            if (peakTimeStamps[currentIndex].TimeStamp > batchStart + maxClusterSize)
                            {
                                break;
                            }

                            var peakTimeStamp = peakTimeStamps[currentIndex];
                            nextBatch.Add(peakTimeStamp.Channel, peakTimeStamp.TimeStamp);
                            currentIndex++;
                        }

                        hb2DDetector.NewHBs(nextBatch);
                    }

                    // Flushing with the segment end time lets the analyzer finish any cluster
                    // still pending at the end of the segment.
                    hb2DDetector.Flush(segment.TimeRange.To);
                }
           }
        }

        
        private struct PeakTimeStamp
        {
            public int Channel { get; set; }
            public long TimeStamp { get; set; }
        }

        /// <summary>
        /// Gathers every Na peak of every channel in the current segment as (channel, timestamp)
        /// pairs. The timestamp kind comes from the HB2D settings. The list is sorted so the
        /// batching in Run sees the peaks in time order.
        /// </summary>
        private List<PeakTimeStamp> GetPeakTimeStamps()
        {
            var peaksTimeStamps = new List<PeakTimeStamp>();
            foreach (var channel in channels)
            {
                var address = new ChannelResultAddress(
                    this.address.Dose, this.address.WellID, this.address.SegmentID, channel);
                var peaks = results.GetNaPeaks(address);
                foreach (var peak in peaks)
                {
                    var timeStamp = new PeakTimeStamp
                    {
                        Channel = channel,
                        TimeStamp = peak.GetTimeStamp(((HB2DAnalysisSettings)analysisSettings).TimeStampType)
                    };

                    peaksTimeStamps.Add(timeStamp);
                }
            }

            peaksTimeStamps.Sort(ComparePeakTimeStamps);
            return peaksTimeStamps;
        }

        private bool SkipDose(string dose)
        {

            // A dose is skipped when the results hold no entry for this well under that dose.
            if (!results.Contains(dose, well))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Orders by timestamp, ascending. Equal timestamps are ordered by channel, descending,
        /// because the channel comparison is negated: (ch5,10) comes before (ch2,10).
        /// </summary>
        private static int ComparePeakTimeStamps(PeakTimeStamp x, PeakTimeStamp y)
        {
            var comparisonResult = x.TimeStamp.CompareTo(y.TimeStamp);
            if (comparisonResult != 0)
            {
                return comparisonResult;
            }

            return -x.Channel.CompareTo(y.Channel);
        }
    }
}
