/*
 * Runs a calibration sequence one step at a time. Derived handlers set currentStep, and Next
 * raises EvtStepChanged, then runs that step, or raises EvtFinished when no step is set. Events
 * from a step's optional interactive part are re-raised as this handler's own events once
 * ConnectCurrentInteractiveStep has subscribed to them. Call DisconnectCurrentInteractiveStep
 * before replacing currentStep; otherwise the old step's events keep being forwarded.
 */
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Remote;
using System;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration
{
	public abstract class BaseCalibrationHandler : ICalibrationHandler, IDisposable
    {
        protected readonly IRestCommunicator communicator;
        
        /// <summary>
        /// Null means no step remains, so Next signals finish instead of executing anything; Next
        /// never replaces it itself.
        /// </summary>
        protected BaseCalibrationStep currentStep;

        /// <summary>
        /// Null when no step is set or the step has no interactive part.
        /// </summary>
        public InteractiveCalibrationStep CurrentInteractiveStep { get { return currentStep?.InteractiveStep; } }

		public enDoorState currentDoorState { get; set; }

		/// <summary>
		/// Holds the result returned by the most recently executed step.
		/// </summary>
		public bool CanContinue { get; internal set; }

        public event EventHandler EvtFinished;
        public event EventHandler EvtStepChanged;
        public event EventHandler EvtInteractiveStart;
        public event EventHandler EvtInteractiveFinished;
        public event EventHandler EvtInteractiveCancelled;

		protected BaseCalibrationHandler(IRestCommunicator communicator)
		{
            this.communicator = communicator;

            currentStep = null;
        }

		/// <summary>
		/// The step-changed event fires before Execute is awaited, so listeners react while the
		/// step is still running.
		/// </summary>
		public async Task<bool> Next()
        {
            if (currentStep == null)
            {
                SignalFinished();
                return false;
            }

            SignalStepChanged();
            CanContinue = await currentStep.Execute();
            return CanContinue;
        }

        protected void SignalFinished()
        {
            EvtFinished?.Invoke(this, EventArgs.Empty);
        }

        protected void SignalStepChanged()
        {
            EvtStepChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes the same handler methods that Connect adds, so calling it on a step that was
        /// never connected changes nothing.
        /// </summary>
        protected void DisconnectCurrentInteractiveStep()
        {
            if (currentStep?.InteractiveStep != null)
            {
                currentStep.InteractiveStep.EvtStart -= OnInteractiveStart;
                currentStep.InteractiveStep.EvtFinished -= OnInteractiveFinished;
                currentStep.InteractiveStep.EvtCancel -= OnInteractiveCancelled;
            }
        }

        /// <summary>
        /// Calling this twice without a disconnect subscribes twice, and each interactive event is
        /// then relayed twice.
        /// </summary>
        protected void ConnectCurrentInteractiveStep()
        {
            if (currentStep?.InteractiveStep != null)
            {
                currentStep.InteractiveStep.EvtStart += OnInteractiveStart;
                currentStep.InteractiveStep.EvtFinished += OnInteractiveFinished;
                currentStep.InteractiveStep.EvtCancel += OnInteractiveCancelled;
            }
        }

        /// <summary>
        /// Re-raises with the handler as sender, so subscribers never receive the step object.
        /// </summary>
        private void OnInteractiveCancelled(object sender, EventArgs e)
        {
            EvtInteractiveCancelled?.Invoke(this, EventArgs.Empty);
        }

        private void OnInteractiveFinished(object sender, EventArgs e)
        {
            EvtInteractiveFinished?.Invoke(this, EventArgs.Empty);
        }

        private void OnInteractiveStart(object sender, EventArgs e)
        {
            EvtInteractiveStart?.Invoke(this, EventArgs.Empty);
        }

		public abstract Task<bool> Start();

		public abstract void InitializeNextStep();

		/// <summary>
		/// Empty here; derived handlers override it to release their own resources.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
