/*
 * Holds one well's channel-selection settings for editing, together with context the caller
 * supplies: a dilution series, an upper limit on active channels and a signal exponent. Populate
 * replaces all of that at once and signals the base view model. Each Process method hands a
 * nullable value to the base class, along with the ChannelSelector instrument and the name of the
 * matching settings property. Each Get method reads a value back by the same property name, so
 * these name strings tie both sides to one setting.
 */
using System.Collections.Generic;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.ViewModels
{
    public class NeuroChannelSelectionSettingsViewModel : BaseRunnerSettingsViewModel
    {
        /// <summary>
        /// Series, MaxActiveChannels and SignalExponent change only through the constructor
        /// defaults and Populate.
        /// </summary>
        public DilutionSeries Series { get; private set; }
        public int MaxActiveChannels { get; private set; }
        public int SignalExponent { get; private set; }

        /// <summary>
        /// Defaults that are used until Populate runs: 12 active channels and a numeric series
        /// named Control.
        /// </summary>
        public NeuroChannelSelectionSettingsViewModel()
        {
            MaxActiveChannels = 12;
            // Placeholder settings, so settings is set before Populate replaces it.
            settings = new NeuroOfflineChannelSelectionAlgorithmSettings(0);
            Series = new DilutionSeries("Control", DilutionSeries.enSeriesType.Numeric);
        }

        public void Populate(NeuroOfflineChannelSelectionAlgorithmSettings newSettings, DilutionSeries newSeries, int maxActive, int signalExponent, Dictionary<string, bool> hasValue)
        {
            // wellID is taken from the incoming settings' ID, so the view model follows the well
            // those settings belong to. userAction stays false until every field is set and
            // SignalPopulate has run.
            userAction = false;
            wellID = newSettings.ID;
            // NeuroChannelSelectionConfigViewModel passes either the well's recording electrode
            // count or, when a change applies to all wells, the smallest count over all wells.
            MaxActiveChannels = maxActive;
            settings = newSettings;
            this.hasValue = hasValue;
            Series = newSeries;
            SignalExponent = signalExponent;
            SignalPopulate(enAnalysisInstrument.ChannelSelector);
            userAction = true;
        }

        /// <summary>
        /// Each Process method uses the base variant (int, long, bool, enum or string) that matches
        /// the property's type, and passes null through as well as values.
        /// </summary>
        public void ProcessMinActiveChannelsResult(int? newValue)
        {
            ProcessIntResult(enAnalysisInstrument.ChannelSelector, newValue, nameof(NeuroOfflineChannelSelectionAlgorithmSettings.MinActiveChannelsPerWell));
        }
        public void ProcessMinAmplitudeResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.ChannelSelector, newValue, nameof(NeuroOfflineChannelSelectionAlgorithmSettings.MinSpikeAmplitude));
        }
        public void ProcessMinSpikesPerMinuteResult(int? newValue)
        {
            ProcessIntResult(enAnalysisInstrument.ChannelSelector, newValue, nameof(NeuroOfflineChannelSelectionAlgorithmSettings.MinSpikesPerMinute));
        }
        public void ProcessUseMinSpikesPerMinuteResult(bool? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.ChannelSelector, newValue, nameof(NeuroOfflineChannelSelectionAlgorithmSettings.UseMinSpikesPerMinute));
        }
        /// <summary>
        /// Reports under UseMinSpikeAmplitude, though the method name says MinAmplitude; the key
        /// must stay the property name.
        /// </summary>
        public void ProcessUseMinAmplitudeResult(bool? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.ChannelSelector, newValue, nameof(NeuroOfflineChannelSelectionAlgorithmSettings.UseMinSpikeAmplitude));
        }
        public void ProcessChannelSelectionTypeResult(NeuroOfflineChannelSelectionAlgorithmSettings.enChannelSelectionType? newValue)
        {
            ProcessEnumResult(enAnalysisInstrument.ChannelSelector, newValue, nameof(NeuroOfflineChannelSelectionAlgorithmSettings.ChannelSelectionType));

        }
        public void ProcessAutoUpdateSelectionResult(bool? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.ChannelSelector, newValue, nameof(NeuroOfflineChannelSelectionAlgorithmSettings.AutoUpdateSelection));
        }
        public void ProcessIncludePreviousDosesResult(bool? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.ChannelSelector, newValue, nameof(NeuroOfflineChannelSelectionAlgorithmSettings.IncludePreviousDoses));
        }
        public void ProcessOnlyActiveWellsResult(bool? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.ChannelSelector, newValue, nameof(NeuroOfflineChannelSelectionAlgorithmSettings.OnlyActiveWells));
        }
        /// <summary>
        /// A null string is forwarded like any other value.
        /// </summary>
        public void ProcessDoseSelectionResult(string newValue)
        {
            ProcessStringResult(enAnalysisInstrument.ChannelSelector, newValue, nameof(NeuroOfflineChannelSelectionAlgorithmSettings.SelectionForDose));

        }

        /// <summary>
        /// Each getter returns the base class result for the named property; the name must match
        /// the one used by the matching Process method.
        /// </summary>
        public int? GetMinActiveChannelsPerWell()
        {
            return GetIntResult(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.MinActiveChannelsPerWell));
        }
        public long? GetMinSpikeAmplitude()
        {
            return GetLongResult(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.MinSpikeAmplitude));
        }
        public int? GetMinSpikesPerMinute()
        {
            return GetIntResult(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.MinSpikesPerMinute));
        }
        public bool? GetUseMinSpikeAmplitude()
        {
            return GetBoolResult(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.UseMinSpikeAmplitude));
        }
        public bool? GetUseMinSpikesPerMinute()
        {
            return GetBoolResult(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.UseMinSpikesPerMinute));
        }

        public bool? GetIncludePreviousDoses()
        {
            return GetBoolResult(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.IncludePreviousDoses));
        }
        public bool? GetOnlyActiveWells()
        {
            return GetBoolResult(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.OnlyActiveWells));
        }
        public bool? GetAutoUpdateSelection()
        {
            return GetBoolResult(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.AutoUpdateSelection));
        }
        /// <summary>
        /// Unlike the other getters, this reads hasValue directly. A missing key makes the
        /// dictionary indexer throw KeyNotFoundException, and a false flag returns null.
        /// </summary>
        public NeuroOfflineChannelSelectionAlgorithmSettings.enChannelSelectionType? GetChannelSelectionType()
        {
            if (!hasValue[nameof(NeuroOfflineChannelSelectionAlgorithmSettings.ChannelSelectionType)]) return null;
            return ((NeuroOfflineChannelSelectionAlgorithmSettings)settings).ChannelSelectionType;
        }
        public string GetSelectionForDose()
        {
            return GetStringResult(nameof(NeuroOfflineChannelSelectionAlgorithmSettings.SelectionForDose));
        }
    }
}
