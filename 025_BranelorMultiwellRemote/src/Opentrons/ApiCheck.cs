/*
 * Probes one of three HTTP services on a robot for a reachable API and its version.
 * BaseApiCheck.CheckAsync builds a communicator from its factory and lets the subclass point that
 * communicator's matching base address at the given host and port. It then calls the subclass's
 * health request and hands the JSON to CheckAnswer. A null answer, or an exception during the
 * request or answer check, becomes an invalid result with version 0.0, and the communicator is
 * disposed on every path out of the try block.
 */
using Branelor.Multiwell.Settings.Pipetting;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;


namespace Branelor.Multiwell.Remote.Opentrons
{
    public class ApiCheckResult
    {
        public bool IsValid { get; }
        public Version Version { get; }

        /// <summary>
        /// Version needs at least two components, so a bare major number fails; the retry with ".0"
        /// turns "4" into 4.0. Input that still fails, such as an empty string, ends as 0.0, so
        /// Version is never null.
        /// </summary>
        public ApiCheckResult(bool isValid, string version)
        {
            this.IsValid = isValid;
            try
            {
                this.Version = new Version(version);
            }
            catch (Exception)
            {
                try
                {
                    this.Version = new Version(version + ".0");
                }
                catch (Exception)
                {
                    this.Version = new Version("0.0");
                }
            }
        }
    }


    public abstract class BaseApiCheck : IApiCheck
    {
        public const string ApiVersionKey = "api_version";

        /// <summary>
        /// The internal setter lets a factory that returns another IRestCommunicator replace the
        /// default one before CheckAsync runs.
        /// </summary>
        internal OpentronsCommunicatorFactory CommunicatorFactory { get; set; } // For dependency injection


        protected BaseApiCheck()
        {
            this.CommunicatorFactory = new OpentronsCommunicatorFactory();
        }

        public async Task<ApiCheckResult> CheckAsync(string address, int port)
        {
            IRestCommunicator communicator = this.CommunicatorFactory.CreateCommunicator();
            // The trailing slash lets relative endpoint paths such as "health" append to the base
            // instead of replacing its last segment.
            Uri baseAddress = new Uri($"http://{address}:{port}/");
            this.SetBaseAddress(communicator, baseAddress);
            try
            {
                var answer = await this.CheckInternal(communicator);
                return this.CheckAnswer(answer);
            }
            catch (Exception)
            {
                return new ApiCheckResult(false, string.Empty);
            }
            finally
            {
                communicator.Dispose();
            }
        }

        protected abstract Task<JObject> CheckInternal(IRestCommunicator communicator);
        protected abstract void SetBaseAddress(IRestCommunicator communicator, Uri address);

        protected virtual ApiCheckResult CheckAnswer(JObject answer)
        {
            // JValue.ToString yields the raw value, so a number 2 gives "2", which ApiCheckResult
            // turns into version 2.0.
            if (answer != null && answer.ContainsKey(ApiVersionKey))
                return new ApiCheckResult(true, answer[ApiVersionKey].ToString());

            return new ApiCheckResult(false, string.Empty);
        }
    }


    public class BranelorProtocolApiCheck : BaseApiCheck
    {
        protected override async Task<JObject> CheckInternal(IRestCommunicator communicator)
        {
            var answer = await communicator.GetAsync(enBranelorProtocolEndpoints.Health);
            return answer;
        }

        protected override void SetBaseAddress(IRestCommunicator communicator, Uri address)
        {
            communicator.BaseAddressBranelorProtocol = address;
        }
    }


    public class BranelorControlApiCheck : BaseApiCheck
    {
        protected override async Task<JObject> CheckInternal(IRestCommunicator communicator)
        {
            var answer = await communicator.GetAsync(enBranelorControlEndpoints.Health);
            return answer;
        }

        protected override void SetBaseAddress(IRestCommunicator communicator, Uri address)
        {
            communicator.BaseAddressBranelorControl = address;
        }
    }


    public class OpentronsApiCheck : BaseApiCheck
    {
        /// <summary>
        /// When true, only an exact string match with the expected version counts as valid; when
        /// false, any answer carrying api_version is valid.
        /// </summary>
        public bool Strict { get; set; } = true;

        protected override async Task<JObject> CheckInternal(IRestCommunicator communicator)
        {
            var answer = await communicator.GetAsync(enOpentronsEndpoints.Health);
            return answer;
        }

        protected override void SetBaseAddress(IRestCommunicator communicator, Uri address)
        {
            communicator.BaseAddressOpentrons = address;
        }

        protected override ApiCheckResult CheckAnswer(JObject answer)
        {
            if (answer != null && answer.ContainsKey(ApiVersionKey))
            {
                string version = answer[ApiVersionKey].ToString();
                bool correct = version == InfoPipettor.ExpectedOpentronsApiVersion.ToString();
                return new ApiCheckResult(!this.Strict || correct, version);
            }

            return new ApiCheckResult(false, string.Empty);
        }
    }
}
