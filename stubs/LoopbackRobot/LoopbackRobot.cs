// Stand-in for the pipetting robot (the liquid handler's Opentrons API, and the maker's protocol and
// control servers on it), which 025's OpentronsCommunicator reaches over HTTP: a plain stand-in that
// moves no machine. It listens on this machine (the address and Opentrons port of the setting
// ZEROCONF_ROBOT, as the Zeroconf stand-in reports them; the servers on 55667 and 55668), answers the
// endpoints that 012 and 025 call with JSON built from what it is sent, and logs each request. An uploaded
// protocol is simulated by simulate.py (python3), whose log the upload answers.
// Start: mono LoopbackRobot.exe [left pipette] [right pipette]   (Opentrons names, e.g. p300_single_gen2)
// Enter opens or closes the door.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace LoopbackRobot
{
    public class Robot
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> pipettes = new Dictionary<string, string>();
        private readonly Dictionary<string, JObject> calibrations = new Dictionary<string, JObject>();
        private JObject labware = new JObject();
        private readonly double[] jog = new double[3];
        private string protocolState = "NOT_RUNNING", protocolType = "NONE", message = string.Empty;
        private int phaseIndex = -1;
        private bool lights;

        public bool DoorOpen { get; set; }

        /// <summary>
        /// robot: "address:port" of the Opentrons API; the protocol and control servers listen at the
        /// same address.
        /// </summary>
        public Robot(string robot, string left, string right)
        {
            // "none" leaves a mount empty.
            pipettes["left"] = left == "none" ? null : left;
            pipettes["right"] = right == "none" ? null : right;
            string address = robot.Substring(0, robot.LastIndexOf(':'));
            foreach (string port in new[] { robot.Substring(robot.LastIndexOf(':') + 1), "55667", "55668" })
                listener.Prefixes.Add($"http://{address}:{port}/");
        }

        public static void Main(string[] args)
        {
            var robot = new Robot(Environment.GetEnvironmentVariable("ZEROCONF_ROBOT") ?? IPAddress.Loopback + ":31950",
                args.Length > 0 ? args[0] : "p300_single_gen2", args.Length > 1 ? args[1] : "p300_multi_gen2");
            robot.Start();
            while (Console.ReadLine() != null)
                Console.WriteLine("door " + ((robot.DoorOpen = !robot.DoorOpen) ? "open" : "closed"));
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    string text = new StreamReader(context.Request.InputStream).ReadToEnd();
                    JObject answer;
                    try
                    {
                        lock (this)
                            answer = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath.Trim('/'), text.Length > 0 ? JObject.Parse(text) : new JObject());
                    }
                    catch (Exception ex)
                    {
                        answer = new JObject { ["result"] = "error", ["message"] = ex.Message };
                    }
                    Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url} {text.Length} bytes -> {answer.ToString(Newtonsoft.Json.Formatting.None)}");
                    byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        public void Stop() => listener.Close();

        private JObject Answer(string method, string path, JObject body)
        {
            switch (path)
            {
                // The Opentrons API, of the version that InfoPipettor expects
                case "health": return new JObject { ["api_version"] = "3.21.2", ["name"] = "loopback robot" };
                case "pipettes": return new JObject(pipettes.Select(x => new JProperty(x.Key, new JObject { ["model"] = x.Value ?? "null", ["name"] = x.Value })));
                case "robot/lights":
                    if (method == "POST") lights = (bool)body["on"];
                    return new JObject { ["on"] = lights };
                case "calibration/deck/start": return new JObject { ["token"] = Guid.NewGuid().ToString() };
                case "labware/calibrations": return new JObject { ["data"] = new JArray(calibrations.Values) };
                // The control and protocol servers
                case "branelor/server/health":
                case "branelor/multiwell/health": return new JObject { ["api_version"] = "1" };
                case "branelor/multiwell/state":
                    return new JObject
                    {
                        ["protocol_state"] = "ProtocolState." + protocolState,
                        ["protocol_type"] = "ProtocolType." + protocolType,
                        ["phase_index"] = phaseIndex,
                        ["door_state"] = DoorOpen ? "open" : "closed",
                        ["state_message"] = message,
                    };
                case "branelor/multiwell/upload": return Upload((string)body["name"], (string)body["protocol"]);
                case "branelor/multiwell/start":
                    // A preparation runs through at once; an application waits for each phase.
                    SetState(protocolType == "APPLICATION" ? "WAITING_FOR_INPUT" : "RUNNING", 0, "Started");
                    if (protocolType != "APPLICATION") Later(() => SetState("FINISHED", phaseIndex, "Finished"));
                    break;
                case "branelor/multiwell/nextPhase":
                    SetState("RUNNING", phaseIndex + 1, "Phase " + (phaseIndex + 1));
                    Later(() => SetState("WAITING_FOR_INPUT", phaseIndex, "Phase " + phaseIndex + " done"));
                    break;
                case "branelor/multiwell/stop": SetState("CANCELLED", -1, "Stopped"); break;
                case "branelor/multiwell/pause": SetState("PAUSED", phaseIndex, "Paused"); break;
                case "branelor/multiwell/resume": SetState("RUNNING", phaseIndex, "Resumed"); break;
                case "branelor/multiwell/reset": protocolType = "NONE"; SetState("NOT_RUNNING", -1, string.Empty); break;
                case "branelor/multiwell/moveTo": Array.Clear(jog, 0, 3); break;
                case "branelor/multiwell/jog": jog["xyz".IndexOf((string)body["axis"])] += (double)body["direction"] * (double)body["step"]; break;
                case "branelor/multiwell/updateOffset": Calibrate((string)body["slot"]); break;
            }
            if (method == "DELETE" && path.StartsWith("labware/calibrations/"))
                calibrations.Remove(path.Substring("labware/calibrations/".Length));
            // Every other command (home, tips, probe, deck calibration, control server) is taken as done.
            return new JObject { ["result"] = "ok", ["message"] = path };
        }

        private void SetState(string state, int phase, string text)
        {
            protocolState = state;
            phaseIndex = phase;
            message = text;
        }

        private void Later(Action action) => Task.Delay(3000).ContinueWith(t => { lock (this) if (protocolState == "RUNNING") action(); });

        /// <summary>
        /// Answers the pipettes and the labware (by slot, with the pipettes that may reach it) that the
        /// protocol loads; the protocol type follows the name it is uploaded under.
        /// </summary>
        private JObject Upload(string name, string protocol)
        {
            var instruments = new JObject();
            foreach (Match m in Regex.Matches(protocol, @"load_instrument\('(\w+)', '(\w+)'"))
                instruments[m.Groups[2].Value] = m.Groups[1].Value;
            labware = new JObject();
            foreach (Match m in Regex.Matches(protocol, @"load_labware\('([^']+)', ('(\d+)'|slot)\)"))
            {
                // A slot variable takes each slot of the nearest loop before it.
                var slots = m.Groups[3].Success ? new[] { m.Groups[3].Value } :
                    Regex.Matches(protocol.Substring(0, m.Index), @"for slot in \[([^\]]*)\]").Cast<Match>().Last().Groups[1].Value.Split(',').Select(x => x.Trim(' ', '\'')).ToArray();
                foreach (string slot in slots.Where(x => x.Length > 0))
                    labware[slot] = new JObject { ["name"] = m.Groups[1].Value, ["instruments"] = new JArray(instruments.Properties().Select(x => x.Value)) };
            }
            protocolType = name == "Preparation" ? "PREPARATION" : name == "Application" ? "APPLICATION" : "OTHER";
            SetState("WAITING_FOR_START", -1, "Uploaded " + name);
            return new JObject { ["result"] = "ok", ["instruments"] = instruments, ["labware"] = labware, ["log"] = Simulate(protocol) };
        }

        /// <summary>
        /// The log of the protocol's simulation: simulate.py (beside this program) runs it with python3.
        /// </summary>
        private static string Simulate(string protocol)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, protocol);
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "simulate.py");
            var start = new System.Diagnostics.ProcessStartInfo("python3", $"\"{script}\" \"{file}\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                string log = process.StandardOutput.ReadToEnd();
                Console.Write(process.StandardError.ReadToEnd());
                process.WaitForExit();
                File.Delete(file);
                return log;
            }
        }

        /// <summary>
        /// Keeps the offset jogged since the last move as the calibration of the labware in the slot.
        /// </summary>
        private void Calibrate(string slot)
        {
            string loadName = (string)labware[slot]?["name"];
            if (loadName == null) return;
            calibrations[loadName] = new JObject
            {
                ["id"] = loadName,
                ["attributes"] = new JObject
                {
                    ["loadName"] = loadName,
                    ["version"] = 1,
                    ["calibrationData"] = new JObject { ["offset"] = new JObject { ["value"] = new JArray(jog), ["lastModified"] = DateTime.Now } },
                },
            };
        }
    }
}
