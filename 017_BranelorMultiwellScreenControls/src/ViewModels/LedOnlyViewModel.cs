/*
 * View model that drives one LED stimulator on its own, outside any experiment, found by serial
 * number through a DeviceControl. Initialize connects the device, subscribes to its state and
 * error events and to device-list changes, and builds standalone settings: one Undefined phase
 * entry in Manual mode. DownloadStimulus programs those settings for the whole regular plate,
 * pausing and resuming a running stimulation around the upload. IsRunning mirrors the device's
 * reported state and drops to false when the device disappears. Finish removes all subscriptions.
 */
using System;
using System.Linq;
using Branelor.Multiwell.ScreenControls.Stimulation;
using Branelor.Multiwell.Settings.Stimulator;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using VelvaVia;
using GalmeNex;

namespace Branelor.Multiwell.ScreenControls.ViewModels
{
    public class LedOnlyViewModel : ViewModelBase
    {
        private ILedStimulator ledStimulator;

        private string serial;

        private DeviceControl control;

        private bool isConnected;

        public event EventHandler<ErrorEventArgs> EvtError;

        public event EventHandler EvtDisconnect;

        public LedStimulatorSettings Settings { get; }

        public InfoLedStimulator InfoStimulator => ledStimulator?.StimulatorInfo;

        public bool IsRunning { get; private set; }

        public LedOnlyViewModel(DeviceControl control, string serial)
        {
            this.control = control;
            this.serial = serial;

            Settings = new LedStimulatorSettings();
        }

        /// <summary>
        /// Fires when the serial vanishes from the available LED stimulators; isConnected keeps
        /// later device-list events from raising EvtDisconnect again. Only the stimulator's
        /// handlers are detached here, and the DeviceControl subscription stays until Finish.
        /// </summary>
        private void OnDeviceControlState(object sender, DeviceControl.DeviceControlStateEventArgs e)
        {
            if (isConnected && e.States.LedStimulators.Available.All(x => x.SerialNumber != serial))
            {
                isConnected = false;
                IsRunning = false;
                ledStimulator.EvtState -= OnLedStimulatorState;
                ledStimulator.EvtError -= OnStimulatorError;
                EvtDisconnect?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Must run before Start, Stop, DownloadStimulus or Finish, which all use the stimulator
        /// connected here.
        /// </summary>
        public void Initialize()
        {
            ledStimulator = control.ConnectLedStimulator(serial);
            control.EvtDeviceControlState += OnDeviceControlState;
            isConnected = ledStimulator.IsConnected;
            IsRunning = false;
            ledStimulator.Initialize();
            ledStimulator.EvtState += OnLedStimulatorState;
            ledStimulator.EvtError += OnStimulatorError;
            Settings.Initialize(ledStimulator.StimulatorInfo);
            // DownloadStimulus passes the Undefined experiment phase, which
            // GetStimulatorPhaseForExperimentPhase maps to this entry.
            Settings.Timing.PhaseTiming.Add(StimulatorTiming.enStimulatorExperimentPhase.Undefined,
                new StimulatorPhaseTiming(StimulatorTiming.enStimulatorExperimentPhase.Undefined, "Standalone"));
            Settings.Timing.PhaseTiming[StimulatorTiming.enStimulatorExperimentPhase.Undefined].Enabled = true;
            Settings.Timing.PhaseTiming[StimulatorTiming.enStimulatorExperimentPhase.Undefined].Timing =
                StimulatorTiming.enStimulatorTiming.Continuous;
            Settings.Timing.PhaseTiming[StimulatorTiming.enStimulatorExperimentPhase.Undefined].Duration =
                Branelor.Tools.Convert.Time("30 s");
            Settings.Timing.PhaseTiming[StimulatorTiming.enStimulatorExperimentPhase.Undefined].StartOffset = 0L;
            Settings.Timing.StartStopMode = StimulatorTiming.enStimulatorStartStopMode.Manual;
        }

        private void OnStimulatorError(object sender, StimulatorErrorArgs e)
        {
            EvtError?.Invoke(this, new ErrorEventArgs(e.Message));
        }

        private void OnLedStimulatorState(object sender, StimulatorStateEventArgs e)
        {
            IsRunning = e.Stimulate == enStimulatorState.Running;
        }

        /// <summary>
        /// wasRunning is read before Stop, whose state events can clear IsRunning, so a running
        /// device is started again after programming.
        /// </summary>
        public void DownloadStimulus()
        {
            bool wasRunning = IsRunning;

            if (wasRunning)
            {
                Stop();
            }

            LedStimulatorConfigurator.ApplySettings(
                ledStimulator,
                Settings,
                PlateRegionHandler.MakeRegionRegularPlate(InfoStimulator.StimulatorPlate),
                ExperimentStateHandler.enExperimentPhase.Undefined);

            if (wasRunning)
            {
                Start();
            }
        }

        public void Start()
        {
            ledStimulator.Start();
        }

        public void Stop()
        {
            ledStimulator.Stop();
        }

        public void Finish()
        {
            ledStimulator.EvtState -= OnLedStimulatorState;
            ledStimulator.EvtError -= OnStimulatorError;
            control.EvtDeviceControlState -= OnDeviceControlState;
        }

        public class ErrorEventArgs: EventArgs
        {
            public string Message { get; set; }

            public ErrorEventArgs(string message)
            {
                Message = message;
            }
        }
    }
}
