/*
 * Calibration handler for labware that also exposes which labware calibration step is current.
 */
using System;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
    public interface ILabwareCalibrationHandler : ICalibrationHandler, IDisposable
    {
        LabwareCalibrationStep.enLabwareCalibrationStep CurrentStepType { get; }
    }
}
