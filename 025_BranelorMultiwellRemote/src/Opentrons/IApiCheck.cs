using System.Threading.Tasks;

namespace Branelor.Multiwell.Remote.Opentrons
{
    /// <summary>
    /// Probes one service of a robot for reachability and API version.
    /// </summary>
    public interface IApiCheck
    {
        Task<ApiCheckResult> CheckAsync(string address, int port);
    }
}
