/*
 * Calibrates a single non-tip-rack slot: after the start confirmation it moves the pipette to the
 * slot for jogging, posts an offset update for the slot, and then finishes, marking the slot's
 * calibration finished.
 */
using System;
using System.Collections.Generic;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
	public class NonTipRackCalibrationHandler: LabwareCalibrationHandlerSingle
	{
		/// <summary>
		/// Step order. A type not in this list makes IndexOf return -1, so the next entry is Start
		/// at index 0, which yields null.
		/// </summary>
		private static readonly List<LabwareCalibrationStep.enLabwareCalibrationStep> calibrationSteps = new List<LabwareCalibrationStep.enLabwareCalibrationStep>()
			{
				LabwareCalibrationStep.enLabwareCalibrationStep.Start,
				LabwareCalibrationStep.enLabwareCalibrationStep.PositionOnLabware,
				LabwareCalibrationStep.enLabwareCalibrationStep.SaveOffset,
				LabwareCalibrationStep.enLabwareCalibrationStep.Finish
			};

		public NonTipRackCalibrationHandler(IRestCommunicator communicator, InfoSlotCalibration calibration) : base(communicator, calibration)
		{
		}

		/// <summary>
		/// Advances whatever CanContinue holds, building a fresh step object each time.
		/// </summary>
		public override void InitializeNextStep()
		{
			CanContinue = false;
			DisconnectCurrentInteractiveStep();
			currentStep = GetNextStep(CurrentStepType);
			ConnectCurrentInteractiveStep();
		}

		private LabwareCalibrationStep GetNextStep(LabwareCalibrationStep.enLabwareCalibrationStep currentStepType)
		{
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
				case LabwareCalibrationStep.enLabwareCalibrationStep.SaveOffset:
					return new LabwareCalibrationStepStoreOffsets(ConfirmSavePosition, communicator, Pipette, Slot);
				// Reached after SaveOffset, so the slot is marked finished here and not when the
				// offset step runs.
				case LabwareCalibrationStep.enLabwareCalibrationStep.Finish:
					SignalFinished();
					calibration.IsFinished = true;
					return null;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
