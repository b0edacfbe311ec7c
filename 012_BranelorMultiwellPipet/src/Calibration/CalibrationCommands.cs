using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Tools;

namespace Branelor.Multiwell.Pipet.Calibration
{
    /// <summary>
    /// interface for an http command
    /// </summary>
    public interface ICalibrationCommand
    {
        /// <summary>
        /// name of the step/command (in case we need it)
        /// </summary>
        string Name { get; }
        /// <summary>
        /// sends POST request
        /// </summary>
        Task<ResultTuple> PostAsync(IRestCommunicator communicator);
    }

    /// <summary>
    /// Command sent to the Branelor protocol server rather than the Opentrons API.
    /// </summary>
    internal interface IBranelorCalibrationCommand : ICalibrationCommand
    {
        enBranelorProtocolEndpoints Command { get; }
    }

    /// <summary>
    /// Deck calibration command on the Opentrons robot, named by enDeckCalibrationCommands.
    /// </summary>
    internal interface IOpentronsDeckCalibrationCommand : ICalibrationCommand
    {
        enDeckCalibrationCommands Command { get; }
    }

    /// <summary>
    /// General Opentrons endpoint command, kept apart from the deck calibration commands.
    /// </summary>
    internal interface IOpentronsCalibrationCommand : ICalibrationCommand
    {
        enOpentronsEndpoints Command { get; }
    }
}
