/*
 * Runs the analysis on stored results, with all wells running in parallel. Initialize builds the
 * local results, asking for inputs that depend on the application, and creates one WellRunner for
 * each well that has settings for every instrument. Start puts each runner on the thread pool and
 * returns without waiting. Each finishing well raises OnWellFinished, which transfers its settings
 * and results unless it was cancelled, reports a partial finish and counts the well. The well
 * whose count reaches expectedWellCount signals the end of the whole run. Because wells finish on
 * different threads, the counter is raised with Interlocked.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using System.Collections.Generic;
using System.Threading;
using System;
using System.Threading.Tasks;
using System.Linq;
using static Branelor.Multiwell.Settings.MultiwellSettings;
using Branelor.Multiwell.Results;

namespace Branelor.Multiwell.AnalyzerNodes
{
	class ResultsStructAnalysisRunner : BaseAnalysisRunner, IDisposable
	{
		#region Inputs/Outputs
		private List<WellRunner> wellRunners;
		ExperimentWellSet wells;
		readonly IAnalysisResultsSettingsTransfer transfer;
		#endregion

		#region Private Attributes
		int expectedWellCount;
		int finishedWellCount;
		private bool disposed;
		private CancellationTokenSource cts = new CancellationTokenSource();
		#endregion


		#region Construction
		public ResultsStructAnalysisRunner(AnalyzerSettingsCollection globalSettings, LocalAnalysisSettingsCollection settings, AnalysisInstrumentNode analysisRoot, ExperimentWellSet wells, IAnalysisResultsSettingsTransfer transfer) :
					base(globalSettings, settings, analysisRoot)
		{
			this.wells = wells;
			this.transfer = transfer;
		}
		#endregion

		#region Public Functions
		public override void Initialize()
		{
			try
			{
				localResults = transfer.MakeLocalResultsStructure(GetResultsToTransfer());
				InitializeWellRunners();
			}
			catch (Exception e)
			{
				// The error is not rethrown here. If building the results fails, no runners exist
				// and expectedWellCount stays 0, so Start signals the finish at once.
				SignalError("An error occurred during initialization of the analysis: \r\n\r\n" + e.Message);
			}
		}

		private HashSet<Results.Results.enResultsInput> GetResultsToTransfer()
		{
			HashSet<Results.Results.enResultsInput> inputs = new HashSet<Results.Results.enResultsInput>();

			// Neuro asks for six inputs and Cardio for five; any other application passes an empty
			// set.
			if (globalSettings.Application == enApplication.Neuro)
			{
				inputs.Add(Results.Results.enResultsInput.SpikeCutouts); 
				inputs.Add(Results.Results.enResultsInput.SpikeCount);
				inputs.Add(Results.Results.enResultsInput.ActiveChannels);
				inputs.Add(Results.Results.enResultsInput.Burst);
				inputs.Add(Results.Results.enResultsInput.NetworkBurst);
				inputs.Add(Results.Results.enResultsInput.PSTH);
			}
			else if(globalSettings.Application == enApplication.Cardio)
			{
				inputs.Add(Results.Results.enResultsInput.Average);
				inputs.Add(Results.Results.enResultsInput.ActiveChannels);
				inputs.Add(Results.Results.enResultsInput.NaPeak);
				inputs.Add(Results.Results.enResultsInput.QTInterval);
				inputs.Add(Results.Results.enResultsInput.NaPeaks2D);
			}

			return inputs;
		}

		

		private void InitializeWellRunners()
		{
			wellRunners = new List<WellRunner>();

			// With no wells, no runners are made, expectedWellCount stays 0 and Start signals
			// the finish at once.
			int totalWellCount = wells.Values.Sum(x => x.Count);
			if (totalWellCount == 0)
				return;
			// The channel group count is computed once from the wells of all experiments together,
			// not per experiment.
			int channelGroupsPerWell = NumberOfChannelGroups(totalWellCount);
			foreach (ExperimentIdentifier exp in wells.Keys)
			{
				foreach (WellIdentifier well in wells[exp])
				{
					// A well is skipped unless every instrument's settings contain it; skipped
					// wells are not counted toward the expected total.
					if (localSettings.Values.All(x => x.Contains(exp, well)))
					{
						// Builds a map from each instrument to its settings for this well, which
						// is passed to the WellRunner.
						var analysisSettings = localSettings.Keys.ToDictionary(instrument => instrument, instrument => localSettings[instrument].Get(exp, well));
						WellRunner wr = new WellRunner(localResults, globalSettings[exp], exp, well, analysisSettings, analysisRoot, channelGroupsPerWell);
						wr.EvtWellFinished += OnWellFinished;
						wr.EvtError += OnRunnerError;
						wellRunners.Add(wr);
					}
				}
			}
			expectedWellCount = wellRunners.Count;
		}

		/// <summary>
		/// Spreads the cores over the wells when there are fewer wells than cores. With 8 cores and
		/// 3 wells, each well gets 8 / 3 = 2 groups; with 8 or more wells, each gets 1. The caller
		/// keeps wellCount above 0.
		/// </summary>
		private int NumberOfChannelGroups(int wellCount)
		{
			var cores = Environment.ProcessorCount;

			int numChannelGroups = 1;
			if (wellCount < cores)
			{
				numChannelGroups = cores / wellCount;
			}

			return numChannelGroups;
		}

		private void OnWellFinished(object sender, WellRunner.WellFinishedEventArgs e)
		{
			// A cancelled well skips the transfer but is still counted, so the run can still reach
			// its finish signal.
			if (!e.Cancelled)
			{
				transfer.TransferSettings(e.Experiment, e.Well);
				transfer.TransferResults(e.Experiment, e.Well);

			}

			SignalPartFinished();

			int finished = Interlocked.Increment(ref finishedWellCount);
			
			//Check if all runner have finished -> finish analysis
			if(finished == expectedWellCount)
			{
				// Runs on the thread of whichever well finished last.
				SignalFinished(cts.Token.IsCancellationRequested);
			}
		}

		public override void Start()
		{
			//Make sure finish wells are reset
			finishedWellCount = 0;

			if (expectedWellCount == 0)
			{
				SignalFinished(cts.Token.IsCancellationRequested);
				return;
			}

			foreach(WellRunner wellRunner in wellRunners)
			{
				// No task is awaited; the end of the run is detected only through OnWellFinished.
				// Every runner's task is started even after a cancel, so each well reports back.
				Task.Run(() => wellRunner.Start(cts.Token));
			}
		}

		public override void Cancel()
		{
			// Only sets the token that every well runner received in Start.
			cts.Cancel();
		}



		#endregion
		/// <summary>
		/// Forwards a well runner's error message with a prefix; this handler does not count the
		/// well as finished.
		/// </summary>
		void OnRunnerError(object sender, WellRunner.WellErrorEventArgs e)
		{
			SignalError("An error occurred while running the analysis: \r\n\r\n" + e.Message);
		}

		#region IDisposable Members
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Disposed only on an explicit Dispose.
					cts?.Dispose();
				}
				disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
