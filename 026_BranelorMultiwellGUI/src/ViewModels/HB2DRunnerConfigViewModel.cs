/*
 * Configures HB2D analysis by passing the HB2D instrument to the shared runner-config base. The
 * constructor fills a local settings collection from the handler's HB2DSettings and then registers
 * the fields that can be transferred. Populate sends the current well's settings and consensus to
 * an HB2DRunnerSettingsViewModel. ResetLocalSettings refills the collection from the handler,
 * dropping local edits.
 */
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using System.Windows;

namespace Branelor.Multiwell.GUI.ViewModels
{
  public class HB2DRunnerConfigViewModel : BaseRunnerConfigViewModel<HB2DRunnerConfigList, HB2DRunnerConfig>
	{
		#region Contructor
		public HB2DRunnerConfigViewModel(AnalyzerSettingsCollection settings, CardioAnalysisSettingsHandler settingsHandler, ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell,
																	 BaseRunnerSettingsViewModel settingsVm) :
			base(enAnalysisInstrument.HB2D, settings, settingsHandler, selectedExperiment, selectedWell, settingsVm)
		{
			// Edits act on this local collection, which the base class reads through
			// localSettings.
			localSettings = new HB2DAnalysisSettingsCollection();
			((HB2DAnalysisSettingsCollection)localSettings).CloneFrom(settingsHandler.HB2DSettings);

			RegisterCommandTemplates();
		}

		#endregion

		#region Methods Private

		private void RegisterCommandTemplates()
		{
			// These keys must match the field names HB2DRunnerSettingsViewModel uses, and the
			// types must match too: long for PropagationTime and int for MinimumClusterChannels.
			RegisterCommandTemplate(new CommandTemplate("PropagationTime", "Propagation Time", MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
			RegisterCommandTemplate(new CommandTemplate("MinimumClusterChannels", "Min. Cluster Channels", MakeSimpleTransferCommand<int>(), MakeSimpleApplyCommand<int>()));
		}

		#endregion

		#region Methods Protected

		protected override void Populate(enAnalysisInstrument instrument)
		{
			// Any other settings view model type makes this a no-op.
			if (settingsVm is HB2DRunnerSettingsViewModel)
			{
				(settingsVm as HB2DRunnerSettingsViewModel).Populate(localSettings.Get(currentExperiment, currentWell) as HB2DAnalysisSettings, this.GetConsensus());
			}
		}

		protected override void ResetLocalSettings()
		{
			((HB2DAnalysisSettingsCollection)localSettings).CloneFrom(((CardioAnalysisSettingsHandler)settingsHandler).HB2DSettings);
		}

		#endregion
	}
}
