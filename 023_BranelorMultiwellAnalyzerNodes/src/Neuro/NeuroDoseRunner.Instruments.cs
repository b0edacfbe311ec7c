using System.Linq;
using Branelor.Multiwell.Neuro;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
    internal partial class NeuroDoseRunner
    {
        /// <summary>
        /// Creates the reader of the dose and the instruments, each reading the reader's electrode
        /// stream, and connects them: reader, time segment selector, spectral filter, trigger
        /// segment selector, spike detector, then burst detector and spike analyzer. The
        /// instruments work synchronously, one packet after the other.
        /// </summary>
        private void InitializeInstruments()
        {
            reader = new RawDataDoseReaderInstrument(settings, doseIndex, wellSet[exp],
                (TimeSegmentAnalysisSettingsCollection) analysisSettings[enAnalysisInstrument.TimeSegment]);
            reader.EvtElectrodeData += OnElectrodeData;
            reader.EvtFinished += OnReaderFinished;
            reader.EvtFinished += OnReaderFinishedDuringThresholdEstimation;
            var electrodes = reader.OutputStreamElectrodeData;

            TimeSegmentSelector = new TimeSegmentSelector(1, "TimeSegmentSelector", false);
            TimeSegmentSelector.Settings.SetInputAnalogStream(electrodes);
            TimeSegmentSelector.Settings.Plate = settings.Plate;
            TimeSegmentSelector.SetExperimentGuid(exp.ExperimentGuid);
            TimeSegmentSelector.EvtDataPacket += OnTimeSegmentDataPacket;

            SpectralFilter = new SpectralFilter(2, "SpectralFilter", false);
            SpectralFilter.Settings.SetInputAnalogStream(electrodes);
            SpectralFilter.Settings.Plate = settings.Plate;
            SpectralFilter.SetExperimentGuid(exp.ExperimentGuid);
            SpectralFilter.EvtDataPacket += OnSpectralFilterDataPacket;

            TriggerSegmentSelector = new TimeSegmentSelector(3, "TriggerSegmentSelector", false);
            TriggerSegmentSelector.Settings.SetInputAnalogStream(electrodes);
            TriggerSegmentSelector.Settings.Plate = settings.Plate;
            TriggerSegmentSelector.SetExperimentGuid(exp.ExperimentGuid);
            TriggerSegmentSelector.EvtDataPacket += OnTriggerSegmentDataPacket;

            SpikeDetector = new SpikeDetector(4, "SpikeDetector", false);
            SpikeDetector.Settings.SetInputAnalogStream(electrodes);
            SpikeDetector.Settings.Plate = settings.Plate;
            SpikeDetector.SetExperimentGuid(exp.ExperimentGuid);
            SpikeDetector.EvtSpikeCutout += OnSpikeDetectorCutout;
            SpikeDetector.EvtSpikeTimeStamps += OnSpikeDetectorTimeStamps;
            SpikeDetector.EvtSpikeThresholds += OnSpikeDetectorThresholds;
            SpikeDetector.EvtFinished += OnSpikeDetectorFinished;

            BurstDetector = new BurstDetector(5, "BurstDetector", false);
            BurstDetector.Settings.SetInputTimeStampStream(SpikeDetector.Settings.OutputTimeStampStream);
            BurstDetector.Settings.Plate = settings.Plate;
            BurstDetector.SetExperimentGuid(exp.ExperimentGuid);
            BurstDetector.EvtBurstEnd += OnBurstDetectorBurstEnd;

            NetworkBurstDetector = new NetworkBurstDetector(6, "NetworkBurstDetector", false);
            NetworkBurstDetector.Settings.Plate = settings.Plate;
            NetworkBurstDetector.SetExperimentGuid(exp.ExperimentGuid);
            NetworkBurstDetector.EvtNetworkBurstDetected += OnNetworkBurstDetected;
            NetworkBurstDetector.EvtRequestSpikeCount += OnNetworkBurstRequestSpikeCount;

            SpikeAnalyzer = new SpikeAnalyzer(7, "SpikeAnalyzer", false);
            SpikeAnalyzer.Settings.SetInputTimeStampStream(SpikeDetector.Settings.OutputTimeStampStream);
            SpikeAnalyzer.Settings.Plate = settings.Plate;
            SpikeAnalyzer.SetExperimentGuid(exp.ExperimentGuid);
            SpikeAnalyzer.EvtPSTH += OnSpikeAnalyzerPSTH;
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
        /// An estimated threshold goes into the analysis settings of its well, which the dose
        /// analysis applies afterwards. Once every detector has reported, the estimation ends.
        /// </summary>
        private void OnSpikeDetectorThresholds(object sender, SpikeDetectorAlgorithm.SpikeThresholdsEventArgs e)
        {
            if (!thresholdEstimateInProgress)
            {
                return;
            }

            var well = new WellIdentifier(exp.ExperimentGuid, settings.Plate.GetWell(e.ID).ID);
            var setSpike = ((SpikeAnalysisSettingsCollection) analysisSettings[enAnalysisInstrument.SpikeDetector])[exp][well];
            setSpike.RisingThresholdValues[e.ID] = e.RisingThreshold;
            setSpike.FallingThresholdValues[e.ID] = e.FallingThreshold;

            channelsWithThresholdEstimateFinished.Add(e.ID);
            if (SpikeDetector.GetDetectorIDs().All(channelsWithThresholdEstimateFinished.Contains))
            {
                waitForThresholds.Set();
            }
        }

        /// <summary>
        /// Data that ends before every threshold is estimated ends the estimation too; channels
        /// without an estimate keep their thresholds.
        /// </summary>
        private void OnReaderFinishedDuringThresholdEstimation(object sender, RawDataDoseReaderInstrument.ReaderFinishedEventArgs e)
        {
            if (thresholdEstimateInProgress)
            {
                waitForThresholds.Set();
            }
        }
    }
}
