/*
 * Stands in for the stimulator: check and download calls return OK tuples, setters discard their
 * input, and a single flag toggled by Start and Stop reports the running state. Settings decides
 * IsConnected. Initialize writes fixed memory sizes into Settings, so Settings has to be assigned
 * first or Initialize throws.
 */
using Branelor.Tools;
using VelvaVia;
using GalmeNex;
using System;
using System.Collections.Generic;

namespace Branelor.Multiwell.Simulator
{
    internal class FakeStimulator : IStimulator
    {
        private bool isRunning;

        public StimulatorSettings Settings { get; set; }

        /// <summary>
        /// Built fresh on every read, so it never reflects a configuration passed to SetStimulus.
        /// </summary>
        public StimulusConfiguration LastStimulusConfiguration => new();

        public VelvaVia.VelvaVia.enDeviceType DeviceType { get; set; }

        /// <summary>
        /// Connection is inferred solely from Settings having been assigned.
        /// </summary>
        public bool IsConnected => Settings != null;

        public event EventHandler<StimulatorStateEventArgs> EvtState;
        public event EventHandler<StimulatorErrorArgs> EvtError;

        /// <summary>
        /// Accepts any configuration, however large.
        /// </summary>
        public ResultTuple CheckConfigFitsMemory(StimulusConfiguration config)
        {
            return ResultTuple.CreateOkTuple();
        }

        public void DownloadConfiguration()
        {
        }

        public ResultTuple DownloadDACAmplificationFactors()
        {
            return ResultTuple.CreateOkTuple();
        }

        public ResultTuple DownloadStimuli()
        {
            return ResultTuple.CreateOkTuple();
        }

        public bool Initialize()
        {
            // Both sizes get the same fixed value, which overwrites anything already in Settings.
            Settings.MemorySizePerSideBand = 123456;
            Settings.MemorySizePerStimulator = 123456;
            return true;
        }

        public bool IsRunning()
        {
            return isRunning;
        }

        public void SetDACAmplificationFactors(Dictionary<int, double> amplificationFactors)
        {
        }

        public ResultTuple SetStimulationElectrodes(List<int> electrodeIDsStimulus0EvenDACs, List<int> electrodeIDsStimulus0OddDACs, List<int> electrodeIDsStimulus1EvenDACs, List<int> electrodeIDsStimulus1OddDACs)
        {
            return ResultTuple.CreateOkTuple();
        }

        public void SetStimulus(int stimulusID, StimulusConfiguration config)
        {
        }

        public void Start()
        {
            isRunning = true;
            // Start reports Running with Idle as the previous state, even if it was already
            // running.
            EvtState?.Invoke(this, new StimulatorStateEventArgs(enStimulatorState.Running, enStimulatorState.Idle));
        }

        public void Stop()
        {
            isRunning = false;
            // Stop reports Idle with Idle as the previous state, whether or not the stimulator was
            // running.
            EvtState?.Invoke(this, new StimulatorStateEventArgs(enStimulatorState.Idle, enStimulatorState.Idle));
        }
    }
}
