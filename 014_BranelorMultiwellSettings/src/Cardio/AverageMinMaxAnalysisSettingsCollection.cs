/*
 * Keeps a copy of the average min/max detector settings for each well of each experiment, stored
 * as a dictionary keyed by experiment whose values are dictionaries keyed by well.
 * CloneFrom(AnalyzerSettingsCollection) and AddExperiment look up each well's entry in the
 * experiment's cardio MinMaxDetectorSettings and create one if it is missing. They write the
 * experiment's data source settings into that shared entry and then copy it into a new instance
 * owned by this collection. The other CloneFrom copies a collection of the same type entry by
 * entry, and the remaining methods serve the IAnalysisSettingsCollection lookups.
 */
using System.Collections;
using System.Collections.Generic;
using Branelor.Multiwell.Utilities;
using System.Linq;

namespace Branelor.Multiwell.Settings.Cardio
{
	/// <summary>
	/// Both Copy overloads forward to the base Copy, so either plain algorithm settings or another
	/// analysis instance can serve as the source.
	/// </summary>
	public class AverageMinMaxAnalysisSettings : AverageMinMaxAlgorithmSettings, IAnalysisSettings
	{
		public AverageMinMaxAnalysisSettings(int id, long tick, long conversionFactor, int signalExponent, GalmeNex.InfoPlate plate)
			: base(id, tick, conversionFactor, signalExponent, plate)
		{
		}

		public void Copy(AverageMinMaxAlgorithmSettings analysisSettings, bool copyID = true)
		{
			base.Copy(analysisSettings, copyID);
		}

		public void Copy(AverageMinMaxAnalysisSettings analysisSettings, bool copyID = true)
		{
			base.Copy(analysisSettings, copyID);
		}
	}

	public class AverageMinMaxAnalysisSettingsCollection : Dictionary<ExperimentIdentifier, Dictionary<WellIdentifier, AverageMinMaxAnalysisSettings>>, IAnalysisSettingsCollection
	{
		public void CloneFrom(AnalyzerSettingsCollection source)
		{
			// Clearing first means no experiment from an earlier clone survives, and the following
			// Add calls cannot collide with old keys.
			Clear();
			foreach (ExperimentIdentifier expId in source.Keys)
			{
				Add(expId, new Dictionary<WellIdentifier, AverageMinMaxAnalysisSettings>());
				foreach (WellIdentifier wellId in source[expId].Wells)
				{
					// The cast throws InvalidCastException when the experiment's application
					// settings are not CardioSettings.
					AverageMinMaxSettings settings = ((CardioSettings)source[expId].ApplicationSettings).AnalyzerSettings.MinMaxDetectorSettings;
					// This changes the source: a well with no detector entry gets one with the
					// well's ID, tick 1, conversion factor 0 and signal exponent -12.
					settings.AddIfMissing(wellId, new AverageMinMaxAnalysisSettings(wellId.ID, 1, 0, -12, source[expId].Plate));
					AverageMinMaxAlgorithmSettings averageMinMaxSettings = settings.AlgorithmSettings[wellId];
					// The placeholder starts with ID 0 and is then filled by Copy with copyID set
					// to true.
					this[expId].Add(wellId, new AverageMinMaxAnalysisSettings(0, 1, 0, -12, averageMinMaxSettings.Plate));
					// The data source settings are written into the shared entry before copying,
					// so the copy carries the experiment's current data source settings.
					averageMinMaxSettings.CopyDataSourceSettings(source[expId].DataSourceSettings);
					this[expId][wellId].Copy(averageMinMaxSettings, true);
				}
			}
		}

		public void CloneFrom(AverageMinMaxAnalysisSettingsCollection source)
		{
			Clear();
			foreach (ExperimentIdentifier expId in source.Keys)
			{
				Add(expId, new Dictionary<WellIdentifier, AverageMinMaxAnalysisSettings>());
				foreach (WellIdentifier wellId in source[expId].Keys)
				{
					AverageMinMaxAnalysisSettings analysisSettings = source[expId][wellId];
					this[expId].Add(wellId, new AverageMinMaxAnalysisSettings(0, 1, 0, -12, analysisSettings.Plate));
					this[expId][wellId].Copy(analysisSettings, true);
				}
			}
		}

		public void AddExperiment(ExperimentIdentifier exp, AnalyzerSettings source)
		{
			// Indexer assignment replaces an existing experiment's well map instead of throwing,
			// whereas Add on the inner map throws on a repeated well.
			this[exp] = new Dictionary<WellIdentifier, AverageMinMaxAnalysisSettings>();
			foreach (WellIdentifier well in source.Wells)
			{
				AverageMinMaxSettings guidedSettings = ((CardioSettings)source.ApplicationSettings).AnalyzerSettings.MinMaxDetectorSettings;
				guidedSettings.AddIfMissing(well, new AverageMinMaxAnalysisSettings(well.ID, 1, 0, -12, source.Plate));
				AverageMinMaxAlgorithmSettings averageMinMaxSettings = guidedSettings.AlgorithmSettings[well];
				this[exp].Add(well, new AverageMinMaxAnalysisSettings(0, 1, 0, -12, averageMinMaxSettings.Plate));
				averageMinMaxSettings.CopyDataSourceSettings(source.DataSourceSettings);
				this[exp][well].Copy(averageMinMaxSettings, true);
			}
		}

		public IEnumerable<ExperimentIdentifier> Experiments()
		{
			return Keys;
		}

		public IEnumerable<WellIdentifier> Wells(ExperimentIdentifier exp)
		{
			// Throws KeyNotFoundException for an unknown experiment, so check with Contains or
			// Experiments first.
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
			// Lazily flattens the wells of every experiment into one sequence.
			return Values.SelectMany(x => x.Values);
		}

		public bool Contains(ExperimentIdentifier exp, WellIdentifier well)
		{
			// The short-circuit returns false for an unknown experiment instead of throwing from
			// the inner lookup.
			return ContainsKey(exp) && this[exp].ContainsKey(well);
		}
	}
}
