namespace Branelor.Multiwell.Remote.Opentrons
{
    /// <summary>
    /// Endpoints of the robot's own API (paths in OpentronsEndpoints). The callers name some of
    /// them differently; those names stand for the same endpoint.
    /// </summary>
    public enum enOpentronsEndpoints
    {
        Health,
        CalibrationDeck,
        CalibrationDeckStart,
        Home,
        Light,
        AddSshKey,
        Pipettes,
        LabwareCalibrations,

        Root = Health,
        CheckConnection = Health,
        Calibration = CalibrationDeck,
        CalibrationCheck = CalibrationDeckStart,
        LightControl = Light,
        Pipette = Pipettes,
        CalibrationLabware = LabwareCalibrations,
    }
}
