// Stand-in for Zeroconf (mDNS discovery library, not served): IService, one service a host advertises.
namespace Zeroconf
{
    public interface IService
    {
        int Port { get; }
    }
}
