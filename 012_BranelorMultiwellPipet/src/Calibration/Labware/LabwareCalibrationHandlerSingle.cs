/*
 * Provides the shared base for calibrating a single labware slot and the factory that creates
 * those per-slot handlers. The base reads slot, labware, pipette and finish state directly from
 * the InfoSlotCalibration it wraps and owns the interactive objects its steps use, while each
 * subclass supplies its own step order. The factory builds slot-keyed dictionaries and picks the
 * handler type from the labware type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
	public abstract class LabwareCalibrationHandlerSingle: BaseCalibrationHandler, ILabwareCalibrationHandler
	{
		/// <summary>
		/// Shared with subclasses, which set IsFinished on it when their sequence reaches Finish.
		/// </summary>
		protected readonly InfoSlotCalibration calibration;

		public int Slot => calibration.Slot;
		public InfoLabware Labware => calibration.Labware;
		public InfoPipette Pipette => calibration.Pipette;
		public bool IsFinished => calibration.IsFinished;

		public LabwareCalibrationStep.enLabwareCalibrationStep CurrentStepType => (currentStep as LabwareCalibrationStep)?.Step ?? LabwareCalibrationStep.enLabwareCalibrationStep.NotRunning;
		public InteractiveCalibrationStep ConfirmStart { get; }
		public InteractiveLabwareJog JogToLabware { get; }
		public InteractiveCalibrationStep ConfirmSavePosition { get; }
		public InteractiveCalibrationStep ConfirmInsertPlate { get; }

		protected LabwareCalibrationHandlerSingle(IRestCommunicator communicator, InfoSlotCalibration calibration) : base(communicator)
		{
			this.calibration = calibration;
			// The jog object is bound to this slot's pipette once, at construction.
			JogToLabware = new InteractiveLabwareJog(communicator);
			JogToLabware.Initialize(this.Pipette);
			ConfirmStart = new InteractiveCalibrationStep();
			ConfirmSavePosition = new InteractiveCalibrationStep();
			ConfirmInsertPlate = new InteractiveCalibrationStep();
		}

		public override async Task<bool> Start()
		{
			currentStep = new LabwareCalibrationStepStart(ConfirmStart, LabwareCalibrationStep.enLabwareCalibrationStep.Start, communicator, Pipette);
			SignalStepChanged();
			// Clears IsFinished, so a slot that was calibrated before counts as unfinished while
			// it is redone.
			calibration.IsFinished = false;
			CanContinue = await currentStep.Execute();
			return CanContinue;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				ConfirmStart?.Dispose();
				JogToLabware?.Dispose();
				ConfirmSavePosition?.Dispose();
				ConfirmInsertPlate?.Dispose();
			}

			base.Dispose(disposing);
		}
	}

	public class LabwareCalibrationHandlerSingleFactory
	{
		/// <summary>
		/// ToDictionary throws if two calibrations share a slot. Each tip-rack handler also
		/// receives the non-calibrated pipette, whose tip it may return before calibrating.
		/// </summary>
		public virtual Dictionary<int, ITipRackCalibrationHandler> CreateTipRackHandlers(IRestCommunicator communicator, InfoPipetteCalibration calibration)
						=> calibration.TipRackCalibrations.ToDictionary(x => x.Slot, x => (ITipRackCalibrationHandler)new TipRackCalibrationHandler(communicator, x, calibration.NonCalibratedPipette));

		public virtual Dictionary<int, ILabwareCalibrationHandler> CreateNonTipRackHandlers(IRestCommunicator communicator, InfoPipetteCalibration calibration)
						=> calibration.NonTipRackCalibrations.ToDictionary(
										x => x.Slot,
										x =>
										{
											// MeaPlate labware gets the handler with the
											// plate-insertion step; every other type gets the
											// plain non-tip-rack handler.
											if (x.Labware.Type != InfoLabware.enLabwareType.MeaPlate)
												return (ILabwareCalibrationHandler)new NonTipRackCalibrationHandler(communicator, x);
											else
												return new MeaPlateCalibrationHandler(communicator, x);
										});
	}
}
