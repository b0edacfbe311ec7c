/*
 * Reads which pipettes are mounted on the robot. GetInfo fetches the Pipette endpoint, and
 * ParseResponse requires both a "left" and a "right" entry. ParsePipette turns each entry into an
 * InfoPipette tagged with its mount, or into null for an empty mount. GetModelFromName picks the
 * model enum from the pipette's "name" string. A reply that does not fit this shape, or an
 * unrecognised name, raises ArgumentException instead of returning a partial result.
 */
using System;
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Commands
{
    public class PipetteCommand
    {
        public enOpentronsEndpoints Endpoint => enOpentronsEndpoints.Pipette;

        /// <summary>
        /// The tuple holds left then right; either element is null when that mount is empty.
        /// </summary>
        public async Task<(InfoPipette pipetteLeft, InfoPipette pipetteRight)> GetInfo(IRestCommunicator communicator)
        {
            var response = await communicator.GetAsync(this.Endpoint);

            return this.ParseResponse(response);
        }

        private (InfoPipette left, InfoPipette right) ParseResponse(JObject response)
        {
            // Both mounts must be present, even when empty, because each is parsed unconditionally
            // below.
            if (response == null || !response.ContainsKey("left") || !response.ContainsKey("right"))
            {
                throw new ArgumentException("Invalid response to /pipette!");
            }

            var left = response["left"];
            var right = response["right"];

            return (
                this.ParsePipette(left, InfoPipettor.enMount.Left),
                this.ParsePipette(right, InfoPipettor.enMount.Right)
                );
        }

        private InfoPipette ParsePipette(JToken info, InfoPipettor.enMount mount)
        {
            // The mount entry must be a JSON object with a "model" key; anything else, including a
            // JSON null for the whole mount, is treated as an invalid reply.
            if (info is JObject obj && obj.ContainsKey("model"))
            {
                // An empty mount is reported with a null model or a model of "null", which becomes
                // a null pipette rather than an error.
                if (obj["model"].Type == JTokenType.Null || obj["model"].ToString() == "null")
                {
                    return null;
                }
                else
                {
                    // Presence is judged from "model", but the enum comes from "name"; the mount
                    // is set afterwards on the object Create returns.
                    var pipette = InfoPipette.Create(this.GetModelFromName(obj["name"].ToString()));
                    pipette.Mount = mount;
                    return pipette;
                }
            }
            else
            {
                throw new ArgumentException("Invalid response to /pipette!");
            }
        }

        /// <summary>
        /// Names are matched exactly and case-sensitively. A name without a generation suffix maps
        /// to the first generation where the enum has one, e.g. "p300_multi" gives P300_Multi_Gen1
        /// and "p300_multi_gen2" gives P300_Multi_Gen2. "p50_single", "p50_multi" and "p10_multi"
        /// map to models with no generation in their name.
        /// </summary>
        private InfoPipette.enPipetteModel GetModelFromName(string name)
        {
            switch (name)
            {
                case "p10_single":
                    return InfoPipette.enPipetteModel.P10_Single_Gen1;
                case "p50_single":
                    return InfoPipette.enPipetteModel.P50_Single;
                case "p300_single":
                    return InfoPipette.enPipetteModel.P300_Single_Gen1;
                case "p1000_single":
                    return InfoPipette.enPipetteModel.P1000_Single_Gen1;

                case "p20_single_gen2":
                    return InfoPipette.enPipetteModel.P20_Single_Gen2;
                case "p300_single_gen2":
                    return InfoPipette.enPipetteModel.P300_Single_Gen2;
                case "p1000_single_gen2":
                    return InfoPipette.enPipetteModel.P1000_Single_Gen2;

                case "p10_multi":
                    return InfoPipette.enPipetteModel.P10_Multi;
                case "p20_multi_gen2":
                    return InfoPipette.enPipetteModel.P20_Multi_Gen2;
                case "p50_multi":
                    return InfoPipette.enPipetteModel.P50_Multi;
                case "p300_multi":
                    return InfoPipette.enPipetteModel.P300_Multi_Gen1;
                case "p300_multi_gen2":
                    return InfoPipette.enPipetteModel.P300_Multi_Gen2;
                default:
                    throw new ArgumentException("Unknown Pipette name " + name);
            }
        }
    }
}
