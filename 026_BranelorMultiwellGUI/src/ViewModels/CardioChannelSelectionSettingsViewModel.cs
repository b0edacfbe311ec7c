/*
 * Holds one well's offline channel-selection settings for the view and turns edits and reads into
 * base-class calls keyed by field name. Populate replaces the settings object, series, channel
 * cap, exponent and hasValue map together with userAction off, then signals the channel-selector
 * instrument. Each Process method forwards a nullable edit for one field, and each Get method
 * reads one field back as a nullable result. The field names are the same strings the
 * channel-selection config view model registers its command templates under.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using System.Collections.Generic;
using GalmeNex;

namespace Branelor.Multiwell.GUI.ViewModels
{
    public class CardioChannelSelectionSettingsViewModel : BaseRunnerSettingsViewModel
    {
        public DilutionSeries Series { get; private set; }
        public int MaxActiveChannels { get; private set; }
        public int SignalExponent  { get; private set; }

        /// <summary>
        /// Values in effect before the first Populate: settings with ID 0, a numeric "Control"
        /// series and a cap of 12.
        /// </summary>
        public CardioChannelSelectionSettingsViewModel()
        {
            MaxActiveChannels = 12;
            settings = new CardioOfflineChannelSelectionAlgorithmSettings(0);
            Series = new DilutionSeries("Control", DilutionSeries.enSeriesType.Numeric);
            SignalExponent = -12;
        }


        
        public void Populate(CardioOfflineChannelSelectionAlgorithmSettings newSettings, DilutionSeries newSeries, int maxActive, int signalExponent, Dictionary<string, bool> hasValue)
        {
            // userAction stays false until after SignalPopulate, so the refresh it triggers runs
            // with userAction off.
            userAction = false;

            wellID = newSettings.ID;
            // The config view model computes these: the cap is the well's electrode count, or the
            // lowest count over all plates in All scope.
            MaxActiveChannels = maxActive;
            SignalExponent = signalExponent;
            settings = newSettings;
            this.hasValue = hasValue;

            Series = newSeries;
            SignalPopulate(enAnalysisInstrument.ChannelSelector);
            userAction = true;
        }

        public void ProcessMinActiveChannelsResult(int? newValue)
        {
            ProcessIntResult(enAnalysisInstrument.ChannelSelector, newValue, "MinActiveChannelsPerWell");
        }

        /// <summary>
        /// The long is in the units of this experiment's SignalExponent; copies to other
        /// experiments are rescaled by the config view model.
        /// </summary>
        public void ProcessMinAmplitudeResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.ChannelSelector, newValue, "MinNaPeakAmplitude");
        }

        public void ProcessMinBeatsPerMinuteResult(int? newValue)
        {
            ProcessIntResult(enAnalysisInstrument.ChannelSelector, newValue, "MinBeatsPerMinute");
        }

        public void ProcessUseMinBeatsPerMinuteResult(bool? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.ChannelSelector, newValue, "UseMinBeatsPerMinute");
        }

        public void ProcessUseMinAmplitudeResult(bool? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.ChannelSelector, newValue, "UseMinNaPeakAmplitude");
        }

        public void ProcessUseHasTDetectionResult(bool? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.ChannelSelector, newValue, "UseHasTDetection");
        }

        public void ProcessAutoUpdateSelectionResult(bool? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.ChannelSelector, newValue, "AutoUpdateSelection");
        }

        public void ProcessIncludePreviousDosesResult(bool? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.ChannelSelector, newValue, "IncludePreviousDoses");
        }

        public void ProcessOnlyActiveWellsResult(bool? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.ChannelSelector, newValue, "OnlyActiveWells");
        }

        public void ProcessDoseSelectionResult(string newValue)
        {
            ProcessStringResult(enAnalysisInstrument.ChannelSelector, newValue, "SelectionForDose");
        }


        #region Getter

        /// <summary>
        /// Getters go through the base class rather than reading settings directly and can return
        /// null, which callers must handle.
        /// </summary>
        public int? GetMinActiveChannelsPerWell()
        {
            return GetIntResult("MinActiveChannelsPerWell");
        }

        public long? GetMinNaPeakAmplitude()
        {
            return GetLongResult("MinNaPeakAmplitude");
        }

        public int? GetMinBeatsPerMinute()
        {
            return GetIntResult("MinBeatsPerMinute");
        }

        public bool? GetUseMinNaPeakAmplitude()
        {
            return GetBoolResult("UseMinNaPeakAmplitude");
        }

        public bool? GetUseMinBeatsPerMinute()
        {
            return GetBoolResult("UseMinBeatsPerMinute");
        }

        public bool? GetOnlyActiveWells()
        {
            return GetBoolResult("OnlyActiveWells");
        }

        public bool? GetUseHasTDetection()
        {
            return GetBoolResult("UseHasTDetection");
        }

        public bool? GetIncludePreviousDoses()
        {
            return GetBoolResult("IncludePreviousDoses");
        }

        public bool? GetAutoUpdateSelection()
        {
            return GetBoolResult("AutoUpdateSelection");
        }

        /// <summary>
        /// String is a reference type, so no nullable wrapper is needed for this result.
        /// </summary>
        public string GetSelectionForDose()
        {
            return GetStringResult("SelectionForDose");
        }

        #endregion // Getter
    }
}
