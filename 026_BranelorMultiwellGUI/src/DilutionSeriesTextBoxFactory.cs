using System;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.GUI
{
	public static class DilutionSeriesTextBoxFactory
	{
		/// <summary>
		/// Picks the editor for an experiment type. Any type not listed throws, so a new experiment
		/// value must be added to one of the groups here.
		/// </summary>
		public static IDilutionSeriesTextBox Create(ExperimentDefinitionSettings.enExperiment experiment)
		{
			switch (experiment)
			{
				case ExperimentDefinitionSettings.enExperiment.CriticalAssayDosing:
				case ExperimentDefinitionSettings.enExperiment.ContractilityMonitoring:
					return new DilutionSeriesTextBox();
				case ExperimentDefinitionSettings.enExperiment.PotencyAssayDosing:
				case ExperimentDefinitionSettings.enExperiment.ChannelMonitoring:
				case ExperimentDefinitionSettings.enExperiment.ChannelMonitoringOnlyTiming:
				case ExperimentDefinitionSettings.enExperiment.NeuroassayMonitoring:
				case ExperimentDefinitionSettings.enExperiment.NeuroassayTiming:
					return new DilutionSeriesTextBoxSimple();
				default:
					throw new ArgumentOutOfRangeException(nameof(experiment), experiment, null);
			}
		}
	}
}
