using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellRemoteTests
    {
        /// <summary>
        /// A robot is usable only when its Opentrons API answers GET /health (with the version
        /// header) with the expected api_version; a strict check refuses any other version.
        /// </summary>
        [Fact]
        public async Task OpentronsCheckAcceptsOnlyTheExpectedApiVersion()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            try
            {
                foreach (string version in new[] { InfoPipettor.ExpectedOpentronsApiVersion.ToString(), "3.0" })
                {
                    Task<ApiCheckResult> check = new OpentronsApiCheck().CheckAsync("127.0.0.1", port);
                    HttpListenerContext context = await listener.GetContextAsync();
                    Assert.Equal("/health", context.Request.Url.AbsolutePath);
                    Assert.Equal("2", context.Request.Headers["opentrons-version"]);
                    byte[] body = Encoding.UTF8.GetBytes("{\"api_version\": \"" + version + "\"}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();

                    ApiCheckResult result = await check;
                    Assert.Equal(version == InfoPipettor.ExpectedOpentronsApiVersion.ToString(), result.IsValid);
                    Assert.Equal(version, result.Version.ToString());
                }
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
