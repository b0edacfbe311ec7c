/*
 * Edits spike-detector settings through three child view models, one each for slope detection,
 * threshold detection and spike processing, and passes their change events upward.
 * InitializeViewModels must run first, because it attaches the children and subscribes to their
 * events. Populate then loads one set of algorithm settings into this view model and all three
 * children. The DetectionType value itself is handled here, through
 * ProcessSpikeDetectorDetectionType and GetDetectionType.
 */
using System.Collections.Generic;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;

namespace Branelor.Multiwell.GUI.ViewModels
{
    public class NeuroAnalyzerSettingsViewModel : BaseRunnerSettingsViewModel
    {
        public SpikeDetectorSlopeSettingsViewModel SlopeViewModel { get; private set; }
        public SpikeDetectorThresholdSettingsViewModel ThresholdViewModel { get; private set; }
        public SpikeProcessingSettingsViewModel AnalyzerViewModel { get; private set; }

        public NeuroAnalyzerSettingsViewModel()
        {
            // Placeholder spike detector settings, so settings is set before Populate replaces it
            // with the caller's object.
            settings = new SpikeDetectorAlgorithmSettings(0, 1, 0);
        }

        public void Populate(
            SpikeDetectorAlgorithmSettings spike,
            SpikeAnalyzerAlgorithmSettings analyzer,
            NeuroOnlineChannelSelectionAlgorithmSettings selection,
            BurstDetectorAlgorithmSettings burst,
            NetworkBurstDetectorAlgorithmSettings network,
            int maxChannels,
            Dictionary<string, bool> hasValue)
        {
            // userAction stays false while this view model and its children are refilled, and goes
            // back to true only after the last child is populated; an exception in between leaves
            // it false.
            userAction = false;
            settings = spike;
            this.hasValue = hasValue;

            // The base view model is signalled before the children are populated. The slope and
            // threshold children both get the same spike settings and its Tick value. The analyzer
            // child takes the other four settings objects, with selection passed after network.
            SignalPopulate(enAnalysisInstrument.SpikeDetector);
            SlopeViewModel.Populate(spike, spike.Tick, hasValue);
            ThresholdViewModel.Populate(spike, spike.Tick, hasValue);
            AnalyzerViewModel.Populate(analyzer, burst, network, selection, maxChannels, hasValue);
            userAction = true;
        }

        public void InitializeViewModels(
            SpikeDetectorThresholdSettingsViewModel threshold,
            SpikeDetectorSlopeSettingsViewModel slope,
            SpikeProcessingSettingsViewModel analyzer)
        {
            ThresholdViewModel = threshold;
            SlopeViewModel = slope;
            AnalyzerViewModel = analyzer;

            // Every change event of each child, for int, long, string, decimal and bool values, is
            // forwarded through the matching SendSettingChange method. Each call adds more
            // subscriptions, so calling this twice with the same children forwards each change
            // twice.
            SlopeViewModel.EvtIntSettingChanged += (s, e) => SendSettingChangeInt(s, e);
            ThresholdViewModel.EvtIntSettingChanged += (s, e) => SendSettingChangeInt(s, e);
            AnalyzerViewModel.EvtIntSettingChanged += (s, e) => SendSettingChangeInt(s, e);

            SlopeViewModel.EvtLongSettingChanged += (s, e) => SendSettingChangeLong(s, e);
            ThresholdViewModel.EvtLongSettingChanged += (s, e) => SendSettingChangeLong(s, e);
            AnalyzerViewModel.EvtLongSettingChanged += (s, e) => SendSettingChangeLong(s, e);

            SlopeViewModel.EvtStringSettingChanged += (s, e) => SendSettingChangeString(s, e);
            ThresholdViewModel.EvtStringSettingChanged += (s, e) => SendSettingChangeString(s, e);
            AnalyzerViewModel.EvtStringSettingChanged += (s, e) => SendSettingChangeString(s, e);

            SlopeViewModel.EvtDecimalSettingChanged += (s, e) => SendSettingChangeDecimal(s, e);
            ThresholdViewModel.EvtDecimalSettingChanged += (s, e) => SendSettingChangeDecimal(s, e);
            AnalyzerViewModel.EvtDecimalSettingChanged += (s, e) => SendSettingChangeDecimal(s, e);

            SlopeViewModel.EvtBoolSettingChanged += (s, e) => SendSettingChangeBool(s, e);
            ThresholdViewModel.EvtBoolSettingChanged += (s, e) => SendSettingChangeBool(s, e);
            AnalyzerViewModel.EvtBoolSettingChanged += (s, e) => SendSettingChangeBool(s, e);
        }

        public void ProcessSpikeDetectorDetectionType(NeuroTools.SpikeDetectorAlgorithm.enDetectionType? newValue)
        {
            ProcessEnumResult(enAnalysisInstrument.SpikeDetector, newValue, nameof(SpikeDetectorAlgorithmSettings.DetectionType));
        }

        public NeuroTools.SpikeDetectorAlgorithm.enDetectionType? GetDetectionType()
        {
            // hasValue must contain the DetectionType key, or the dictionary indexer throws
            // KeyNotFoundException; a false flag gives null instead of the stored value.
            if (!hasValue[nameof(SpikeDetectorAlgorithmSettings.DetectionType)]) return null;
            return ((SpikeDetectorAlgorithmSettings)settings).DetectionType;
        }
    }
}
