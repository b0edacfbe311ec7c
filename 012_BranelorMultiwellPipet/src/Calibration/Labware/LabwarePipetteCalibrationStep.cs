/*
 * Defines the pipette-level steps that LabwareCalibrationHandlerPipette moves through, plus the
 * step that lets the user calibrate non-tip-rack slots one at a time. That step waits for the user
 * to begin, then repeatedly waits for a slot selection and runs the selected slot's handler to its
 * end. Progress is published as state changes, and the step ends when a selection is declined. It
 * owns the per-slot handlers and disposes them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;
using static Branelor.Multiwell.Pipet.Calibration.Labware.LabwarePipetteCalibrationStepNonTipRacks;
using System.Collections.Immutable;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
	public abstract class LabwarePipetteCalibrationStep: BaseCalibrationStep
	{
		public enum enLabwarePipetteCalibrationState
		{
			NotRunning, WaitingForStart, WaitingForSelection, CalibratingLabware, Finished
		}

		public enum enLabwarePipetteCalibrationStep
		{
			NotRunning, Start, CalibrateTipRacks, CalibrateNonTipRacks, Finish
		}

		public enLabwarePipetteCalibrationStep Step { get; }
		public InfoPipette Pipette { get; }

		protected LabwarePipetteCalibrationStep(InteractiveCalibrationStep interactive, enLabwarePipetteCalibrationStep step, IRestCommunicator communicator, InfoPipette pipette) : base(communicator, interactive)
		{
			Step = step;
			Pipette = pipette;
		}

		/// <summary>
		/// Publishes the handler on the interactive object, then runs Start and, while the latest
		/// result is true, InitializeNextStep followed by Next. A false result from Start or any
		/// Next ends the loop.
		/// </summary>
		protected static async Task ExecuteLabwareCalibration(ILabwareCalibrationHandler handler, InteractiveLabwareCalibration interactive)
		{
			interactive.CurrentHandler = handler;
			var finished = await handler.Start();
			while (finished)
			{
				handler.InitializeNextStep();
				finished = await handler.Next();
			}
		}
	}

	internal class LabwarePipetteCalibrationStepNonTipRacks: LabwarePipetteCalibrationStep, IDisposable
	{
		public event EventHandler<StateChangeEventArgs> EvtStateChange;
		public class StateChangeEventArgs: EventArgs
		{
			public enLabwarePipetteCalibrationState NewState { get; }

			public StateChangeEventArgs(enLabwarePipetteCalibrationState newState)
			{
				NewState = newState;
			}
		}

		/// <summary>
		/// Each assignment raises EvtStateChange, even when the value is unchanged, as happens on
		/// every pass of the selection loop.
		/// </summary>
		public enLabwarePipetteCalibrationState State {
			get => state;
			private set
			{
				state = value;
				EvtStateChange?.Invoke(this, new StateChangeEventArgs(state));
			}
		}

		private readonly Dictionary<int, ILabwareCalibrationHandler> labware;
		private enLabwarePipetteCalibrationState state;

		public LabwarePipetteCalibrationStepNonTipRacks(InteractiveLabwareCalibration interactive, IRestCommunicator communicator, InfoPipette pipette, Dictionary<int, ILabwareCalibrationHandler> labware)
					: base(interactive, enLabwarePipetteCalibrationStep.CalibrateNonTipRacks, communicator, pipette)
		{
			this.labware = labware;
			// Sets the field directly, so construction raises no event.
			state = enLabwarePipetteCalibrationState.NotRunning;
		}

		public override async Task<bool> Execute()
		{
			// Returns false at once if the interactive step is not an
			// InteractiveLabwareCalibration.
			if (InteractiveStep is InteractiveLabwareCalibration interactive)
			{
				State = enLabwarePipetteCalibrationState.WaitingForStart;
				await interactive.WaitForStart();
				bool finished = false;
				do
				{
					State = enLabwarePipetteCalibrationState.WaitingForSelection;
					(bool selected, InfoSlotCalibration calibration) = await interactive.WaitForSelection();
					// A declined selection ends the loop. An accepted one looks its slot up in the
					// dictionary, which throws KeyNotFoundException for a slot without a handler.
					if (selected)
					{
						State = enLabwarePipetteCalibrationState.CalibratingLabware;
						await ExecuteLabwareCalibration(labware[calibration.Slot], interactive);
					}
					else
					{
						finished = true;
					}
				} while (!finished);
				State = enLabwarePipetteCalibrationState.Finished;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns null rather than throwing for an unknown slot.
		/// </summary>
		public ILabwareCalibrationHandler GetCalibrationHandler(int slot)
		{
			if (!labware.ContainsKey(slot))
			{
				return null;
			}
			return labware[slot];
		}

		/// <summary>
		/// Disposes every handler in the dictionary, because this step owns them.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (var item in labware.Values)
				{
					item.Dispose();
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
