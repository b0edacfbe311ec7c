// Stand-in for Zeroconf (mDNS discovery library, not served): IZeroconfHost, a host that answered a browse.
using System.Collections.Generic;

namespace Zeroconf
{
    public interface IZeroconfHost
    {
        string DisplayName { get; }

        string IPAddress { get; }

        IReadOnlyDictionary<string, IService> Services { get; }
    }
}
