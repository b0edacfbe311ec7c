/*
 * Adds the cardio-specific rules to the base analysis configurator. For a given root instrument
 * and well set, it decides whether the run needs raw recordings or can reuse stored results. It
 * also picks which stored result set a results-based run reads, and which per-well configs are
 * reset when raw data is missing. Both runner factories wrap the same results and settings in a
 * CardioAnalysisResultsSettingsTransfer. The raw-data checks cast the shared settingsHandler back
 * to the CardioAnalysisSettingsHandler that the constructor received.
 */
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
    public class CardioAnalysisConfigurator : BaseAnalysisConfigurator
    {
        public CardioAnalysisConfigurator(ResultsCompound results, AnalyzerSettingsCollection settings,
            CardioAnalysisSettingsHandler settingsHandler, CardioTreeStateHandler treeStateHandler)
        : base(results, settings, settingsHandler, treeStateHandler)
        {
        }

        /// <summary>
        /// Maps a root instrument to the stored result type that a results-based run reads.
        /// </summary>
        protected override enAnalysisInstrument GetResultStructAnalysisSource(enAnalysisInstrument root)
        {
            // QT detector and Averager read stored averager results; every other root reads stored
            // heartbeat results.
            if ((root == enAnalysisInstrument.QTDetector) || (root == enAnalysisInstrument.Averager))
            {
                return enAnalysisInstrument.Averager;
            }

            return enAnalysisInstrument.HBDetector;
        }

        /// <summary>
        /// Wells without raw data get four configs reset: Averager, HBDetector, TimeSegment and
        /// SpectralFilter.
        /// </summary>
        protected override void ResetMissingRawDataWells(ExperimentWellSet missingWells)
        {
            settingsHandler.ResetConfig(enAnalysisInstrument.Averager, missingWells);
            settingsHandler.ResetConfig(enAnalysisInstrument.HBDetector, missingWells);
            settingsHandler.ResetConfig(enAnalysisInstrument.TimeSegment, missingWells);
            settingsHandler.ResetConfig(enAnalysisInstrument.SpectralFilter, missingWells);
        }

        /// <summary>
        /// Averager and MinMaxDetector roots are decided per well by the helpers below. The three
        /// listed result-based roots never need raw data, and an unlisted root falls through to
        /// true.
        /// </summary>
        protected override bool IsRawDataNeeded(AnalysisInstrumentNode analysisRoot, ExperimentWellSet wells)
        {
            // AP Averager needs raw data only if its intervals exceed the recorded HB averager intervals
            if (analysisRoot.IsInstrument(enAnalysisInstrument.Averager))
            {
                return IsRawDataNeededForAverager(wells);
            }

            // AP Amplitude MinMax may or may not need raw data, depending on user settings
            if (analysisRoot.IsInstrument(enAnalysisInstrument.MinMaxDetector))
            {
                return IsRawDataNeededForMinMax(wells);
            }

            // These instruments work on existing results and do not need raw data
            if (analysisRoot.IsInstrument(enAnalysisInstrument.QTDetector) ||
                analysisRoot.IsInstrument(enAnalysisInstrument.Results) ||
                analysisRoot.IsInstrument(enAnalysisInstrument.ChannelSelector))
            {
                return false;
            }

            // Any other node is treated as requiring raw data
            return true;
        }

        /// <summary>
        /// Returns true at the first well, in any experiment, whose MinMax settings are fully
        /// enabled. An empty well set, or one where no well is fully enabled, gives false.
        /// </summary>
        private bool IsRawDataNeededForMinMax(ExperimentWellSet wells)
        {
            foreach(var exp in wells.Keys)
            {
                foreach (var well in wells[exp])
                {
                    // Settings are looked up by experiment, then by well.
                    var minMaxSettings = ((CardioAnalysisSettingsHandler)settingsHandler).MinMaxSettings[exp][well];
                    if (minMaxSettings.IsFullyEnabled())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// For each well, compares the requested averager window with the window stored by the
        /// heartbeat averager. For example, pre 200 against a stored pre 150 returns true. Pre 100
        /// and post 300 against stored 150 and 300 keep scanning. It returns false only if no well
        /// exceeds either bound.
        /// </summary>
        private bool IsRawDataNeededForAverager(ExperimentWellSet wells)
        {
            foreach (var exp in wells.Keys)
            {
                foreach (var well in wells[exp])
                {
                    var averagerSettings = ((CardioAnalysisSettingsHandler)settingsHandler).AveragerSettings[exp][well];
                    // The stored window comes from the experiment's global CardioSettings, not
                    // from the local handler.
                    var hbSettings = (settings[exp].ApplicationSettings as CardioSettings).AnalyzerSettings.HBAveragerSettings.AlgorithmSettings[well];
                    if ((averagerSettings.PreInterval > hbSettings.PreInterval) ||
                        (averagerSettings.PostInterval > hbSettings.PostInterval))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a runner that processes raw recordings, fed through a cardio results/settings
        /// transfer.
        /// </summary>
        protected override BaseAnalysisRunner MakeRawDataRunner(ResultsCompound res, AnalyzerSettingsCollection globalSettings,
            LocalAnalysisSettingsCollection localSettings, AnalysisInstrumentNode analysisRoot, ExperimentWellSet wells)
        {
            var transfer = new CardioAnalysisResultsSettingsTransfer(res, globalSettings, localSettings);
            return new RawDataAnalysisRunner(globalSettings, localSettings, analysisRoot, wells, transfer);
        }

        /// <summary>
        /// Same transfer as the raw-data path, but the runner works from stored result structures.
        /// </summary>
        protected override BaseAnalysisRunner MakeResultStructRunner(ResultsCompound res, AnalyzerSettingsCollection globalSettings,
            LocalAnalysisSettingsCollection localSettings, AnalysisInstrumentNode analysisRoot, ExperimentWellSet wells)
        {
            var transfer = new CardioAnalysisResultsSettingsTransfer(res, globalSettings, localSettings);
            return new ResultsStructAnalysisRunner(globalSettings, localSettings, analysisRoot, wells, transfer);
        }
    }
}
