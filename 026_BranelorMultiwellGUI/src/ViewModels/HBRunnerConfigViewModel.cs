/*
 * Configures the heartbeat detector on the shared runner-config base, working on a local copy of
 * the handler's HBSettings. Most fields transfer as plain typed values. The threshold is one
 * template keyed "N/A", and its builders choose UserDefinedThreshold or SignalDefinedThreshold
 * from the detection mode. When user-defined thresholds move between experiments whose signal
 * exponents differ, the value is rescaled. HasConsensus also handles "N/A", taking the mode from
 * the settings view model. Populate sends the current well's settings, tick and consensus to an
 * HBRunnerSettingsViewModel.
 */
using Branelor.CardioTools;
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Branelor.Multiwell.GUI.ViewModels
{
	class HBRunnerConfigViewModel : BaseRunnerConfigViewModel<HBRunnerConfigList, HBRunnerConfig>
	{
		#region Contructor
		public HBRunnerConfigViewModel(AnalyzerSettingsCollection settings, CardioAnalysisSettingsHandler settingsHandler, ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell,
																	 BaseRunnerSettingsViewModel settingsVm) :
			base(enAnalysisInstrument.HBDetector, settings, settingsHandler, selectedExperiment, selectedWell, settingsVm)
		{
			localSettings = new HBAnalysisSettingsCollection();
			((HBAnalysisSettingsCollection)localSettings).CloneFrom(settingsHandler.HBSettings);

			RegisterCommandTemplates();
		}
		#endregion

		#region Methods Private

		private void RegisterCommandTemplates()
		{
			RegisterCommandTemplate(new CommandTemplate("HBDetectMode", "Detection Threshold Mode", MakeSimpleTransferCommand<string>(), MakeSimpleApplyCommand<string>()));
			// "N/A" is not a real field; the two delegates below and HasConsensus pick the actual
			// threshold field.
			RegisterCommandTemplate(new CommandTemplate("N/A", "Threshold", MakeThresholdTransferCommand, MakeThresholdApplyCommand));
			RegisterCommandTemplate(new CommandTemplate("SignalDefinedThresholdDuration", "Duration", MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
			RegisterCommandTemplate(new CommandTemplate("MinRiseTime", "Minimum Rise Time", MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
			RegisterCommandTemplate(new CommandTemplate("MaxRiseTime", "Maximum Rise Time", MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
			RegisterCommandTemplate(new CommandTemplate("HBMinMaxMode", "Min/Max Mode", MakeSimpleTransferCommand<string>(), MakeSimpleApplyCommand<string>()));
			RegisterCommandTemplate(new CommandTemplate("DetectSearchInterval", "Search Interval", MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
			RegisterCommandTemplate(new CommandTemplate("DeadTime", "Dead Time", MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
			RegisterCommandTemplate(new CommandTemplate("HBTimeStampType", "Timestamp Type", MakeSimpleTransferCommand<string>(), MakeSimpleApplyCommand<string>()));

			// Both threshold fields map to the single display name the template uses.
			fieldNamesToDisplayNames.Add("SignalDefinedThreshold", "Threshold");
			fieldNamesToDisplayNames.Add("UserDefinedThreshold", "Threshold");
		}

		/// <summary>
		/// For a transfer, the source well's detection mode decides which threshold field is
		/// copied.
		/// </summary>
		void MakeThresholdTransferCommand(List<ICommand> commands, string fieldName, SettingTransferInfo transferInfo)
		{
			if (((localSettings.Get(transferInfo.FromExperiment, transferInfo.FromWell) as HBDetectorAnalysisSettings) as HBDetectorAlgorithmSettings).HBDetectMode == enHBDetectMode.UserDefinedThreshold)
			{
				// Each experiment's signal exponent comes from its DataSourceSettings in the
				// shared settings collection.
				int fromExponent = settings[transferInfo.FromExperiment].DataSourceSettings.SignalExponent;
				int toExponent = settings[transferInfo.ToExperiment].DataSourceSettings.SignalExponent;

				//Check if signal exponents differ between the recordings
				if (fromExponent == toExponent)
				{
					commands.Add(MakeTransferCommand<long>(enAnalysisInstrument.HBDetector, "UserDefinedThreshold", transferInfo));
				}
				else
				{
					// Built by hand because the new value is rescaled rather than copied.
					var command = new RunnerSettingsCommand<long>();
					var settingStateChange = new SettingStateChange<long>();
					settingStateChange.Instrument = enAnalysisInstrument.HBDetector;
					settingStateChange.FieldName = "UserDefinedThreshold";
					// Worked example: fromExponent 2 and toExponent 0 turn 5 into 5 × 10² = 500.
					// Math.Pow returns a double, and the cast to long truncates, so fromExponent
					// 0, toExponent 2 and a value of 150 give 1.5, which becomes 1.
					settingStateChange.NewValue = (long)((long)(localSettings.Get(transferInfo.FromExperiment, transferInfo.FromWell) as IAnalysisSettings).GetSetting(settingStateChange.FieldName) *
															Math.Pow(10, (fromExponent - toExponent)));
					// The target well's current value is kept as OldValue for un-execution.
					settingStateChange.OldValue = (long)(localSettings.Get(transferInfo.ToExperiment, transferInfo.ToWell) as IAnalysisSettings).GetSetting(settingStateChange.FieldName);
					command.SettingState = settingStateChange;
					command.ExperimentID = transferInfo.ToExperiment;
					command.WellID = transferInfo.ToWell;
					// Wires the command to this view model's execute and un-execute handlers.
					command.EvtExecute += OnExecuteCommand;
					command.EvtUnExecute += OnUnExecuteCommand;

					commands.Add(command);
				}
			}
			else
			{
				// A signal-defined threshold is copied without rescaling.
				commands.Add(MakeTransferCommand<long>(enAnalysisInstrument.HBDetector, "SignalDefinedThreshold", transferInfo));
			}
		}

		/// <summary>
		/// Scaling still uses the From experiment's exponent, so an apply with equal exponents
		/// passes the value through unchanged.
		/// </summary>
		void MakeThresholdApplyCommand(List<ICommand> commands, string fieldName, object value, SettingTransferInfo transferInfo)
		{
			// Here the target well's mode decides the field, and the supplied value is rescaled
			// to the target's signal exponent.
			if (((localSettings.Get(transferInfo.ToExperiment, transferInfo.ToWell) as HBDetectorAnalysisSettings) as HBDetectorAlgorithmSettings).HBDetectMode == enHBDetectMode.UserDefinedThreshold)
			{
				int fromExponent = settings[transferInfo.FromExperiment].DataSourceSettings.SignalExponent;
				int toExponent = settings[transferInfo.ToExperiment].DataSourceSettings.SignalExponent;

				//Check if signal exponents differ between the recordings
				if (fromExponent == toExponent)
				{
					commands.Add(MakeApplyCommand<long>(enAnalysisInstrument.HBDetector, "UserDefinedThreshold", (long)value, transferInfo));
				}
				else
				{
					var command = new RunnerSettingsCommand<long>();
					var settingStateChange = new SettingStateChange<long>();
					settingStateChange.Instrument = enAnalysisInstrument.HBDetector;
					settingStateChange.FieldName = "UserDefinedThreshold";
					// The value must be a boxed long; unboxing any other type with (long) throws
					// InvalidCastException.
					settingStateChange.NewValue = (long)((long)value *
															Math.Pow(10, (fromExponent - toExponent)));
					settingStateChange.OldValue = (long)(localSettings.Get(transferInfo.ToExperiment, transferInfo.ToWell) as IAnalysisSettings).GetSetting(settingStateChange.FieldName);
					command.SettingState = settingStateChange;
					command.ExperimentID = transferInfo.ToExperiment;
					command.WellID = transferInfo.ToWell;
					command.EvtExecute += OnExecuteCommand;
					command.EvtUnExecute += OnUnExecuteCommand;

					commands.Add(command);
				}
			}
			else
			{
				// When the target uses signal-defined thresholds, the value is applied unscaled.
				commands.Add(MakeApplyCommand<long>(enAnalysisInstrument.HBDetector, "SignalDefinedThreshold", (long)value, transferInfo));
			}
		}

		#endregion

		#region Methods Protected

		protected override void Populate(enAnalysisInstrument instrument)
		{
			// Nothing is populated for other settings view model types.
			if (settingsVm is HBRunnerSettingsViewModel)
			{
				// Tick comes from the base class and goes along with the current well's detector
				// settings.
				var tick = this.GetTick();
				(settingsVm as HBRunnerSettingsViewModel).Populate(localSettings.Get(currentExperiment, currentWell) as HBDetectorAnalysisSettings, tick, this.GetConsensus());
			}
		}

		protected override void ResetLocalSettings()
		{
			((HBAnalysisSettingsCollection)localSettings).CloneFrom(((CardioAnalysisSettingsHandler)settingsHandler).HBSettings);
		}


		/// <summary>
		/// A consensus on "N/A" means every in-scope well has the same value in whichever threshold
		/// field the current mode selects.
		/// </summary>
		protected override bool HasConsensus(string fieldName, IAnalysisSettingsCollection collection = null)
		{
			if (fieldName == "N/A")
			{
				//Get consensus for Threshold
				collection = collection ?? localSettings;

				if (settingsVm is HBRunnerSettingsViewModel)
				{
					// A null mode means the wells disagree on the mode, so the threshold cannot
					// have a consensus either.
					var detectMode = (settingsVm as HBRunnerSettingsViewModel).GetHBDetectMode();

					if (!detectMode.HasValue)
						return false;

					// Any mode other than SignalDefinedThreshold reads UserDefinedThreshold.
					var thresholdField = detectMode == enHBDetectMode.SignalDefinedThreshold ? "SignalDefinedThreshold" : "UserDefinedThreshold";

					switch (SettingChangeScope)
					{
						case enSettingChangeScope.All:
							// Distinct compares the boxed values with Equals: 10, 10, 10 counts 1
							// and gives true, 10, 12 counts 2 and gives false, and an empty
							// collection counts 0 and gives false.
							return (collection.Get().Select(x => x.GetSetting(thresholdField)).Distinct().Count() == 1);
						case enSettingChangeScope.Group:
							return (collection.Get(currentExperiment).Select(x => x.GetSetting(thresholdField)).Distinct().Count() == 1);
						// Narrower scopes involve one well, so they always agree.
						default:
							return true;
					}
				}
				else
					return false;
			}
			else
			{
				return base.HasConsensus(fieldName, collection);
			}
		}
		#endregion
	}
}
