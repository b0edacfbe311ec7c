using System.Linq;
using Branelor.MathTools;
using Branelor.Multiwell.Cardio;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
    internal partial class CardioDoseRunner
    {
        /// <summary>
        /// Leaves out samples farther than this many standard deviations from the mean when the
        /// noise of a channel is estimated, as the beat detector does.
        /// </summary>
        private const int thresholdOutlier = 3;

        /// <summary>
        /// Creates the reader of the dose and the instruments; the analog instruments read the
        /// reader's electrode stream, the averager, 2D analyzer and min-max detector the beats of
        /// the detector, the QT detector the averager's segments. Start connects their events.
        /// The instruments work synchronously, one packet after the other.
        /// </summary>
        private void InitializeInstruments()
        {
            reader = new RawDataDoseReaderInstrument(settings, doseIndex, wellSet[exp],
                (TimeSegmentAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.TimeSegment]);
            reader.EvtFinished += OnReaderFinishedDuringThresholdEstimation;
            var electrodes = reader.OutputStreamElectrodeData;

            TimeSegmentSelector = new TimeSegmentSelector(1, "TimeSegmentSelector", false);
            TimeSegmentSelector.Settings.SetInputAnalogStream(electrodes);
            TimeSegmentSelector.Settings.Plate = settings.Plate;
            TimeSegmentSelector.SetExperimentGuid(exp.ExperimentGuid);

            SpectralFilter = new SpectralFilter(2, "SpectralFilter", false);
            SpectralFilter.Settings.SetInputAnalogStream(electrodes);
            SpectralFilter.Settings.Plate = settings.Plate;
            SpectralFilter.SetExperimentGuid(exp.ExperimentGuid);

            HBDetector = new HBDetector(3, "HBDetector", false);
            HBDetector.Settings.SetInputAnalogStream(electrodes);
            HBDetector.Settings.Plate = settings.Plate;
            HBDetector.SetExperimentGuid(exp.ExperimentGuid);

            HBAverager = new HBAverager(4, "HBAverager", false);
            HBAverager.Settings.SetInputAnalogStream(electrodes);
            HBAverager.Settings.SetInputTimeStampStream(HBDetector.Settings.OutputTimeStampStream);
            HBAverager.Settings.Plate = settings.Plate;
            HBAverager.SetExperimentGuid(exp.ExperimentGuid);

            HB2DAnalyzer = new HB2D(5, "HB2D", false);
            HB2DAnalyzer.Settings.SetInputTimeStampStream(HBDetector.Settings.OutputTimeStampStream);
            HB2DAnalyzer.Settings.Plate = settings.Plate;
            HB2DAnalyzer.SetExperimentGuid(exp.ExperimentGuid);

            QTDetector = new QTDetector(6, "QTDetector", false);
            QTDetector.Settings.SetInputSegmentStream(HBAverager.Settings.OutputSegmentStream);
            QTDetector.Settings.Plate = settings.Plate;
            QTDetector.SetExperimentGuid(exp.ExperimentGuid);

            minMaxDetector = new AverageMinMaxDetector(7, "AverageMinMaxDetector", false);
            minMaxDetector.Settings.SetInputAnalogStream(electrodes);
            minMaxDetector.Settings.SetInputTimeStampStream(HBDetector.Settings.OutputTimeStampStream);
            minMaxDetector.Settings.Plate = settings.Plate;
            minMaxDetector.SetExperimentGuid(exp.ExperimentGuid);
        }

        /// <summary>
        /// The dose of this runner and the well of this experiment with the given ID; null when the
        /// well is not analyzed here or its series has no dose at this index.
        /// </summary>
        private ResultsAccessInfo GetResultsAccessInfo(int wellID)
        {
            var well = new WellIdentifier(exp.ExperimentGuid, wellID);
            if (!wellSet[exp].Contains(well))
            {
                return null;
            }

            var series = settings.ExperimentSettings.Compounds[0].WellSeries(wellID);
            if (series == null || series.Count <= doseIndex)
            {
                return null;
            }

            return new ResultsAccessInfo { Dose = series.DoseAtIndex(doseIndex).Label, Well = well };
        }

        /// <summary>
        /// Collects the filtered samples of each channel until its well's threshold duration is
        /// covered; the channel's threshold is then its well's factor times the noise (standard
        /// deviation), as the beat detector learns it. The estimation ends when every channel has
        /// its threshold.
        /// </summary>
        private void AddDataForThresholdEstimation(FinishableDataPacket<int> dataPacket)
        {
            var setHB = ((HBAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.HBDetector])[exp];
            foreach (var packet in dataPacket.Values)
            {
                foreach (var chunk in packet.Data.Values)
                {
                    if (!thresholdEstimateFinished.ContainsKey(chunk.ID) || thresholdEstimateFinished[chunk.ID])
                    {
                        continue;
                    }

                    thresholdData[chunk.ID].AddRange(chunk.Data.Select(x => (double)x));
                    var well = new WellIdentifier(exp.ExperimentGuid, settings.Plate.GetWell(chunk.ID).ID);
                    if (thresholdData[chunk.ID].Count * settings.DataSourceSettings.Tick >= setHB[well].SignalDefinedThresholdDuration)
                    {
                        FinishThresholdEstimation(chunk.ID, setHB[well]);
                    }
                }
            }

            if (thresholdEstimateFinished.Values.All(x => x))
            {
                waitForThresholds.Set();
            }
        }

        private void FinishThresholdEstimation(int chID, HBDetectorAnalysisSettings setHB)
        {
            var noise = TBUtil.Ave(thresholdData[chID].ToArray(), thresholdOutlier);
            setHB.InternalUserDefinedThresholds[chID] = (long)(setHB.SignalDefinedThreshold * noise.stdDev * settings.DataSourceSettings.ConversionFactor);
            thresholdEstimateFinished[chID] = true;
        }

        /// <summary>
        /// Data that ends before every channel is covered ends the estimation too; channels with
        /// samples get their threshold from what was collected.
        /// </summary>
        private void OnReaderFinishedDuringThresholdEstimation(object sender, RawDataDoseReaderInstrument.ReaderFinishedEventArgs e)
        {
            if (!thresholdEstimateInProgress)
            {
                return;
            }

            var setHB = ((HBAnalysisSettingsCollection)analysisSettings[enAnalysisInstrument.HBDetector])[exp];
            foreach (var chID in thresholdEstimateFinished.Keys.Where(x => !thresholdEstimateFinished[x] && thresholdData[x].Count > 0).ToList())
            {
                FinishThresholdEstimation(chID, setHB[new WellIdentifier(exp.ExperimentGuid, settings.Plate.GetWell(chID).ID)]);
            }
            waitForThresholds.Set();
        }
    }
}
