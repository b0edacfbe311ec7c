/*
 * Base class for one calibration step. A derived step implements Execute, which returns whether
 * the sequence may continue, and sends its commands through SendCommand over the communicator it
 * was given. The optional interactive part is exposed so the handler can relay its events.
 */
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Remote;
using Branelor.Tools;
using System;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration
{
	public abstract class BaseCalibrationStep
    {
        protected readonly IRestCommunicator communicator;

        public InteractiveCalibrationStep InteractiveStep { get; }

        protected BaseCalibrationStep(IRestCommunicator communicator, InteractiveCalibrationStep interactive = null)
        {
            this.communicator = communicator;
            InteractiveStep = interactive;
        }

        public abstract Task<bool> Execute();

        /// <summary>
        /// Delegates to the command's own PostAsync, passing this step's communicator.
        /// </summary>
        protected async Task<ResultTuple> SendCommand(ICalibrationCommand command)
        {
            return await command.PostAsync(communicator);
        }
    }

}
