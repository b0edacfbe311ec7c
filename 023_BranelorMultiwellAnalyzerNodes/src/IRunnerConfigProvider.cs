using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using System;

namespace Branelor.Multiwell.AnalyzerNodes
{
	/// <summary>
	/// Provides the run configuration and the well selection for an analysis
	/// and raises run and runner configuration events.
	/// </summary>
	public interface IRunnerConfigProvider
	{
        /// <summary>
        /// Has a public setter, so callers are responsible for keeping it in step with the actual
        /// run state.
        /// </summary>
        bool AnalysisIsRunning { get; set; }

        void Initialize(AnalyzerSettingsCollection settings, BaseAnalysisSettingsHandler settingsHandler);

        /// <summary>
        /// Configures a single instrument for the given current experiment and well.
        /// </summary>
        void ConfigureInstrument(enAnalysisInstrument instrument, ExperimentIdentifier currentExperiment, WellIdentifier currentWell);

		/// <summary>
		/// Returns the experiments and wells the analysis will run on.
		/// </summary>
		ExperimentWellSet SelectWells();

		event EventHandler<RunEventArgs> EvtRunCommand;

		event EventHandler<RunnerConfigEventArgs> EvtRunnerConfig;
	}
}
