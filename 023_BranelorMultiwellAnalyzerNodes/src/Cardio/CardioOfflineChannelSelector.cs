/*
 * Keeps one cardio channel-selection algorithm per well, each built over the shared results and
 * that well's dilution series, and runs them on demand. Per-well settings live in a
 * ChannelSelectionSettings object, and every reset of all settings or of one well's settings is
 * copied into the matching algorithm. SelectChannels runs every registered algorithm, either in
 * parallel or one after another, and collects the channel sets of the wells flagged for selection.
 * It then reports them through EvtChannelSelectionFinished. Wells take part only after AddSelector
 * has registered them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
  internal partial class CardioOfflineChannelSelector : IOfflineChannelSelector
  {
    private readonly ResultsCompound results;
    private readonly ExperimentIdentifier exp;
    private readonly Compound compound;
    private readonly bool asynchron;

    /// <summary>
    /// One algorithm per well, filled only by AddSelector and read by SelectChannels and
    /// UpdateSelectorSettings.
    /// </summary>
    private Dictionary<WellIdentifier, CardioOfflineChannelSelectionAlgorithm> channelSelectors;
    /// <summary>
    /// SelectChannels reads this flag for every key of channelSelectors, and a missing key would
    /// throw; AddSelector writes it for each well it registers.
    /// </summary>
    private Dictionary<WellIdentifier, bool> performSelection;

    public ChannelSelectionSettings Settings { get; }

    public event EventHandler<ChannelSelectionFinishedEventArgs> EvtChannelSelectionFinished;

    public CardioOfflineChannelSelector(ResultsCompound results, // The results from which the channels can be selected
                                        ExperimentIdentifier exp, // The experiment specifier
                                        Compound compound, // The compound
                                        bool asynchron) // Should the channel selection be done asynchronously (multithreaded)
    {
      this.results = results;
      this.exp = exp;
      this.compound = compound;
      this.asynchron = asynchron;

      channelSelectors = new Dictionary<WellIdentifier, CardioOfflineChannelSelectionAlgorithm>();
      performSelection = new Dictionary<WellIdentifier, bool>();

      var cas = new ChannelSelectionAlgorithmSettingsFactory(MultiwellSettings.enApplication.Cardio, true);
      Settings = new ChannelSelectionSettings(cas);
      Settings.SetExperimentGuid(exp.ExperimentGuid);
      // These subscriptions keep the algorithms in step with later setting changes; without them
      // only the values copied in AddSelector would reach a selector.
      Settings.EvtReset += OnSettingsReset;
      Settings.EvtWellReset += OnSelectorSettingsChanged;
    }

    public void SelectChannels()
    {
      // A concurrent dictionary because the parallel branch adds results from several threads at
      // once.
      var selectedChannels = new ConcurrentDictionary<WellIdentifier, HashSet<int>>();

      if (asynchron)
      {
        Parallel.ForEach(channelSelectors, kvp =>
          {
            // Wells not flagged for selection only refresh their active channels and are left out
            // of the reported dictionary.
            if (performSelection[kvp.Key])
              selectedChannels.TryAdd(kvp.Key, kvp.Value.SelectChannels());
            else
              kvp.Value.UpdateActiveChannels();
          }
        );
      }
      else
      {
        foreach (var kvp in channelSelectors)
        {
          if (performSelection[kvp.Key])
          {
            var channels = kvp.Value.SelectChannels();
            selectedChannels.TryAdd(kvp.Key, channels);
          }
          else
          {
            kvp.Value.UpdateActiveChannels();
          }
        }
      }

      // The event is raised even when nothing was selected; with no selectors registered it
      // carries an empty dictionary.
      EvtChannelSelectionFinished?.Invoke(this, new ChannelSelectionFinishedEventArgs(selectedChannels.ToDictionary(x => x.Key, x => x.Value)));
    }

    public void AddSelector(WellIdentifier well, bool performChannelSelection = true)
    {
      // A second add for the same well is ignored, so its existing selector and selection flag
      // stay unchanged.
      if (channelSelectors.ContainsKey(well))
        return;

      DilutionSeries dilutions = compound.WellSeries(well.ID);
      var st = new CardioOfflineChannelSelectionAlgorithm(results, well, dilutions);
      channelSelectors.Add(well, st);

      // Default settings are added only when the well has none, so stored values survive. The
      // selector must already be in channelSelectors here, since UpdateSelectorSettings skips
      // wells without one.
      Settings.AddIfMissing(well, new CardioOfflineChannelSelectionAlgorithmSettings(well.ID));
      UpdateSelectorSettings(well, Settings.AlgorithmSettings[well]);
      // The indexer is used rather than Add, so a flag left over for this well is overwritten
      // instead of throwing.
      performSelection[well] = performChannelSelection;
    }

    public void RemoveSelector(WellIdentifier well)
    {
      // Removing an unknown well does nothing.
      if (channelSelectors.ContainsKey(well))
      {
        channelSelectors.Remove(well);
        Settings.Remove(well);
      }
    }

    public void RemoveAllSelectors()
    {
      channelSelectors.Clear();
      Settings.ClearSettings();
    }

    /// <summary>
    /// After a full reset every stored well setting is reapplied; entries for wells without a
    /// selector are skipped by UpdateSelectorSettings.
    /// </summary>
    private void OnSettingsReset(object sender, BaseInstrumentSettings<BaseChannelSelectionAlgorithmSettings>.ResetEventArgs e)
    {
      foreach (var kvp in Settings.AlgorithmSettings.Get())
        UpdateSelectorSettings(kvp.Key, kvp.Value);
    }

    /// <summary>
    /// A changed well setting is copied to its selector, all of the well's values at once.
    /// </summary>
    private void OnSelectorSettingsChanged(object sender, BaseInstrumentSettings<BaseChannelSelectionAlgorithmSettings>.WellResetEventArgs e)
    {
      UpdateSelectorSettings(e.Well, e.Settings);
    }

    /// <summary>
    /// The cast requires the cardio settings subclass; any other subclass throws
    /// InvalidCastException. All eleven values are copied each time, so a selector never mixes old
    /// and new settings.
    /// </summary>
    private void UpdateSelectorSettings(WellIdentifier well, BaseChannelSelectionAlgorithmSettings set)
    {
      if (channelSelectors.ContainsKey(well))
      {
        var settings = (CardioOfflineChannelSelectionAlgorithmSettings)set;
        channelSelectors[well].ConversionFactor = settings.ConversionFactor;
        channelSelectors[well].ChannelSelectionType = settings.ChannelSelectionType;
        channelSelectors[well].IncludePreviousDoses = settings.IncludePreviousDoses;
        channelSelectors[well].MinActiveChannelsPerWell = settings.MinActiveChannelsPerWell;
        channelSelectors[well].OnlyActiveWells = settings.OnlyActiveWells;
        channelSelectors[well].SelectionForDose = settings.SelectionForDose;

        channelSelectors[well].MinBeatsPerMinute = settings.MinBeatsPerMinute;
        channelSelectors[well].MinNaPeakAmplitude = settings.MinNaPeakAmplitude;
        channelSelectors[well].UseHasTDetection = settings.UseHasTDetection;
        channelSelectors[well].UseMinBeatsPerMinute = settings.UseMinBeatsPerMinute;
        channelSelectors[well].UseMinNaPeakAmplitude = settings.UseMinNaPeakAmplitude;
      }
    }
  }
}
