/*
 * Creates the runner for one dose index, choosing the cardio or neuro implementation from the
 * application setting.
 */
using Branelor.Multiwell.AnalyzerNodes.Cardio;
using Branelor.Multiwell.AnalyzerNodes.Neuro;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes
{
    internal static class DoseRunnerFactory
    {
        public static IRawDataDoseRunner MakeDoseRunner(ResultsCompound results, AnalyzerSettings globalSettings, LocalAnalysisSettingsCollection settings, ExperimentIdentifier exp, ExperimentWellSet wells, int doseIndex, AnalysisInstrumentNode analysisRoot)
        {
            if (globalSettings.Application == MultiwellSettings.enApplication.Cardio) {
                return new CardioDoseRunner(results, globalSettings, settings, exp, wells, doseIndex, analysisRoot);
            }

            // Any application other than Cardio lands here, and the neuro runner is built without
            // the analysis root node.
            return new NeuroDoseRunner(results, globalSettings, settings, exp, wells, doseIndex);
        }
    }
}
