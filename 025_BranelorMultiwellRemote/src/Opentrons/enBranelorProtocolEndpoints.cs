namespace Branelor.Multiwell.Remote.Opentrons
{
    /// <summary>
    /// Endpoints of the BRANELOR protocol server (paths in BranelorProtocolEndpoints). The callers
    /// name some of them differently; those names stand for the same endpoint.
    /// </summary>
    public enum enBranelorProtocolEndpoints
    {
        Health,
        Start,
        Stop,
        Pause,
        Resume,
        State,
        Upload,
        ProbeTip,
        MoveToFront,
        HomePipette,
        PickupAndHome,
        PickUpTip,
        DropTipAndHome,
        ReturnTip,
        MoveTo,
        Jog,
        UpdateOffset,
        Home,
        NextPhase,
        Reset,
        ToggleLights,

        Root = Health,
        CheckConnection = Health,
        Run = Start,
        List = State,
        RobotState = State,
        CalibrationProbeTip = ProbeTip,
        CalibrationPipetteToFront = MoveToFront,
        Pickup = PickUpTip,
        ReturnTips = ReturnTip,
        LabwareCalibrationCommandsStartCalibrationMoveTo = MoveTo,
        LabwareCalibrationCommandsStartCalibrationJog = Jog,
        LabwareCalibrationCommandsCalibrationFinished = UpdateOffset,
        LightToggle = ToggleLights,
    }
}
