/*
 * Runs offline channel selection for a set of wells, keeping one
 * NeuroOfflineChannelSelectionAlgorithm per well together with a flag saying whether that well is
 * fully selected. AddSelector creates the algorithm and copies that well's
 * NeuroOfflineChannelSelectionAlgorithmSettings into it. After that, settings events keep it in
 * sync: a full reset or an "All" change copies every value, and any other change copies just the
 * named property by reflection. SelectChannels runs each well either in parallel or in sequence.
 * It then raises EvtChannelSelectionFinished with the channel sets of the wells that were fully
 * selected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
    internal class NeuroOfflineChannelSelector : IOfflineChannelSelector
    {
        #region Fields

        readonly ResultsCompound results;
        readonly ExperimentIdentifier exp;
        readonly Compound compound;
        readonly bool asynchron;

        /// <summary>
        /// Per-well algorithm instances, which UpdateSelectorSettings and the settings handlers
        /// look up by well.
        /// </summary>
        readonly Dictionary<WellIdentifier, NeuroOfflineChannelSelectionAlgorithm> channelSelectors;
        /// <summary>
        /// Per-well choice between a full selection and an active-channel update only;
        /// SelectChannels reads it for every key in channelSelectors.
        /// </summary>
        readonly Dictionary<WellIdentifier, bool> performSelection;

        #endregion


        #region Properties

        public ChannelSelectionSettings Settings { get; }
        public event EventHandler<ChannelSelectionFinishedEventArgs> EvtChannelSelectionFinished;

        #endregion


        #region Constructor

        public NeuroOfflineChannelSelector(ResultsCompound results, ExperimentIdentifier exp, Compound compound, bool asynchron)
        {
            this.results = results;
            this.exp = exp;
            this.compound = compound;
            this.asynchron = asynchron;

            channelSelectors = new Dictionary<WellIdentifier, NeuroOfflineChannelSelectionAlgorithm>();
            performSelection = new Dictionary<WellIdentifier, bool>();

            ChannelSelectionAlgorithmSettingsFactory factory =
                new ChannelSelectionAlgorithmSettingsFactory(MultiwellSettings.enApplication.Neuro, true);
            // The settings object is owned here. Its reset events feed OnSettingsReset and
            // OnSelectorSettingsChanged, which push values into the per-well algorithms.
            Settings = new ChannelSelectionSettings(factory);
            Settings.SetExperimentGuid(exp.ExperimentGuid);
            Settings.EvtReset += OnSettingsReset;
            Settings.EvtWellReset += OnSelectorSettingsChanged;
        }

        #endregion


        #region Public methods

        public void SelectChannels()
        {
            // A concurrent dictionary is used because the parallel branch adds to it from several
            // threads.
            ConcurrentDictionary<WellIdentifier, HashSet<int>> selectedChannels =
                new ConcurrentDictionary<WellIdentifier, HashSet<int>>();

            if (asynchron)
            {
                // Wells run independently on worker threads. The dictionaries are only read during
                // the loop, and each algorithm instance is touched by one iteration.
                Parallel.ForEach(channelSelectors, kvp =>
                {
                    if (performSelection[kvp.Key])
                    {
                        HashSet<int> channels = kvp.Value.SelectChannels();
                        selectedChannels.TryAdd(kvp.Key, channels);
                    }
                    else
                    {
                        // A well with selection turned off only refreshes its active channels and
                        // does not appear in the finished event's result.
                        kvp.Value.UpdateActiveChannels();
                    }
                });
            }
            else
            {
                foreach (var kvp in channelSelectors)
                {
                    if (performSelection[kvp.Key])
                    {
                        HashSet<int> channels = kvp.Value.SelectChannels();
                        selectedChannels.TryAdd(kvp.Key, channels);
                    }
                    else
                    {
                        kvp.Value.UpdateActiveChannels();
                    }
                }
            }

            // The event receives a plain Dictionary copy that holds only the wells that ran
            // SelectChannels.
            EvtChannelSelectionFinished?.Invoke(this, new ChannelSelectionFinishedEventArgs(
                selectedChannels.ToDictionary(x => x.Key, x => x.Value)));

        }

        public void AddSelector(WellIdentifier well, bool performChannelSelection = true)
        {
            // Adding a well that is already present does nothing, so its existing algorithm,
            // settings and flag are kept.
            if (!channelSelectors.ContainsKey(well))
            {
                DilutionSeries series = compound.WellSeries(well.ID);

                NeuroOfflineChannelSelectionAlgorithm selectorAlgorithm =
                    new NeuroOfflineChannelSelectionAlgorithm(results, well, series);
                channelSelectors.Add(well, selectorAlgorithm);

                // Settings are created only if the well has none yet, so settings that already
                // exist are reused. They are then copied into the new algorithm.
                Settings.AddIfMissing(well, new NeuroOfflineChannelSelectionAlgorithmSettings(well.ID));
                // This must follow channelSelectors.Add, since UpdateSelectorSettings ignores
                // wells with no selector.
                UpdateSelectorSettings(well, Settings.AlgorithmSettings[well]);
                // The indexer overwrites any flag left over from an earlier removal of the same
                // well rather than throwing.
                performSelection[well] = performChannelSelection;
            }
        }

        public void RemoveSelector(WellIdentifier well)
        {
            if (channelSelectors.ContainsKey(well))
            {
                // The well's performSelection entry is left in place; a later AddSelector
                // overwrites it.
                channelSelectors.Remove(well);
                Settings.Remove(well);
            }
        }

        public void RemoveAllSelectors()
        {
            // performSelection is not cleared here; its stale entries are overwritten if the wells
            // are added again.
            channelSelectors.Clear();
            Settings.ClearSettings();
        }

        #endregion


        #region Private methods
        void OnSelectorSettingsChanged(object sender, BaseInstrumentSettings<BaseChannelSelectionAlgorithmSettings>.WellResetEventArgs e)
        {
            // Events for wells unknown to Settings are ignored.
            if (Settings.Contains(e.Well))
            {
                // "All" copies every setting at once. "RunOnlyActiveChannelUpdate" changes nothing
                // here. Any other value is taken as the name of a single property.
                if (e.LastChanged == "All")
                {
                    UpdateSelectorSettings(e.Well, (NeuroOfflineChannelSelectionAlgorithmSettings)e.Settings);
                }
                else if (e.LastChanged != "RunOnlyActiveChannelUpdate")
                {
                    //Get parameter name of changed element 
                    string propName = e.LastChanged;

                    //Get PropertyInfo of changed element
                    PropertyInfo propInfoFrom = e.Settings.GetType().GetProperty(propName);
                    // The property is matched by name on both objects. For example, a change to
                    // MinSpikesPerMinute copies that value straight onto the well's algorithm.
                    PropertyInfo propInfoTo = channelSelectors[e.Well].GetType().GetProperty(propName);
                    if (propInfoTo != null && propInfoFrom != null)
                    {
                        //Update settings in actual channel selector
                        propInfoTo.SetValue(channelSelectors[e.Well], propInfoFrom.GetValue(e.Settings, null), null);
                    }
                    else
                    {
                        // A name that either object lacks throws rather than being skipped.
                        throw new ArgumentException("Property " + propName + " does not exist for the Channel Selector with ID " + e.Well.ID);
                    }
                }
            }
        }

        void OnSettingsReset(object sender, BaseInstrumentSettings<BaseChannelSelectionAlgorithmSettings>.ResetEventArgs e)
        {
            // Every well in the settings is reapplied; wells without a selector are skipped inside
            // UpdateSelectorSettings.
            foreach (var kvp in Settings.AlgorithmSettings.Get())
            {
                UpdateSelectorSettings(kvp.Key, kvp.Value);
            }
        }

        void UpdateSelectorSettings(WellIdentifier well, BaseChannelSelectionAlgorithmSettings set)
        {
            if (channelSelectors.ContainsKey(well))
            {
                // The cast throws for any settings type other than
                // NeuroOfflineChannelSelectionAlgorithmSettings.
                NeuroOfflineChannelSelectionAlgorithmSettings s = (NeuroOfflineChannelSelectionAlgorithmSettings) set;
                channelSelectors[well].ConversionFactor = s.ConversionFactor;
                channelSelectors[well].ChannelSelectionType = s.ChannelSelectionType;
                channelSelectors[well].IncludePreviousDoses = s.IncludePreviousDoses;
                channelSelectors[well].MinActiveChannelsPerWell = s.MinActiveChannelsPerWell;
                channelSelectors[well].OnlyActiveWells = s.OnlyActiveWells;
                channelSelectors[well].SelectionForDose = s.SelectionForDose;

                // The Use flags and thresholds copied here decide which criteria the algorithm's
                // SetSelectionCriteria registers and which minimums GetCriterionValue returns.
                channelSelectors[well].MinSpikeAmplitude = s.MinSpikeAmplitude;
                channelSelectors[well].MinSpikesPerMinute = s.MinSpikesPerMinute;
                channelSelectors[well].UseMinSpikeAmplitude = s.UseMinSpikeAmplitude;
                channelSelectors[well].UseMinSpikesPerMinute = s.UseMinSpikesPerMinute;
            }
        }

        #endregion
    }
}
