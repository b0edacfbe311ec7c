/*
 * Removes the stored min and max of every segment of one well, for each dose that contains that
 * well. It does this only when the average min-max algorithm settings report they are not fully
 * enabled; otherwise Run returns at once.
 */
using System.Threading;

using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
	internal class CardioMinMaxWellRunner : BaseInstrumentWellRunner
	{
		public CardioMinMaxWellRunner(ResultsCompound results, AverageMinMaxAnalysisSettings settings, WellIdentifier well, 
			System.Collections.Generic.List<int> channels)
			: base(results, settings, well, channels) 
		{
		}

		public override void Run(CancellationToken token)
		{
			// if no algorithm is enabled
			if (!HaveToDeleteMinMax())
				return;

			foreach (string dose in results.Doses.Keys)
			{
				// Cancellation is checked once per dose, so a dose whose segments are already
				// being cleared is finished first.
				if (token.IsCancellationRequested)
					return;

				if (SkipDose(dose))
					continue;

				foreach (ResultsSegment segment in results.Doses[dose].Wells[this.well].Segments.Values)
				{
					results.SetMinMax(segment.GetResultAddress(), null, null);
				}
			}
		}

		private bool SkipDose(string dose)
		{
			if (!this.results.Contains(dose, this.well)) // Not existing
				return true;

			return false;
		}

		private bool HaveToDeleteMinMax()
		{
			return !((AverageMinMaxAlgorithmSettings)analysisSettings).IsFullyEnabled();
		}
	}
}
