/*
 * Uploads protocol source with any custom labware definitions, then turns the server's reply into
 * an InfoProtocol. Upload posts with no client-side timeout and checks the "result" field; "error"
 * yields the server's message. Otherwise CreateProtocolInfoFromResponse builds the left and right
 * pipettes from "instruments", and AddLabware maps deck slots to labware and to the pipettes that
 * use them. Any exception raised while building the info becomes a failed result with null info,
 * and the "log" text is passed back when present.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Commands
{
    public class UploadCommand
    {
        public enBranelorProtocolEndpoints Endpoint { get { return enBranelorProtocolEndpoints.Upload; } }

        public async Task<(ResultTuple result, InfoProtocol info, string log)> Upload(IRestCommunicator communicator, string protocolName, string protocolContent, 
            List<string> customLabware)
        {
            JObject json = await communicator.PostAsync(Endpoint, GetBody(protocolName, protocolContent, customLabware), 
                Timeout.InfiniteTimeSpan);

            // A null reply or one without "result" fails with a fixed message.
            if (json == null || !json.ContainsKey("result"))
            {
                return (ResultTuple.CreateFailTuple("Invalid response!"), null, String.Empty);
            }

            // Only the exact string "error" counts as failure; any other value is treated as
            // success.
            if (json["result"].ToString() == "error")
            {
                string message = json["message"].ToString();
                return (ResultTuple.CreateFailTuple(message), null, String.Empty);
            }

            // Catches the ArgumentExceptions thrown by the helpers below, as well as JSON parsing
            // and model lookup failures.
            try
            {
                InfoProtocol info = CreateProtocolInfoFromResponse(json);
                string log = String.Empty;
                if (json.ContainsKey("log"))
                {
                    log = json["log"].ToString();
                }
                return (ResultTuple.CreateOkTuple(), info, log);
            }
            catch (Exception ex)
            {
                return (ResultTuple.CreateFailTuple(ex.Message), null, String.Empty);
            }
        }

		private JObject GetBody(string name, string content, List<string> customLabware)
		{
			JObject body = new JObject();
			body["name"] = name;
			body["protocol"] = content;

            // customLabware must be non-null. An empty list omits extra_labware entirely rather
            // than sending an empty array.
            if (customLabware.Count > 0)
            {
                body["extra_labware"] = new JArray(customLabware);
            }

			return body;
		}

        private InfoProtocol CreateProtocolInfoFromResponse(JObject response)
        {
            if (!response.ContainsKey("instruments") || !response.ContainsKey("labware"))
            {
                throw new ArgumentException("Invalid upload response!");
            }

            InfoProtocol info = new InfoProtocol();

            // Re-parses the field's text. This works whether the field is a nested object or a
            // string holding JSON, because ToString yields the JSON text in both cases.
            JObject instruments = JObject.Parse(response["instruments"].ToString());
            (info.LeftPipette, info.RightPipette) = GetPipetteInfo(instruments);

            JObject labware = JObject.Parse(response["labware"].ToString());
            AddLabware(info, labware);

            return info;
        }

        private (InfoPipette leftInfoPipette, InfoPipette rightInfoPipette) GetPipetteInfo(JObject instruments)
        {
            // Fails only when both mounts are missing; a missing single mount leaves that pipette
            // null.
            if (!instruments.ContainsKey("left") &&
                !instruments.ContainsKey("right"))
            {
                throw new ArgumentException("Invalid upload response: can't parse instruments");
            }

            InfoPipette leftInfoPipette = null;
            InfoPipette rightInfoPipette = null;
            if (instruments.ContainsKey("left"))
            {
                leftInfoPipette = InfoPipette.Create(
                    InfoPipette.GetModelFromString(instruments["left"].ToString()));
                leftInfoPipette.Mount = InfoPipettor.enMount.Left;
            }
            if (instruments.ContainsKey("right"))
            {
                rightInfoPipette = InfoPipette.Create(
                    InfoPipette.GetModelFromString(instruments["right"].ToString()));
                rightInfoPipette.Mount = InfoPipettor.enMount.Right;
            }

            return (leftInfoPipette, rightInfoPipette);
        }

        private void AddLabware(InfoProtocol info, JObject labware)
        {
            // Clears both collections first, so the result reflects only this reply.
            info.Labware.Clear();
            info.PipettesUsingLabware.Clear();
            foreach (var child in labware)
            {
                // Keys that are not integers are skipped, as are slots above 11; for example, "3"
                // is kept and "12" is dropped.
                if (int.TryParse(child.Key, out int slot))
                {
                    if (slot <= 11)
                    {
                        // deck slot description
                        string name = (string)child.Value["name"];
                        InfoLabware labwareInfo = InfoLabware.Create(name);
                        info.Labware[slot] = labwareInfo;
                        info.PipettesUsingLabware.Add(slot, new List<InfoPipette>());
                        // Each listed model is tested against the left pipette first and then the
                        // right, and only pipettes reported in use are considered. If both mounts
                        // hold the same model, only the left one is added; models matching neither
                        // are ignored.
                        foreach (string model in child.Value["instruments"].Values<string>())
                        {
                            if (info.LeftPipetteInUse && info.LeftPipette.IsSameModel(model))
                            {
                                info.PipettesUsingLabware[slot].Add(info.LeftPipette);
                            }
                            else if (info.RightPipetteInUse && info.RightPipette.IsSameModel(model))
                            {
                                info.PipettesUsingLabware[slot].Add(info.RightPipette);
                            }
                        }
                    }
                }
            }

            // Fails when no slot key passed the checks above.
            if (info.Labware.Count == 0)
            {
                throw new ArgumentException("Invalid upload response: no labware found");
            }
        }
    }
}
