/*
 * Drives an electrical stimulator through its plate lifecycle. Programming goes through
 * StimulatorConfigurator for the current plate region, and IsProgrammed together with the task
 * state decides between Idle and Disabled. CheckPlateInsert and DownloadStimulus can lift the task
 * out of Disabled, while CheckPlateEject stops it, empties every electrode selection and returns
 * it to Disabled.
 */
using System.Collections.Generic;

namespace Branelor.Multiwell.ScreenControls.Stimulation
{
    internal class ElectricalStimulatorHandler : BaseStimulatorHandler<VelvaVia.IStimulator,
        Multiwell.Settings.Stimulator.StimulatorSettings>
    {
        public ElectricalStimulatorHandler(VelvaVia.IStimulator stimulator, VelvaVia.IDataSource dataSource)
            : base(stimulator, enTask.Stimulate, dataSource)
        { }

        protected override void HandleDisabledStateChange()
        {
        }

        /// <summary>Updates stimulation pattern on stimulator for the current plate region and experiment phase</summary>
        protected override void UpdatePattern(ExperimentStateHandler.enExperimentPhase phase)
        {
            // Without a plate region handler there is no region to build the pattern for, so the
            // update is skipped and the stimulator keeps its previous pattern.
            if (plateRegionHandler != null)
            {
                StimulatorConfigurator.UpdateStimulationPattern(stimulator, settings, plateRegionHandler.CurrentPlateRegion, phase);
            }
        }

        /// <summary>Updates stimulation pattern on stimulator for the current plate region, duration of the current stimulation phase and the current experiment phase</summary>
        protected override void UpdatePattern(long offset, long duration, ExperimentStateHandler.enExperimentPhase phase)
        {
            if (plateRegionHandler != null)
            {
                StimulatorConfigurator.UpdateStimulationPattern(stimulator, settings, plateRegionHandler.CurrentPlateRegion, offset, duration, phase);
            }
        }

        /// <summary>Sets state to idle if a stimulus is programmed, otherwise disabled</summary>
        public void CheckPlateInsert()
        {
            SetState(IsProgrammed ? enTaskState.Idle : enTaskState.Disabled);
        }

        /// <summary>Stops stimulation and clears the stimulation electrodes</summary>
        public void CheckPlateEject()
        {
            // Stopping comes first so that a running stimulus is halted before its electrodes are
            // emptied below.
            if (GetState() == enTaskState.Running)
            {
                stimulator.Stop();
            }

            // The null-conditional calls let eject run with no settings loaded; the stimulator
            // itself is still cleared below.
            settings?.StimulationElectrodeIDsDefinedPattern.Clear();
            settings?.StimulationElectrodeIDsInvertedPattern.Clear();

            // Four empty lists remove every electrode, and DownloadConfiguration is then called
            // with that empty selection in place.
            stimulator.SetStimulationElectrodes(
                new List<int>(),
                new List<int>(),
                new List<int>(),
                new List<int>());
            stimulator.DownloadConfiguration();

            IsProgrammed = false;
            SetState(enTaskState.Disabled);
        }

        protected override bool ApplySettingsInternal()
        {
            // Returns false without touching the stimulator when no plate region handler is set.
            return (plateRegionHandler != null) && StimulatorConfigurator.ApplySettings(stimulator, settings, plateRegionHandler.CurrentPlateRegion);
        }

        public void DownloadStimulus()
        {
            IsProgrammed = ApplySettingsInternal();

            // Only a Disabled task is promoted to Idle. A failed download leaves the state as it
            // was, so an Idle task stays Idle with IsProgrammed false.
            if(IsProgrammed && (GetState() == enTaskState.Disabled))
            {
                SetState(enTaskState.Idle);
            }
        }
    }
}
