using System.Collections.Generic;
using System.Linq;

using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings.RawData
{
  /// <summary>
  /// Implements IAnalysisSettingCollection for SpectralFilteAnalysisSettings.
  /// </summary>
  public class SpectralFilterAnalysisSettingsCollection : Dictionary<ExperimentIdentifier, Dictionary<WellIdentifier, SpectralFilterAnalysisSettings>>, IAnalysisSettingsCollection
  {
    /// <summary>
    /// Copy information from AnalyzerSettingsCollection.
    /// </summary>
    /// <param name="source">Source collection.</param>
    public void CloneFrom(AnalyzerSettingsCollection source)
    {
      // Existing experiments are discarded, so only the experiments of the source remain.
      Clear();

      foreach (var exp in source.Keys)
      {
        Add(exp, new Dictionary<WellIdentifier, SpectralFilterAnalysisSettings>());
        foreach (var well in source[exp].Wells)
        {
          this[exp].Add(well, new SpectralFilterAnalysisSettings(0,1));
          // Throws KeyNotFoundException when a listed well has no spectral filter settings in the
          // source.
          var refSettings = source[exp].RawDataSettings.SpectralFilterSettings.AlgorithmSettings[well];
          // The data source settings are written into the source's per-well object before copying,
          // so the source is changed too.
          refSettings.CopyDataSourceSettings(source[exp].DataSourceSettings);
          // This replaces the (0,1) placeholder values, and its ID as well, because copyID is
          // true.
          this[exp][well].Copy(refSettings, true);
        }
      }
    }

    /// <summary>
    /// Copy information from another collection.
    /// </summary>
    /// <param name="source">Source collection.</param>
    public void CloneFrom(SpectralFilterAnalysisSettingsCollection source)
    {
      // Clearing first keeps Add from throwing on keys left over from an earlier call.
      Clear();
      foreach (var exp in source.Keys)
      {
        Add(exp, new Dictionary<WellIdentifier, SpectralFilterAnalysisSettings>());
        foreach (var well in source[exp].Keys)
        {
          this[exp].Add(well, new SpectralFilterAnalysisSettings(0,1));
          var src = source[exp][well];
          // Unlike the time segment collection, no dilution series is copied here; only the filter
          // parameters and ID are copied.
          this[exp][well].Copy(src, true);
        }
      }
    }

    /// <summary>
    /// Add a new experiment with all valid wells.
    /// </summary>
    /// <param name="exp">Experiment to add.</param>
    /// <param name="source">The source of settings.</param>
    public void AddExperiment(ExperimentIdentifier exp, AnalyzerSettings source)
    {
      // The setter overwrites any existing entry for this experiment instead of throwing.
      this[exp] = new Dictionary<WellIdentifier, SpectralFilterAnalysisSettings>();

      foreach (var well in source.Wells)
      {
        this[exp].Add(well, new SpectralFilterAnalysisSettings(0,1));

        var refSettings = source.RawDataSettings.SpectralFilterSettings.AlgorithmSettings[well];
        refSettings.CopyDataSourceSettings(source.DataSourceSettings);
        this[exp][well].Copy(refSettings, true);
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
      // Throws KeyNotFoundException for an unknown experiment.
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
      // Throws for an unknown experiment or well instead of returning null.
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
      var expDic = this[exp];
      return expDic.Values;
    }

    /// <summary>
    /// Get all analysis settings.
    /// </summary>
    /// <returns>List of all anlysis settings.</returns>
    public IEnumerable<IAnalysisSettings> Get()
    {
      // Lazy flattening over all experiments and wells.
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
      // The outer check stops the inner indexer from throwing on an unknown experiment.
      return ContainsKey(exp) && this[exp].ContainsKey(well);
    }
  }
}
