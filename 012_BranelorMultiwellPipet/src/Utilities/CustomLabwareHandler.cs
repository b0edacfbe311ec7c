/*
 * Indexes the custom labware JSON files found in a folder. For each file it builds an InfoLabware
 * description, taken from an XML file with the same name if there is one, otherwise parsed from
 * the JSON. The description is stored with the file's raw JSON text and keyed by its OpentronsID.
 * Initialize must run first; the lookups return nothing until it does. GetCustomLabwareForProtocol
 * then returns the JSON of each definition whose ID appears in a protocol's text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Utilities;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Utilities
{
    /**
     * class CustomLabwareHandler
     * Simple class to manager the configured and existing custom labware definitions.
     */
    public class CustomLabwareHandler
    {
        /// <summary>
        /// Maps OpentronsID to a pair of raw JSON file text and parsed description; Initialize
        /// clears and refills it.
        /// </summary>
        private Dictionary<string, (string, InfoLabware)> customLabwareDefinitions;

        public CustomLabwareHandler()
        {
            customLabwareDefinitions = new Dictionary<string, (string, InfoLabware)>();
        }

        /**
         * Initial list of files in the custom labware folder
         */
        public void Initialize (string customLabwarePath = "")
        {
            // An empty or missing path falls back to the default labware folder; if that folder is
            // missing too, the dictionary stays empty.
            if (string.IsNullOrEmpty(customLabwarePath) || !Directory.Exists(customLabwarePath))
            {
                customLabwarePath = DefinedPaths.MeaXpressLabwareFolder();
            }

            customLabwareDefinitions.Clear();

            if (!Directory.Exists(customLabwarePath))
            {
                return;
            }

            var files = Directory.EnumerateFiles(customLabwarePath, "*.json");
            foreach (var file in files)
            {
                try
                {
                    // A sibling XML file, e.g. plate.xml next to plate.json, takes precedence over
                    // parsing the JSON for the description.
                    var xmlFile = Path.ChangeExtension(file, ".xml");
                    InfoLabware infoLabware;

                    if (File.Exists(xmlFile))
                    {
                        using (var reader = XmlReader.Create(xmlFile))
                        {
                            infoLabware = InfoLabware.Create(reader);
                        }
                    }
                    else
                    {
                        infoLabware = ParseJson(file);
                    }

                    // The stored content is always the JSON text, even when the description came
                    // from XML.
                    var content = File.ReadAllText(file);

                    // Add throws on a repeated OpentronsID, so a later file with the same ID lands
                    // in the catch and is skipped while the first one stays.
                    customLabwareDefinitions.Add(infoLabware.OpentronsID, (content, infoLabware));
                }
                catch (Exception)
                {
                    // Ignore invalid files
                }
            }
        }

        public IEnumerable<InfoLabware> GetAvailableCustomLabware()
        {
            return customLabwareDefinitions.Values.Select(x => x.Item2);
        }

        public static InfoLabware ParseJson(string jsonFile)
        {
            var schema = JObject.Parse(File.ReadAllText(jsonFile));
            // Starts from an empty-named labware, so a file without parameters.loadName still
            // gives a result, but IsCustom is left unset.
            var infoLabware = InfoLabware.Create(string.Empty);

            if (schema.ContainsKey("parameters"))
            {
                var parameters = (JObject)schema["parameters"];
                if (parameters.ContainsKey("loadName"))
                {
                    infoLabware = InfoLabware.Create(parameters["loadName"].ToString());
                    infoLabware.IsCustom = true;
                }
            }

            if (schema.ContainsKey("metadata"))
            {
                var metadata = (JObject)schema["metadata"];
                if (metadata.ContainsKey("displayName"))
                {
                    infoLabware.Name = metadata["displayName"].ToString();
                }
            }

            if (schema.ContainsKey("wells"))
            {
                var wells = (JObject)schema["wells"];
                List<string> keys = wells.Properties().Select(x => x.Name).ToList();

                var maxRows = 0;
                var maxCols = 0;
                var maxWellVolume = -1;
                var volumeIsConsistent = true;

                var wellRegex = new Regex("([A-Z])([0-9]+)");
                foreach (var key in keys)
                {
                    // Splits a key such as "H12" into row letter H and column 12; the letter gives
                    // the row number, so A is 1 and H is 8.
                    var match = wellRegex.Match(key);
                    var posRow = match.Groups[1].Value;
                    var posCol = match.Groups[2].Value;

                    // Columns are numbers!
                    maxCols = Math.Max(int.Parse(posCol), maxCols);
                    maxRows = Math.Max(posRow[0] - 'A' + 1, maxRows);

                    // The first well sets the reference volume, which is rounded to an integer;
                    // any later well that differs marks the volumes as inconsistent.
                    var maxVolume = (int)Math.Round((double)wells[key]["totalLiquidVolume"]);
                    if (maxWellVolume == -1)
                    {
                        maxWellVolume = maxVolume;
                    }

                    else if (maxWellVolume != maxVolume)
                    {
                        volumeIsConsistent = false;
                    }
                }

                // MaxWellVolume is set only when every well has the same rounded volume, otherwise
                // it keeps its default.
                if (volumeIsConsistent)
                {
                    infoLabware.MaxWellVolume = maxWellVolume;
                }

                // We assume that all wells are in the JSON file and defined A-Z1..n
                if (maxRows * maxCols == wells.Count)
                {
                    // Rows and Columns are set only for a full grid, e.g. keys A1 to H12 give 8 x
                    // 12 = 96, which matches 96 wells; a file with 95 wells leaves them unset.
                    infoLabware.Rows = maxRows;
                    infoLabware.Columns = maxCols;
                }
            }

            return infoLabware;
        }

        public List<string> GetCustomLabwareForProtocol(string protocolContent)
        {
            var res = new List<string>();
            foreach (var key in customLabwareDefinitions.Keys)
            {
                // This is a plain substring test, so any key that appears anywhere in the protocol
                // text counts, and the raw JSON is returned in dictionary order.
                if (protocolContent.Contains(key))
                {
                    res.Add(customLabwareDefinitions[key].Item1);
                }
            }
            return res;
        }
    }
}
