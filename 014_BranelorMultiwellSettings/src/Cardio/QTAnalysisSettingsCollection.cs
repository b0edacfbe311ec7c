/*
 * Builds QT analysis settings for each well of each experiment, keyed first by experiment and then
 * by well. Each entry holds the QT detector settings plus the averager's pre-interval, taken from
 * the experiment's cardio HB averager entry for the same well. When filling from an
 * AnalyzerSettingsCollection or through AddExperiment, a missing QT or averager entry is first
 * created in the source. The QT entry then receives the experiment's data source settings, and
 * both entries are merged into a new instance owned here. Cloning from the same collection type
 * copies each entry, including the pre-interval.
 */
using System;
using System.Collections.Generic;
using Branelor.Multiwell.Utilities;
using System.Linq;

namespace Branelor.Multiwell.Settings.Cardio
{
	public class QTAnalysisSettings : QTDetectorAlgorithmSettings, IAnalysisSettings
	{
		/// <summary>
		/// A copy of the averager's PreInterval taken at Copy time; later changes to the averager
		/// entry do not reach it until Copy runs again.
		/// </summary>
		public long AveragerPreInterval { get; set; }

		public QTAnalysisSettings(int id, long tick, long conversionFactor) : base(id, tick, conversionFactor)
		{
		}

		/// <summary>
		/// Combines two sources: the detector fields come through the base Copy, and only
		/// PreInterval is read from the averager settings.
		/// </summary>
		public void Copy(QTDetectorAlgorithmSettings analysisSettings, HBAveragerAlgorithmSettings averagerSettings, bool copyID = true)
		{
			base.Copy(analysisSettings, copyID);
			AveragerPreInterval = averagerSettings.PreInterval;
		}

		/// <summary>
		/// Carries AveragerPreInterval over explicitly, because the base Copy has only the base
		/// type's fields to work with.
		/// </summary>
		public void Copy(QTAnalysisSettings analysisSettings, bool copyID = true)
		{
			base.Copy(analysisSettings, copyID);
			AveragerPreInterval = analysisSettings.AveragerPreInterval;
		}
	}

	public class QTAnalysisSettingsCollection : Dictionary<ExperimentIdentifier, Dictionary<WellIdentifier, QTAnalysisSettings>>, IAnalysisSettingsCollection
	{
		public void CloneFrom(AnalyzerSettingsCollection source)
		{
			// Clearing first means the result holds exactly the source's experiments.
			Clear();
			foreach (ExperimentIdentifier expId in source.Keys)
			{
				Add(expId, new Dictionary<WellIdentifier, QTAnalysisSettings>());
				foreach (WellIdentifier wellId in source[expId].Wells)
				{
					// The placeholder with ID 0, tick 1 and conversion factor 0 is overwritten by
					// the two-source Copy below.
					this[expId].Add(wellId, new QTAnalysisSettings(0, 1, 0));

					CardioAnalyzerSettings settings = ((CardioSettings)source[expId].ApplicationSettings).AnalyzerSettings;
					// Mutates the source: a well without a QT entry gets one with its ID, tick 1
					// and conversion factor 0.
					settings.QTDetectorSettings.AddIfMissing(wellId, new QTDetectorAlgorithmSettings(wellId.ID, 1, 0));
					// An averager entry is created only when none exists, and only a new one has
					// the data source settings written in; an existing averager entry is read as
					// it stands.
					if (!settings.HBAveragerSettings.Contains(wellId))
					{
						settings.HBAveragerSettings.Add(wellId, new HBAveragerAlgorithmSettings(wellId.ID, 1, 0));
						settings.HBAveragerSettings.AlgorithmSettings[wellId].CopyDataSourceSettings(source[expId].DataSourceSettings);
					}
					QTDetectorAlgorithmSettings QTSettings = settings.QTDetectorSettings.AlgorithmSettings[wellId];
					HBAveragerAlgorithmSettings averagerSettings = settings.HBAveragerSettings.AlgorithmSettings[wellId];
					// The QT entry's data source settings are refreshed on every pass, before it
					// is copied.
					QTSettings.CopyDataSourceSettings(source[expId].DataSourceSettings);
					// Both lookups above succeed here because the missing entries were created
					// first.
					this[expId][wellId].Copy(QTSettings, averagerSettings, true);
				}
			}
		}

		public void CloneFrom(QTAnalysisSettingsCollection source)
		{
			Clear();
			foreach (ExperimentIdentifier expId in source.Keys)
			{
				Add(expId, new Dictionary<WellIdentifier, QTAnalysisSettings>());
				foreach (WellIdentifier wellId in source[expId].Keys)
				{
					// A new object per well keeps the clone's entries separate from the source's.
					this[expId].Add(wellId, new QTAnalysisSettings(0, 1, 0));

					QTAnalysisSettings analysisSettings = source[expId][wellId];
					this[expId][wellId].Copy(analysisSettings, true);
				}
			}
		}

		public void AddExperiment(ExperimentIdentifier exp, AnalyzerSettings source)
		{
			// Overwrites an existing experiment's wells; a repeated well in source.Wells makes Add
			// throw ArgumentException.
			this[exp] = new Dictionary<WellIdentifier, QTAnalysisSettings>();
			foreach (WellIdentifier well in source.Wells)
			{
				this[exp].Add(well, new QTAnalysisSettings(0, 1, 0));
				// The cast throws InvalidCastException if the application settings are not
				// CardioSettings.
				CardioAnalyzerSettings settings = ((CardioSettings)source.ApplicationSettings).AnalyzerSettings;
				settings.QTDetectorSettings.AddIfMissing(well, new QTDetectorAlgorithmSettings(well.ID, 1, 0));
				if (!settings.HBAveragerSettings.Contains(well))
				{
					settings.HBAveragerSettings.Add(well, new HBAveragerAlgorithmSettings(well.ID, 1, 0));
					settings.HBAveragerSettings.AlgorithmSettings[well].CopyDataSourceSettings(source.DataSourceSettings);
				}
				QTDetectorAlgorithmSettings QTSettings = settings.QTDetectorSettings.AlgorithmSettings[well];
				HBAveragerAlgorithmSettings averagerSettings = settings.HBAveragerSettings.AlgorithmSettings[well];
				QTSettings.CopyDataSourceSettings(source.DataSourceSettings);
				this[exp][well].Copy(QTSettings, averagerSettings, true);
			}
		}

		public IEnumerable<ExperimentIdentifier> Experiments()
		{
			return Keys;
		}

		public IEnumerable<WellIdentifier> Wells(ExperimentIdentifier exp)
		{
			// Throws KeyNotFoundException for an experiment not in the collection.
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
			// Lazily yields every well's settings across all experiments.
			return Values.SelectMany(x => x.Values);
		}

		public bool Contains(ExperimentIdentifier exp, WellIdentifier well)
		{
			// Short-circuits to false when the experiment is absent.
			return ContainsKey(exp) && this[exp].ContainsKey(well);
		}
	}
}
