/*
 * Runs one analysis instrument over the channels of a single well. The abstract base only stores
 * the shared results, settings, well and channel list for its subclasses. ChannelWiseWellRunner
 * builds one channel runner per channel when it is constructed, choosing the runner class from the
 * instrument. Its Run then splits the channels into interleaved groups, runs each group on its own
 * task and blocks until every group has finished.
 */
using System.Collections.Generic;
using System.Threading;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.AnalyzerNodes.Cardio;
using Branelor.Multiwell.AnalyzerNodes.Neuro;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Branelor.Multiwell.AnalyzerNodes
{
	/// <summary>
	/// Holds the inputs that every well runner needs; subclasses decide in Run how the channels are
	/// processed.
	/// </summary>
	abstract class BaseInstrumentWellRunner
	{
		#region Inputs
		protected ResultsCompound results;
		protected IAnalysisSettings analysisSettings;
		protected WellIdentifier well;
		protected List<int> channels;
		#endregion

		#region Public Functions
		public abstract void Run(CancellationToken token);

		#endregion

		protected BaseInstrumentWellRunner(ResultsCompound results, IAnalysisSettings settings, WellIdentifier well, List<int> channels)
		{
			this.results = results;
			this.analysisSettings = settings;
			this.well = well;
			this.channels = channels;
		}
	}
	class ChannelWiseWellRunner : BaseInstrumentWellRunner
	{
		#region Inputs
		private int numChannelGroups;
		#endregion

		/// <summary>
		/// Keyed by channel ID; a channel listed twice makes Dictionary.Add throw while the runner
		/// is being constructed.
		/// </summary>
		private Dictionary<int, BaseInstrumentChannelRunner> channelRunners;

		public ChannelWiseWellRunner(ResultsCompound results, IAnalysisSettings settings, WellIdentifier well, List<int> channels, enAnalysisInstrument instrument, int numChannelGroups) : base(results, settings, well, channels)
		{
			this.numChannelGroups = numChannelGroups;
			InitializeChannelRunners(instrument);
		}

		private void InitializeChannelRunners(enAnalysisInstrument instrument)
		{
			channelRunners = new Dictionary<int, BaseInstrumentChannelRunner>();
			foreach (int ch in channels)
			{
				channelRunners.Add(ch, MakeChannelRunner(instrument, ch));
			}
		}

		/// <summary>
		/// The settings are cast with as, so a settings object of another type reaches the channel
		/// runner as null; an unlisted instrument throws.
		/// </summary>
		private BaseInstrumentChannelRunner MakeChannelRunner(enAnalysisInstrument instrument, int chID)
		{
			switch (instrument)
			{
				case enAnalysisInstrument.Averager:
                   return new CardioAverageChannelRunner(results, analysisSettings as AveragerAnalysisSettings, well, chID);
                case enAnalysisInstrument.QTDetector:
                    return new CardioQTChannelRunner(results, analysisSettings as QTAnalysisSettings, well, chID);
				case enAnalysisInstrument.BurstDetector:
					return new NeuroBurstChannelRunner(results, analysisSettings as BurstDetectorAnalysisSettings, well, chID);
				default:
					throw new ArgumentOutOfRangeException(nameof(instrument));
			}
		}

		public override void Run(CancellationToken token)
		{
			var chIDs = channelRunners.Keys.ToList();
			// Clamping keeps any group from being empty and overwrites the field with the clamped
			// value; with no channels it becomes 0 and WaitAll returns at once.
			numChannelGroups = Math.Min(numChannelGroups, chIDs.Count);

			var tasks = new Task[numChannelGroups];
			for(int k = 0; k < numChannelGroups; k++)
			{
				// Gives each lambda its own group index instead of the shared loop variable.
				int ch = k;
				tasks[ch] = Task.Run(() => 
				{
					if (token.IsCancellationRequested)
						return;

					int i;
					// Striding by the group count spreads channels across the groups: with 10
					// channels and 4 groups, group 0 runs indices 0, 4 and 8, group 1 runs 1, 5
					// and 9, and group 3 runs 3 and 7.
					for (i = ch; i < chIDs.Count; i += numChannelGroups)
					{
						channelRunners[chIDs[i]].Run(token);
					}
				}, token);
			}

			// If the token is already cancelled when a task is scheduled, that task ends as
			// cancelled and WaitAll throws an AggregateException.
			Task.WaitAll(tasks);
		}


	}
}
