/*
 * Holds the per-well spike processing settings behind an editor and turns values coming from the
 * editor back into those settings. Populate swaps in four settings objects (spike analysis, burst
 * detection, network burst detection, channel selection) and a hasValue map, then signals each
 * instrument in turn. The Process methods hand each edited value, with a property name and its
 * owning settings object, to the base class helpers, and the Get methods read values back by the
 * same names. Trigger sources depend on the LED list given to SetLeds, which drives validation and
 * the mapping between trigger sources and their display labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using static Branelor.NeuroTools.NetworkBurstDetectorAlgorithm;
using GalmeNex;

namespace Branelor.Multiwell.GUI.ViewModels
{
    public class SpikeProcessingSettingsViewModel : BaseRunnerSettingsViewModel
    {
        /// <summary>
        /// Placeholder settings built with ID -1 in the constructor; Populate replaces all four
        /// with the objects it is given.
        /// </summary>
        private SpikeAnalyzerAlgorithmSettings settingsAnalyzer;
        private BurstDetectorAlgorithmSettings settingsBurst;
        private NeuroOnlineChannelSelectionAlgorithmSettings settingsSelection;
        private NetworkBurstDetectorAlgorithmSettings settingsNetworkBurst;
        /// <summary>
        /// Starts empty, so every LED-based trigger source is invalid until SetLeds supplies a
        /// list.
        /// </summary>
        private List<InfoLed> leds;
        /// <summary>
        /// Stays 12 until Populate passes the real limit.
        /// </summary>
        public int NetworkBurstMaxChannels { get; private set; }

        public SpikeProcessingSettingsViewModel()
        {
            this.settingsAnalyzer = new SpikeAnalyzerAlgorithmSettings(-1, 1L);
            this.settingsSelection = new NeuroOnlineChannelSelectionAlgorithmSettings(-1);
            this.settingsBurst = new BurstDetectorAlgorithmSettings(-1);
            this.settingsNetworkBurst = new NetworkBurstDetectorAlgorithmSettings(-1);
            this.leds = new List<InfoLed>();
            this.NetworkBurstMaxChannels = 12;
        }

        /// <summary>
        /// The arguments are stored, not copied, so later Process calls write into the caller's
        /// settings objects; the well ID and tick are taken from the spike settings only.
        /// </summary>
        public void Populate(
          SpikeAnalyzerAlgorithmSettings spike,
          BurstDetectorAlgorithmSettings burst,
          NetworkBurstDetectorAlgorithmSettings network,
          NeuroOnlineChannelSelectionAlgorithmSettings selection,
          int maxChannels,
          Dictionary<string, bool> hasValue)
        {
            // userAction stays false while the four instruments are signalled and is set back to
            // true only after the last one.
            this.userAction = false;
            this.wellID = spike.ID;
            this.tick = spike.Tick;
            this.settingsAnalyzer = spike;
            this.settingsBurst = burst;
            this.settingsNetworkBurst = network;
            this.settingsSelection = selection;
            // The Get methods index this map directly, so a key missing from the map throws
            // KeyNotFoundException rather than returning null.
            this.hasValue = hasValue;
            this.NetworkBurstMaxChannels = maxChannels;
            this.SignalPopulate(enAnalysisInstrument.SpikeAnalyzer);
            this.SignalPopulate(enAnalysisInstrument.BurstDetector);
            this.SignalPopulate(enAnalysisInstrument.NetworkBurstDetector);
            this.SignalPopulate(enAnalysisInstrument.ChannelSelector);
            this.userAction = true;
        }

        public event EventHandler EvtPopulateLeds;

        public event EventHandler EvtUpdatePrePostTriggerIncrement;

        public event EventHandler<SelectChannelEventArgs> EvtSelectChannel;

        /// <summary>
        /// Replaces the LED list first and then raises EvtPopulateLeds, so handlers already see the
        /// new list when they read labels or validity.
        /// </summary>
        public void SetLeds(List<InfoLed> leds)
        {
            this.leds = leds;
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot leave a null delegate.
            var evt = this.EvtPopulateLeds;
            if (evt == null)
            {
                return;
            }

            evt(this, EventArgs.Empty);
        }

        /// <summary>
        /// With LEDs whose IDs are {0, 2}, LedStimulation and Led0 are valid and Led1 is not;
        /// Disabled is never valid, ElectricalStimulation always is, and a value outside the enum
        /// throws.
        /// </summary>
        public bool IsValidTriggerSource(enAnalysisTriggerSource source)
        {
            switch (source)
            {
                case enAnalysisTriggerSource.ElectricalStimulation:
                    return true;

                case enAnalysisTriggerSource.LedStimulation:
                    return this.leds.Count > 0;

                case enAnalysisTriggerSource.Led0:
                    return this.leds.Any(x => x.ID == 0);

                case enAnalysisTriggerSource.Led1:
                    return this.leds.Any(x => x.ID == 1);

                case enAnalysisTriggerSource.Led2:
                    return this.leds.Any(x => x.ID == 2);

                case enAnalysisTriggerSource.Disabled:
                    return false;

                default:
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }

        /// <summary>
        /// Reports the well ID stored by Populate, or -1 if Populate has not run yet.
        /// </summary>
        public void SignalSelectChannel()
        {
            var handler = this.EvtSelectChannel;
            if (handler == null)
            {
                return;
            }

            handler(this, new SelectChannelEventArgs(this.wellID));
        }

        /// <summary>
        /// Each Process method passes the instrument, the property name and the settings object
        /// that owns the value; the name is the same key the matching Get method uses.
        /// </summary>
        public void ProcessBinWidthResult(long? newValue)
        {
            this.ProcessLongResult(enAnalysisInstrument.SpikeAnalyzer, newValue, "BinWidth", this.settingsAnalyzer);
        }

        public void ProcessPreTriggerResult(long? newValue)
        {
            this.ProcessLongResult(enAnalysisInstrument.SpikeAnalyzer, newValue, "PreTriggerDuration", this.settingsAnalyzer);
        }

        public void ProcessPostTriggerResult(long? newValue)
        {
            this.ProcessLongResult(enAnalysisInstrument.SpikeAnalyzer, newValue, "PostTriggerDuration", this.settingsAnalyzer);
        }

        public void ProcessMaxIntervalEndResult(long? newValue)
        {
            this.ProcessLongResult(enAnalysisInstrument.BurstDetector, newValue, "MaxIntervalEnd", this.settingsBurst);
        }

        public void ProcessMaxIntervalStartResult(long? newValue)
        {
            this.ProcessLongResult(enAnalysisInstrument.BurstDetector, newValue, "MaxIntervalStart", this.settingsBurst);
        }

        public void ProcessMinDurationResult(long? newValue)
        {
            this.ProcessLongResult(enAnalysisInstrument.BurstDetector, newValue, "MinDuration", this.settingsBurst);
        }

        public void ProcessMinIntervalBetweenResult(long? newValue)
        {
            this.ProcessLongResult(enAnalysisInstrument.BurstDetector, newValue, "MinIntervalBetween", this.settingsBurst);
        }

        public void ProcessMinSpikeCountResult(int? newValue)
        {
            this.ProcessIntResult(enAnalysisInstrument.BurstDetector, newValue, "MinSpikeCount", this.settingsBurst);
        }

        /// <summary>
        /// The key is "MinChannelsActive", matching GetMinChannelsActive, although this method is
        /// named for participating channels.
        /// </summary>
        public void ProcessMinParticipatingResult(int? newValue)
        {
            this.ProcessIntResult(enAnalysisInstrument.NetworkBurstDetector, newValue, "MinChannelsActive", this.settingsNetworkBurst);
        }

        public void ProcessMinSimultaneousResult(int? newValue)
        {
            this.ProcessIntResult(enAnalysisInstrument.NetworkBurstDetector, newValue, "MinSimultaneousChannels", this.settingsNetworkBurst);
        }

        public void ProcessSpikeCountModeResult(enSpikeCountMode? newValue)
        {
            this.ProcessEnumResult(enAnalysisInstrument.NetworkBurstDetector, newValue, "SpikeCountMode", this.settingsNetworkBurst);
        }

        public void ProcessSelectionDurationResult(long? newValue)
        {
            this.ProcessLongResult(enAnalysisInstrument.ChannelSelector, newValue, "SelectionDuration", this.settingsSelection);
        }

        public void ProcessSelectionModeResult(NeuroOnlineChannelSelectionAlgorithmSettings.enSelectionMode? newValue)
        {
            this.ProcessEnumResult(enAnalysisInstrument.ChannelSelector, newValue, "SelectionMode", this.settingsSelection);
        }

        public void ProcessTriggerSourceResult(enAnalysisTriggerSource? newValue)
        {
            this.ProcessEnumResult(enAnalysisInstrument.SpikeAnalyzer, newValue, "TriggerSource", this.settingsAnalyzer);
        }

        public long? GetBinWidth()
        {
            return this.GetLongResult("BinWidth", this.settingsAnalyzer);
        }

        public long? GetPreTrigger()
        {
            return GetLongResult("PreTriggerDuration", this.settingsAnalyzer);
        }

        public long? GetPostTrigger()
        {
            return GetLongResult("PostTriggerDuration", this.settingsAnalyzer);
        }

        /// <summary>
        /// Null when hasValue marks the trigger source as unset, otherwise the value stored in the
        /// spike analyzer settings.
        /// </summary>
        public enAnalysisTriggerSource? GetTriggerSource()
        {
            if (!this.hasValue["TriggerSource"])
            {
                return null;
            }

            return this.settingsAnalyzer.TriggerSource;
        }

        public long? GetSelectionDuration()
        {
            return this.GetLongResult("SelectionDuration", this.settingsSelection);
        }

        public NeuroOnlineChannelSelectionAlgorithmSettings.enSelectionMode? GetSelectionMode()
        {
            if (!this.hasValue["SelectionMode"])
            {
                return null;
            }

            return this.settingsSelection.SelectionMode;
        }

        public long? GetMaxIntervalStart()
        {
            return this.GetLongResult("MaxIntervalStart", this.settingsBurst);
        }

        public long? GetMaxIntervalEnd()
        {
            return this.GetLongResult("MaxIntervalEnd", this.settingsBurst);
        }

        public long? GetMinDuration()
        {
            return this.GetLongResult("MinDuration", this.settingsBurst);
        }

        public long? GetMinIntervalBetween()
        {
            return this.GetLongResult("MinIntervalBetween", this.settingsBurst);
        }

        public int? GetMinSpikeCount()
        {
            return this.GetIntResult("MinSpikeCount", this.settingsBurst);
        }

        public int? GetMinChannelsActive()
        {
            return this.GetIntResult("MinChannelsActive", this.settingsNetworkBurst);
        }

        public int? GetMinSimultaneousChannels()
        {
            return this.GetIntResult("MinSimultaneousChannels", this.settingsNetworkBurst);
        }

        public enSpikeCountMode? GetSpikeCountMode()
        {
            if (!this.hasValue["SpikeCountMode"])
            {
                return null;
            }

            return this.settingsNetworkBurst.SpikeCountMode;
        }

        /// <summary>
        /// Inverse of GetTriggerSourceLabel: the three fixed labels are tried first, then the
        /// labels of the LEDs present, then the generic labels for indices 0 to 2.
        /// </summary>
        public enAnalysisTriggerSource ParseTriggerSource(string text)
        {
            switch (text)
            {
                case "Electrical Stim":
                    return enAnalysisTriggerSource.ElectricalStimulation;

                case "Optical Stim":
                    return enAnalysisTriggerSource.LedStimulation;

                case "Disabled":
                    return enAnalysisTriggerSource.Disabled;

                default:
                    // Only a present LED whose ID is 0, 1 or 2 maps to a source; a matching LED
                    // with any other ID falls through the inner switch and the search goes on.
                    foreach (var led in this.leds)
                    {
                        if (GetLedLabel(led.ID) != text)
                        {
                            continue;
                        }

                        switch (led.ID)
                        {
                            case 0:
                                return enAnalysisTriggerSource.Led0;

                            case 1:
                                return enAnalysisTriggerSource.Led1;

                            case 2:
                                return enAnalysisTriggerSource.Led2;
                        }
                    }

                    break;
            }

            // GetLedLabel gives "Led N" for an index with no LED, so with no LED of ID 1 the text
            // "Led 2" resolves here to Led1.
            for (var i = 0; i < 3; i++)
            {
                if (GetLedLabel(i) != text)
                {
                    continue;
                }

                switch (i)
                {
                    case 0:
                        return enAnalysisTriggerSource.Led0;

                    case 1:
                        return enAnalysisTriggerSource.Led1;

                    case 2:
                        return enAnalysisTriggerSource.Led2;
                }
            }

            // Also reached for null text, because a null string matches no case and no label.
            throw new ArgumentException(text + " is not a valid trigger source");
        }

        /// <summary>
        /// Null gives an empty string, and the LED cases use GetLedLabel, so their labels change
        /// when SetLeds supplies a different list.
        /// </summary>
        public string GetTriggerSourceLabel(enAnalysisTriggerSource? source)
        {
            if (!source.HasValue)
            {
                return string.Empty;
            }

            switch (source.Value)
            {
                case enAnalysisTriggerSource.ElectricalStimulation:
                    return "Electrical Stim";

                case enAnalysisTriggerSource.LedStimulation:
                    return "Optical Stim";

                case enAnalysisTriggerSource.Led0:
                    return GetLedLabel(0);

                case enAnalysisTriggerSource.Led1:
                    return GetLedLabel(1);

                case enAnalysisTriggerSource.Led2:
                    return GetLedLabel(2);

                case enAnalysisTriggerSource.Disabled:
                    return "Disabled";

                default:
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }

        /// <summary>
        /// Uses the first LED whose ID equals the index, formatted as its name and wavelength in
        /// nanometres; with no such LED the label is one-based, so index 0 gives "Led 1".
        /// </summary>
        private string GetLedLabel(int index)
        {
            var led = this.leds.FirstOrDefault(x => x.ID == index);
            if (led != null)
            {
                return $"{led.Name} ({led.Wavelength} nm) Stim";
            }

            return $"Led {index + 1}";
        }

        /// <summary>
        /// Raises EvtUpdatePrePostTriggerIncrement with empty arguments, copying the handler to a
        /// local before the null check as the other signal methods do.
        /// </summary>
        public void SignalPrePostTriggerIncrement()
        {
            var handler = this.EvtUpdatePrePostTriggerIncrement;
            if (handler == null)
            {
                return;
            }

            handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Carries only the well ID, so a handler of EvtSelectChannel can tell which well asked for
        /// channel selection.
        /// </summary>
        public class SelectChannelEventArgs : EventArgs
        {
            public int WellID { get; }

            public SelectChannelEventArgs(int wellID)
            {
                this.WellID = wellID;
            }
        }
    }
}
