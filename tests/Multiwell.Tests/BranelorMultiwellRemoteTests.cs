using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Branelor.Multiwell.Pipet.Commands;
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

        /// <summary>
        /// A protocol goes to the robot's protocol server through 025's client: the upload answers
        /// the pipettes and labware the protocol loads, and the state that the server reports
        /// follows the upload and the start.
        /// </summary>
        [Fact]
        public async Task UploadedProtocolIsReportedAndRunByTheProtocolServer()
        {
            // A loopback address of this run's own, as the servers' ports are fixed: it runs beside a
            // loopback robot started by hand and beside other test runs.
            var address = new IPAddress(new byte[] { 127, 0, 0, (byte)(2 + System.Diagnostics.Process.GetCurrentProcess().Id % 250) });
            var robot = new LoopbackRobot.Robot(address + ":31950", "p300_single_gen2", "none");
            robot.Start();
            var info = new RobotCommunicationInfo { Address = address.ToString(), Port = 31950 };
            using (var communicator = new OpentronsCommunicator(info))
            using (var state = new RobotStateCheck("test"))
            {
                string protocol = "    for slot in ['3', '6']:\n        mix_plate[slot] = protocol.load_labware('nest_96_wellplate_2ml_deep', slot)\n" +
                    "    pipette_single = protocol.load_instrument('p300_single_gen2', 'left', tip_racks=tip_racks)\n";
                var (result, uploaded, _) = await new UploadCommand().Upload(communicator, "Preparation", protocol, new List<string>());
                Assert.True(result.IsOK(), result.Message);
                Assert.Equal(InfoPipette.enPipetteModel.P300_Single_Gen2, uploaded.LeftPipette.Model);
                Assert.Equal(new[] { 3, 6 }, uploaded.Labware.Keys);
                Assert.Equal(uploaded.LeftPipette, uploaded.PipettesUsingLabware[6][0]);

                state.Start(info, communicator);
                await state.CheckState();
                Assert.Equal((enProtocolRunState.WaitingForStart, enUploadedProtocolType.Preparation, enDoorState.Closed), (state.ProtocolRunState, state.ProtocolType, state.DoorState));
                await new StartCommand().Start(communicator);
                await state.CheckState();
                Assert.Equal(enProtocolRunState.Running, state.ProtocolRunState);
                state.Finish();
            }
            robot.Stop();
        }
    }
}
