// Stand-in for Zeroconf (mDNS discovery library, not served): ZeroconfResolver. It sends no mDNS query:
// a browse lasts its scan time (or until cancelled) and no host answers.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zeroconf
{
    public static class ZeroconfResolver
    {
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime, Action<IZeroconfHost> onResponse = null, CancellationToken cancellationToken = default)
        {
            await Task.Delay(scanTime, cancellationToken);
            return new List<IZeroconfHost>();
        }
    }
}
