/*
 * Same pattern as the QT config view model, for the spectral filter. The constructor clones the
 * handler's SpectralFilterSettings into localSettings and registers twelve command templates: five
 * for high-pass, five for low-pass and two for notch. Populate passes the current well's algorithm
 * settings, the data-source settings and the consensus map to a
 * SpectralFilterRunnerSettingsViewModel. This class does not override SetStateCommandValues, so
 * transferred and applied values get no limit here.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.GUI.Commands;

namespace Branelor.Multiwell.GUI.ViewModels
{
	public class SpectralFilterRunnerConfigViewModel : BaseRunnerConfigViewModel<SpectralFilterRunnerConfigList, SpectralFilterRunnerConfig>
	{
		/// <summary>
		/// settingsHandler is typed as BaseAnalysisSettingsHandler here, so SpectralFilterSettings
		/// is reached without the handler cast that the QT view model uses.
		/// </summary>
		public SpectralFilterRunnerConfigViewModel(
			AnalyzerSettingsCollection settings,
			BaseAnalysisSettingsHandler settingsHandler,
			ExperimentIdentifier selectedExperiment,
			WellIdentifier selectedWell,
			BaseRunnerSettingsViewModel settingsVm)
			: base(enAnalysisInstrument.SpectralFilter, settings, settingsHandler,
				selectedExperiment, selectedWell, settingsVm)
		{
			// Edits go into this clone, which ResetLocalSettings can replace to discard them.
			localSettings = new SpectralFilterAnalysisSettingsCollection();
			((SpectralFilterAnalysisSettingsCollection)localSettings).CloneFrom(settingsHandler.SpectralFilterSettings);

			RegisterCommandTemplates();
		}

		private void RegisterCommandTemplates()
		{
			// Type arguments must match the stored setting types: bool for Active flags, string
			// for family types, decimal for frequency and ripple, and int for order.
			RegisterCommandTemplate(new CommandTemplate("HighPassActive", "High-Pass Active",
					MakeSimpleTransferCommand<bool>(), MakeSimpleApplyCommand<bool>()));
			RegisterCommandTemplate(new CommandTemplate("HighPassFamilyType", "High-Pass Filter",
					MakeSimpleTransferCommand<string>(), MakeSimpleApplyCommand<string>()));
			RegisterCommandTemplate(new CommandTemplate("HighPassFrequency", "High-Pass Frequency",
					MakeSimpleTransferCommand<decimal>(), MakeSimpleApplyCommand<decimal>()));
			RegisterCommandTemplate(new CommandTemplate("HighPassOrder", "High-Pass Order",
					MakeSimpleTransferCommand<int>(), MakeSimpleApplyCommand<int>()));
			RegisterCommandTemplate(new CommandTemplate("HighPassRippleDb", "High-Pass Ripple",
					MakeSimpleTransferCommand<decimal>(), MakeSimpleApplyCommand<decimal>()));

			RegisterCommandTemplate(new CommandTemplate("LowPassActive", "Low-Pass Active",
					MakeSimpleTransferCommand<bool>(), MakeSimpleApplyCommand<bool>()));
			RegisterCommandTemplate(new CommandTemplate("LowPassFamilyType", "Low-Pass Filter",
					MakeSimpleTransferCommand<string>(), MakeSimpleApplyCommand<string>()));
			RegisterCommandTemplate(new CommandTemplate("LowPassFrequency", "Low-Pass Frequency",
					MakeSimpleTransferCommand<decimal>(), MakeSimpleApplyCommand<decimal>()));
			RegisterCommandTemplate(new CommandTemplate("LowPassOrder", "Low-Pass Order",
					MakeSimpleTransferCommand<int>(), MakeSimpleApplyCommand<int>()));
			RegisterCommandTemplate(new CommandTemplate("LowPassRippleDb", "Low-Pass Ripple",
					MakeSimpleTransferCommand<decimal>(), MakeSimpleApplyCommand<decimal>()));

			RegisterCommandTemplate(new CommandTemplate("NotchActive", "Notch Active",
					MakeSimpleTransferCommand<bool>(), MakeSimpleApplyCommand<bool>()));
			RegisterCommandTemplate(new CommandTemplate("NotchFrequency", "Notch Frequency",
					MakeSimpleTransferCommand<decimal>(), MakeSimpleApplyCommand<decimal>()));
		}

		/// <summary>
		/// Skips the update when settingsVm is not a SpectralFilterRunnerSettingsViewModel. No
		/// offset limit is passed, unlike the QT variant.
		/// </summary>
		protected override void Populate(enAnalysisInstrument instrument)
		{
			SpectralFilterRunnerSettingsViewModel vm = settingsVm as SpectralFilterRunnerSettingsViewModel;

			if (vm != null)
			{
				vm.Populate((SpectralFilterAlgorithmSettings)localSettings.Get(currentExperiment, currentWell),
					((MultiwellSettings)settings[currentExperiment]).DataSourceSettings,
					GetConsensus());
			}
		}

		/// <summary>
		/// Clones the handler's spectral filter settings again, dropping any local edits not yet
		/// applied.
		/// </summary>
		protected override void ResetLocalSettings()
		{
			((SpectralFilterAnalysisSettingsCollection)localSettings)
				.CloneFrom(settingsHandler.SpectralFilterSettings);
		}
	}
}
