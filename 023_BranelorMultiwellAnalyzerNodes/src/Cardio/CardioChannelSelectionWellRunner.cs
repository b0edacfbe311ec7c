/*
 * Runs the cardio channel selection for one well. The constructor builds a
 * CardioOfflineChannelSelectionAlgorithm for the well and dilution series and copies the selection
 * options from the settings onto it. Run then either refreshes the active channels or selects
 * channels and writes them to the shared results, so the constructor must have configured the
 * selector before Run is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
	internal class CardioChannelSelectionWellRunner : BaseInstrumentWellRunner
	{
		/// <summary>
		/// When false, Run only refreshes the selector's active channels and never writes a result
		/// channel for the well.
		/// </summary>
		private readonly bool performChannelSelection;
		private CardioOfflineChannelSelectionAlgorithm selector;

		public CardioChannelSelectionWellRunner(ResultsCompound results, CardioOfflineChannelSelectionAnalysisSettings settings,
			WellIdentifier well, List<int> channels, DilutionSeries series, bool performChannelSelection = true)
			: base(results, settings, well, channels)
		{
			this.performChannelSelection = performChannelSelection;
			this.selector = new CardioOfflineChannelSelectionAlgorithm(results, well, series);
			// The options are copied here once, by assignment. Later changes to the settings
			// object reach the selector only if UpdateSelectorSettings is called again.
			UpdateSelectorSettings(settings);
		}

		private void UpdateSelectorSettings(CardioOfflineChannelSelectionAnalysisSettings settings)
		{
			this.selector.ConversionFactor = settings.ConversionFactor;

			this.selector.ChannelSelectionType = settings.ChannelSelectionType;
			this.selector.IncludePreviousDoses = settings.IncludePreviousDoses;
			this.selector.MinActiveChannelsPerWell = settings.MinActiveChannelsPerWell;
			this.selector.OnlyActiveWells = settings.OnlyActiveWells;
			this.selector.SelectionForDose = settings.SelectionForDose;

			this.selector.MinBeatsPerMinute = settings.MinBeatsPerMinute;
			this.selector.MinNaPeakAmplitude = settings.MinNaPeakAmplitude;
			this.selector.UseHasTDetection = settings.UseHasTDetection;
			this.selector.UseMinBeatsPerMinute = settings.UseMinBeatsPerMinute;
			this.selector.UseMinNaPeakAmplitude = settings.UseMinNaPeakAmplitude;
		}

		public override void Run(CancellationToken token)
		{
			// if the task has been canceled
			if (token.IsCancellationRequested)
				return;

			if (!this.performChannelSelection)
			{
				this.selector.UpdateActiveChannels();
				return;
			}

			HashSet<int> selectedChannelIDs = this.selector.SelectChannels();

			// An empty selection clears the well's result channel. A single channel goes through
			// the single-channel setter using First(). Two or more channels are stored as the
			// whole set.
			if (selectedChannelIDs.Count == 0)
			{
				this.results.ClearResultChannelForWell(this.well);
			}
			else if (selectedChannelIDs.Count == 1)
			{
				this.results.SetResultChannelForWell(this.well, selectedChannelIDs.First());
			}
			else
			{
				this.results.SetResultChannelsForWell(this.well, selectedChannelIDs);
			}
		}
	}
}
