/*
 * Stands in for the REST client, building responses from in-memory fields instead of network
 * calls. SetConnectionState decides what the three untimed CheckConnection GETs return: a JObject
 * carrying the API version key when connected, otherwise null. SetRunState stores four values that
 * the untimed RobotState GET turns into JSON through RobotStateCheck.GetJson. Every other GET and
 * POST returns a new empty JObject, and deletes complete immediately. The base-address properties
 * are only stored; no code here reads them.
 */
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Simulator
{
    internal class FakeRestCommunicator : IRestCommunicator
    {
        /// <summary>
        /// Defaults to false, so every CheckConnection GET yields null until
        /// SetConnectionState(true) is called.
        /// </summary>
        private bool connected;
        private enProtocolRunState runState;
        private int phaseIndex;
        private Pipet.Commands.enUploadedProtocolType protocolType;
        private enDoorState doorState;

        public Uri BaseAddressOpentrons { get; set; }

        public Uri BaseAddressBranelorProtocol { get; set; }

        public Uri BaseAddressBranelorControl { get; set; }

        public void SetConnectionState(bool connected)
        {
            this.connected = connected;
        }

        /// <summary>
        /// Values are only stored, with no event; they take effect on the next RobotState GET.
        /// </summary>
        public void SetRunState(enProtocolRunState state, enUploadedProtocolType protocol, int index, enDoorState door)
        {
            runState = state;
            protocolType = protocol;
            phaseIndex = index;
            doorState = door;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Only CheckConnection depends on state; any other Opentrons endpoint yields an empty
        /// object.
        /// </summary>
        public Task<JObject?> GetAsync(enOpentronsEndpoints endPoint)
        {
            if (endPoint == enOpentronsEndpoints.CheckConnection)
            {
                // Disconnected means a completed task whose result is null, not a faulted task.
                JObject? result = null;
                if (connected)
                {
                    result = new JObject();
                    // The Opentrons check reports api_version "2", the two Branelor checks report
                    // "1".
                    result[BaseApiCheck.ApiVersionKey] = "2";
                }

                return Task.FromResult(result);
            }

            return Task.FromResult<JObject?>(new JObject());
        }

        public Task<JObject?> GetAsync(enBranelorProtocolEndpoints endPoint)
        {
            if (endPoint == enBranelorProtocolEndpoints.CheckConnection)
            {
                JObject? result = null;
                if (connected)
                {
                    result = new JObject();
                    result[BaseApiCheck.ApiVersionKey] = "1";
                }

                return Task.FromResult(result);
            }
            else if (endPoint == enBranelorProtocolEndpoints.RobotState)
            {
                // Does not consult the connected flag, so robot state is still reported while
                // disconnected.
                return Task.FromResult(RobotStateCheck.GetJson(runState, protocolType, phaseIndex, doorState));
            }

            return Task.FromResult<JObject?>(new JObject());
        }

        public Task<JObject?> GetAsync(enBranelorControlEndpoints endPoint)
        {
            if (endPoint == enBranelorControlEndpoints.CheckConnection)
            {
                JObject? result = null;
                if (connected)
                {
                    result = new JObject();
                    result[BaseApiCheck.ApiVersionKey] = "1";
                }

                return Task.FromResult(result);
            }

            return Task.FromResult<JObject?>(new JObject());
        }

        /// <summary>
        /// The timeout overloads ignore both the endpoint and the connected flag, so even
        /// CheckConnection here returns an empty object with no version key.
        /// </summary>
        public Task<JObject?> GetAsync(enOpentronsEndpoints endPoint, TimeSpan timeout)
        {
            return Task.FromResult<JObject?>(new JObject());
        }

        public Task<JObject?> GetAsync(enBranelorProtocolEndpoints endPoint, TimeSpan timeout)
        {
            return Task.FromResult<JObject?>(new JObject());
        }

        public Task<JObject?> GetAsync(enBranelorControlEndpoints endPoint, TimeSpan timeout)
        {
            return Task.FromResult<JObject?>(new JObject());
        }

        /// <summary>
        /// Request bodies are discarded by every POST overload.
        /// </summary>
        public Task<JObject?> PostAsync(enOpentronsEndpoints endPoint, JObject? body)
        {
            return Task.FromResult<JObject?>(new JObject());
        }

        public Task<JObject?> PostAsync(enBranelorProtocolEndpoints endPoint, JObject? body)
        {
            return Task.FromResult<JObject?>(new JObject());
        }

        public Task<JObject?> PostAsync(enOpentronsEndpoints endPoint, JObject? body, TimeSpan timeout)
        {
            return Task.FromResult<JObject?>(new JObject());
        }

        public Task<JObject?> PostAsync(enBranelorProtocolEndpoints endPoint, JObject? body, TimeSpan timeout)
        {
            return Task.FromResult<JObject?>(new JObject());
        }

        public Task<JObject?> PostAsync(enBranelorControlEndpoints endPoint, JObject? body)
        {
            return Task.FromResult<JObject?>(new JObject());
        }

        public Task<JObject?> PostAsync(enBranelorControlEndpoints endPoint, JObject? body, TimeSpan timeout)
        {
            return Task.FromResult<JObject?>(new JObject());
        }

        /// <summary>
        /// The item argument is ignored and the returned task is already complete.
        /// </summary>
        public Task DeleteAsync(enOpentronsEndpoints endPoint, string? item = null)
        {
            return Task.CompletedTask;
        }

        public Task DeleteAsync(enOpentronsEndpoints endPoint, TimeSpan timeout, string? item = null)
        {
            return Task.CompletedTask;
        }
    }
}
