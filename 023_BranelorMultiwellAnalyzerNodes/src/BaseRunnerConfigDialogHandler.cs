/*
 * Opens the configuration dialog for an instrument and relays the dialog's run and configuration
 * events to this handler's own subscribers, with this handler as the sender. Initialize must be
 * called before ConfigureInstrument or SelectWells, because both use the settings collection and
 * settings handler it stores.
 */
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.Settings;
using System;

namespace Branelor.Multiwell.AnalyzerNodes
{
	public class BaseRunnerConfigDialogHandler : IRunnerConfigProvider
	{
		private readonly MultiwellSettings.enApplication application;

		/// <summary>
		/// Passed to the dialog factory each time a dialog is created, so it affects only dialogs
		/// opened after it is set.
		/// </summary>
		public bool AnalysisIsRunning { get; set; }

		public event EventHandler<RunEventArgs> EvtRunCommand;
		public event EventHandler<RunnerConfigEventArgs> EvtRunnerConfig;

		private AnalyzerSettingsCollection settings;

		private BaseAnalysisSettingsHandler settingsHandler;

		public BaseRunnerConfigDialogHandler(MultiwellSettings.enApplication application)
		{
			this.application = application;
		}

		public void Initialize(AnalyzerSettingsCollection set, BaseAnalysisSettingsHandler setHandler)
		{
			settings = set;
			settingsHandler = setHandler;
		}

		public void ConfigureInstrument(enAnalysisInstrument instrument, Branelor.Multiwell.Utilities.ExperimentIdentifier currentExperiment, Branelor.Multiwell.Utilities.WellIdentifier currentWell)
		{
			// The factory can return null, and in that case nothing is shown and no events are
			// raised.
			var dlg = RunnerConfigDlgFactory.CreateConfigDlg(instrument, settings, settingsHandler, currentExperiment, currentWell, AnalysisIsRunning);
			if (dlg == null)
				return;

			dlg.EvtRunnerConfig += OnRunnerConfig;
			dlg.EvtRunCommand += OnRunCommand;
			// ShowDialog blocks until the dialog closes, and events are forwarded while it is
			// open; the dialog is disposed straight afterwards.
			dlg.ShowDialog();
			dlg.Dispose();
		}

		public ExperimentWellSet SelectWells()
		{
			// Returns whatever wells the settings handler reports as modified.
			return settingsHandler.GetModifiedWells();
		}

		private void OnRunnerConfig(object sender, RunnerConfigEventArgs e)
		{
			EvtRunnerConfig?.Invoke(this, e);
		}

		private void OnRunCommand(object sender, RunEventArgs e)
		{
			EvtRunCommand?.Invoke(this, e);
		}
	}
}
