/*
 * Keeps an editable copy of the QT detector settings for each experiment and well, and connects it
 * to a QTRunnerSettingsViewModel and to the QT run configs. The constructor clones the handler's
 * QTSettings into localSettings and registers one transfer/apply command template per setting
 * field. Populate sends the current well's settings to the settings view model, together with the
 * data-source settings, an offset limit taken from the averager's PostInterval, and the consensus
 * map. When a command copies or applies a value, the SetStateCommandValues overrides fill in the
 * old and new values, and they cap SearchIntervalStopOffset at the target well's averager
 * PostInterval. SetAnalysisSettings then puts the local entry into a run config.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.GUI.Commands;

namespace Branelor.Multiwell.GUI.ViewModels
{
	internal class QTRunnerConfigViewModel : BaseRunnerConfigViewModel<QTRunnerConfigList, QTRunnerConfig>
	{
		public QTRunnerConfigViewModel(
			AnalyzerSettingsCollection settings,
			CardioAnalysisSettingsHandler settingsHandler,
			ExperimentIdentifier selectedExperiment,
			WellIdentifier selectedWell,
			BaseRunnerSettingsViewModel settingsVm)
			: base(enAnalysisInstrument.QTDetector, settings, settingsHandler,
				selectedExperiment, selectedWell, settingsVm)
		{
			// Edits go to this clone rather than to settingsHandler.QTSettings, so
			// ResetLocalSettings can drop them by cloning again.
			localSettings = new QTAnalysisSettingsCollection();
			((QTAnalysisSettingsCollection)localSettings).CloneFrom(settingsHandler.QTSettings);

			RegisterCommandTemplates();
		}

		private void RegisterCommandTemplates()
		{
			// The first string is the field name that GetSetting uses, and the settings view model
			// uses the same name. The type argument must match the stored type, because
			// SetStateCommandValues unboxes with (T), and a mismatch throws InvalidCastException.
			RegisterCommandTemplate(new CommandTemplate("SearchIntervalStartOffset", "Search Start Offset",
					MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
			RegisterCommandTemplate(new CommandTemplate("SearchIntervalStopOffset", "Search Stop Offset",
					MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
			RegisterCommandTemplate(new CommandTemplate("TDetectionMode", "T Detection Target",
					MakeSimpleTransferCommand<string>(), MakeSimpleApplyCommand<string>()));
			RegisterCommandTemplate(new CommandTemplate("NoiseSuppression", "Noise Suppression",
					MakeSimpleTransferCommand<int>(), MakeSimpleApplyCommand<int>()));
			RegisterCommandTemplate(new CommandTemplate("PeakFactor", "Peak Factor",
					MakeSimpleTransferCommand<int>(), MakeSimpleApplyCommand<int>()));
			RegisterCommandTemplate(new CommandTemplate("InterPeakNoiseTime", "Inter-Peak Noise Time",
					MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
			RegisterCommandTemplate(new CommandTemplate("OverwriteManualQT", "Overwrite Manual QT",
					MakeSimpleTransferCommand<bool>(), MakeSimpleApplyCommand<bool>()));
		}

		/// <summary>
		/// Does nothing unless settingsVm is a QTRunnerSettingsViewModel.
		/// </summary>
		protected override void Populate(enAnalysisInstrument instrument)
		{
			QTRunnerSettingsViewModel vm = settingsVm as QTRunnerSettingsViewModel;

			if (vm != null)
			{
				// The averager's PostInterval for the current well becomes the upper bound on the
				// offsets that the settings view model shows.
				long offsetMaximum = ((HBAveragerAlgorithmSettings)((CardioAnalysisSettingsHandler)settingsHandler).AveragerSettings[currentExperiment][currentWell]).PostInterval;

				vm.Populate((QTAnalysisSettings)localSettings.Get(currentExperiment, currentWell),
					((MultiwellSettings)settings[currentExperiment]).DataSourceSettings,
					offsetMaximum,
					GetConsensus());
			}
		}

		/// <summary>
		/// Throws away unapplied local edits by cloning the handler's QT settings again.
		/// </summary>
		protected override void ResetLocalSettings()
		{
			((QTAnalysisSettingsCollection)localSettings)
				.CloneFrom(((CardioAnalysisSettingsHandler)settingsHandler).QTSettings);
		}

		protected override void SetAnalysisSettings(QTRunnerConfig config)
		{
			// OverwriteManual is read from the same local entry that is assigned next. That entry
			// is assigned directly and is not cloned here.
			config.OverwriteManual = ((QTDetectorAlgorithmSettings)((QTAnalysisSettingsCollection)localSettings)[config.ExperimentID][config.WellID]).OverwriteManualQT;

			config.AnalysisSettings = ((QTAnalysisSettingsCollection)localSettings)[config.ExperimentID][config.WellID];
		}

		/// <summary>
		/// Transfer variant: the new value comes from the source well and the old value from the
		/// target well. For any instrument other than QTDetector, state is left unchanged.
		/// </summary>
		protected override void SetStateCommandValues<T>(
			SettingStateChange<T> state,
			SettingTransferInfo transferInfo)
		{
			if(state.Instrument == enAnalysisInstrument.QTDetector)
			{
				state.NewValue = (T)(localSettings.Get(transferInfo.FromExperiment, transferInfo.FromWell).GetSetting(state.FieldName));
				state.OldValue = (T)(localSettings.Get(transferInfo.ToExperiment, transferInfo.ToWell).GetSetting(state.FieldName));
				// The transferred stop offset may not exceed the target's averager PostInterval.
				// For example, with PostInterval 400 and a source offset of 550, NewValue becomes
				// 400; a source offset of 300 is kept as is.
				if (state.FieldName == "SearchIntervalStopOffset")
				{
					long averagerStopOffset = ((HBAveragerAlgorithmSettings)((CardioAnalysisSettingsHandler)settingsHandler).AveragerSettings[transferInfo.ToExperiment][transferInfo.ToWell]).PostInterval;
					long from_offset = ((QTDetectorAlgorithmSettings)((QTAnalysisSettingsCollection)localSettings)[transferInfo.FromExperiment][transferInfo.FromWell]).SearchIntervalStopOffset;
					if (averagerStopOffset < from_offset)
						state.NewValue = (T)((BaseAlgorithmSettings)((CardioAnalysisSettingsHandler)settingsHandler).AveragerSettings[transferInfo.ToExperiment][transferInfo.ToWell]).GetSetting("PostInterval");
				}
			}
		}
		/// <summary>
		/// Apply variant: the value supplied by the caller is the candidate new value, and the old
		/// value is read from the target well.
		/// </summary>
		protected override void SetStateCommandValues<T>(
			SettingStateChange<T> state,
			T value,
			SettingTransferInfo transferInfo)
		{
			if(state.Instrument == enAnalysisInstrument.QTDetector)
			{
				state.NewValue = value;
				state.OldValue = (T)(localSettings.Get(transferInfo.ToExperiment, transferInfo.ToWell).GetSetting(state.FieldName));
				if (state.FieldName == "SearchIntervalStopOffset")
				{
					long averagerStopOffset = ((HBAveragerAlgorithmSettings)((CardioAnalysisSettingsHandler)settingsHandler).AveragerSettings[transferInfo.ToExperiment][transferInfo.ToWell]).PostInterval;
					// If T is not long, `value as long?` is null and the lifted comparison is
					// false, so no cap is applied.
					if (averagerStopOffset < (value as long?))
						state.NewValue = (T)((BaseAlgorithmSettings)((CardioAnalysisSettingsHandler)settingsHandler).AveragerSettings[transferInfo.ToExperiment][transferInfo.ToWell]).GetSetting("PostInterval");
				}
			}
		}
	}
}
