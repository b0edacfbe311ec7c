/*
 * Stands in for an LED stimulator: downloads, configuration and LED selection succeed without
 * doing anything, and only the running flag and state events change. Start and Stop set the flag
 * and raise EvtState, while Initialize sets a fixed maximum duration at maximum current on every
 * LED listed in StimulatorInfo. EvtError is never raised.
 */
using Branelor.DataStream;
using Branelor.Tools;
using VelvaVia;
using GalmeNex;
using System;
using System.Collections.Generic;

namespace Branelor.Multiwell.Simulator
{
    internal class FakeLed : ILedStimulator
    {
        private bool isRunning;

        public InfoLedStimulator StimulatorInfo { get; }
        /// <summary>
        /// Each read returns a new empty dictionary, so nothing set through SetStimulus is kept.
        /// </summary>
        public Dictionary<int, StimulusConfiguration> LastStimulusConfiguration => new Dictionary<int, StimulusConfiguration>();

        public bool IsConnected { get; set; }

        public event EventHandler<StimulatorStateEventArgs> EvtState;
        public event EventHandler<StimulatorErrorArgs> EvtError;

        public FakeLed()
        {
            StimulatorInfo = new InfoLedStimulator();
        }

        public void DownloadConfiguration()
        {
        }

        public Tools.ResultTuple DownloadStimuli()
        {
            return Tools.ResultTuple.CreateOkTuple();
        }

        public void GetFirmwareVersions()
        {
        }

        /// <summary>
        /// Applies to the LEDs in the new InfoLedStimulator; with no LEDs it changes nothing and
        /// still returns true.
        /// </summary>
        public bool Initialize()
        {
            foreach (var led in StimulatorInfo.Leds)
            {
                led.MaxDurationForMaxCurrent = 2000;
            }

            return true;
        }

        public bool IsRunning()
        {
            return isRunning;
        }

        /// <summary>
        /// Accepts any selection and stores nothing.
        /// </summary>
        public bool SetStimulationLeds(Dictionary<int, List<int>> stimulationElectrodes)
        {
            return true;
        }

        public void SetStimulus(int stimulusID, StimulusConfiguration config)
        {
        }

        public void Start()
        {
            isRunning = true;
            // Reports Running as the first argument and Idle as the second.
            EvtState?.Invoke(this, new StimulatorStateEventArgs(enStimulatorState.Running, enStimulatorState.Idle));
        }

        public void Stop()
        {
            isRunning = false;
            // Stopping reports the Idle state for both arguments, while starting reports
            // Running.
            EvtState?.Invoke(this, new StimulatorStateEventArgs(enStimulatorState.Idle, enStimulatorState.Idle));
        }
    }
}
