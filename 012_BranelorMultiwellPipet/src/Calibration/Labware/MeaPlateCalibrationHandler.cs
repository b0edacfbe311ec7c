/*
 * Calibrates a single MEA plate slot through the sequence Start, InsertPlate, PositionOnLabware,
 * SaveOffset, Finish. Each InitializeNextStep call builds the next step object from the list.
 * Reaching Finish signals completion and marks the slot's calibration finished. An inserted flag
 * set from outside is kept here and passed to the insert step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
	public class MeaPlateCalibrationHandler : LabwareCalibrationHandlerSingle
	{
		private static readonly List<LabwareCalibrationStep.enLabwareCalibrationStep> calibrationSteps = new List<LabwareCalibrationStep.enLabwareCalibrationStep>()
			{
					LabwareCalibrationStep.enLabwareCalibrationStep.Start,
					LabwareCalibrationStep.enLabwareCalibrationStep.InsertPlate,
					LabwareCalibrationStep.enLabwareCalibrationStep.PositionOnLabware,
					LabwareCalibrationStep.enLabwareCalibrationStep.SaveOffset,
					LabwareCalibrationStep.enLabwareCalibrationStep.Finish
			};
		/// <summary>
		/// Remembered so that an insert step created later starts with the last reported value.
		/// </summary>
		private bool inserted;

		public MeaPlateCalibrationHandler(IRestCommunicator communicator, InfoSlotCalibration calibration) : base(communicator, calibration)
		{
		}

		public override async Task<bool> Start()
		{
			currentStep = new LabwareCalibrationStepStart(ConfirmStart, LabwareCalibrationStep.enLabwareCalibrationStep.Start, communicator, Pipette);
			SignalStepChanged();
			calibration.IsFinished = false;
			CanContinue = await currentStep.Execute();
			return CanContinue;
		}

		/// <summary>
		/// Unlike the tip-rack handler, it advances whatever CanContinue holds, building a fresh
		/// step object on each call.
		/// </summary>
		public override void InitializeNextStep()
		{
			CanContinue = false;
			DisconnectCurrentInteractiveStep();
			currentStep = GetNextStep(CurrentStepType);
			ConnectCurrentInteractiveStep();
		}

		/// <summary>
		/// Example: from InsertPlate (index 1) it returns a move step on this slot; from SaveOffset
		/// (index 3) it reaches Finish, signals completion, sets IsFinished and returns null.
		/// </summary>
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
				case LabwareCalibrationStep.enLabwareCalibrationStep.InsertPlate:
					var insertStep = new MeaPlateCalibrationStepInsert(ConfirmInsertPlate, communicator, Pipette);
					insertStep.SetInserted(inserted);
					return insertStep;
				case LabwareCalibrationStep.enLabwareCalibrationStep.PositionOnLabware:
					return new LabwareCalibrationStepMoveTo(JogToLabware, communicator, Pipette, Slot);
				case LabwareCalibrationStep.enLabwareCalibrationStep.SaveOffset:
					return new LabwareCalibrationStepStoreOffsets(ConfirmSavePosition, communicator, Pipette, Slot);
				case LabwareCalibrationStep.enLabwareCalibrationStep.Finish:
					SignalFinished();
					calibration.IsFinished = true;
					return null;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Updates the stored flag and, when the insert step is the current one, passes the new
		/// value on to it.
		/// </summary>
		public void SetInserted(bool isInserted)
		{
			inserted = isInserted;
			if (currentStep is MeaPlateCalibrationStepInsert step)
			{
				step.SetInserted(inserted);
			}
		}
	}
}
