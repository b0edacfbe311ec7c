// Stand-in for Zeroconf (mDNS discovery library, not served): ZeroconfResolver. It sends no mDNS query:
// the one host that answers a browse is the robot that the setting ZEROCONF_ROBOT names as "address:port"
// (this machine, port 31950, the Opentrons API's port, by default); the browse lasts its scan time (or
// until cancelled).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zeroconf
{
    public static class ZeroconfResolver
    {
        private class Host : IZeroconfHost, IService
        {
            public string DisplayName { get; set; }
            public string IPAddress { get; set; }
            public int Port { get; set; }
            public IReadOnlyDictionary<string, IService> Services => new Dictionary<string, IService> { ["http"] = this };
        }

        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime, Action<IZeroconfHost> onResponse = null, CancellationToken cancellationToken = default)
        {
            string robot = Environment.GetEnvironmentVariable("ZEROCONF_ROBOT") ?? System.Net.IPAddress.Loopback + ":31950";
            int colon = robot.LastIndexOf(':');
            var host = new Host { DisplayName = robot, IPAddress = robot.Substring(0, colon), Port = int.Parse(robot.Substring(colon + 1)) };
            onResponse?.Invoke(host);
            await Task.Delay(scanTime, cancellationToken);
            return new List<IZeroconfHost> { host };
        }
    }
}
