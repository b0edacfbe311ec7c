/*
 * Builds HB2D analysis settings for each well of each experiment, keyed first by experiment and
 * then by well. Each entry combines two sources from the experiment's cardio analyzer settings:
 * the HB2D algorithm entry and the heartbeat detector entry for the same well. When filling from
 * an AnalyzerSettingsCollection or through AddExperiment, missing entries of either kind are
 * created in the source first. The HB2D entry then receives the experiment's data source settings,
 * and both entries are merged into a new instance by Copy. Cloning from another collection of this
 * type copies each entry into a new object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Branelor.Multiwell.Utilities;
using System.Linq;

namespace Branelor.Multiwell.Settings.Cardio
{
	public class HB2DAnalysisSettingsCollection : Dictionary<ExperimentIdentifier, Dictionary<WellIdentifier, HB2DAnalysisSettings>>, IAnalysisSettingsCollection
	{
		public void CloneFrom(AnalyzerSettingsCollection source)
		{
			// Clearing first discards experiments left over from an earlier clone.
			Clear();
			foreach (ExperimentIdentifier expId in source.Keys)
			{
				Add(expId, new Dictionary<WellIdentifier, HB2DAnalysisSettings>());
				foreach (WellIdentifier wellId in source[expId].Wells)
				{
					// The placeholder with ID 0 and tick 1 is added first and filled by the
					// two-source Copy at the end of this loop body.
					this[expId].Add(wellId, new HB2DAnalysisSettings(0, 1));
					CardioAnalyzerSettings settings = ((CardioSettings)source[expId].ApplicationSettings).AnalyzerSettings;
					// Mutates the source: a well without an HB2D entry gets one with its ID and
					// tick 1.
					settings.HB2DSettings.AddIfMissing(wellId, new HB2DAlgorithmSettings(wellId.ID, 1));
					// A heartbeat detector entry is created only when absent, and only a new one
					// has the data source settings written in. An existing detector entry keeps
					// its current data source settings.
					if (!settings.HBDetectorSettings.Contains(wellId))
					{
						settings.HBDetectorSettings.Add(wellId.ID, new HBDetectorAlgorithmSettings(wellId.ID, 1, 0));
						settings.HBDetectorSettings.AlgorithmSettings[wellId].CopyDataSourceSettings(source[expId].DataSourceSettings);
					}
					HB2DAlgorithmSettings hb2dSettings = settings.HB2DSettings.AlgorithmSettings[wellId];
					HBDetectorAlgorithmSettings hbSettings = settings.HBDetectorSettings.AlgorithmSettings[wellId];
					// Unlike the detector entry, the HB2D entry has its data source settings
					// written on every pass.
					hb2dSettings.CopyDataSourceSettings(source[expId].DataSourceSettings);
					// Both entries must exist at this point; the branch above ensures the detector
					// lookup does not fail.
					this[expId][wellId].Copy(hb2dSettings, hbSettings, true);
				}
			}
		}

		public void CloneFrom(HB2DAnalysisSettingsCollection source)
		{
			Clear();
			foreach (ExperimentIdentifier expId in source.Keys)
			{
				Add(expId, new Dictionary<WellIdentifier, HB2DAnalysisSettings>());
				foreach (WellIdentifier wellId in source[expId].Keys)
				{
					this[expId].Add(wellId, new HB2DAnalysisSettings(0, 1));

					HB2DAnalysisSettings analysisSettings = source[expId][wellId];
					// A new instance per well keeps this collection's entries separate from the
					// source's objects.
					this[expId][wellId].Copy(analysisSettings, true);
				}
			}
		}

		public void AddExperiment(ExperimentIdentifier exp, AnalyzerSettings source)
		{
			// Replaces any well map already stored for this experiment, while a duplicate well in
			// source.Wells makes Add throw.
			this[exp] = new Dictionary<WellIdentifier, HB2DAnalysisSettings>();
			foreach (WellIdentifier well in source.Wells)
			{
				this[exp].Add(well, new HB2DAnalysisSettings(0, 1));
				// The cast throws InvalidCastException for an experiment whose application
				// settings are not CardioSettings.
				CardioAnalyzerSettings settings = ((CardioSettings)source.ApplicationSettings).AnalyzerSettings;
				settings.HB2DSettings.AddIfMissing(well, new HB2DAlgorithmSettings(well.ID, 1));
				if (!settings.HBDetectorSettings.Contains(well))
				{
					settings.HBDetectorSettings.Add(well, new HBDetectorAlgorithmSettings(well.ID, 1, 0));
					settings.HBDetectorSettings.AlgorithmSettings[well].CopyDataSourceSettings(source.DataSourceSettings);
				}
				HB2DAlgorithmSettings hb2dSettings = settings.HB2DSettings.AlgorithmSettings[well];
				HBDetectorAlgorithmSettings hbSettings = settings.HBDetectorSettings.AlgorithmSettings[well];
				hb2dSettings.CopyDataSourceSettings(source.DataSourceSettings);
				this[exp][well].Copy(hb2dSettings, hbSettings, true);
			}
		}

		public IEnumerable<ExperimentIdentifier> Experiments()
		{
			return Keys;
		}

		public IEnumerable<WellIdentifier> Wells(ExperimentIdentifier exp)
		{
			// Throws KeyNotFoundException for an unknown experiment.
			return this[exp].Keys;
		}

		public IAnalysisSettings Get(ExperimentIdentifier exp, WellIdentifier well)
		{
			return this[exp][well];
		}

		public IEnumerable<IAnalysisSettings> Get(ExperimentIdentifier exp)
		{
			return this[exp].Values;
		}

		public IEnumerable<IAnalysisSettings> Get()
		{
			// Lazily flattens the entries of all experiments.
			return Values.SelectMany(x => x.Values);
		}

		public bool Contains(ExperimentIdentifier exp, WellIdentifier well)
		{
			// Returns false for a missing experiment instead of throwing from the inner lookup.
			return ContainsKey(exp) && this[exp].ContainsKey(well);
		}
	}
}
