using System;

namespace Branelor.Multiwell.Remote.Opentrons
{
    // Paths: /branelor/server/health , will not fail in case of already pending
    //        /branelor/server/control/restart, nothing interesing in answer
    //        /branelor/server/control/update, downlaods file to upgrade, no answer expected
    //        /branelor/server/protocol/restart, nothing interesing in answer
    //        /branelor/server/protocol/update, downlaods file to upgrade, no answer expected
    //        /branelor/server/opentrons/stop,
    //        /branelor/server/opentrons/start,

    public static class BranelorControlEndpoints
    {
        /// <summary>
        /// Fixed port; the communicator ignores the robot's configured port for this service.
        /// </summary>
        public static int Port => 55668;

        /// <summary>
        /// Maps each control command to a relative path, which is resolved against the client's
        /// base address.
        /// </summary>
        public static string GetEndpoint(enBranelorControlEndpoints endPoint)
        {
            switch (endPoint)
            {
                case enBranelorControlEndpoints.Health:           { return "branelor/server/health"; }
                case enBranelorControlEndpoints.ControlServerRestart:   { return "branelor/server/control/restart"; }
                case enBranelorControlEndpoints.ControlServerUpdate: { return "branelor/server/control/update"; }
                case enBranelorControlEndpoints.ProtocolServerRestart:   { return "branelor/server/protocol/restart"; }
                case enBranelorControlEndpoints.ProtocolServerUpdate: { return "branelor/server/protocol/update"; }
                case enBranelorControlEndpoints.OpentronsServerStop: { return "branelor/server/opentrons/stop"; }
                case enBranelorControlEndpoints.OpentronsServerStart: { return "branelor/server/opentrons/start"; }
                // Any enum value without a case here throws, so a newly added member must also get
                // a path.
                default:                                   { throw new ArgumentOutOfRangeException(nameof(endPoint), endPoint, null); }
            }
        }
    }
}
