/*
 * Moves cardio analysis data in both directions between a global results/settings store and a
 * local copy. MakeLocalResultsStructure builds the local ResultsCompound from the global one, for
 * the wells that some global settings entry covers, and keeps it in a field. TransferResults later
 * reads that field back, so it must run after MakeLocalResultsStructure. TransferSettings and
 * TransferResults work per experiment and well and dispatch on the instrument keys of the local
 * settings dictionary: each instrument copies its own settings type or result kind into the global
 * objects. An instrument kind not handled in a switch raises ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.CardioTools;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
    public class CardioAnalysisResultsSettingsTransfer : IAnalysisResultsSettingsTransfer
    {
        private readonly ResultsCompound globalResults;
        /// <summary>
        /// Not readonly: it is replaced on each MakeLocalResultsStructure call and is the source
        /// that TransferResults copies from.
        /// </summary>
        private ResultsCompound localResults;
        private readonly AnalyzerSettingsCollection globalSettings;
        /// <summary>
        /// Local settings keyed by instrument. Its keys decide which settings and result kinds are
        /// transferred back; each value is queried per experiment and well.
        /// </summary>
        private readonly Dictionary<enAnalysisInstrument, IAnalysisSettingsCollection> localSettings;

        public CardioAnalysisResultsSettingsTransfer(ResultsCompound results, AnalyzerSettingsCollection globalSettings,
            Dictionary<enAnalysisInstrument, IAnalysisSettingsCollection> settings)
        {
            globalResults = results;
            this.globalSettings = globalSettings;
            localSettings = settings;
        }

        /// <summary>
        /// Builds a new compound with the same ID and signal exponent as the global one. It adds
        /// every dose, but wells only when some global settings entry lists them. For each such
        /// well it copies the dose time range, adds a default segment, adds the channels, copies
        /// the requested result kinds, and sets the selected channels.
        /// </summary>
        public ResultsCompound MakeLocalResultsStructure(HashSet<Results.Results.enResultsInput> resultsToTransfer)
        {
            localResults = new ResultsCompound(globalResults.CompoundID, globalResults.SignalExponent);

            foreach (var dose in globalResults.Doses.Keys)
            {
                // A dose is added even when none of its wells passes the settings filter, so the
                // local compound can hold doses with no wells.
                localResults.AddDose(dose);
                foreach (var well in globalResults.Doses[dose].Wells)
                {
                    if (globalSettings.Values.Any(x => x.Wells.Contains(well.Key)))
                    {
                        localResults.Doses[dose].AddCardioWell(well.Key.ExperimentGuid, well.Key.ID, well.Value.WellInfo);
                        // A new TimeRange is built from From and To, so a later change to the
                        // local range does not reach through a shared object.
                        localResults.Doses[dose].Wells[well.Key].DoseTimeRange =
                            new TimeRange(well.Value.DoseTimeRange.From, well.Value.DoseTimeRange.To);
                        localResults.Doses[dose].Wells[well.Key].AddDefaultSegment();

                        foreach (var channel in well.Value.Channels)
                        {
                            localResults.Doses[dose].Wells[well.Key].AddChannel(channel);
                        }

                        foreach (var segment in localResults.Doses[dose].Wells[well.Key].Segments)
                        {
                            foreach (var ch in segment.Value.Channels.Values)
                            {
                                FillLocalResultsWithDetections(resultsToTransfer, dose, well, ch);
                            }
                        }

                        // The global SelectedChannels is indexed by the well key directly, so the
                        // global results need an entry for every well that passes the filter.
                        localResults.SetResultChannelsForWell(well.Key, globalResults.SelectedChannels[well.Key]);
                    }
                }
            }
            return localResults;
        }

        private void FillLocalResultsWithDetections(HashSet<Results.Results.enResultsInput> resultsToTransfer, string dose,
            KeyValuePair<WellIdentifier, ResultsWell> well, ResultsChannel ch)
        {
            // The first settings entry listing the well is used. The caller has already checked
            // that one exists, so the early return covers only direct calls.
            var settings = globalSettings.Values.FirstOrDefault(x => x.Wells.Contains(well.Key));
            if (settings == null)
            {
                return;
            }

            var resultAddress = ch.GetResultAddress();

            if (resultsToTransfer.Contains(Results.Results.enResultsInput.Average))
            {
                var ave = globalResults.GetAverage(resultAddress);
                localResults.SetAverage(resultAddress, ave);
            }
            if (resultsToTransfer.Contains(Results.Results.enResultsInput.NaPeak))
            {
                var naPeaks = globalResults.GetNaPeaks(resultAddress);
                // Peaks are stored with the HB timestamp type from that well's HB detector
                // settings in the cardio application settings.
                var timetamp = ((CardioSettings)settings.ApplicationSettings).AnalyzerSettings.HBDetectorSettings.AlgorithmSettings[well.Key].HBTimeStampType;
                localResults.SetNaPeaks(resultAddress, naPeaks, timetamp);
            }
            if (resultsToTransfer.Contains(Results.Results.enResultsInput.QTInterval))
            {
                var selectedQT = globalResults.GetSelectedQTInterval(resultAddress);
                // When there is no selected QT interval, nothing is written and the local entry is
                // left as it was.
                if (selectedQT != null)
                {
                    // The copy takes its signal exponent from the data source settings, not from
                    // the source interval.
                    var copyQt = new QTIntervalAve(settings.DataSourceSettings.SignalExponent);
                    copyQt.Copy(selectedQT);
                    localResults.SetSelectedQTInterval(resultAddress, copyQt);
                }
            }
            if (resultsToTransfer.Contains(Results.Results.enResultsInput.NaPeaks2D))
            {
                var naPeaks = globalResults.GetNaPeaks2D(resultAddress);
                localResults.SetNaPeaks2D(resultAddress, naPeaks);
            }
            if (resultsToTransfer.Contains(Results.Results.enResultsInput.MinMax))
            {
                var avgResults = globalResults.GetMinMax(resultAddress);
                localResults.SetMinMax(resultAddress, avgResults.Item1, avgResults.Item2);
            }
            if (resultsToTransfer.Contains(Results.Results.enResultsInput.ActiveChannels))
            {
                var active = globalResults.IsChannelActive(dose, well.Key, ch.ID);
                localResults.SetChannelActive(dose, well.Key, ch.ID, active);
            }
        }

        /// <summary>
        /// Copies each local instrument's settings for one experiment and well into the matching
        /// algorithm settings of the global collection. The HB2D, averager, QT, channel selector
        /// and min/max settings go into the cardio application settings. The time segment and
        /// spectral filter settings go into the raw data settings.
        /// </summary>
        public void TransferSettings(ExperimentIdentifier exp, WellIdentifier well)
        {
            foreach (var instrument in localSettings.Keys)
            {
                switch (instrument)
                {
                    case enAnalysisInstrument.HBDetector:
                        {
                            var analysisSetting = (HBDetectorAnalysisSettings)localSettings[instrument].Get(exp, well);
                            ((CardioSettings)globalSettings[exp].ApplicationSettings).AnalyzerSettings
                                .HBDetectorSettings.AlgorithmSettings[well].SignalExponent =
                                analysisSetting.SignalExponent;
                            ((CardioSettings)globalSettings[exp].ApplicationSettings).AnalyzerSettings
                                .HBDetectorSettings.AlgorithmSettings[well].Copy(analysisSetting);
                            break;
                        }
                    case enAnalysisInstrument.HB2D:
                        {
                            var analysisSetting = (HB2DAnalysisSettings)localSettings[instrument].Get(exp, well);
                            ((CardioSettings)globalSettings[exp].ApplicationSettings).AnalyzerSettings.HB2DSettings
                                .AlgorithmSettings[well].Copy(analysisSetting);
                            break;
                        }
                    case enAnalysisInstrument.Averager:
                        {
                            var analysisSetting = (AveragerAnalysisSettings)localSettings[instrument].Get(exp, well);
                            ((CardioSettings)globalSettings[exp].ApplicationSettings).AnalyzerSettings.HBAveragerSettings
                                .AlgorithmSettings[well].Copy(analysisSetting);
                            break;
                        }
                    case enAnalysisInstrument.QTDetector:
                        {
                            var analysisSetting = (QTAnalysisSettings)localSettings[instrument].Get(exp, well);
                            ((CardioSettings)globalSettings[exp].ApplicationSettings).AnalyzerSettings.QTDetectorSettings
                                .AlgorithmSettings[well].Copy(analysisSetting);
                            // Cleared on the local object only after Copy has run, so the global
                            // settings keep the value that was present at copy time; only the
                            // local settings are reset.
                            analysisSetting.OverwriteManualQT = false;
                            break;
                        }
                    case enAnalysisInstrument.TimeSegment:
                        {
                            var analysisSetting = (TimeSegmentAnalysisSettings)localSettings[instrument].Get(exp, well);
                            globalSettings[exp].RawDataSettings.TimeSegmentFilterSettings.AlgorithmSettings[well]
                                .Copy(analysisSetting);
                            break;
                        }
                    case enAnalysisInstrument.SpectralFilter:
                        {
                            var analysisSetting = (SpectralFilterAnalysisSettings)localSettings[instrument].Get(exp, well);
                            globalSettings[exp].RawDataSettings.SpectralFilterSettings.AlgorithmSettings[well]
                                .Copy(analysisSetting);
                            break;
                        }
                    case enAnalysisInstrument.ChannelSelector:
                        {
                            var analysisSetting = (CardioOfflineChannelSelectionAlgorithmSettings)localSettings[instrument].Get(exp, well);
                            // Cleared on the local object before Copy runs, so any copy of this
                            // flag into the global settings carries false.
                            analysisSetting.RunOnlyActiveChannelUpdate = false;
                            ((CardioOfflineChannelSelectionAlgorithmSettings) ((CardioSettings)globalSettings[exp].ApplicationSettings)
                                    .AnalyzerSettings
                                    .ChannelSelectionSettings
                                    .AlgorithmSettings[well])
                                .SignalExponent = analysisSetting.SignalExponent;
                            ((CardioSettings)globalSettings[exp].ApplicationSettings).AnalyzerSettings
                                .ChannelSelectionSettings.AlgorithmSettings[well].Copy(analysisSetting);
                            break;
                        }
                    case enAnalysisInstrument.MinMaxDetector:
                        {
                            var analysisSetting = (AverageMinMaxAnalysisSettings)localSettings[instrument].Get(exp, well);
                            ((CardioSettings)globalSettings[exp].ApplicationSettings).AnalyzerSettings.MinMaxDetectorSettings
                                .AlgorithmSettings[well].Copy(analysisSetting);
                            break;
                        }
                    default:
                        // Every instrument kind in the local dictionary must have a case above;
                        // any other kind stops the transfer at that point.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Copies results for one experiment and well from the local compound back to the global
        /// one. For each dose holding the well, the well's active flag is copied first. Then, for
        /// every electrode channel, segment and local instrument, that instrument's result kind is
        /// copied, and finally the channel's active flag.
        /// </summary>
        public void TransferResults(ExperimentIdentifier exp, WellIdentifier well)
        {
            // The channel list comes from the plate's recording electrodes for the well, not from
            // the local results. Each of these channels must therefore exist in every local
            // segment.
            var electrodeChannels = globalSettings[exp].Plate.Wells[well.ID].RecordingElectrodes.
                Select(x => x.ChannelID).ToList();
            // The keys are copied to a list before the loop, so the enumeration does not run
            // directly over the dictionary's live key collection.
            var dosesWithResults = localResults.Doses.Keys.ToList();
            foreach (var dose in dosesWithResults)
            {
                if (localResults.Contains(dose, well))
                {
                    var active = localResults.IsWellActive(dose, well);
                    globalResults.SetWellActive(dose, well, active);

                    foreach (var channelId in electrodeChannels)
                    {
                        foreach (var segmentPair in localResults.Doses[dose].Wells[well].Segments)
                        {
                            // The channel lookup uses the indexer, so an electrode channel missing
                            // from a segment raises an exception rather than being skipped.
                            var resultAddress = segmentPair.Value.Channels[channelId].GetResultAddress();

                            // Well-level entries such as the dose time range are written once per
                            // channel and segment pair. They are rewritten with the same values
                            // each time.
                            foreach (var instrument in localSettings.Keys)
                            {
                                switch (instrument)
                                {
                                    case enAnalysisInstrument.HBDetector:
                                        {
                                            var naPeaks = localResults.GetNaPeaks(resultAddress);
                                            var analysisSettings = localSettings[enAnalysisInstrument.HBDetector].Get(exp, well) as HBDetectorAnalysisSettings;
                                            globalResults.SetNaPeaks(resultAddress, naPeaks,
                                                analysisSettings.HBTimeStampType);
                                            break;
                                        }
                                    case enAnalysisInstrument.HB2D:
                                        {
                                            var naPeaks = localResults.GetNaPeaks2D(resultAddress);
                                            globalResults.SetNaPeaks2D(resultAddress, naPeaks);
                                            break;
                                        }
                                    case enAnalysisInstrument.Averager:
                                        {
                                            var qt = localResults.GetAverage(resultAddress);
                                            globalResults.SetAverage(resultAddress, qt);
                                            break;
                                        }
                                    case enAnalysisInstrument.QTDetector:
                                        {
                                            var qtEach = localResults.GetQTIntervalCandidates(resultAddress);
                                            if (qtEach != null)
                                            {
                                                CopyQTIntervalCandidates(globalResults, qtEach, resultAddress);
                                            }

                                            var aveQt = localResults.GetSelectedQTInterval(resultAddress);
                                            globalResults.SetSelectedQTInterval(resultAddress, aveQt);
                                            break;
                                        }
                                    case enAnalysisInstrument.TimeSegment:
                                        {
                                            // The dose time range is copied only when the global
                                            // compound already holds this dose and well; nothing
                                            // is created on the global side.
                                            if (globalResults.Contains(dose, well))
                                            {
                                                globalResults.Doses[dose].Wells[well].DoseTimeRange =
                                                    new TimeRange(localResults.Doses[dose].Wells[well].DoseTimeRange
                                                        .From, localResults.Doses[dose].Wells[well].DoseTimeRange.To);
                                            }

                                            break;
                                        }
                                    case enAnalysisInstrument.ChannelSelector:
                                        {
                                            // Selected channels are per well, so they are copied
                                            // once: only for the control dose and only on the
                                            // first electrode channel. This also requires the
                                            // plate well to have at least one electrode.
                                            if (dose.Equals(DilutionSeries.ControlLabel) && channelId == electrodeChannels[0])
                                            {
                                                var res = localResults.SelectedChannels[well];
                                                globalResults.SetResultChannelsForWell(well, res);
                                            }


                                            break;
                                        }
                                    case enAnalysisInstrument.MinMaxDetector:
                                        {
                                            var avgResults = localResults.GetMinMax(resultAddress);
                                            globalResults.SetMinMax(resultAddress, avgResults.Item1, avgResults.Item2);
                                            break;
                                        }
                                    // The spectral filter produces no per-channel results here, so
                                    // its case copies nothing and only avoids the default throw.
                                    case enAnalysisInstrument.SpectralFilter:
                                        {
                                            break;
                                        }
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                        }

                        // Copied for every electrode channel, whichever instruments are present.
                        var activeCh = localResults.IsChannelActive(dose, well, channelId);
                        globalResults.SetChannelActive(dose, well, channelId, activeCh);
                    }
                }
            }
        }

        /// <summary>
        /// Writes every detection target's QT candidate into the given compound. Null entries stay
        /// null. Any other entry becomes a new QTIntervalAve with the same signal exponent,
        /// carrying only Index, ManuallyChanged, TAmplitude, TTimeStamp and DetectionType, so the
        /// target never holds the source instance.
        /// </summary>
        private void CopyQTIntervalCandidates(ResultsCompound results, Dictionary<enTDetectionTarget, QTIntervalAve> qtDict, ChannelResultAddress address)
        {
            foreach (var everyQt in qtDict)
            {
                if (everyQt.Value == null)
                {
                    results.SetQTIntervalCandidateForSelection(address, everyQt.Key, null);
                }
                else
                {
                    var copyQt = new QTIntervalAve(everyQt.Value.SignalExponent);
                    copyQt.Index = everyQt.Value.Index;
                    copyQt.ManuallyChanged = everyQt.Value.ManuallyChanged;
                    copyQt.TAmplitude = everyQt.Value.TAmplitude;
                    copyQt.TTimeStamp = everyQt.Value.TTimeStamp;
                    copyQt.DetectionType = everyQt.Value.DetectionType;
                    results.SetQTIntervalCandidateForSelection(address, everyQt.Key, copyQt);
                }
            }
        }
    }
}
