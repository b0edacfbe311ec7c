/*
 * Carries the robot whose connection info was discovered or removed to discovery event handlers.
 */
using System;
using Branelor.Multiwell.Remote.Opentrons;

namespace Branelor.Multiwell.Pipet.Discovery
{
    public class RobotDiscoveredEventArgs: EventArgs
    {

        public RobotCommunicationInfo Info { get; }

        public RobotDiscoveredEventArgs(RobotCommunicationInfo info)
        {
            Info = info;
        }
    }
}
