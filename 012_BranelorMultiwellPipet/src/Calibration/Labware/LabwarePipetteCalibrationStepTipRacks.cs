/*
 * Drives tip rack calibration for one pipette as a loop of user choices. After a start signal it
 * waits for a slot selection, runs the labware calibration for the tip rack handler in that slot,
 * and repeats until a selection fails. Each change of state is raised as an event so a view can
 * follow the step. Before a new rack is calibrated, the tip held from the previous rack is
 * returned. Disposing the step disposes every handler in its dictionary.
 */
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
    internal class LabwarePipetteCalibrationStepTipRacks : LabwarePipetteCalibrationStep, IDisposable
    {
        public class StateChangeEventArgs : EventArgs
        {
            public enLabwarePipetteCalibrationState NewState { get; }
            public StateChangeEventArgs(enLabwarePipetteCalibrationState newState)
            {
                NewState = newState;
            }
        }
        public event EventHandler<StateChangeEventArgs> EvtStateChange;

        /// <summary>
        /// Tip rack handlers keyed by deck slot; a selected slot missing from the dictionary makes
        /// the indexer throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<int, ITipRackCalibrationHandler> tipRacks;
        /// <summary>
        /// Handler calibrated most recently; null until the first successful selection, and its tip
        /// is returned before the next rack starts.
        /// </summary>
        private ITipRackCalibrationHandler lastTipRack;

        private enLabwarePipetteCalibrationState state;
        public enLabwarePipetteCalibrationState State
        {
            get { return state; }
            // Every assignment raises EvtStateChange; the constructor writes the field directly,
            // so NotRunning is never announced.
            private set
            {
                state = value;
                EvtStateChange?.Invoke(this, new StateChangeEventArgs(state));
            }
        }

        public LabwarePipetteCalibrationStepTipRacks(InteractiveLabwareCalibration interactive, IRestCommunicator communicator, InfoPipette pipette, Dictionary<int, ITipRackCalibrationHandler> tipRacks) 
            : base(interactive, enLabwarePipetteCalibrationStep.CalibrateTipRacks, communicator, pipette)
        {
            this.tipRacks = tipRacks;
            state = enLabwarePipetteCalibrationState.NotRunning;
        }

        public async override Task<bool> Execute()
        {
            // Selections come only from an InteractiveLabwareCalibration; any other or a null
            // interactive step makes the step return false.
            if (InteractiveStep is InteractiveLabwareCalibration interactive)
            {
                // wait for user to start this step (set pipette and slot)
                State = enLabwarePipetteCalibrationState.WaitingForStart;
                await interactive.WaitForStart();

                // continue until this step is finished (either successfully or with cancel)
                bool finished = false;
                do
                {
                    State = enLabwarePipetteCalibrationState.WaitingForSelection;
                    var (success, selection) = await interactive.WaitForSelection();
                    if (success)
                    {
                        State = enLabwarePipetteCalibrationState.CalibratingLabware;

                        // return opentrons tip of last tip rack if still having one
                        if (lastTipRack != null)
                        {
                            await lastTipRack.ReturnTip();
                        }

                        ITipRackCalibrationHandler handler = tipRacks[selection.Slot];
                        await ExecuteLabwareCalibration(handler, interactive);
                        lastTipRack = handler;
                    }
                    else
                    {
                        // An unsuccessful selection is the only way out of the loop.
                        finished = true;
                    }
                }
                while (!finished); 

                State = enLabwarePipetteCalibrationState.Finished;

                // The result depends only on the last calibrated rack: false if none was
                // calibrated or if that handler is not finished, even when earlier racks finished.
                return lastTipRack != null && lastTipRack.IsFinished;
            }
            else return false;
        }

        public ITipRackCalibrationHandler GetCalibrationHandler(int slot)
        {
            return tipRacks[slot];
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (ITipRackCalibrationHandler tipRack in tipRacks.Values)
                {
                    tipRack.Dispose();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
