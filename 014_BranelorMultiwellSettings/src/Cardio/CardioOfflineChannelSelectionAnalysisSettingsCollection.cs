/*
 * Keeps a copy of the offline channel selection settings for each well of each experiment, keyed
 * first by experiment and then by well. Filling from an AnalyzerSettingsCollection or through
 * AddExperiment reads the experiment's cardio ChannelSelectionSettings and creates a well's entry
 * when it is missing. It refreshes that shared entry's data source settings and copies it into a
 * new instance held here. Cloning from the same collection type copies entry by entry, and the
 * Get, Wells, Experiments and Contains methods expose the nested dictionaries through
 * IAnalysisSettingsCollection.
 */
using System.Collections;
using System.Collections.Generic;
using Branelor.Multiwell.Utilities;
using System.Linq;

namespace Branelor.Multiwell.Settings.Cardio
{
	/// <summary>
	/// Unlike the other analysis settings, this type is built from an ID alone and has no tick or
	/// conversion factor arguments.
	/// </summary>
	public class CardioOfflineChannelSelectionAnalysisSettings : CardioOfflineChannelSelectionAlgorithmSettings, IAnalysisSettings
	{
		public CardioOfflineChannelSelectionAnalysisSettings(int id) : base(id)
		{
		}

		public void Copy(CardioOfflineChannelSelectionAlgorithmSettings analysisSettings, bool copyID = true)
		{
			base.Copy(analysisSettings, copyID);
		}

		public void Copy(CardioOfflineChannelSelectionAnalysisSettings analysisSettings, bool copyID = true)
		{
			base.Copy(analysisSettings, copyID);
		}

		/// <summary>
		/// Returns the constant -1, because this type stores no tick of its own.
		/// </summary>
		public long Tick { get { return -1; } }
	}

	public class CardioOfflineChannelSelectionAnalysisSettingsCollection : Dictionary<ExperimentIdentifier, Dictionary<WellIdentifier, CardioOfflineChannelSelectionAnalysisSettings>>, IAnalysisSettingsCollection
	{
		public void CloneFrom(AnalyzerSettingsCollection source)
		{
			// Clearing first means only the source's experiments remain after the clone.
			Clear();
			foreach (ExperimentIdentifier expId in source.Keys)
			{
				Add(expId, new Dictionary<WellIdentifier, CardioOfflineChannelSelectionAnalysisSettings>());
				foreach (WellIdentifier wellId in source[expId].Wells)
				{
					// The placeholder with ID 0 exists only to be overwritten by the Copy at the
					// end of this loop body.
					this[expId].Add(wellId, new CardioOfflineChannelSelectionAnalysisSettings(0));

					// The cast throws InvalidCastException if the experiment's application
					// settings are not CardioSettings.
					ChannelSelectionSettings settings = ((CardioSettings)source[expId].ApplicationSettings).AnalyzerSettings.ChannelSelectionSettings;
					// This changes the source: a well with no channel selection entry gets a
					// default one carrying the well's ID.
					settings.AddIfMissing(wellId, new CardioOfflineChannelSelectionAlgorithmSettings(wellId.ID));
					// This updates the source entry itself and must run before the copy so the new
					// instance carries the experiment's data source settings.
					settings.AlgorithmSettings[wellId].CopyDataSourceSettings(source[expId].DataSourceSettings);
					this[expId][wellId].Copy(settings.AlgorithmSettings[wellId], true);
				}
			}
		}

		public void CloneFrom(CardioOfflineChannelSelectionAnalysisSettingsCollection source)
		{
			Clear();
			foreach (ExperimentIdentifier expId in source.Keys)
			{
				Add(expId, new Dictionary<WellIdentifier, CardioOfflineChannelSelectionAnalysisSettings>());
				foreach (WellIdentifier wellId in source[expId].Keys)
				{
					// A new object per well keeps this collection's entries separate from the
					// source's references.
					this[expId].Add(wellId, new CardioOfflineChannelSelectionAnalysisSettings(0));

					CardioOfflineChannelSelectionAnalysisSettings analysisSettings = source[expId][wellId];
					this[expId][wellId].Copy(analysisSettings, true);
				}
			}
		}

		public void AddExperiment(ExperimentIdentifier exp, AnalyzerSettings source)
		{
			// Indexer assignment overwrites an existing experiment rather than throwing; a
			// duplicate well in source.Wells still throws from Add.
			this[exp] = new Dictionary<WellIdentifier, CardioOfflineChannelSelectionAnalysisSettings>();
			foreach (WellIdentifier well in source.Wells)
			{
				this[exp].Add(well, new CardioOfflineChannelSelectionAnalysisSettings(0));
				ChannelSelectionSettings settings = ((CardioSettings)source.ApplicationSettings).AnalyzerSettings.ChannelSelectionSettings;
				settings.AddIfMissing(well, new CardioOfflineChannelSelectionAlgorithmSettings(well.ID));
				settings.AlgorithmSettings[well].CopyDataSourceSettings(source.DataSourceSettings);
				this[exp][well].Copy(settings.AlgorithmSettings[well], true);
			}
		}

		public IEnumerable<ExperimentIdentifier> Experiments()
		{
			return Keys;
		}

		public IEnumerable<WellIdentifier> Wells(ExperimentIdentifier exp)
		{
			// Throws KeyNotFoundException for an experiment that was never added.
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
			// Short-circuits to false when the experiment is missing.
			return ContainsKey(exp) && this[exp].ContainsKey(well);
		}
	}
}
