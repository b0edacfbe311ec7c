/*
 * Sends JSON GET, POST and DELETE requests to three services on one robot, the Opentrons API and
 * two Branelor servers, each through its own HttpClient. Every public overload picks the client
 * for its enum type, turns the enum into a relative path and passes a timeout, 100 seconds unless
 * given, to a private helper. The helpers store that timeout on the request for TimeoutHandler and
 * send with a token from one shared cancellation source. They swallow failures during sending and
 * parsing: GET and POST return null, DELETE returns nothing. Cancel aborts in-flight requests on
 * all three clients at once.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Remote.Opentrons
{
    /// <summary>
    /// Class responsible for communication with other services
    /// </summary>
    public class OpentronsCommunicator : IRestCommunicator, IDisposable
    {
        /// <summary>
        /// One client per service so each can hold its own base address; requests carry only
        /// relative paths.
        /// </summary>
        private HttpClient     opentronsClient;
        private HttpClient     branelorProtocolClient;
        private HttpClient     branelorControlClient;

        public Uri BaseAddressOpentrons
        {
            get { return this.opentronsClient.BaseAddress; }
            set { this.opentronsClient.BaseAddress = value; }
        }

        public Uri BaseAddressBranelorProtocol
        {
            get { return this.branelorProtocolClient.BaseAddress; }
            set { this.branelorProtocolClient.BaseAddress = value; }
        }

        public Uri BaseAddressBranelorControl
        {
            get { return this.branelorControlClient.BaseAddress; }
            set { this.branelorControlClient.BaseAddress = value; }
        }

        public RobotCommunicationInfo Robot { get; }

        /// <summary>
        /// Guards swaps of cts so GetToken never reads the field while Cancel is replacing it.
        /// </summary>
        private object cancelLock = new object();
        private CancellationTokenSource cts;
        /// <summary>
        /// Used by overloads without a timeout argument; it matches TimeoutHandler's own 100 second
        /// default.
        /// </summary>
        private TimeSpan defaultTimeout = TimeSpan.FromSeconds(100);

        /// <summary>
        /// Initializes a Communicator without setting the Robot.
        /// </summary>
        public OpentronsCommunicator()
        {
            // Base addresses stay null here; a caller such as BaseApiCheck must set the matching
            // BaseAddress property first, or the relative request fails inside the helper and
            // yields null.
            this.opentronsClient     = new HttpClient(new TimeoutHandler { InnerHandler = new HttpClientHandler() });
            this.branelorProtocolClient   = new HttpClient(new TimeoutHandler { InnerHandler = new HttpClientHandler() });
            this.branelorControlClient    = new HttpClient(new TimeoutHandler { InnerHandler = new HttpClientHandler() });
            this.cts                 = new CancellationTokenSource();

            // The built-in client timeout is turned off so only TimeoutHandler, using each
            // request's stored timeout, decides when to give up; otherwise the built-in limit
            // would still cap any longer per-request timeout.
            this.opentronsClient.Timeout     = Timeout.InfiniteTimeSpan;
            this.branelorProtocolClient.Timeout   = Timeout.InfiniteTimeSpan;
            this.branelorControlClient.Timeout    = Timeout.InfiniteTimeSpan;
        }

        /// <summary>
        /// Creates a Communicator to a specific robot
        /// </summary>
        /// <param name="robot">Which robot to create a communicator for</param>
        public OpentronsCommunicator(RobotCommunicationInfo robot) : this()
        {
            this.Robot = robot;

            // Only the Opentrons client uses robot.Port; both Branelor clients reuse robot.Address
            // with the fixed ports from their endpoint classes, e.g. address robot gives a
            // protocol base on robot port 55667.
            this.opentronsClient.BaseAddress = new Uri("http://" + robot.Address + ":" + robot.Port + "/");
            this.branelorProtocolClient.BaseAddress = new Uri("http://" + robot.Address + ":" + BranelorProtocolEndpoints.Port + "/");
            this.branelorControlClient.BaseAddress = new Uri("http://" + robot.Address + ":" + BranelorControlEndpoints.Port + "/");
        }

        public async Task<JObject> GetAsync(enOpentronsEndpoints endPoint)
        {
            return await this.Get(this.opentronsClient, OpentronsEndpoints.GetEndpoint(endPoint), this.defaultTimeout);
        }
        public async Task<JObject> GetAsync(enBranelorProtocolEndpoints endPoint)
        {
            return await this.Get(this.branelorProtocolClient, BranelorProtocolEndpoints.GetEndpoint(endPoint), this.defaultTimeout);
        }
        public async Task<JObject> GetAsync(enBranelorControlEndpoints endPoint)
        {
            return await this.Get(this.branelorControlClient, BranelorControlEndpoints.GetEndpoint(endPoint), this.defaultTimeout);
        }
        public async Task<JObject> GetAsync(enOpentronsEndpoints endPoint, TimeSpan timeout)
        {
            return await this.Get(this.opentronsClient, OpentronsEndpoints.GetEndpoint(endPoint), timeout);
        }
        public async Task<JObject> GetAsync(enBranelorProtocolEndpoints endPoint, TimeSpan timeout)
        {
            return await this.Get(this.branelorProtocolClient, BranelorProtocolEndpoints.GetEndpoint(endPoint), timeout);
        }
        public async Task<JObject> GetAsync(enBranelorControlEndpoints endPoint, TimeSpan timeout)
        {
            return await this.Get(this.branelorControlClient, BranelorControlEndpoints.GetEndpoint(endPoint), timeout);
        }
        /// <summary>
        /// Returns null when the send fails, the status is not 2xx, the handler times out with
        /// TimeoutException, Cancel fires an OperationCanceledException, or the body is not a JSON
        /// object, so every caller must check for null.
        /// </summary>
        private async Task<JObject> Get(HttpClient client, string endPoint, TimeSpan timeout)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, endPoint);
                request.SetTimeout(timeout);
                // Sent on every GET, whichever of the three services it targets; the POST and
                // DELETE helpers do not add it.
                request.Headers.Add("opentrons-version", "2");
                // The token comes from the shared source, so a later Cancel also aborts this
                // request; TimeoutHandler links it with its own timer.
                HttpResponseMessage response = await client.SendAsync(request, this.GetToken());
                response.EnsureSuccessStatusCode();
                string responseBody = await response.Content.ReadAsStringAsync();
                return JObject.Parse(responseBody);
            }
            catch (Exception ex)
            {
                // Failures go only to the console, so the null result is all that reaches the
                // caller.
                Console.WriteLine(endPoint + " Error: " + ex.Message);
                return null;
            }
        }

        public async Task<JObject> PostAsync(enOpentronsEndpoints endPoint, JObject body)
        {
            return await this.Post(this.opentronsClient, OpentronsEndpoints.GetEndpoint(endPoint), body, this.defaultTimeout);
        }
        public async Task<JObject> PostAsync(enBranelorProtocolEndpoints endPoint, JObject body)
        {
            return await this.Post(this.branelorProtocolClient, BranelorProtocolEndpoints.GetEndpoint(endPoint), body, this.defaultTimeout);
        }
        public async Task<JObject> PostAsync(enBranelorControlEndpoints endPoint, JObject body)
        {
            return await this.Post(this.branelorControlClient, BranelorControlEndpoints.GetEndpoint(endPoint), body, this.defaultTimeout);
        }
        public async Task<JObject> PostAsync(enOpentronsEndpoints endPoint, JObject body, TimeSpan timeout)
        {
            return await this.Post(this.opentronsClient, OpentronsEndpoints.GetEndpoint(endPoint), body, timeout);
        }
        public async Task<JObject> PostAsync(enBranelorProtocolEndpoints endPoint, JObject body, TimeSpan timeout)
        {
            return await this.Post(this.branelorProtocolClient, BranelorProtocolEndpoints.GetEndpoint(endPoint), body, timeout);
        }
        public async Task<JObject> PostAsync(enBranelorControlEndpoints endPoint, JObject body, TimeSpan timeout)
        {
            return await this.Post(this.branelorControlClient, BranelorControlEndpoints.GetEndpoint(endPoint), body, timeout);
        }
        private async Task<JObject> Post(HttpClient client, string endPoint, JObject body, TimeSpan timeout)
        {
            try
            {
                // A null body throws here inside the try, so POST returns null rather than
                // throwing; the content type set below replaces StringContent's default
                // text/plain.
                StringContent jsonContent = new StringContent(body.ToString());
                jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, endPoint);
                request.Content = jsonContent;
                request.SetTimeout(timeout);
                HttpResponseMessage response = await client.SendAsync(request, this.GetToken());
                response.EnsureSuccessStatusCode();

                string responseBody = await response.Content.ReadAsStringAsync();
                return JObject.Parse(responseBody);
            }
            catch (Exception ex)
            {
                Console.WriteLine(endPoint + " Error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A non-empty item becomes an extra path segment, e.g. AddSshKey with item key1 deletes
        /// server/ssh_keys/key1; null or empty deletes the bare path. Only the Opentrons client has
        /// DELETE overloads.
        /// </summary>
        public async Task DeleteAsync(enOpentronsEndpoints endPoint, string item = null)
        {
            string path = OpentronsEndpoints.GetEndpoint(endPoint);
            if(!String.IsNullOrEmpty(item))
            {
                path += "/" + item;
            }
            await this.Delete(this.opentronsClient, path, this.defaultTimeout);
        }
        public async Task DeleteAsync(enOpentronsEndpoints endPoint, TimeSpan timeout, string item = null)
        {
            string path = OpentronsEndpoints.GetEndpoint(endPoint);
            if (!String.IsNullOrEmpty(item))
            {
                path += "/" + item;
            }
            await this.Delete(this.opentronsClient, path, timeout);
        }
        /// <summary>
        /// Nothing is returned and errors are only printed, so a caller cannot tell whether the
        /// delete succeeded.
        /// </summary>
        private async Task Delete(HttpClient client, string endPoint, TimeSpan timeout)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, endPoint);
                request.SetTimeout(timeout);

                HttpResponseMessage response = await client.SendAsync(request, this.GetToken());
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                Console.WriteLine(endPoint + "DELETE Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Cancels pending requests before disposing the clients; each client also disposes its
        /// TimeoutHandler chain, which the single-argument HttpClient constructor owns. With
        /// disposing false nothing is released.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                this.Cancel();
                this.opentronsClient?.Dispose();
                this.branelorProtocolClient?.Dispose();
                this.branelorControlClient?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancelling trips the token of every request already sent through any of the three
        /// clients; the new source then gives later requests a live token, so the communicator
        /// stays usable after Cancel.
        /// </summary>
        public void Cancel()
        {
            lock (this.cancelLock)
            {
                this.cts.Cancel();
                this.cts.Dispose();
                this.cts = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Reads under the same lock as Cancel so the returned token never comes from a source that
        /// is mid-replacement.
        /// </summary>
        private CancellationToken GetToken()
        {
            lock(this.cancelLock)
            {
                return this.cts.Token;
            }
        }
    }
}
