/*
 * Drives labware calibration for one pipette as a fixed sequence: a start confirmation, the
 * tip-rack step, the non-tip-rack step, then finish. The constructor gets one slot-keyed handler
 * dictionary per rack kind from a factory, wraps each dictionary in a step object and offers the
 * same slots through the matching interactive object. Start must run first. After that, each
 * InitializeNextStep call moves one entry along the step list, and both rack steps' state changes
 * are re-raised as one event tagged with the rack kind.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
	public class LabwareCalibrationHandlerPipette: BaseCalibrationHandler
	{
		/// <summary>
		/// Carries a state change from either rack step; IsTipRackCalibration tells a subscriber
		/// which of the two steps raised it.
		/// </summary>
		public class StateChangeEventArgs: EventArgs
		{
			public bool IsTipRackCalibration { get; }
			public LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationState NewState { get; }

			public StateChangeEventArgs(LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationState newState, bool isTipRackCalibration)
			{
				NewState = newState;
				IsTipRackCalibration = isTipRackCalibration;
			}
		}

		/// <summary>
		/// Order of the pipette-level steps; GetNextStep moves one entry forward from the current
		/// step's position in this list.
		/// </summary>
		private static readonly List<LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep> calibrationSteps = new List<LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep>()
			{
				LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep.NotRunning,
				LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep.Start,
				LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep.CalibrateTipRacks,
				LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep.CalibrateNonTipRacks,
				LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep.Finish
			};
		/// <summary>
		/// Built once in Initialize and returned again whenever GetNextStep selects them; this
		/// handler disposes them.
		/// </summary>
		private LabwarePipetteCalibrationStepTipRacks tipRackCalibration;
		private LabwarePipetteCalibrationStepNonTipRacks nonTipRackCalibration;

		public InfoPipetteCalibration CalibrationInfo { get; }

		/// <summary>
		/// Falls back to NotRunning when no step is active or the step is not a pipette-level step,
		/// so GetNextStep then starts from the top of the list.
		/// </summary>
		public LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep CurrentStepType => (currentStep as LabwarePipetteCalibrationStep)?.Step ?? LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep.NotRunning;
		public InteractiveLabwareCalibration NonTipRackCalibration { get; }
		public InteractiveLabwareCalibration TipRackCalibration { get; }
		public InteractiveCalibrationStep ConfirmStart { get; }

		public event EventHandler<StateChangeEventArgs> EvtStateChange;

		/// <summary>
		/// A null factory means the default LabwareCalibrationHandlerSingleFactory is used.
		/// </summary>
		public LabwareCalibrationHandlerPipette(IRestCommunicator communicator, InfoPipetteCalibration calibrationInfo, LabwareCalibrationHandlerSingleFactory factory = null)
			: base(communicator)
		{
			CalibrationInfo = calibrationInfo;
			NonTipRackCalibration = new InteractiveLabwareCalibration();
			TipRackCalibration = new InteractiveLabwareCalibration();
			ConfirmStart = new InteractiveCalibrationStep();

			Initialize(factory);
		}

		private void Initialize(LabwareCalibrationHandlerSingleFactory factory)
		{
			if (factory == null)
				factory = new LabwareCalibrationHandlerSingleFactory();

			// Both dictionaries are keyed by slot, and the same calibrations are offered for
			// selection through AvailableLabware below.
			var tipRackHandlers = factory.CreateTipRackHandlers(communicator, CalibrationInfo);
			var nonTipRackHandlers = factory.CreateNonTipRackHandlers(communicator, CalibrationInfo);

			tipRackCalibration = new LabwarePipetteCalibrationStepTipRacks(TipRackCalibration, communicator, CalibrationInfo.Pipette, tipRackHandlers);
			foreach (var rack in CalibrationInfo.TipRackCalibrations)
			{
				TipRackCalibration.AvailableLabware.Add(rack);
			}
			// Subscribed here rather than in Start, so state changes are forwarded for the
			// handler's whole lifetime.
			tipRackCalibration.EvtStateChange += OnTipRackStateChange;

			nonTipRackCalibration = new LabwarePipetteCalibrationStepNonTipRacks(NonTipRackCalibration, communicator, CalibrationInfo.Pipette, nonTipRackHandlers);
			foreach (var rack in CalibrationInfo.NonTipRackCalibrations)
			{
				NonTipRackCalibration.AvailableLabware.Add(rack);
			}
			nonTipRackCalibration.EvtStateChange += OnNonTipRackStateChange;
		}

		private void OnNonTipRackStateChange(object sender, LabwarePipetteCalibrationStepNonTipRacks.StateChangeEventArgs e)
				=> EvtStateChange?.Invoke(this, new StateChangeEventArgs(e.NewState, false));

		private void OnTipRackStateChange(object sender, LabwarePipetteCalibrationStepTipRacks.StateChangeEventArgs e)
				=> EvtStateChange?.Invoke(this, new StateChangeEventArgs(e.NewState, true));

		public override async Task<bool> Start()
		{
			currentStep = new LabwarePipetteCalibrationStepStart(ConfirmStart, communicator, CalibrationInfo.Pipette);
			// The start state is announced before the confirmation is awaited and is tagged as
			// tip-rack calibration.
			EvtStateChange?.Invoke(this, new StateChangeEventArgs(LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationState.WaitingForStart, true));
			CanContinue = await currentStep.Execute();
			return CanContinue;
		}

		public override void InitializeNextStep()
		{
			// A false CanContinue is tolerated only while the tip-rack step is current; that step
			// is then kept and only its interactive step is reconnected. Any other false
			// CanContinue throws.
			bool continuingTipCalibration = CanContinue == false && currentStep is LabwarePipetteCalibrationStepTipRacks;
			if ((continuingTipCalibration == false) && (CanContinue == false))
				throw new Exception("Can't move to next calibration command");

			// Reset so that the next step's result must set it again before another advance.
			CanContinue = false;
			DisconnectCurrentInteractiveStep();
			if (!continuingTipCalibration)
			{
				currentStep = GetNextStep(CurrentStepType);
			}
			ConnectCurrentInteractiveStep();
		}

		/// <summary>
		/// Example: from CalibrateTipRacks (index 2) it returns nonTipRackCalibration; from
		/// CalibrateNonTipRacks it reaches Finish, signals completion and returns null. A type not
		/// in the list gives IndexOf -1, so index becomes 0, NotRunning, and null is returned.
		/// </summary>
		private LabwarePipetteCalibrationStep GetNextStep(LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep currentStepType)
		{
			LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep stepType;
			int index = calibrationSteps.IndexOf(currentStepType);
			// Finish is the last entry and has no successor, so a call made at Finish returns null
			// without signalling again.
			if (index < calibrationSteps.Count - 1)
			{
				index++;
				stepType = calibrationSteps[index];
			}
			else
			{
				return null;
			}
			switch (stepType)
			{
				case LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep.NotRunning:
				case LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep.Start:
					return null;
				case LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep.CalibrateTipRacks:
					return tipRackCalibration;
				case LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep.CalibrateNonTipRacks:
					return nonTipRackCalibration;
				case LabwarePipetteCalibrationStep.enLabwarePipetteCalibrationStep.Finish:
					SignalFinished();
					return null;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Explicit cast: it throws if the slot's handler is of another type.
		/// </summary>
		public TipRackCalibrationHandler GetTipRackCalibrationHandler(int slot)
				=> (TipRackCalibrationHandler)tipRackCalibration.GetCalibrationHandler(slot);

		/// <summary>
		/// GetCalibrationHandler returns null for an unknown slot, and the cast passes that null
		/// through.
		/// </summary>
		public NonTipRackCalibrationHandler GetNonTipRackCalibrationHandler(int slot)
				=> (NonTipRackCalibrationHandler)nonTipRackCalibration.GetCalibrationHandler(slot);

		/// <summary>
		/// Looks up slot 5 with as, so the result is null if that slot has no handler or its
		/// handler is not a MeaPlateCalibrationHandler.
		/// </summary>
		public MeaPlateCalibrationHandler GetMeaPlateCalibrationHandler()
				=> nonTipRackCalibration.GetCalibrationHandler(5) as MeaPlateCalibrationHandler;

		/// <summary>
		/// Disposes the interactive objects first, then the two rack steps; the non-tip-rack step
		/// in turn disposes every handler in its dictionary.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				NonTipRackCalibration?.Dispose();
				TipRackCalibration?.Dispose();
				ConfirmStart?.Dispose();

				nonTipRackCalibration?.Dispose();
				tipRackCalibration?.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
