/*
 * Contract for building a local results structure from chosen result inputs, and for copying
 * settings and results for one experiment well.
 */
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Utilities;
using System.Collections.Generic;

namespace Branelor.Multiwell.AnalyzerNodes
{
	public interface IAnalysisResultsSettingsTransfer
	{
        ResultsCompound MakeLocalResultsStructure(HashSet<Results.Results.enResultsInput> resultsToTransfer);

        void TransferSettings(ExperimentIdentifier exp, WellIdentifier well);
        void TransferResults(ExperimentIdentifier exp, WellIdentifier well);
	}
}
