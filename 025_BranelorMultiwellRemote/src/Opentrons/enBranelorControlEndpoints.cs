namespace Branelor.Multiwell.Remote.Opentrons
{
    /// <summary>
    /// Endpoints of the BRANELOR control server (paths in BranelorControlEndpoints). The callers
    /// name some of them differently; those names stand for the same endpoint.
    /// </summary>
    public enum enBranelorControlEndpoints
    {
        Health,
        ControlServerRestart,
        ControlServerUpdate,
        ProtocolServerRestart,
        ProtocolServerUpdate,
        OpentronsServerStop,
        OpentronsServerStart,

        Root = Health,
        CheckConnection = Health,
        Restart = ProtocolServerRestart,
        StopOpentronsServer = OpentronsServerStop,
        StartOpentronsServer = OpentronsServerStart,
    }
}
