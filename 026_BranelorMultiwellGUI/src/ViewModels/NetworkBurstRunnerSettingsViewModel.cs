/*
 * Holds the network burst detector settings shown in the view, plus the channel limit chosen by
 * NetworkBurstRunnerConfigViewModel. Populate swaps in settings and hasValue with userAction
 * cleared and raises SignalPopulate. The Process methods forward edits under their property names,
 * and the getters return null where hasValue marks no single value.
 */
namespace Branelor.Multiwell.GUI.ViewModels
{
    using System.Collections.Generic;
    
    using Branelor.Multiwell.Settings;
    using Branelor.Multiwell.Settings.Neuro;
    using static Branelor.NeuroTools.NetworkBurstDetectorAlgorithm;

    public class NetworkBurstRunnerSettingsViewModel : BaseRunnerSettingsViewModel
    {
        /// <summary>
        /// Set by Populate to the current well's recording electrode count, 12 when that well is
        /// missing, or the smallest count over all wells when the scope is All.
        /// </summary>
        public int MaxChannels { get; private set; }

        public NetworkBurstRunnerSettingsViewModel()
        {
            settings = new NetworkBurstDetectorAlgorithmSettings(0);
        }

        public void Populate(NetworkBurstDetectorAlgorithmSettings settings, int maxChannels , Dictionary<string, bool> hasValue)
        {
            userAction = false;

            MaxChannels = maxChannels;
            this.settings = settings;
            this.hasValue = hasValue;

            SignalPopulate(enAnalysisInstrument.NetworkBurstDetector);

            userAction = true;
        }

        #region Processor

        public void ProcessMinParticipatingResult(int? newValue)
        {
            ProcessIntResult(enAnalysisInstrument.NetworkBurstDetector, newValue, nameof(NetworkBurstDetectorAlgorithmSettings.MinChannelsActive));
        }

        public void ProcessMinSimultaneousResult(int? newValue)
        {
            ProcessIntResult(enAnalysisInstrument.NetworkBurstDetector, newValue, nameof(NetworkBurstDetectorAlgorithmSettings.MinSimultaneousChannels));
        }

        public void ProcessSpikeCountModeResult(enSpikeCountMode? newValue)
        {
            ProcessEnumResult(enAnalysisInstrument.NetworkBurstDetector, newValue, nameof(NetworkBurstDetectorAlgorithmSettings.SpikeCountMode));
        }

        #endregion

        #region Getter

        public int? GetMinChannelsActive()
        {
            return GetIntResult(nameof(NetworkBurstDetectorAlgorithmSettings.MinChannelsActive));
        }

        public int? GetMinSimultaneousChannels()
        {
            return GetIntResult(nameof(NetworkBurstDetectorAlgorithmSettings.MinSimultaneousChannels));
        }

        public enSpikeCountMode? GetSpikeCountMode()
        {
            // Indexes hasValue directly, so the key must exist; false yields null.
            if (!hasValue[nameof(NetworkBurstDetectorAlgorithmSettings.SpikeCountMode)])
            {
                return null;
            }

            return ((NetworkBurstDetectorAlgorithmSettings)settings).SpikeCountMode;
        }

        #endregion
    }
}
