/*
 * Contract for running a calibration step by step: Start begins it, Next advances it, and events
 * report step changes, interactive phases and the end.
 */
using Branelor.Multiwell.Pipet.Commands;
using System;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration
{
    public interface ICalibrationHandler : IDisposable
    {
        InteractiveCalibrationStep CurrentInteractiveStep { get; }
        
        /// <summary>
        /// Has a setter, so callers can push the latest door state into the handler.
        /// </summary>
        enDoorState currentDoorState { get; set; }

        event EventHandler EvtFinished;
        event EventHandler EvtStepChanged;
        event EventHandler EvtInteractiveStart;
        event EventHandler EvtInteractiveFinished;
        event EventHandler EvtInteractiveCancelled;

        Task<bool> Start();
        Task<bool> Next();
        void InitializeNextStep();
    }
}
