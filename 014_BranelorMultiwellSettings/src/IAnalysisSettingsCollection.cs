/*
 * Settings grouped by experiment and then by well. Whole collections can be cloned, experiments
 * added from AnalyzerSettings, and settings looked up per well, per experiment or all at once.
 */
using System.Collections.Generic;

using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings
{
	public interface IAnalysisSettingsCollection
	{
        void CloneFrom(AnalyzerSettingsCollection source);
        void AddExperiment(ExperimentIdentifier exp, AnalyzerSettings source);
        IEnumerable<ExperimentIdentifier> Experiments();
        IEnumerable<WellIdentifier> Wells(ExperimentIdentifier exp);

        /// <summary>
        /// The three Get overloads narrow from every stored entry to one experiment to one well.
        /// </summary>
        IAnalysisSettings Get(ExperimentIdentifier exp, WellIdentifier well);
        IEnumerable<IAnalysisSettings> Get(ExperimentIdentifier exp);
        IEnumerable<IAnalysisSettings> Get();
        bool Remove(ExperimentIdentifier exp);
		bool ContainsKey(ExperimentIdentifier exp);
		bool Contains(ExperimentIdentifier exp, WellIdentifier well);

		void Clear();
	}

}
