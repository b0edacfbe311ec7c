/*
 * Tip-rack labware handler that adds a finished flag and returning the tip it holds.
 */
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
    public interface ITipRackCalibrationHandler: ILabwareCalibrationHandler
    {
        bool IsFinished { get; }

        Task<bool> ReturnTip();
    }
}
