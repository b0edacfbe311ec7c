/*
 * Defines the per-slot calibration steps that the single-slot handlers chain together. Each step
 * carries its enum Step value, which a handler uses to find the step that follows. Its Execute
 * posts commands to the instrument, waits on an interactive step for the user, or does both.
 * Execute returns a bool, and a handler's Start stores that result in CanContinue.
 */
using System;
using System.Threading.Tasks;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
	public abstract class LabwareCalibrationStep: BaseCalibrationStep
	{
		public enum enLabwareCalibrationStep
		{
			/// <summary>
			/// ReturnTip and ReturnOtherTip both map to LabwareCalibrationStepReturnTip; the two
			/// values let the tip-rack handler tell which pipette's tip was returned.
			/// </summary>
			NotRunning, Start, PositionOnLabware, SaveOffset, PickUpTip, ReturnTip, ReturnOtherTip, InsertPlate, Finish
		}

		public enLabwareCalibrationStep Step { get; }
		public InfoPipette Pipette { get; }

		protected LabwareCalibrationStep(InteractiveCalibrationStep interactive, enLabwareCalibrationStep step, IRestCommunicator communicator, InfoPipette pipette) : base(communicator, interactive)
		{
			Step = step;
			Pipette = pipette;
		}
	}

	internal class LabwareCalibrationStepStart: LabwareCalibrationStep
	{
		public LabwareCalibrationStepStart(InteractiveCalibrationStep interactive, enLabwareCalibrationStep step, IRestCommunicator communicator, InfoPipette pipette) : base(interactive, step, communicator, pipette)
		{
		}

		public override async Task<bool> Execute()
		{
			// With no interactive step the start counts as confirmed at once and Execute returns
			// true.
			if (InteractiveStep != null)
			{
				InteractiveStep.Start();
				return await InteractiveStep.WaitForCompletion();
			}
			return true;
		}
	}

	internal class LabwareCalibrationStepMoveTo: LabwareCalibrationStep
	{
		private readonly int slot;
		private readonly int well;

		/// <summary>
		/// The well defaults to 0; every handler in these files passes only the slot.
		/// </summary>
		public LabwareCalibrationStepMoveTo(InteractiveLabwareJog interactive, IRestCommunicator communicator, InfoPipette pipette, int slot, int well = 0) : base(interactive, enLabwareCalibrationStep.PositionOnLabware, communicator, pipette)
		{
			this.slot = slot;
			this.well = well;
		}

		public override async Task<bool> Execute()
		{
			MoveToCommand command = new MoveToCommand(Pipette, slot, well);
			// Awaited before the jog starts, so jogging begins only after the move command
			// completes; completion of the interactive step is awaited whether or not it is a jog.
			await command.PostAsync(communicator);
			(InteractiveStep as InteractiveLabwareJog)?.Start();
			return await InteractiveStep.WaitForCompletion();
		}
	}

	internal class LabwareCalibrationStepPickUpTip: LabwareCalibrationStep
	{
		private readonly int slot;

		public bool UseFirstWell { get; set; }

		public LabwareCalibrationStepPickUpTip(InteractiveCalibrationStep interactive, IRestCommunicator communicator, InfoPipette pipette, int slot) : base(interactive, enLabwareCalibrationStep.PickUpTip, communicator, pipette)
		{
			this.slot = slot;
			UseFirstWell = true;
		}

		public override async Task<bool> Execute()
		{
			// The slot's offset update is posted and awaited before the pickup command is sent.
			await (new UpdateOffsetCommand(Pipette, slot)).PostAsync(communicator);
			// Well index 0 when UseFirstWell is set, otherwise 8.
			var pickupCommand = new Branelor.Multiwell.Pipet.Commands.TipPickupCommand(Pipette, slot, UseFirstWell ? 0 : 8);
			var result = await pickupCommand.PostAsync(communicator);
			// HasTips is set only on an OK result, but the user confirmation below is awaited even
			// when the pickup did not succeed.
			if (result.IsOK())
			{
				Pipette.HasTips = true;
			}
			InteractiveStep.Start();
			return await InteractiveStep.WaitForCompletion();
		}
	}

	internal class LabwareCalibrationStepReturnTip: LabwareCalibrationStep
	{
		/// <summary>
		/// No interactive step, so the return runs without user input; otherTip only changes the
		/// reported Step.
		/// </summary>
		public LabwareCalibrationStepReturnTip(IRestCommunicator communicator, InfoPipette pipette, bool otherTip = false) : base(null, otherTip ? enLabwareCalibrationStep.ReturnOtherTip : enLabwareCalibrationStep.ReturnTip, communicator, pipette)
		{
		}

		public override async Task<bool> Execute()
		{
			var returnCommand = new Branelor.Multiwell.Pipet.Commands.TipReturnCommand();
			await returnCommand.Return(communicator, Pipette);
			// Always true once the return command has finished.
			return true;
		}
	}

	internal class LabwareCalibrationStepStoreOffsets: LabwareCalibrationStep
	{
		private readonly int slot;

		public LabwareCalibrationStepStoreOffsets(InteractiveCalibrationStep interactive, IRestCommunicator communicator, InfoPipette pipette, int slot) : base(interactive, enLabwareCalibrationStep.SaveOffset, communicator, pipette)
		{
			this.slot = slot;
		}

		public override async Task<bool> Execute()
		{
			// Posts the offset update and returns true without starting or awaiting the
			// interactive step passed in.
			var command = new UpdateOffsetCommand(Pipette, slot);
			await command.PostAsync(communicator);
			return true;
		}
	}
}
