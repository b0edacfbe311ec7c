/*
 * Runs QT analysis for one channel of one well. For each dose and segment with a non-empty
 * average, it feeds the scaled average trace into a T-wave detector. The detector's event handler
 * turns detections into QT interval candidates, runs the selection algorithms, stores every
 * candidate, and stores or clears the selected interval for the configured detection mode.
 * currentSegmentAddress is shared state: Run sets it before each Detect, and the handler writes
 * results to whatever address it holds. globalExtremumType is passed into each selection and stays
 * fixed once a global-extremum candidate turns out to be a maximum or minimum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Branelor.Multiwell.Cardio;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using Branelor.CardioTools;


namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
    class CardioQTChannelRunner : BaseInstrumentChannelRunner
    {
        TDetectorAve qtDetector;
        /// <summary>
        /// Averager pre-interval, passed with every trace to Detect.
        /// </summary>
        long preHBInterval;
        ChannelResultAddress currentSegmentAddress;
        enGlobalExtremumType globalExtremumType;
        /// <summary>
        /// Candidates of the latest detection per algorithm, replaced by each handler call and read
        /// afterwards by UpdateGlobalExtremumType.
        /// </summary>
        Dictionary<enQTSelectionAlgorithm, QTIntervalAve> lastQTSelection = new Dictionary<enQTSelectionAlgorithm, QTIntervalAve>();

        public CardioQTChannelRunner(ResultsCompound results, QTAnalysisSettings analyzerSettings,
            WellIdentifier well, int chID)
            : base(results, analyzerSettings, well, chID)
        {
            qtDetector = new TDetectorAve();
            qtDetector.ChID = chID;
            // Subscribed before any Detect call, so every detection run reaches OnTDetections.
            qtDetector.EvtTDetections += OnTDetections;
            UpdateDetectorSettings(analyzerSettings);
        }

        /// <summary>
        /// Is called when the detector completely analyzed the current provided data segment
        /// </summary>
        /// <param name="sender">the sending object, in this case the detector object</param>
        /// <param name="e">information with the current timestamp data</param>
        void OnTDetections(object sender, TDetectorAve.TDetectionsEventArgs e) {

            //translate results to selection algorithm input
            List<QTIntervalAve> qtIntervalList = new List<QTIntervalAve>();
            foreach (TDetection detection in e.TDetections) {                
                QTIntervalAve interval = new QTIntervalAve(((QTAnalysisSettings)analyzerSettings).SignalExponent);
                interval.TTimeStamp = detection.TimeStamp;
                interval.TAmplitude = detection.Amplitude;
                interval.DetectionType = detection.Type;
                interval.ManuallyChanged = false;
                interval.SignalExponent = -12;
                qtIntervalList.Add(interval);
            }
             
               
            //calculate selection candidates
            lastQTSelection = QTSelectorAlgorithm.SelectQTInterval(qtIntervalList, globalExtremumType);


            //store all results of all algorithms for debugging reasons...
            foreach (var selectionType in lastQTSelection.Keys) {
                // Every algorithm's result is stored as a candidate under its detection target,
                // but only the one matching the configured TDetectionMode becomes the selected
                // interval.
                var triggerOn = TranslateQTSelectionEnum(selectionType);
                results.SetQTIntervalCandidateForSelection(currentSegmentAddress, triggerOn, lastQTSelection[selectionType]);
                //store the results of current selection which should be used for storage into results
                if (triggerOn == ((QTAnalysisSettings)analyzerSettings).TDetectionMode) {
                    SetSelectedQTInterval(lastQTSelection[selectionType]);
                }
            }

        }

        private enTDetectionTarget TranslateQTSelectionEnum(enQTSelectionAlgorithm algo) {
            switch (algo) {

                case enQTSelectionAlgorithm.GlobalExtremum:
                    return enTDetectionTarget.GlobalExtremum;
                case enQTSelectionAlgorithm.GlobalMinimum:
                    return enTDetectionTarget.GlobalMin;
                case enQTSelectionAlgorithm.GlobalMaximum:
                    return enTDetectionTarget.GlobalMax;
                case enQTSelectionAlgorithm.LatestDetection:
                    return enTDetectionTarget.LatestDetection;
                case enQTSelectionAlgorithm.LatestMinimum:
                    return enTDetectionTarget.LatestMin;
                case enQTSelectionAlgorithm.LatestMaximum:
                    return enTDetectionTarget.LatestMax;
                default:
                    // Unmapped algorithm values throw here, so a new selection algorithm needs its
                    // own case.
                    throw new ArgumentOutOfRangeException(nameof(algo), algo, null);
            }
           
        }

        private void SetSelectedQTInterval(QTIntervalAve qtInterval) {
            if (IsValidQTInterval(qtInterval)) {
                results.SetSelectedQTInterval(currentSegmentAddress, qtInterval);
            }
            else {
                //clear previous analysis results
                if (results.GetSelectedQTInterval(currentSegmentAddress)!=null) {
                    // An invalid selection removes the QT intervals of this address, but only if a
                    // selected interval exists, so an earlier run's result does not remain.
                    results.ClearQTIntervals(currentSegmentAddress);
                }
            }
        }

        /// <summary>
        /// Null, or TTimeStamp -1 together with TAmplitude 0, counts as no usable T detection.
        /// </summary>
        private bool IsValidQTInterval(QTIntervalAve qt) {
            return qt != null && !(qt.TTimeStamp==-1 && qt.TAmplitude==0);
        }

        private void UpdateDetectorSettings(QTAnalysisSettings qtSettings)
        {
            // Called only from the constructor, copying detector parameters and the averager
            // pre-interval from the settings given then.
            qtDetector.Tick = qtSettings.Tick;
            qtDetector.ConversionFactor = qtSettings.ConversionFactor;
            qtDetector.FirstDiffNeighbours = qtSettings.NoiseSuppression;
            qtDetector.InterPeakNoiseTime = qtSettings.InterPeakNoiseTime;
            qtDetector.MinPeakDuration = qtSettings.MinPeakDuration;
            qtDetector.PeakFactor = qtSettings.PeakFactor;
            qtDetector.TDetectionMode = qtSettings.TDetectionMode;
            qtDetector.SetSearchInterval(qtSettings.SearchIntervalStartOffset,
                qtSettings.SearchIntervalStopOffset);
            preHBInterval = qtSettings.AveragerPreInterval;
        }

        /// <summary>
        /// Run the QT analysis.
        /// </summary>
        public override void Run(CancellationToken token)
        {
            // Cancellation is checked once per dose, so a request takes effect between doses, not
            // between the segments of one dose.
            foreach (var doseName in results.Doses.Keys)
            {

                if (token.IsCancellationRequested)
                {
                    return;
                }

                if (SkipDose(doseName)) continue;

                var dose = results.Doses[doseName];
                var segments = dose.Wells[well].Segments;

                foreach (var seg in segments.Values)
                {

                    // Set before SkipSegment and Detect, since both use it, as does the detection
                    // handler.
                    currentSegmentAddress = seg.Channels[channelID].GetResultAddress();

                    if (SkipSegment())
                    {
                        continue;
                    }

                    // Reset for each segment so that detector state from the previous trace does
                    // not carry over.
                    qtDetector.Reset();
                    Average average = results.GetAverage(currentSegmentAddress);
                    // Each mean sample is scaled by the conversion factor before detection; with
                    // factor 0.5, means [2, 4] become [1, 2].
                    qtDetector.Detect(average.Mean.Select(x => x * qtDetector.ConversionFactor).ToArray(), preHBInterval);
                    UpdateGlobalExtremumType();

                }

            }
        }

        private void UpdateGlobalExtremumType()
        {
            // Only while the type is still All: the first global-extremum candidate that is a
            // maximum or minimum fixes it for all later segments of this runner.
            if (globalExtremumType == enGlobalExtremumType.All)
            {
                // set global extremum with first signal of algo 0 == MAX_TQT
                if (lastQTSelection.ContainsKey(enQTSelectionAlgorithm.GlobalExtremum))
                {
                    QTIntervalAve ave = lastQTSelection[enQTSelectionAlgorithm.GlobalExtremum];
                    if (ave != null)
                    {
                        if (ave.DetectionType == enTDetectionType.Maximum)
                        {
                            globalExtremumType = enGlobalExtremumType.Maximum;
                        }
                        else if (ave.DetectionType == enTDetectionType.Minimum)
                        {
                            globalExtremumType = enGlobalExtremumType.Minimum;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skips when the address is missing or the average is null or has zero samples. If manual
        /// QT values must not be overwritten, a manual interval is kept unless its T timestamp lies
        /// beyond the average's PostInterval: with PostInterval 500, a manual T at 600 is
        /// recomputed, while one at 300 is kept.
        /// </summary>
        private bool SkipSegment() {

            if (!results.Contains(currentSegmentAddress)) {
               
                return true;
            }
            Average averageResult = results.GetAverage(currentSegmentAddress);
            if (averageResult==null || averageResult.Samples==0) {
               
                return true;
            }

            //detect if manually changed values should not be overwritten
            if (!((QTAnalysisSettings)analyzerSettings).OverwriteManualQT) {
                QTIntervalAve qtIntervalAve = results.GetSelectedQTInterval(currentSegmentAddress);


                if (qtIntervalAve!=null) {
                    if (qtIntervalAve.ManuallyChanged) {
                      
                        if (averageResult.PostInterval<qtIntervalAve.TTimeStamp) {
                           
                            return false;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        private bool SkipDose(string dose) {
            // Doses holding no results for this runner's well are skipped.
            if (!results.Contains(dose, well)) {
               
                return true;
            }
            return false;
        }

    }



}
