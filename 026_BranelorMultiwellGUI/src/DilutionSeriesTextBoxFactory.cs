/*
 * Chooses which series-editor control an experiment type gets. Compound testing gets the
 * `DilutionSeriesTextBox` implementation. Every other listed experiment type gets the
 * labelled-phase `DilutionSeriesTextBoxSimple`.
 */
using System;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.GUI
{
	public static class DilutionSeriesTextBoxFactory
	{
		public static IDilutionSeriesTextBox Create(ExperimentDefinitionSettings.enExperiment experiment)
		{
			switch (experiment)
			{
				case ExperimentDefinitionSettings.enExperiment.CompoundTesting:
					return new DilutionSeriesTextBox();
				case ExperimentDefinitionSettings.enExperiment.CellTesting:
				case ExperimentDefinitionSettings.enExperiment.TimeEffectTesting:
				case ExperimentDefinitionSettings.enExperiment.Custom:
				case ExperimentDefinitionSettings.enExperiment.SimpleRecording:
				case ExperimentDefinitionSettings.enExperiment.LedOnly:
				case ExperimentDefinitionSettings.enExperiment.PipetOnly:
					return new DilutionSeriesTextBoxSimple();
				default:
					// An enum value not handled above is rejected rather than given a default
					// control.
					throw new ArgumentOutOfRangeException(nameof(experiment), experiment, null);
			}
		}
	}
}
