/*
 * Defines the base class and the three later pipette calibration steps. The base keeps the pipette
 * and the step kind. The attach and remove steps both move the pipette to the front and then wait
 * on their prompt. The probe step sends the probe command first and waits on its prompt only if
 * that command succeeds. Each Execute returns the prompt's completion result, so false from the
 * prompt becomes false from the step.
 */
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;

namespace Branelor.Multiwell.Pipet.Calibration.Pipette
{
    public abstract class PipetteCalibrationStep : BaseCalibrationStep
    {
        /// <summary>
        /// NotRunning stands for "no current step" in the handler. The other values follow the
        /// handler's sequence order.
        /// </summary>
        public enum enPipetteCalibrationStep
        {
            NotRunning,
            Start,
            AttachPipette,
            ProbeTip,
            RemovePipette
        }

        public enPipetteCalibrationStep Step { get; }
        public InfoPipette Pipette { get; }

        protected PipetteCalibrationStep(InteractiveCalibrationStep interactive, enPipetteCalibrationStep majorStep, IRestCommunicator communicator, InfoPipette pipette)
            : base(communicator, interactive)
        {
            Step = majorStep;
            Pipette = pipette;
        }
    }

    internal class PipetteCalibrationStepAttachPipette : PipetteCalibrationStep
    {
        public PipetteCalibrationStepAttachPipette(InteractiveCalibrationStep interactive, IRestCommunicator communicator, InfoPipette pipette)
            : base(interactive, enPipetteCalibrationStep.AttachPipette, communicator, pipette)
        {
        }

        public override async Task<bool> Execute()
        {
            var moveToCommand = new MoveToFrontCommand(Pipette);
            // The move's ResultTuple is not read, so only the prompt's answer decides the result.
            await SendCommand(moveToCommand);

            InteractiveStep.Start();
            return await InteractiveStep.WaitForCompletion();
        }
    }

    internal class PipetteCalibrationStepProbeTip : PipetteCalibrationStep
    {
        public PipetteCalibrationStepProbeTip(InteractiveCalibrationStep interactive, IRestCommunicator communicator, InfoPipette pipette)
            : base(interactive, enPipetteCalibrationStep.ProbeTip, communicator, pipette)
        {
        }

        public override async Task<bool> Execute()
        {
            var probeCommand = new ProbeTipCommand(Pipette);
            var result = await SendCommand(probeCommand);
            // A failed probe ends the step with false before the prompt is started.
            if (!result.IsOK())
            {
                return false;
            }

            InteractiveStep.Start();
            return await InteractiveStep.WaitForCompletion();
        }
    }

    internal class PipetteCalibrationStepRemovePipette : PipetteCalibrationStep
    {
        public PipetteCalibrationStepRemovePipette(InteractiveCalibrationStep interactive, IRestCommunicator communicator, InfoPipette pipette)
            : base(interactive, enPipetteCalibrationStep.RemovePipette, communicator, pipette)
        {
        }

        public override async Task<bool> Execute()
        {
            // Same front move and prompt flow as the attach step; only the prompt object and the
            // step kind differ.
            var moveToCommand = new MoveToFrontCommand(Pipette);
            await SendCommand(moveToCommand);

            InteractiveStep.Start();
            return await InteractiveStep.WaitForCompletion();
        }
    }
}
