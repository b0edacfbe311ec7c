/*
 * Keeps a copy of the heartbeat averager settings for each well of each experiment, keyed first by
 * experiment and then by well. When filled from an AnalyzerSettingsCollection or through
 * AddExperiment, each well's entry is taken from the experiment's cardio HBAveragerSettings, and a
 * default entry is created there if it is missing. The experiment's data source settings are then
 * written into that shared entry, which is copied into a new instance owned here. Cloning from
 * another collection of this type copies each entry into a new object, and the lookup methods read
 * through the nested dictionaries.
 */
using System.Collections;
using System.Collections.Generic;
using Branelor.Multiwell.Utilities;
using System.Linq;

namespace Branelor.Multiwell.Settings.Cardio
{
	/// <summary>
	/// Both Copy overloads forward to the base Copy, so a plain averager algorithm entry or another
	/// analysis entry can be the source.
	/// </summary>
	public class AveragerAnalysisSettings : HBAveragerAlgorithmSettings, IAnalysisSettings
	{
		public AveragerAnalysisSettings(int id, long tick, long conversionFactor) : base(id, tick, conversionFactor)
		{
		}

		public void Copy(HBAveragerAlgorithmSettings analysisSettings, bool copyID = true)
		{
			base.Copy(analysisSettings, copyID);
		}

		public void Copy(AveragerAnalysisSettings analysisSettings, bool copyID = true)
		{
			base.Copy(analysisSettings, copyID);
		}
	}

	public class AveragerAnalysisSettingsCollection : Dictionary<ExperimentIdentifier, Dictionary<WellIdentifier, AveragerAnalysisSettings>>, IAnalysisSettingsCollection
	{
		public void CloneFrom(AnalyzerSettingsCollection source)
		{
			// Earlier contents are dropped so the result matches the source's experiments exactly.
			Clear();
			foreach (ExperimentIdentifier expId in source.Keys)
			{
				Add(expId, new Dictionary<WellIdentifier, AveragerAnalysisSettings>());
				foreach (WellIdentifier wellId in source[expId].Wells)
				{
					// The placeholder with ID 0, tick 1 and conversion factor 0 is added before
					// the lookup and overwritten by the Copy below.
					this[expId].Add(wellId, new AveragerAnalysisSettings(0, 1, 0));

					HBAveragerSettings settings = ((CardioSettings)source[expId].ApplicationSettings).AnalyzerSettings.HBAveragerSettings;
					// Mutates the source: a well without an averager entry gets a plain algorithm
					// settings object with the well's ID, tick 1 and conversion factor 0.
					settings.AddIfMissing(wellId, new HBAveragerAlgorithmSettings(wellId.ID, 1, 0));
					HBAveragerAlgorithmSettings analysisSettings = settings.AlgorithmSettings[wellId];
					// The data source settings go into the shared entry first, so this step must
					// stay before the copy.
					analysisSettings.CopyDataSourceSettings(source[expId].DataSourceSettings);
					this[expId][wellId].Copy(analysisSettings, true);
				}
			}
		}

		public void CloneFrom(AveragerAnalysisSettingsCollection source)
		{
			Clear();
			foreach (ExperimentIdentifier expId in source.Keys)
			{
				Add(expId, new Dictionary<WellIdentifier, AveragerAnalysisSettings>());
				foreach (WellIdentifier wellId in source[expId].Keys)
				{
					this[expId].Add(wellId, new AveragerAnalysisSettings(0, 1, 0));

					AveragerAnalysisSettings analysisSettings = source[expId][wellId];
					// Each well receives a distinct object filled from the source entry, not the
					// source's own reference.
					this[expId][wellId].Copy(analysisSettings, true);
				}
			}
		}

		public void AddExperiment(ExperimentIdentifier exp, AnalyzerSettings source)
		{
			// Replaces any well map already stored under this experiment; a well repeated in
			// source.Wells makes the inner Add throw ArgumentException.
			this[exp] = new Dictionary<WellIdentifier, AveragerAnalysisSettings>();
			foreach (WellIdentifier well in source.Wells)
			{
				this[exp].Add(well, new AveragerAnalysisSettings(0, 1, 0));
				HBAveragerSettings settings = ((CardioSettings)source.ApplicationSettings).AnalyzerSettings.HBAveragerSettings;
				settings.AddIfMissing(well, new HBAveragerAlgorithmSettings(well.ID, 1, 0));
				HBAveragerAlgorithmSettings analysisSettings = settings.AlgorithmSettings[well];
				analysisSettings.CopyDataSourceSettings(source.DataSourceSettings);
				this[exp][well].Copy(analysisSettings, true);
			}
		}

		public IEnumerable<ExperimentIdentifier> Experiments()
		{
			return Keys;
		}

		public IEnumerable<WellIdentifier> Wells(ExperimentIdentifier exp)
		{
			// Throws KeyNotFoundException when the experiment is absent.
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
			return Values.SelectMany(x => x.Values);
		}

		public bool Contains(ExperimentIdentifier exp, WellIdentifier well)
		{
			// Returns false for an unknown experiment without reaching the inner dictionary.
			return ContainsKey(exp) && this[exp].ContainsKey(well);
		}
	}
}
