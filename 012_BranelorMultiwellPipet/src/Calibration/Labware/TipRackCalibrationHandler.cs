/*
 * Calibrates a single tip-rack slot by having the user jog to it and pick up a tip. Before
 * positioning, it returns any tip still held by the other pipette and then any held by this one,
 * skipping each return when no tip is held. If CanContinue is false after the pickup step, the tip
 * is returned and the pipette repositioned on the slot for another try. Otherwise the sequence
 * moves on to Finish.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Pipet.Commands;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
	public class TipRackCalibrationHandler: LabwareCalibrationHandlerSingle, ITipRackCalibrationHandler
	{
		public InteractiveCalibrationStep ConfirmTipPickup { get; }

		/// <summary>
		/// Full order; GetNextStep may skip the two return entries depending on which pipettes hold
		/// tips.
		/// </summary>
		private static readonly List<LabwareCalibrationStep.enLabwareCalibrationStep> calibrationSteps = new List<LabwareCalibrationStep.enLabwareCalibrationStep>()
			{
				LabwareCalibrationStep.enLabwareCalibrationStep.Start,
				LabwareCalibrationStep.enLabwareCalibrationStep.ReturnOtherTip,
				LabwareCalibrationStep.enLabwareCalibrationStep.ReturnTip,
				LabwareCalibrationStep.enLabwareCalibrationStep.PositionOnLabware,
				LabwareCalibrationStep.enLabwareCalibrationStep.PickUpTip,
				LabwareCalibrationStep.enLabwareCalibrationStep.Finish
			};
		/// <summary>
		/// May be null, in which case the other-pipette return is always skipped.
		/// </summary>
		private InfoPipette otherPipette;

		public TipRackCalibrationHandler(IRestCommunicator communicator, InfoSlotCalibration calibration, InfoPipette otherPipette) : base(communicator, calibration)
		{
			this.otherPipette = otherPipette;
			ConfirmTipPickup = new InteractiveCalibrationStep();
		}

		public override void InitializeNextStep()
		{
			// A false CanContinue is allowed only after a pickup; any other false result throws.
			bool retryPickup = CanContinue == false && currentStep is LabwareCalibrationStepPickUpTip;
			if ((retryPickup == false) && (CanContinue == false))
				throw new Exception("Can't move to next calibration command");

			CanContinue = false;
			DisconnectCurrentInteractiveStep();
			if (retryPickup)
			{
				// The retry returns this pipette's tip, and on the next call the branch below
				// moves the pipette back onto the slot.
				currentStep = new LabwareCalibrationStepReturnTip(communicator, Pipette);
			}
			else if (currentStep is LabwareCalibrationStepReturnTip && CurrentStepType != LabwareCalibrationStep.enLabwareCalibrationStep.ReturnOtherTip)
			{
				// After this pipette's own tip is returned, the next step is repositioning on
				// this slot.
				currentStep = new LabwareCalibrationStepMoveTo(JogToLabware, communicator, Pipette, Slot);                
			}
			else
			{
				currentStep = GetNextStep(CurrentStepType);
			}
			ConnectCurrentInteractiveStep();
		}

		private LabwareCalibrationStep GetNextStep(LabwareCalibrationStep.enLabwareCalibrationStep currentStepType)
		{
			// Example: when the other pipette is null or holds no tips, Start is treated as
			// ReturnOtherTip; if this pipette also holds none, that becomes ReturnTip, so the next
			// step is PositionOnLabware. If only this pipette holds tips, the next step returns
			// its tip.
			if (currentStepType == LabwareCalibrationStep.enLabwareCalibrationStep.Start)
			{
				if ((otherPipette == null) || !otherPipette.HasTips)
				{
					currentStepType = LabwareCalibrationStep.enLabwareCalibrationStep.ReturnOtherTip;
				}
			}
			// Also reached directly when the previous step returned the other pipette's tip.
			if (currentStepType == LabwareCalibrationStep.enLabwareCalibrationStep.ReturnOtherTip)
			{
				if (!calibration.Pipette.HasTips)
				{
					currentStepType = LabwareCalibrationStep.enLabwareCalibrationStep.ReturnTip;
				}
			}

			LabwareCalibrationStep.enLabwareCalibrationStep stepType;
			int index = calibrationSteps.IndexOf(currentStepType);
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
				case LabwareCalibrationStep.enLabwareCalibrationStep.NotRunning:
				case LabwareCalibrationStep.enLabwareCalibrationStep.Start:
					return null;
				case LabwareCalibrationStep.enLabwareCalibrationStep.PositionOnLabware:
					return new LabwareCalibrationStepMoveTo(JogToLabware, communicator, Pipette, Slot);
				case LabwareCalibrationStep.enLabwareCalibrationStep.PickUpTip:
					return new LabwareCalibrationStepPickUpTip(ConfirmTipPickup, communicator, Pipette, Slot);
				case LabwareCalibrationStep.enLabwareCalibrationStep.ReturnTip:
					return new LabwareCalibrationStepReturnTip(communicator, Pipette);
				case LabwareCalibrationStep.enLabwareCalibrationStep.ReturnOtherTip:
					return new LabwareCalibrationStepReturnTip(communicator, otherPipette, otherTip: true);
				case LabwareCalibrationStep.enLabwareCalibrationStep.Finish:
					SignalFinished();
					calibration.IsFinished = true;
					return null;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Returns the tip only once the slot is finished; otherwise it returns false without
		/// sending a command.
		/// </summary>
		public async Task<bool> ReturnTip()
		{
			return IsFinished && await new LabwareCalibrationStepReturnTip(communicator, Pipette).Execute();
		}

		/// <summary>
		/// The base's disposables are released first, then the pickup confirmation that this
		/// subclass owns.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				ConfirmTipPickup?.Dispose();
			}
		}
	}
}
