/*
 * Reads labware calibration records from the robot and deletes them by id. GetCalibrations fetches
 * the CalibrationLabware endpoint through the given communicator and passes the JSON to
 * ParseResponse. ParseResponse turns each usable entry of the "data" array into a
 * LabwareCalibrationInfo and keeps one per OpentronsID. DeleteCalibration sends a delete for one
 * record to the same endpoint, using the hash that parsing took from the entry's "id". The class
 * holds no state besides the fixed endpoint, so one instance can serve any number of calls.
 */
using Branelor.Multiwell.Pipet.Calibration.Labware;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Commands
{

    public class CalibrationDataCommand
    {
        public enOpentronsEndpoints Endpoint { get; }

        public CalibrationDataCommand()
        {
            this.Endpoint = enOpentronsEndpoints.CalibrationLabware;
        }

        public async Task<Dictionary<string, LabwareCalibrationInfo>> GetCalibrations(IRestCommunicator communicator)
        {
            var response = await communicator.GetAsync(Endpoint);

            return this.ParseResponse(response);
        }

        /// <summary>
        /// The response is walked step by step. A missing or wrongly typed "data", "attributes",
        /// "calibrationData" or "offset" only skips that part. An entry without
        /// "attributes.loadName" is dropped entirely. An empty or malformed response yields an
        /// empty dictionary rather than an exception from the lookups.
        /// </summary>
        private Dictionary<string, LabwareCalibrationInfo> ParseResponse(JObject response)
        {
            var calibrations = new Dictionary<string, LabwareCalibrationInfo>();

            if (response.ContainsKey("data"))
            {
                var data = response["data"] as JArray;
                if (data != null)
                {
                    foreach (var calibrationInfo in data)
                    {
                        if (calibrationInfo is JObject d && d.ContainsKey("attributes"))
                        {
                            var attributes = d["attributes"] as JObject;
                            if (attributes != null && attributes.ContainsKey("loadName"))
                            {

                                // Each optional field below is filled only when present, so absent
                                // ones keep whatever LabwareCalibrationInfo starts with.
                                var calibration = new LabwareCalibrationInfo(attributes.Value<string>("loadName"));
                                if (d.ContainsKey("id"))
                                {
                                    calibration.Hash = d.Value<string>("id");
                                }

                                if (attributes.ContainsKey("version"))
                                {
                                    calibration.Version = attributes.Value<int>("version");
                                }

                                if (attributes.ContainsKey("calibrationData"))
                                {
                                    var calibrationData = attributes["calibrationData"] as JObject;
                                    if (calibrationData != null && calibrationData.ContainsKey("offset"))
                                    {
                                        if (calibrationData["offset"] is JObject offsetData)
                                        {
                                            if (offsetData.ContainsKey("value"))
                                            {
                                                if (offsetData["value"] is JArray offsetArray)
                                                {
                                                    // The offset array is read by position as X, Y, Z,
                                                    // so it has to hold at least three numbers.
                                                    var values = offsetArray.Values<double>().ToList();
                                                    calibration.OffsetX = values[0];
                                                    calibration.OffsetY = values[1];
                                                    calibration.OffsetZ = values[2];
                                                }
                                            }
                                            if (offsetData.ContainsKey("lastModified"))
                                            {
                                                calibration.Modified = offsetData.Value<DateTime>("lastModified");
                                            }
                                        }
                                    }
                                }

                                // Duplicates for the same OpentronsID are resolved here: the
                                // newcomer replaces the stored entry when its Version is higher or
                                // its Modified time is later. Either test alone is enough, so an
                                // entry at version 1 modified after a stored version 2 entry still
                                // replaces it.
                                if (calibrations.ContainsKey(calibration.OpentronsID))
                                {
                                    if (calibrations[calibration.OpentronsID].Version < calibration.Version ||
                                        calibrations[calibration.OpentronsID].Modified.CompareTo(calibration.Modified) < 0)
                                    {
                                        calibrations[calibration.OpentronsID] = calibration;
                                    }
                                }
                                else
                                {
                                    calibrations.Add(calibration.OpentronsID, calibration);
                                }
                            }
                        }
                    }
                }
            }

            return calibrations;
        }

        /// <summary>
        /// The hash is the "id" value that ParseResponse stored as Hash.
        /// </summary>
        public async Task DeleteCalibration(IRestCommunicator communicator, string hash)
        {
            await communicator.DeleteAsync(Endpoint, hash);
        }
    }
}
