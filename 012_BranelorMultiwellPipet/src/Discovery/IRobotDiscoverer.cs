/*
 * Contract for robot discovery: flags for the three servers, Start and Stop for a scan, CheckAsync
 * for one given address, and events for each robot found and for the end.
 */
using Branelor.Multiwell.Remote.Opentrons;
using System;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Discovery
{
    public interface IRobotDiscoverer
    {
        bool NeedsOpentronsServer { get; set; }
        bool NeedsControlServer { get; set; }
        bool NeedsProtocolServer { get; set; }

        event EventHandler<RobotDiscoveredEventArgs> EvtRobotDiscovered;
        event EventHandler EvtFinished;

        void Start();
        void Stop();
        Task CheckAsync(RobotCommunicationInfo info);
    }
}
