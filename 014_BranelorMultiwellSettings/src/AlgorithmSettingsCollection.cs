/*
 * Maps each well to its algorithm settings object. Get hands out the backing dictionary itself, so
 * callers that cast it back to Dictionary can change the collection directly. The indexer throws
 * for an unknown well, while IsWellEnabled returns false for it.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings
{
  public class AlgorithmSettingsCollection<T> where T : BaseAlgorithmSettings
  {
    private Dictionary<WellIdentifier, T> algoSettings = new Dictionary<WellIdentifier, T>();

    public T this[WellIdentifier well] => algoSettings[well];

    public IReadOnlyDictionary<WellIdentifier, T> Get()
    {
      return algoSettings;
    }

    public bool IsWellEnabled(WellIdentifier well)
    {
      return algoSettings.TryGetValue(well, out var setting) && setting.Enabled;
    }

    /// <summary>
    /// Two collections are equal when they hold the same wells and each pair of settings is equal
    /// by its own Equals; other must not be null.
    /// </summary>
    public bool Equals(AlgorithmSettingsCollection<T> other)
    {
      var otherKeys = other.algoSettings.Keys;
      if (otherKeys.Count != algoSettings.Count)
        return false;
      if (!otherKeys.All(x => algoSettings.ContainsKey(x)))
        return false;
      foreach (var key in otherKeys)
        if (!algoSettings[key].Equals(other.algoSettings[key]))
          return false;
      return true;
    }
  }
}
