using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.AnalyzerNodes;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
	public class NeuroAnalysisConfigurator : BaseAnalysisConfigurator
	{
		public NeuroAnalysisConfigurator(ResultsCompound results, AnalyzerSettingsCollection settings, NeuroAnalysisSettingsHandler settingsHandler, NeuroTreeStateHandler treeStateHandler) : base(results, settings, settingsHandler, treeStateHandler)
		{
		}

		protected override enAnalysisInstrument GetResultStructAnalysisSource(enAnalysisInstrument root)
		{
			// Whatever the root instrument, structured-result runs are attributed to the spike
			// detector, whose results they read, so the root argument is ignored.
			return enAnalysisInstrument.SpikeDetector;
		}

		protected override void ResetMissingRawDataWells(ExperimentWellSet missingWells)
		{
			// The same wells are cleared for all three raw-data instruments; clearing only one would
			// leave the others configured for wells that have no recordings.
			settingsHandler.ResetConfig(enAnalysisInstrument.SpikeDetector, missingWells);
			settingsHandler.ResetConfig(enAnalysisInstrument.TimeSegment, missingWells);
			settingsHandler.ResetConfig(enAnalysisInstrument.SpectralFilter, missingWells);
		}

		protected override bool IsRawDataNeeded(AnalysisInstrumentNode analysisRoot, ExperimentWellSet wells)
		{
			// The wells argument is not consulted; raw recordings are needed whenever the root is
			// any of the three instruments that read the recordings.
			return analysisRoot.IsInstrument(enAnalysisInstrument.SpikeDetector) || analysisRoot.IsInstrument(enAnalysisInstrument.TimeSegment) || analysisRoot.IsInstrument(enAnalysisInstrument.SpectralFilter);
		}

		protected override BaseAnalysisRunner MakeRawDataRunner(ResultsCompound res, AnalyzerSettingsCollection globalSettings, LocalAnalysisSettingsCollection localSettings, AnalysisInstrumentNode analysisRoot, ExperimentWellSet wells)
		{
			// Each runner gets its own settings transfer built from the same results and settings,
			// so runners do not share transfer state.
			NeuroAnalysisResultsSettingsTransfer neuroAnalysisResultsSettingsTransfer = new NeuroAnalysisResultsSettingsTransfer(res, globalSettings, localSettings);
			return new RawDataAnalysisRunner(globalSettings, localSettings, analysisRoot, wells, neuroAnalysisResultsSettingsTransfer);
		}

		protected override BaseAnalysisRunner MakeResultStructRunner(ResultsCompound res, AnalyzerSettingsCollection globalSettings, LocalAnalysisSettingsCollection localSettings, AnalysisInstrumentNode analysisRoot, ExperimentWellSet wells)
		{
			NeuroAnalysisResultsSettingsTransfer neuroAnalysisResultsSettingsTransfer = new NeuroAnalysisResultsSettingsTransfer(res, globalSettings, localSettings);
			return new ResultsStructAnalysisRunner(globalSettings, localSettings, analysisRoot, wells, neuroAnalysisResultsSettingsTransfer);
		}
	}
}
