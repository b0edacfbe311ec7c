/*
 * Coordinates analysis runs for a tree of instruments. A runner-config provider sends
 * per-instrument configurations and start/cancel commands. The configurations go into the settings
 * handler. The configurator supplies a chain of analysis configs, and each one is executed by a
 * runner. While a run is active, incoming configurations are queued and applied once the runner
 * reports it has finished. Instrument states are computed by the subclass, merged through the tree
 * state handler and broadcast via EvtInstrumentState; start, progress and finish are raised as
 * separate events. Subclasses must assign analysisConfigurator and settingsHandler before calling
 * Initialize, because it uses both immediately.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes
{
	public abstract class BaseApplicationAnalysisNode : IDisposable
	{
		/// <summary>
		/// Maps each instrument to its state. It is the payload of EvtInstrumentState and the
		/// format exchanged with the tree state handler.
		/// </summary>
		public class InstrumentStateDict : Dictionary<enAnalysisInstrument, BaseAnalysisSettingsHandler.enInstrumentState> { }

		public class InstrumentStateUpdateEventArgs : EventArgs
		{
			public InstrumentStateUpdateEventArgs(InstrumentStateDict instrumentStates)
			{
				this.InstrumentStates = instrumentStates;
			}

			public InstrumentStateDict InstrumentStates { get; private set; }

			// Set this to true and RootInstrument and SourceInstrument to also present the future analysis source.
			public bool SetAnalysisSource { get; set; }
			public enAnalysisInstrument RootInstrument { get; set; }
			public enAnalysisInstrument SourceInstrument { get; set; }
		}

		public class AnalysisProgressEventArgs : EventArgs
		{
			public AnalysisProgressEventArgs(enAnalysisInstrument rootInstrument, int value)
			{
				this.RootInstrument = rootInstrument;
				this.Value = value;
			}

			public enAnalysisInstrument RootInstrument { get; private set; }

			public int Value { get; private set; }
		}

		public class AnalysisFinishedEventArgs : EventArgs
		{
			public AnalysisFinishedEventArgs(bool cancelled)
			{
				this.Cancelled = cancelled;
			}
			public bool Cancelled { get; set; }
		}

		public class AnalysisStartEventArgs : EventArgs
		{
			public AnalysisStartEventArgs(enAnalysisInstrument rootInstrument)
			{
				this.RootInstrument = rootInstrument;
			}

			public enAnalysisInstrument RootInstrument { get; private set; }
		}

		public event EventHandler<InstrumentStateUpdateEventArgs> EvtInstrumentState;

		public event EventHandler<AnalysisProgressEventArgs> EvtProgress;

		public event EventHandler<AnalysisFinishedEventArgs> EvtAnalysisFinished;

		public event EventHandler<AnalysisStartEventArgs> EvtAnalysisStart;

		/// <summary>
		/// Re-raised from the configurator with this node as sender; the subscription is made in
		/// Initialize.
		/// </summary>
		public event EventHandler<BaseAnalysisConfigurator.MissingRawDataFileEventArgs> EvtMissingRawDataFiles;

		private bool disposed;

		private enAnalysisInstrument currentAnalysisRoot;
		protected ITreeStateHandler treeStateHandler;
		protected BaseAnalysisSettingsHandler settingsHandler;
		private BaseAnalysisRunner runner;
		/// <summary>
		/// Progress counters are reset by each StartAnalysis; progress is currentResultCount
		/// relative to expectedResultCount, in whole percent.
		/// </summary>
		private int expectedResultCount = 0;
		private int currentResultCount = 0;
		private int lastProgress = 0;
		/// <summary>
		/// Decides whether Configure applies a configuration immediately or defers it to
		/// notProcessedConfigs.
		/// </summary>
		private bool isRunning = false;
		/// <summary>
		/// Holds configurations that arrived during a run; it is drained in OnAnalysisFinished
		/// before the next config is chosen.
		/// </summary>
		private ConcurrentQueue<(enAnalysisInstrument, BaseRunnerConfigList)> notProcessedConfigs;
		private ExperimentWellSet userSelectedWells;

		protected BaseAnalysisConfigurator analysisConfigurator;
		private IRunnerConfigProvider runnerConfigProvider;
		protected AnalyzerSettingsCollection globalSettings;

		/// <summary>
		/// Used only by OnError to show the error box on the UI thread, so it must be set before a
		/// runner can report an error.
		/// </summary>
		public Control UiThreadInvoker { get; set; }

		protected BaseApplicationAnalysisNode()
		{
			this.notProcessedConfigs = new ConcurrentQueue<(enAnalysisInstrument, BaseRunnerConfigList)>();
		}

		/// <summary>
		/// Subscribes to the configurator and provider events. Calling it more than once adds the
		/// handlers again, so each event would be handled repeatedly.
		/// </summary>
		protected void Initialize(AnalyzerSettingsCollection settings, IRunnerConfigProvider provider)
		{
			this.analysisConfigurator.EvtMissingRawDataFiles += (s, e) => EvtMissingRawDataFiles?.Invoke(this, e);

			this.runnerConfigProvider = provider;
			this.runnerConfigProvider.Initialize(settings, this.settingsHandler);
			this.runnerConfigProvider.EvtRunCommand += this.OnRunCommand;
			this.runnerConfigProvider.EvtRunnerConfig += this.OnRunnerConfig;
			this.globalSettings = settings;
		}

		/// <summary>
		/// Ending the node is the same as cancelling: the runner is stopped and a cancelled finish
		/// is signalled.
		/// </summary>
		public void Finish()
		{
			this.Cancel();
		}

		/// <summary>
		/// Both handlers are cleared first, so the broadcast states reflect the empty
		/// configuration; no root or source is attached.
		/// </summary>
		public void Clear()
		{
			this.settingsHandler.Clear();
			this.treeStateHandler.Clear();
			var stateDict = this.treeStateHandler.GetInstrumentStates();
			this.SignalInstrumentStates(stateDict);
		}

		public void UpdateLocalSettings(AnalyzerSettingsCollection newSettings, ExperimentIdentifier exp)
		{
			this.settingsHandler.UpdateLocalSettings(newSettings, exp);
			this.UpdateAndSignalInstrumentStates();
		}

		protected abstract InstrumentStateDict GetSettingsStates();

		/// <summary>
		/// While a run is active the settings handler is left untouched and the pair is queued, so
		/// a running analysis never sees its configuration change.
		/// </summary>
		protected void Configure(enAnalysisInstrument instrument, BaseRunnerConfigList configs)
		{
			if (!this.isRunning)
			{
				this.settingsHandler.Configure(instrument, configs);
				this.UpdateAndSignalInstrumentStates();
			}
			else
			{
				this.notProcessedConfigs.Enqueue((instrument, configs));
			}
		}

		/// <summary>
		/// The subclass derives states from the settings, the tree handler merges them, and the
		/// merged result is broadcast rather than the subclass's raw dictionary.
		/// </summary>
		private void UpdateAndSignalInstrumentStates()
		{
			var stateDict = this.GetSettingsStates();
			this.treeStateHandler.SetInternalInstrumentStates(stateDict);
			var info = this.treeStateHandler.GetInstrumentStates();
			this.SignalInstrumentStates(info);
		}

		public void InstrumentInteraction(enAnalysisInstrument instrument, ExperimentIdentifier currentExperiment, WellIdentifier currentWell)
		{
			// The provider's running flag comes from the broadcast states (any instrument Active),
			// not from isRunning.
			this.runnerConfigProvider.AnalysisIsRunning = this.treeStateHandler.GetInstrumentStates().Values.Any(x => x == BaseAnalysisSettingsHandler.enInstrumentState.Active);
			this.runnerConfigProvider.ConfigureInstrument(instrument, currentExperiment, currentWell);
		}

		private void OnRunnerConfig(object sender, RunnerConfigEventArgs e)
		{
			this.Configure(e.Instrument, e.RunnerConfigs);
		}

		private void OnRunCommand(object sender, RunEventArgs e)
		{
			switch (e.Command)
			{
				case BaseAnalysisSettingsHandler.enAnalysisState.Start:
					{
						this.userSelectedWells = this.runnerConfigProvider.SelectWells();
						// An empty selection does nothing: no analysis starts and no finish event
						// is raised.
						if (this.userSelectedWells.Count > 0)
						{
							this.PrepareAndStartAnalysis(e.Instrument, this.userSelectedWells, e.OnlyModifiedWells);
						}

						break;
					}
				case BaseAnalysisSettingsHandler.enAnalysisState.Cancel:
					this.Cancel();
					break;
			}
		}

		/// <summary>
		/// Configures the BaseAnalysisConfigurator, determines the starting instrument and kicks of the analysis.
		/// </summary>
		/// <param name="instrument">The instrument the analysis was intended for.</param>
		/// <param name="wells">All wells that should be analyzed.</param>
		/// <param name="onlyModifiedWells">Determines if all or only modified wells are analyzed.</param>
		public virtual void PrepareAndStartAnalysis(enAnalysisInstrument instrument, ExperimentWellSet wells, bool onlyModifiedWells)
		{
			// A null set falls back to the handler's wells, either only the modified ones or all
			// of them, depending on onlyModifiedWells.
			if (wells == null)
			{
				wells = onlyModifiedWells ? this.settingsHandler.GetModifiedWells() : this.settingsHandler.GetAllWells();
			}

			this.analysisConfigurator.Initialize(instrument, wells);

			var config = this.analysisConfigurator.NextAnalysisConfig(onlyModifiedWells);

			if (config == null)
			{
				// If there isn't anything to analyze, just acknowledge the run command and return.
				this.isRunning = false;
				// The finish is raised with cancelled false, so listeners treat an empty run as a
				// normal completion.
				this.SignalAnalysisFinished(false);
				return;
			}

			// The runner is started on the thread pool, so the active states and start event below
			// are raised on the caller's thread, independently of when StartAnalysis actually
			// runs.
			Task.Run(() =>
			{
				this.StartAnalysis(config);
			});
			this.SetInstrumentsActiveForRoot(config.RootNode, config.SourceInstrument);
			this.SignalAnalysisStart(config.RootNode.Instrument);
		}
		
		/// <summary>
		/// Sets the selected instruments and all of their dependencies to active.
		/// </summary>
		/// <param name="subTree">The subtree found in <see cref="BaseAnalysisConfigurator"/> that shall be analyzed.</param>
		/// <param name="sourceInstrument">The instrument the analysis was intended for.</param>
		private void SetInstrumentsActiveForRoot(AnalysisInstrumentNode subTree, enAnalysisInstrument sourceInstrument)
		{
			// Dictionary.Add throws if the traversal yields the same instrument twice, so each
			// node's instrument is expected once in the subtree.
			var settingsStates = new InstrumentStateDict();

			subTree.Traverse(node =>
			{
				settingsStates.Add((node as AnalysisInstrumentNode).Instrument, BaseAnalysisSettingsHandler.enInstrumentState.Active);
			}, false, true);

			this.treeStateHandler.SetInternalInstrumentStates(settingsStates);
			// This overload sets SetAnalysisSource, telling listeners which root and source
			// instrument the run belongs to.
			this.SignalInstrumentStates(this.treeStateHandler.GetInstrumentStates(), subTree.Instrument, sourceInstrument);
		}

		private void StartAnalysis(BaseAnalysisConfigurator.AnalysisConfig config)
		{
			this.isRunning = true;
			this.currentAnalysisRoot = config.RootNode.Instrument;
			// The previous runner is unsubscribed so that its late events can no longer affect the
			// counters or start another chain step.
			if (this.runner != null)
			{
				this.runner.EvtFinished -= this.OnAnalysisFinished;
				this.runner.EvtPartFinished -= this.OnPartFinished;
				this.runner.EvtError -= this.OnError;
			}
			this.runner = config.Runner;
			this.expectedResultCount = config.ExpectedResultCount;
			this.currentResultCount = 0;
			// Setting -1 guarantees that the following SignalProgress(0) emits 0%, because 0
			// differs from -1 whenever a result count is expected.
			this.lastProgress = -1;
			this.SignalProgress(this.currentResultCount);
			this.runner.EvtPartFinished += this.OnPartFinished;
			this.runner.EvtFinished += this.OnAnalysisFinished;
			this.runner.EvtError += this.OnError;
			// The runner is initialized before it starts; events are subscribed before Start so no
			// early part or finish is missed.
			this.runner.Initialize();
			this.runner.Start();
		}

		private void OnError(object sender, BaseAnalysisRunner.ErrorEventArgs e)
		{
			// The message box is shown on the UI thread and blocks the thread that raised the error
			// until it is closed. Only after that are the states refreshed and a cancelled finish
			// signalled.
			this.UiThreadInvoker.Invoke(new Action(() => MessageBox.Show(e.Message, "Analysis Error", MessageBoxButtons.OK, MessageBoxIcon.Error)));
			this.UpdateAndSignalInstrumentStates();
			// Cleared only after the box is closed and states are refreshed; listeners then get a
			// cancelled finish.
			this.isRunning = false;
			this.SignalAnalysisFinished(true);
		}

		private void OnPartFinished(object sender, EventArgs eventArgs)
		{
			// The increment is atomic, so part events raised on different threads are all counted.
			System.Threading.Interlocked.Increment(ref this.currentResultCount);
			this.SignalProgress(this.currentResultCount);
		}

		private void SignalProgress(int value)
		{
			if (this.expectedResultCount > 0)
			{
				// Integer division truncates: with 8 expected results, 3 parts give 300/8 = 37 and
				// 8 parts give 100. An expected count of 0 emits nothing.
				int progress = value * 100 / this.expectedResultCount;
				// Only changed percentages are raised, so at most 101 progress events occur
				// however many results a run has.
				if (progress != this.lastProgress)
				{
					this.lastProgress = progress;
					this.SignalAnalysisProgress(this.currentAnalysisRoot, progress);
				}
			}
		}

		private void OnAnalysisFinished(object sender, BaseAnalysisRunner.FinishedEventArgs e)
		{
			this.isRunning = false;

			// isRunning is already false here, so each dequeued configuration is applied by
			// Configure instead of being queued again, which would otherwise loop forever.
			this.ApplyConfigsThatArrivedWhileAnalysisWasRunning();
			this.UpdateAndSignalInstrumentStates();
			var signalFinish = true;
			if (e.Cancelled)
			{
				this.ResetAfterCancel();
			}
			else
			{
				// After a successful step the chain continues with the next config for modified
				// wells; a config with no wells ends the chain like a null one.
				var config = this.analysisConfigurator.NextAnalysisConfig(true);
				if (config != null && config.Wells.Count > 0)
				{
					this.UpdateAndSignalInstrumentStates();
					this.SetInstrumentsActiveForRoot(config.RootNode, config.SourceInstrument);
					signalFinish = false;
					// The next step starts synchronously on the thread that raised the finished
					// event, and no finish is signalled between steps.
					this.StartAnalysis(config);
				}
			}

			if (signalFinish)
			{
				this.UpdateAndSignalInstrumentStates();
				this.isRunning = false;
				this.SignalAnalysisFinished(e.Cancelled);
			}
		}

		private void ApplyConfigsThatArrivedWhileAnalysisWasRunning()
		{
			// The loop repeats until the queue is empty; a failed TryDequeue just retries.
			while (this.notProcessedConfigs.Count > 0)
			{
				if (this.notProcessedConfigs.TryDequeue(out var notProcessedConfig))
				{
					this.Configure(notProcessedConfig.Item1, notProcessedConfig.Item2);
				}
			}
		}

		/// <summary>
		/// Hook for subclasses, called only when a runner reports a cancelled finish; the base does
		/// nothing.
		/// </summary>
		protected virtual void ResetAfterCancel()
		{
		}

		private void SignalAnalysisStart(enAnalysisInstrument analysisRoot)
		{
			this.EvtAnalysisStart?.Invoke(this, new AnalysisStartEventArgs(analysisRoot));
		}

		private void SignalAnalysisFinished(bool cancelled)
		{
			this.EvtAnalysisFinished?.Invoke(this, new AnalysisFinishedEventArgs(cancelled));
		}

		private void SignalAnalysisProgress(enAnalysisInstrument instrument, int value)
		{
			this.EvtProgress?.Invoke(this, new AnalysisProgressEventArgs(instrument, value));
		}

		private void SignalInstrumentStates(InstrumentStateDict instrumentStates, enAnalysisInstrument root, enAnalysisInstrument source)
		{
			var handler = EvtInstrumentState;
			if (handler != null)
			{
				handler(this, new InstrumentStateUpdateEventArgs(instrumentStates)
				{
					RootInstrument = root,
					SetAnalysisSource = true,
					SourceInstrument = source
				});
			}
		}

		private void SignalInstrumentStates(InstrumentStateDict instrumentStates)
		{
			EvtInstrumentState?.Invoke(this, new InstrumentStateUpdateEventArgs(instrumentStates));
		}

		/// <summary>
		/// A cancelled finish is signalled even when no runner exists; states are refreshed
		/// afterwards.
		/// </summary>
		public void Cancel()
		{
			this.runner?.Cancel();
			this.isRunning = false;
			this.SignalAnalysisFinished(true);
			this.UpdateAndSignalInstrumentStates();
		}

		public void SetTimeSegmentConfig(TimeSegmentRunnerConfigList config, bool startAnalysis)
		{
			// If a run is active this configuration is queued, but a requested start still
			// proceeds with the current settings.
			this.Configure(enAnalysisInstrument.TimeSegment, config);
			if (startAnalysis)
			{
				this.userSelectedWells = this.runnerConfigProvider.SelectWells();
				if (this.userSelectedWells.Count > 0)
				{
					// Only modified wells are analysed after a time segment change.
					this.PrepareAndStartAnalysis(enAnalysisInstrument.TimeSegment, this.userSelectedWells, true);
				}
			}
		}

		public TimeSegmentFilterAlgorithmSettings GetLocalTimeSegmentSettings(
			ExperimentIdentifier exp, WellIdentifier well)
		{
			return this.settingsHandler.TimeSegmentSettings[exp][well];
		}

		public void PerformAnalysisAfterImport(Dictionary<ExperimentIdentifier, BaseImportNode.ImportAnalysisInfos> experiments)
		{
			// Also true for an empty dictionary; in that case no start or finish event is raised.
			if (experiments.Values.All(x => x.MissingAnalysis.Count == 0 && !x.NeedsReanalysis))
			{
				return;
			}
			this.CheckForTriggeredReanalysis(experiments);

			var wells = this.settingsHandler.GetAllWells(experiments.Keys.ToList());
			// The subclass chooses the root instrument from which the initial analysis chain
			// begins.
			this.currentAnalysisRoot = this.ConfigureInitialAnalysis(wells, experiments);

			this.analysisConfigurator.Initialize(this.currentAnalysisRoot, wells);
			// false means every well, not only modified ones, matching the flag passed by
			// PrepareAndStartAnalysis.
			var config = this.analysisConfigurator.NextAnalysisConfig(false);
			if (config != null)
			{
				this.SignalAnalysisStart(config.RootNode.Instrument);
				// Unlike PrepareAndStartAnalysis, this runs the first step on the caller's thread
				// and does not mark instruments active.
				this.StartAnalysis(config);
			}
			else
			{
				this.SignalAnalysisFinished(false);
			}
		}

		internal virtual void CheckForTriggeredReanalysis(Dictionary<ExperimentIdentifier, BaseImportNode.ImportAnalysisInfos> experiments)
		{
			// Empty default.
		}

		protected abstract enAnalysisInstrument ConfigureInitialAnalysis(ExperimentWellSet wells, Dictionary<ExperimentIdentifier, BaseImportNode.ImportAnalysisInfos> experiments);

		public bool AreSettingsModified()
		{
			return this.settingsHandler.GetModifiedWells().Count > 0;
		}

		public void ResetConfig(enAnalysisInstrument instrument)
		{
			this.settingsHandler.ResetConfig(instrument);
		}

		/// <summary>
		/// Builds one time segment config per well of every experiment in the global settings. It
		/// takes the template's first algorithm settings and the well's own dilution series. In
		/// custom-segment mode it transfers the template segments onto each well. If any well
		/// cannot take the transfer, no list is returned; an exception naming the failed wells is
		/// thrown instead.
		/// </summary>
		public TimeSegmentRunnerConfigList ApplyAndCheckTimeSegmentTemplate(RawDataSettings templateRaw, DilutionSeries series)
		{
			var configList = new TimeSegmentRunnerConfigList();

			var errorLists = new Dictionary<string, List<string>>();

			foreach (var exp in this.globalSettings.Keys)
			{
				foreach (var well in this.globalSettings[exp].Wells)
				{
					var config = new TimeSegmentRunnerConfig();
					config.ExperimentID = exp;
					config.WellID = well;
					config.AnalysisSettings = new TimeSegmentAnalysisSettings(well.ID, this.globalSettings[exp].DataSourceSettings.Tick);

					// Transferring non-DilutionSeries-derived settings from the template and DilutionSeries from the current series.
					var templateSettings = templateRaw.TimeSegmentFilterSettings.AlgorithmSettings.Get().Values.First();
					var currentSeries = this.globalSettings[exp].ExperimentSettings.Compounds[0].WellSeries(well.ID);
					config.AnalysisSettings.Copy(templateSettings, false);
					config.AnalysisSettings.DilutionSeries = currentSeries;

					if (templateSettings.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment)
					{
						config.AnalysisSettings.Copy(templateSettings, false);
						// A well whose segments cannot be transferred is recorded under its
						// experiment name and skipped, so it gets no config.
						if (!SegmentedTimeRangeUtils.IsSegmentTransferPossible(
							series, templateSettings.SegmentedTimeRange, currentSeries))
						{
							if(!errorLists.ContainsKey(this.globalSettings[exp].FileNameInfos.ExperimentName))
							{
								errorLists.Add(this.globalSettings[exp].FileNameInfos.ExperimentName, new List<string>());
							}
							errorLists[this.globalSettings[exp].FileNameInfos.ExperimentName].Add(
								this.globalSettings[exp].Plate.Wells[well.ID].Label);
							continue;
						}
						else
						{
							var transferred = SegmentedTimeRangeUtils.TransferSegments(
								series, templateSettings.SegmentedTimeRange, currentSeries);
							config.AnalysisSettings.SetSegmentsUnchecked(transferred);
						}
					}

					// Data source settings are copied last, from the well's own experiment, after
					// the template values.
					config.AnalysisSettings.CopyDataSourceSettings(this.globalSettings[exp].DataSourceSettings);
					configList.Add(config);
				}
			}

			// Check if there were issues with applying custom time segments.
			if (errorLists.Count > 0)
			{
				string message = "Applying the custom time segment template failed for the following experiments:" +
					Environment.NewLine + Environment.NewLine;
				foreach (string id in errorLists.Keys)
				{
					// Each entry is the experiment name followed by its failed well labels, joined
					// by commas.
					message += id + ": " + string.Join(",", errorLists[id]);
				}
				message += Environment.NewLine + Environment.NewLine;
				message += "Applying custom time segments is only possible if the experiments have the same number of recording phases";
				message += " and all custom time segments fit for the respective phases.";

				throw new Exception(message);
			}

			return configList;
		}

		/// <summary>
		/// Only the tree state handler is disposed; the flag makes repeated calls no-ops.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					this.treeStateHandler.Dispose();
				}

				this.disposed = true;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
