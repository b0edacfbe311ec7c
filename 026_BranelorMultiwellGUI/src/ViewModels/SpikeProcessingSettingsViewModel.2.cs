using System;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.NeuroTools;

namespace Branelor.Multiwell.GUI.ViewModels
{
    /// <summary>
    /// View model for the spike processing panel; every getter returns null (or 0 for the int
    /// properties) while SettingsProvider is null.
    /// </summary>
    public class SpikeProcessingSettingsViewModel : BaseRunnerSettingsViewModel
    {
        public SpikeProcessingSettingsViewModel() : base() { }

        public event EventHandler EvtSelectChannel;

        public void SignalSelectChannel()
        {
            EvtSelectChannel?.Invoke(this, EventArgs.Empty);
        }

        // Analyzer
        public long? GetBinWidth() => SettingsProvider?.Settings.GetAnalyzerSettingsForAnaProcess(CurrentAnaProcessIndex).BinWidth;
        public long? GetPreTrigger() => SettingsProvider?.Settings.GetAnalyzerSettingsForAnaProcess(CurrentAnaProcessIndex).PreTrigger;
        public long? GetPostTrigger() => SettingsProvider?.Settings.GetAnalyzerSettingsForAnaProcess(CurrentAnaProcessIndex).PostTrigger;
        public enAnalysisTriggerSource? GetTriggerSource() => SettingsProvider?.Settings.AnalyzerSettings.TriggerSource;

        // tick resolution is 0.5 ms
        public (decimal value, decimal increment) CorrectValueAndIncrementForTick(decimal millisecondsValue, decimal millisecondsIncrement)
        {
            // Snaps to the nearest multiple of 0.5 with banker's rounding, e.g. 1.25 gives 1.0 and
            // 1.75 gives 2.0. The int cast throws on values above int range.
            decimal value = 0.5M * (int)Math.Round(millisecondsValue / 0.5M, MidpointRounding.ToEven);
            decimal increment = 0.5M * (int)Math.Round(millisecondsIncrement / 0.5M, MidpointRounding.ToEven);
            return (value, increment);
        }

        /// <summary>
        /// Inputs are scaled by 1000 so the step and value are computed in the same integer units
        /// as bin; results are scaled back.
        /// </summary>
        public (decimal value, decimal increment) CorrectValueAndIncrement(decimal millisecondsValue, decimal millisecondsIncrement, long bin)
        {
            long increment = GetIncrement(millisecondsIncrement * 1000, bin);
            decimal value = CorrectValueForIncrement(millisecondsValue * 1000, increment);
            return (value / 1000.0M, increment / 1000.0M);
        }

        private static long GetIncrement(decimal desired, long bin)
        {
            // A bin of 1 or less imposes no grid, so the desired step is kept as is (truncated to
            // long).
            if (bin <= 1L) return (long)desired;
            decimal desiredIncrement = desired / bin;
            // Rounds the step up to a whole number of bins, e.g. desired 250 with bin 100 gives
            // 300. A zero or negative quotient is left unrounded, so it can yield a fractional
            // multiple that the long cast then truncates.
            if (desiredIncrement > 0) desiredIncrement = Math.Ceiling(desiredIncrement);
            return (long)(bin * desiredIncrement);
        }

        /// <summary>
        /// After snapping, a value that fell below min or above max is moved one step back inside.
        /// It is moved only once, so a range narrower than one step can still end outside.
        /// </summary>
        public decimal CorrectValueForIncrement(decimal millisecondsValue, decimal millisecondsIncrement, decimal max, decimal min)
        {
            decimal value = CorrectValueForIncrement(millisecondsValue * 1000, millisecondsIncrement * 1000);
            if (value < min * 1000) value += millisecondsIncrement * 1000;
            if (value > max * 1000) value -= millisecondsIncrement * 1000;
            return value / 1000.0M;
        }

        private static decimal CorrectValueForIncrement(decimal desiredValue, decimal correctionFactor)
        {
            // A zero step would divide by zero, so it falls back to a step of 1.
            if (correctionFactor == 0) correctionFactor = 1;
            decimal corrected = correctionFactor * (int)Math.Round(desiredValue / correctionFactor, MidpointRounding.ToEven);
            return corrected;
        }

        // Selection
        public int SelectionVoltWindow => SettingsProvider?.SelectionYWindow ?? 0;
        public int SelectionHorizontalReplayMs => SettingsProvider?.SelectionXWindow ?? 0;

        public NeuroOnlineChannelSelectionAlgorithmSettings.enSelectionMode? GetSelectionMode()
        {
            // The cast assumes AnalyzerSettings is a NeuroAnalyzerSettings; any other type throws
            // InvalidCastException.
            return ((NeuroAnalyzerSettings)SettingsProvider?.Settings.AnalyzerSettings)?.SelectionMode;
        }

        public void ProcessSelectionModeResult(NeuroOnlineChannelSelectionAlgorithmSettings.enSelectionMode? selectionMode)
        {
            // Without a provider there is nowhere to store the mode, and no change is signalled.
            if (SettingsProvider == null) return;
            ((NeuroAnalyzerSettings)SettingsProvider.Settings.AnalyzerSettings).SelectionMode = selectionMode;
            NotifySettingsChanged();
        }

        public long? GetSelectionDuration()
        {
            return ((NeuroAnalyzerSettings)SettingsProvider?.Settings.AnalyzerSettings)?.SelectionDuration;
        }

        // Burst
        public long? GetMaxIntervalEnd() => SettingsProvider?.Settings.BurstDetectorSettings.MaxIntervalEnd;

        public long? GetMaxIntervalStart() => SettingsProvider?.Settings.BurstDetectorSettings.MaxIntervalStart;

        public long? GetMinDuration() => SettingsProvider?.Settings.BurstDetectorSettings.MinDuration;

        public long? GetMinIntervalBetween() => SettingsProvider?.Settings.BurstDetectorSettings.MinIntervalBetween;

        public int? GetMinSpikeCount() => SettingsProvider?.Settings.BurstDetectorSettings.MinSpikeCount;

        // Network Burst
        public int? GetMinChannelsActive() => SettingsProvider?.Settings.NetworkBurstDetectorSettings.MinChannelsActive;
        public int? GetMinSimultaneousChannels() => SettingsProvider?.Settings.NetworkBurstDetectorSettings.MinSimultaneousChannels;

        public int NetworkBurstMaxChannels => SettingsProvider?.NetworkBurstMaxChannels ?? 0;

        public NetworkBurstDetectorAlgorithm.enSpikeCountMode? GetSpikeCountMode() => SettingsProvider?.Settings.NetworkBurstDetectorSettings.SpikeCountMode;
    }
}
