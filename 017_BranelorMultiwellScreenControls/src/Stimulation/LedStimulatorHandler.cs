/*
 * Runs an LED stimulator as a task. Settings are pushed through LedStimulatorConfigurator for the
 * current plate region, and phase updates compute per-LED offsets and durations before
 * reprogramming. DownloadStimulus stops a running stimulator, reprograms it and restarts it. A
 * disabled-state change while the task is active raises a disconnect event.
 */
using System;
using Branelor.Multiwell.Settings.Stimulator;
using VelvaVia;

namespace Branelor.Multiwell.ScreenControls.Stimulation
{
    internal class LedStimulatorHandler : BaseStimulatorHandler<ILedStimulator, LedStimulatorSettings>
    {
        public event EventHandler EvtLedStimulatorDisconnected;

        public LedStimulatorHandler(ILedStimulator ledStimulator, IDataSource dataSource)
            : base(ledStimulator, enTask.StimulateLed, dataSource)
        { }

        protected override void HandleDisabledStateChange()
        {
            enTaskState state = GetState();
            // The event fires only if the task is Running or Starting when the disabled change is
            // handled; an Idle task is disabled silently.
            if (state == enTaskState.Running || state == enTaskState.Starting)
            {
                EvtLedStimulatorDisconnected?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Updates stimulation pattern on stimulator for the current plate region and experiment phase</summary>
        protected override void UpdatePattern(ExperimentStateHandler.enExperimentPhase phase)
        {
            if (plateRegionHandler != null)
            {
                LedStimulatorConfigurator.UpdateStimulationPattern(stimulator, settings, plateRegionHandler.CurrentPlateRegion, phase);
            }
        }

        /// <summary>Updates stimulation pattern on stimulator for the current plate region, duration of the current stimulation phase and the current experiment phase</summary>
        protected override void UpdatePattern(long offset, long duration, ExperimentStateHandler.enExperimentPhase phase)
        {
            if (plateRegionHandler != null)
            {
                // The phase duration is the upper bound for each LED, and offset is the phase
                // start by which independent LED offsets are shifted under Timer and Once timing.
                var ledDurations = LedStimulatorConfigurator.GetLedDurationsForPhase(settings, duration, phase);
                var ledStartOffsets = LedStimulatorConfigurator.GetLedStartOffsetsForPhase(settings, offset, phase);
                LedStimulatorConfigurator.UpdateStimulationPattern(stimulator, settings, ledStartOffsets, ledDurations, plateRegionHandler.CurrentPlateRegion, phase);
            }
        }

        protected override bool ApplySettingsInternal()
        {
            return (plateRegionHandler != null) && LedStimulatorConfigurator.ApplySettings(stimulator, settings, plateRegionHandler.CurrentPlateRegion);
        }

        public void DownloadStimulus()
        {
            // The running state is captured before Stop, so an edit made mid-run is downloaded and
            // stimulation resumes afterwards.
            bool wasRunning = stimulator.IsRunning();
            if (wasRunning)
            {
                stimulator.Stop();
            }

            IsProgrammed = ApplySettingsInternal();

            if (IsProgrammed)
            {
                if (wasRunning)
                {
                    // Running is restored before Start, matching the state the task had before the
                    // download.
                    SetState(enTaskState.Running);
                    stimulator.Start();
                }
                else
                {
                    SetState(enTaskState.Idle);
                }
            }
            else
            {
                // A failed programming always ends in Disabled, even if the stimulator was
                // running, because it was stopped above and is not restarted.
                SetState(enTaskState.Disabled);
            }
        }
    }
}
