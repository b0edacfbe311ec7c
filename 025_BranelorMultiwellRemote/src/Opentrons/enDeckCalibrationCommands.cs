namespace Branelor.Multiwell.Remote.Opentrons
{
    /// <summary>
    /// Commands of a deck calibration session (command text in OpentronsEndpoints).
    /// </summary>
    public enum enDeckCalibrationCommands
    {
        AttachTip,
        Jog,
        Move,
        Release,
        SaveTransform,
        SaveXY,
        SaveZ,
    }
}
