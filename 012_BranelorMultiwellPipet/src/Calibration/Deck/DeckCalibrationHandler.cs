/*
 * Drives deck calibration as a fixed sequence of steps. Start runs a start step that opens a
 * session, and the handler keeps the token that step returns. Each later InitializeNextStep call
 * replaces the current step with the next one in calibrationSequence. The new step gets the
 * session token and either the shared jogger or one of the two interactive prompts.
 * InitializeNextStep refuses to advance while CanContinue is false, and it clears CanContinue once
 * it has moved on. Dispose releases the jogger and both prompts after the base has been disposed.
 */
using Branelor.Multiwell.Remote;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    public sealed class DeckCalibrationHandler : BaseCalibrationHandler
    {
        /// <summary>
        /// Set from the start step after Start has run, and handed to every later step. It stays
        /// null until then.
        /// </summary>
        private string sessionToken;
        /// <summary>
        /// Order in which the major steps run. GetNextStep finds the current step by IndexOf, so
        /// each value should appear only once.
        /// </summary>
        private readonly List<DeckCalibrationStep.enDeckCalibrationMajorStep> calibrationSequence;

        /// <summary>
        /// A null current step reads as NotRunning. That happens before Start and after GetNextStep
        /// has returned null past Finish.
        /// </summary>
        public DeckCalibrationStep.enDeckCalibrationMajorStep CurrentStepType => ((DeckCalibrationStep) currentStep)?.Step ?? DeckCalibrationStep.enDeckCalibrationMajorStep.NotRunning;

        public bool IsRunning => CurrentStepType != DeckCalibrationStep.enDeckCalibrationMajorStep.NotRunning;

        /// <summary>
        /// One instance is shared by the Z step and all three XY steps.
        /// </summary>
        public InteractiveDeckJog Jogger { get; }

        public InteractiveCalibrationStep AttachPipette { get; }

        public InteractiveCalibrationStep RemovePipette { get; }

        /// <summary>
        /// Start is included in this count, so the value is 7.
        /// </summary>
        public int StepCount => calibrationSequence.Count;

        public DeckCalibrationHandler(IRestCommunicator communicator)
            : base(communicator)
        {
            calibrationSequence = new List<DeckCalibrationStep.enDeckCalibrationMajorStep>
            {
                DeckCalibrationStep.enDeckCalibrationMajorStep.Start,
                DeckCalibrationStep.enDeckCalibrationMajorStep.AttachPipette,
                DeckCalibrationStep.enDeckCalibrationMajorStep.GetZ,
                DeckCalibrationStep.enDeckCalibrationMajorStep.GetXY1,
                DeckCalibrationStep.enDeckCalibrationMajorStep.GetXY2,
                DeckCalibrationStep.enDeckCalibrationMajorStep.GetXY3,
                DeckCalibrationStep.enDeckCalibrationMajorStep.Finish
            };

            currentStep = null;
            Jogger = new InteractiveDeckJog(communicator);
            AttachPipette = new InteractiveCalibrationStep();
            RemovePipette = new InteractiveCalibrationStep();
        }

        public override async Task<bool> Start()
        {
            // The start step is built here rather than through GetNextStep, whose switch has no
            // case for Start.
            var startCommand = new DeckCalibrationStepStart(communicator);

            currentStep = startCommand;
            // The start result becomes CanContinue, so a failed start makes the next
            // InitializeNextStep throw.
            CanContinue = await startCommand.Execute();
            // This is read after Execute because the start step fills Token only from the
            // response. If the response has no token key, this stays null.
            sessionToken = startCommand.Token;

            return CanContinue;
        }

        public override void InitializeNextStep()
        {
            if (!CanContinue)
            {
                throw new Exception("Can't move to next calibration command");
            }

            // A further advance is refused until something sets CanContinue true again.
            CanContinue = false;
            // Disconnect runs while currentStep still holds the old step, and Connect runs after
            // it holds the new one. Swapping these calls would act on the wrong step.
            DisconnectCurrentInteractiveStep();
            currentStep = GetNextStep(CurrentStepType);
            ConnectCurrentInteractiveStep();
        }

        internal DeckCalibrationStep GetNextStep(DeckCalibrationStep.enDeckCalibrationMajorStep currentStepType)
        {
            // NotRunning is not in the list, so IndexOf gives -1. The index then becomes 0, which
            // is Start, and the switch throws. From GetZ (index 2) the result is GetXY1 (index 3).
            int index = calibrationSequence.IndexOf(currentStepType);
            DeckCalibrationStep.enDeckCalibrationMajorStep majorStep;

            if (index < calibrationSequence.Count - 1)
            {
                index++;
                majorStep = calibrationSequence[index];
            }
            else
            {
                // Finish sits at index 6, the last one, so nothing follows it. The handler then
                // reports NotRunning.
                return null;
            }

            switch (majorStep)
            {
                case DeckCalibrationStep.enDeckCalibrationMajorStep.AttachPipette:
                    return new DeckCalibrationStepAttachPipette(AttachPipette, communicator, sessionToken);

                case DeckCalibrationStep.enDeckCalibrationMajorStep.GetZ:
                    return new DeckCalibrationStepGetZ(Jogger, communicator, sessionToken);

                case DeckCalibrationStep.enDeckCalibrationMajorStep.GetXY1:
                    return new DeckCalibrationStepGetXY1(Jogger, communicator, sessionToken);

                case DeckCalibrationStep.enDeckCalibrationMajorStep.GetXY2:
                    return new DeckCalibrationStepGetXY2(Jogger, communicator, sessionToken);

                case DeckCalibrationStep.enDeckCalibrationMajorStep.GetXY3:
                    return new DeckCalibrationStepGetXY3(Jogger, communicator, sessionToken);

                case DeckCalibrationStep.enDeckCalibrationMajorStep.Finish:
                    return new DeckCalibrationStepFinish(RemovePipette, communicator, sessionToken);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The base is disposed first, then the jogger and both prompts.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                Jogger?.Dispose();
                AttachPipette?.Dispose();
                RemovePipette?.Dispose();
            }
        }
    }
}
