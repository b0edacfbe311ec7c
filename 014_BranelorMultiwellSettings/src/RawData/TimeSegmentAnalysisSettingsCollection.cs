using System.Collections.Generic;
using System.Linq;

using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings.RawData
{
  /// <summary>
  /// Implements IAnalysisSettingCollection for TimeSegmentAnalysisSettings.
  /// </summary>
  public class TimeSegmentAnalysisSettingsCollection : Dictionary<ExperimentIdentifier,Dictionary<WellIdentifier,TimeSegmentAnalysisSettings>>, IAnalysisSettingsCollection
  {
    /// <summary>
    /// Copy information from AnalyzerSettingsCollection.
    /// </summary>
    /// <param name="source">Source collection.</param>
    public void CloneFrom(AnalyzerSettingsCollection source)
    {
      // Any experiments held before the call are discarded, so the result mirrors only the
      // experiments of the source.
      Clear();

      foreach (var exp in source.Keys)
      {
        // Add throws if the same experiment key appears twice; Clear above keeps that from
        // happening on a repeat call.
        Add(exp, new Dictionary<WellIdentifier, TimeSegmentAnalysisSettings>());
        foreach (var well in source[exp].Wells)
        {
          this[exp].Add(well, new TimeSegmentAnalysisSettings(0,1));
          // The indexer throws KeyNotFoundException when a listed well has no time segment
          // algorithm settings in the source.
          var refSettings = source[exp].RawDataSettings.TimeSegmentFilterSettings.AlgorithmSettings[well];
          // This writes data source settings into the source's own per-well object, so the source
          // is changed as a side effect before its values are copied.
          refSettings.CopyDataSourceSettings(source[exp].DataSourceSettings);
          // The placeholder built with (0,1) is overwritten here, including its ID, because copyID
          // is true.
          this[exp][well].Copy(refSettings, true);

          // Only the first compound's well series is used, so an experiment with no compounds
          // throws here.
          this[exp][well].DilutionSeries = new DilutionSeries(source[exp].ExperimentSettings.Compounds[0].WellSeries(well.ID));
        }
      }
    }

    /// <summary>
    /// Copy information from another collection.
    /// </summary>
    /// <param name="source">Source collection.</param>
    public void CloneFrom(TimeSegmentAnalysisSettingsCollection source)
    {
      // Previous contents are dropped so the copy holds exactly the experiments and wells of the
      // source.
      Clear();
      foreach (var exp in source.Keys)
      {
        Add(exp, new Dictionary<WellIdentifier, TimeSegmentAnalysisSettings>());
        foreach (var well in source[exp].Keys)
        {
          this[exp].Add(well, new TimeSegmentAnalysisSettings(0,1));
          var src = source[exp][well];
          this[exp][well].Copy(src, true);
          // A new DilutionSeries is built from the source's series so that the two collections do
          // not share one instance.
          this[exp][well].DilutionSeries = new DilutionSeries(source[exp][well].DilutionSeries);
        }
      }
    }

    /// <summary>
    /// Add a new experiment with all valid wells.
    /// </summary>
    /// <param name="exp">Experiment to add.</param>
    /// <param name="source">The source of settings.</param>
    public void AddExperiment(ExperimentIdentifier exp, AnalyzerSettings source )
    {
      // The indexer setter replaces an existing entry for this experiment instead of throwing,
      // unlike Add in CloneFrom.
      this[exp] = new Dictionary<WellIdentifier, TimeSegmentAnalysisSettings>();

      foreach (var well in source.Wells)
      {
        this[exp].Add(well, new TimeSegmentAnalysisSettings(0,1));

        var refSettings = source.RawDataSettings.TimeSegmentFilterSettings.AlgorithmSettings[well];
        refSettings.CopyDataSourceSettings(source.DataSourceSettings);
        this[exp][well].Copy(refSettings, true);
        this[exp][well].DilutionSeries = new DilutionSeries(source.ExperimentSettings.Compounds[0].WellSeries(well.ID));
      }
    }
        
    /// <summary>
    /// Get all Experiments.
    /// </summary>
    /// <returns>List of experiments.</returns>
    public IEnumerable<ExperimentIdentifier> Experiments()
    {
      return Keys;
    }


    /// <summary>
    /// Get all wells.
    /// </summary>
    /// <param name="exp">Experiment identifier.</param>
    /// <returns>List of wells.</returns>
    public IEnumerable<WellIdentifier> Wells(ExperimentIdentifier exp)
    {
      // Throws KeyNotFoundException for an unknown experiment; use Contains first if the key may
      // be absent.
      var expDic = this[exp];

      return expDic.Keys;
    }

    /// <summary>
    /// Get one analysis setting.
    /// </summary>
    /// <param name="exp">Experiment Id.</param>
    /// <param name="well">Well Id.</param>
    /// <returns>Analysis settgins.</returns>
    public IAnalysisSettings Get(ExperimentIdentifier exp, WellIdentifier well)
    {
      // Both lookups throw for unknown keys rather than returning null.
      var expDic = this[exp];
      return expDic[well];
    }

    /// <summary>
    /// Get all analysis setting for one experiment.
    /// </summary>
    /// <param name="exp">Experiment ID.</param>
    /// <returns>List of all anlysis settings.</returns>
    public IEnumerable<IAnalysisSettings> Get(ExperimentIdentifier exp)
    {
      var expDic =  this[exp];
      return expDic.Values;
    }

    /// <summary>
    /// Get all analysis settings.
    /// </summary>
    /// <returns>List of all anlysis settings.</returns>
    public IEnumerable<IAnalysisSettings> Get()
    {
      // This flattens every well of every experiment into one sequence, evaluated lazily, so
      // changes to the collection made before enumeration are seen.
      var wellList = Values.SelectMany(x => x.Values);

      return wellList;
    }

    /// <summary>
    /// Check whether this collection contains the settings.
    /// </summary>
    /// <param name="exp">Experiment ID.</param>
    /// <param name="well">Well ID.</param>
    /// <returns>True: Settings exist for the given IDs.</returns>
    public bool Contains(ExperimentIdentifier exp, WellIdentifier well)
    {
      // The experiment is checked first so the inner lookup never throws.
      return ContainsKey(exp) && this[exp].ContainsKey(well);
    }
  }
}
