/*
 * Drives calibration of one pipette through Start, AttachPipette, ProbeTip and RemovePipette.
 * Start runs the confirm step and stores its result in CanContinue. Each InitializeNextStep call
 * then swaps in the next step, detaching the old prompt and attaching the new one. One case may
 * advance while CanContinue is false: the probe step. In that case the handler goes back to a
 * fresh attach step, whose successor is the probe again. The four prompt objects are created once
 * and reused each time a step repeats.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;

namespace Branelor.Multiwell.Pipet.Calibration.Pipette
{
    public class PipetteCalibrationHandler : BaseCalibrationHandler
    {
        /// <summary>
        /// Order of the steps. GetNextStep finds the current step here by IndexOf.
        /// </summary>
        private readonly List<PipetteCalibrationStep.enPipetteCalibrationStep> calibrationSequence;

        public InfoPipette Pipette { get; }

        /// <summary>
        /// A null current step, before Start or after RemovePipette, reads as NotRunning.
        /// </summary>
        public PipetteCalibrationStep.enPipetteCalibrationStep CurrentStepType => ((PipetteCalibrationStep) currentStep)?.Step ?? PipetteCalibrationStep.enPipetteCalibrationStep.NotRunning;

        public bool IsRunning => CurrentStepType != PipetteCalibrationStep.enPipetteCalibrationStep.NotRunning;

        /// <summary>
        /// Start is included in this count, so the value is 4.
        /// </summary>
        public int StepCount => calibrationSequence.Count;

        public InteractiveCalibrationStep ConfirmStart { get; }

        public InteractiveCalibrationStep AttachPipette { get; }

        public InteractiveCalibrationStep RemovePipette { get; }

        public InteractiveCalibrationStep ConfirmTipProbe { get; }

        public PipetteCalibrationHandler(IRestCommunicator communicator, InfoPipette pipette) : base(communicator)
        {
            Pipette = pipette;
            calibrationSequence = new List<PipetteCalibrationStep.enPipetteCalibrationStep>
            {
                PipetteCalibrationStep.enPipetteCalibrationStep.Start,
                PipetteCalibrationStep.enPipetteCalibrationStep.AttachPipette,
                PipetteCalibrationStep.enPipetteCalibrationStep.ProbeTip,
                PipetteCalibrationStep.enPipetteCalibrationStep.RemovePipette
            };

            ConfirmStart = new InteractiveCalibrationStep();
            AttachPipette = new InteractiveCalibrationStep();
            RemovePipette = new InteractiveCalibrationStep();
            ConfirmTipProbe = new InteractiveCalibrationStep();
        }

        public override async Task<bool> Start()
        {
            // Built directly because the GetNextStep switch has no case for Start. The step
            // receives the ConfirmStart prompt.
            var startCommand = new PipetteCalibrationStepStart(ConfirmStart, communicator, Pipette);

            currentStep = startCommand;
            CanContinue = await startCommand.Execute();

            return CanContinue;
        }

        public override void InitializeNextStep()
        {
            //Exception: Tip probe loop
            bool isTipProbeLoop = !CanContinue && currentStep is PipetteCalibrationStepProbeTip;
            if (!isTipProbeLoop && !CanContinue)
            {
                throw new Exception("Can't move to next calibration command");
            }

            CanContinue = false;
            DisconnectCurrentInteractiveStep();
            // Loop example: a probe step left with CanContinue false is replaced by an attach
            // step. The next normal advance from AttachPipette returns ProbeTip again.
            currentStep = isTipProbeLoop ? new PipetteCalibrationStepAttachPipette(AttachPipette, communicator, Pipette) : GetNextStep(CurrentStepType);
            ConnectCurrentInteractiveStep();
        }

        internal PipetteCalibrationStep GetNextStep(PipetteCalibrationStep.enPipetteCalibrationStep currentStepType)
        {
            // NotRunning gives -1, then index 0 (Start), which has no case and throws. After
            // RemovePipette at index 3, null is returned.
            int index = calibrationSequence.IndexOf(currentStepType);
            PipetteCalibrationStep.enPipetteCalibrationStep majorStep;

            if (index < calibrationSequence.Count - 1)
            {
                index++;
                majorStep = calibrationSequence[index];
            }
            else
            {
                return null;
            }

            switch (majorStep)
            {
                case PipetteCalibrationStep.enPipetteCalibrationStep.AttachPipette:
                    return new PipetteCalibrationStepAttachPipette(AttachPipette, communicator, Pipette);

                case PipetteCalibrationStep.enPipetteCalibrationStep.ProbeTip:
                    return new PipetteCalibrationStepProbeTip(ConfirmTipProbe, communicator, Pipette);

                case PipetteCalibrationStep.enPipetteCalibrationStep.RemovePipette:
                    return new PipetteCalibrationStepRemovePipette(RemovePipette, communicator, Pipette);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Here the prompts are disposed before the base, which is the reverse of the deck
        /// handler's order.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ConfirmStart?.Dispose();
                AttachPipette?.Dispose();
                RemovePipette?.Dispose();
                ConfirmTipProbe?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
