using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Remote
{
    /// <summary>
    /// REST access to the three services on the robot: the Opentrons API, the BRANELOR protocol
    /// server and the BRANELOR control server.
    /// </summary>
    public interface IRestCommunicator : IDisposable
    {
        Uri BaseAddressOpentrons { get; set; }
        Uri BaseAddressBranelorProtocol { get; set; }
        Uri BaseAddressBranelorControl { get; set; }

        Task<JObject> GetAsync(enOpentronsEndpoints endPoint);
        Task<JObject> GetAsync(enBranelorProtocolEndpoints endPoint);
        Task<JObject> GetAsync(enBranelorControlEndpoints endPoint);
        Task<JObject> GetAsync(enOpentronsEndpoints endPoint, TimeSpan timeout);
        Task<JObject> GetAsync(enBranelorProtocolEndpoints endPoint, TimeSpan timeout);
        Task<JObject> GetAsync(enBranelorControlEndpoints endPoint, TimeSpan timeout);

        Task<JObject> PostAsync(enOpentronsEndpoints endPoint, JObject body);
        Task<JObject> PostAsync(enBranelorProtocolEndpoints endPoint, JObject body);
        Task<JObject> PostAsync(enBranelorControlEndpoints endPoint, JObject body);
        Task<JObject> PostAsync(enOpentronsEndpoints endPoint, JObject body, TimeSpan timeout);
        Task<JObject> PostAsync(enBranelorProtocolEndpoints endPoint, JObject body, TimeSpan timeout);
        Task<JObject> PostAsync(enBranelorControlEndpoints endPoint, JObject body, TimeSpan timeout);

        Task DeleteAsync(enOpentronsEndpoints endPoint, string item = null);
        Task DeleteAsync(enOpentronsEndpoints endPoint, TimeSpan timeout, string item = null);
    }
}
