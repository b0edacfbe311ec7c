/*
 * Maps each protocol-server command to its relative URL path, and fixes the port that
 * OpentronsCommunicator combines with the robot address for the protocol client.
 */
using System;

namespace Branelor.Multiwell.Remote.Opentrons
{
    public static class BranelorProtocolEndpoints
    {
        /// <summary>
        /// This port is fixed regardless of RobotCommunicationInfo.Port, which is used only for the
        /// Opentrons client; the control server uses 55668.
        /// </summary>
        public static int Port => 55667;

        /// <summary>
        /// Paths have no leading slash so they resolve beneath the client's base address, e.g.
        /// Pause becomes branelor/multiwell/pause on port 55667. Mixed casing, as in probeTip, is
        /// part of the path.
        /// </summary>
        public static string GetEndpoint(enBranelorProtocolEndpoints endPoint)
        {
            switch (endPoint)
            {
                // BranelorProtocolApiCheck requests this path to test whether the protocol server
                // answers.
                case enBranelorProtocolEndpoints.Health:           { return "branelor/multiwell/health"; }
                case enBranelorProtocolEndpoints.Start:            { return "branelor/multiwell/start"; }
                case enBranelorProtocolEndpoints.Stop:             { return "branelor/multiwell/stop"; }
                case enBranelorProtocolEndpoints.Pause:            { return "branelor/multiwell/pause"; }
                case enBranelorProtocolEndpoints.Resume:           { return "branelor/multiwell/resume"; }
                case enBranelorProtocolEndpoints.State:            { return "branelor/multiwell/state"; }
                case enBranelorProtocolEndpoints.Upload:           { return "branelor/multiwell/upload"; }
                case enBranelorProtocolEndpoints.ProbeTip:         { return "branelor/multiwell/probeTip"; }
                case enBranelorProtocolEndpoints.MoveToFront:      { return "branelor/multiwell/moveToFront"; }
                case enBranelorProtocolEndpoints.HomePipette:      { return "branelor/multiwell/homePipette"; }
                case enBranelorProtocolEndpoints.PickupAndHome:    { return "branelor/multiwell/pickupAndHome"; }
                case enBranelorProtocolEndpoints.PickUpTip:        { return "branelor/multiwell/pickUpTip"; }
                case enBranelorProtocolEndpoints.DropTipAndHome:   { return "branelor/multiwell/dropTipAndHome"; }
                case enBranelorProtocolEndpoints.ReturnTip:        { return "branelor/multiwell/returnTip"; }
                case enBranelorProtocolEndpoints.MoveTo:           { return "branelor/multiwell/moveTo"; }
                case enBranelorProtocolEndpoints.Jog:              { return "branelor/multiwell/jog"; }
                case enBranelorProtocolEndpoints.UpdateOffset:     { return "branelor/multiwell/updateOffset"; }
                case enBranelorProtocolEndpoints.Home:             { return "branelor/multiwell/home"; }
                case enBranelorProtocolEndpoints.NextPhase:        { return "branelor/multiwell/nextPhase"; }
                case enBranelorProtocolEndpoints.Reset:            { return "branelor/multiwell/reset"; }
                case enBranelorProtocolEndpoints.ToggleLights:     { return "branelor/multiwell/toggleLights"; }
                // A value with no case, such as an integer cast to the enum, throws here.
                // OpentronsCommunicator evaluates GetEndpoint before entering its try block, so
                // this exception reaches the caller instead of becoming a null result.
                default:                                   { throw new ArgumentOutOfRangeException(nameof(endPoint), endPoint, null); }
            }
        }
    }
}
