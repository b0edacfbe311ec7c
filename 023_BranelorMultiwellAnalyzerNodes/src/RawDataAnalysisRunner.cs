/*
 * Runs a raw-data analysis one experiment at a time on the calling thread. Initialize must run
 * first, because it builds the local results that every file runner writes into. For each
 * experiment, Start creates a file runner, runs it with the shared cancellation token, and then
 * transfers settings and results for every well of that experiment. Each finished dose is reported
 * as a partial finish. The end of the run is reported once through SignalFinished, with true
 * passed after a cancel or an error.
 */
using Branelor.Multiwell.Utilities;
using System.Collections.Generic;
using Branelor.Multiwell.Settings;
using System;
using System.Linq;
using System.Threading;
using static Branelor.Multiwell.Settings.MultiwellSettings;
using Branelor.Multiwell.Results;

namespace Branelor.Multiwell.AnalyzerNodes
{
	class RawDataAnalysisRunner : BaseAnalysisRunner, IDisposable
	{
		#region Inputs/Outputs
		List<ExperimentIdentifier> experimentsToRun;
		ExperimentWellSet wells;
		readonly IAnalysisResultsSettingsTransfer transfer;
		#endregion

		#region Private Attributes
		private bool disposed;
		private CancellationTokenSource cts = new CancellationTokenSource();
		#endregion
		#region Construction
		public RawDataAnalysisRunner(AnalyzerSettingsCollection globalSettings, LocalAnalysisSettingsCollection settings, AnalysisInstrumentNode analysisRoot, ExperimentWellSet wells, IAnalysisResultsSettingsTransfer transfer) :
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
				// Only Neuro asks for any inputs, namely the active channels; every other
				// application passes an empty set.
				localResults = transfer.MakeLocalResultsStructure(GetResultsToTransfer());
			}
			catch(Exception e)
			{
				SignalError("An error occurred during initialization of the analysis: \r\n\r\n" + e.Message);
				// The error is signalled and then rethrown, so the caller still sees that
				// initialization failed.
				throw;
			}

		}

		private HashSet<Results.Results.enResultsInput> GetResultsToTransfer()
		{
			HashSet <Results.Results.enResultsInput> inputs = new HashSet<Results.Results.enResultsInput>();

			if (globalSettings.Application == enApplication.Neuro)
			{
				inputs.Add(Results.Results.enResultsInput.ActiveChannels);
			}
			return inputs;
		}

		public override void Start()
		{
			try
			{
				// Takes a snapshot of the experiment keys, which fixes the order in which
				// experiments run.
				experimentsToRun = wells.Keys.ToList();
				foreach (ExperimentIdentifier exp in experimentsToRun)
				{
					// Cancellation is checked only between experiments here; within an experiment,
					// it is up to the file runner to observe the token.
					if (cts.Token.IsCancellationRequested)
					{
						SignalFinished(true);
						return;
					}
					// The using block disposes the file runner even when it throws, though the
					// unsubscribe below is skipped in that case.
					using (RawDataFileRunner fileRunner = InitializeFileRunner(exp))
					{
						fileRunner.EvtDoseFinished += OnDoseFinished;
						fileRunner.Run(cts.Token);
						foreach (WellIdentifier well in wells[exp])
						{
							// After a cancel, the remaining wells of the experiment are passed
							// over without any transfer.
							if (!cts.Token.IsCancellationRequested)
							{
								transfer.TransferSettings(exp, well);
								transfer.TransferResults(exp, well);
							}
						}
						fileRunner.EvtDoseFinished -= OnDoseFinished;
					}
				}
			}
			catch (Exception e)
			{
				// Any exception ends the whole run and is reported with true, the same way as a
				// cancel.
				SignalError("An error occurred while running the analysis: \r\n\r\n" + e.Message);
				SignalFinished(true);
				return;
			}


			SignalFinished(cts.Token.IsCancellationRequested);
		}

		private void OnDoseFinished(object sender, RawDataFileRunner.DoseFinishedEventArgs e)
		{
			SignalPartFinished();
		}

		private RawDataFileRunner InitializeFileRunner(ExperimentIdentifier exp)
		{
			return new RawDataFileRunner(localResults, globalSettings[exp], localSettings, exp, wells, analysisRoot);
		}

		public override void Cancel()
		{
			// Only sets the token; Start and the file runner notice it at their next check.
			cts.Cancel();
		}
		#endregion

		#region IDisposable Members
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// The token source is disposed only on an explicit Dispose, never from a
					// finalizer path.
					cts.Dispose();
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
