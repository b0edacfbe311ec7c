/*
 * Finds robots on the local network by mDNS. Start resolves the "_http._tcp.local." service for
 * ten seconds and passes each responding host to Check. It calls SignalFinish once the resolve
 * ends, whether it completes, fails or is cancelled by Stop. Check turns a host with at least one
 * service into a RobotCommunicationInfo and hands it to CheckAsync.
 */
using System.Net.NetworkInformation;
using System.Threading;
using Branelor.Multiwell.Remote.Opentrons;
using System.Linq;
using System.Threading.Tasks;
using System;
using Zeroconf;

namespace Branelor.Multiwell.Pipet.Discovery
{
    internal class ZeroConfRobotDiscoverer : BaseRobotDiscoverer, IDisposable
    {
        private CancellationTokenSource cts;

        public ZeroConfRobotDiscoverer()
        {
            cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Each run gets a new token source, so Start can be called again after Stop; a cancelled
        /// source cannot be reused.
        /// </summary>
        public override void Start()
        {
            cts?.Dispose();
            cts = new CancellationTokenSource();

            ZeroconfResolver
                .ResolveAsync("_http._tcp.local.", TimeSpan.FromSeconds(10), onResponse: Check, cancellationToken: cts.Token)
                .ContinueWith(t => SignalFinish());
        }

        public override void Stop()
        {
            cts.Cancel();
        }

        private void Check(IZeroconfHost host)
        {
            if (host.Services.Count > 0)
            {
                // Only the first advertised service's port is used, and the host's display name
                // serves as the serial number.
                var instance = new RobotCommunicationInfo
                {
                    Address = host.IPAddress,
                    Port = host.Services.First().Value.Port,
                    SerialNumber = host.DisplayName,
                };

                // The callback waits at most 200 ms for CheckAsync; a slower check keeps running
                // in the background while resolving goes on.
                Task.Run(() => CheckAsync(instance)).Wait(TimeSpan.FromMilliseconds(200));
            }
        }

        public void Dispose()
        {
            cts.Dispose();
        }
    }
}
