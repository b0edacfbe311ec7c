/*
 * Reads a multiwell MEA setup from XML into the plate model. A channel routing file gives a map
 * from channel ID to array and electrode, and an electrode layout file gives one template well.
 * LoadPlateLayout combines the two, creating one well per distinct MEAID in the map and giving
 * each well its own copies of the template electrodes, tagged with that well's ID. If the root
 * element has the wrong name, the result is empty rather than an error. Malformed content inside a
 * recognised root is reported as FieldAccessException. Callers load the map and the template first
 * and pass both in.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GalmeNex
{
    internal class Cardio2DLayoutReader : IPlateLayoutReader
    {
        public Dictionary<int, InfoPlate.MEACh> LoadChannelMapFromFile(string fileName)
        {
            Dictionary<int, InfoPlate.MEACh> channelMap = new Dictionary<int, InfoPlate.MEACh>();
            XDocument xDocument = XDocument.Load(fileName);
            // If the root name does not match, the file is skipped and the map comes back empty.
            // XDocument.Load sits outside the try, so missing-file or bad-XML errors reach the
            // caller unchanged.
            if (xDocument.Root != null && xDocument.Root.Name == "BRANELOR-MultiWellMEA-SplitUp")
            {
                try
                {
                    foreach (var channel in xDocument.Root.Element("Channels").Elements("Channel"))
                    {
                        int chID = int.Parse(channel.Element("ID").Value);
                        int meaId = int.Parse(channel.Element("MEAID").Value);
                        int meaChId = int.Parse(channel.Element("MEAChID").Value);
                        String meaName = channel.Element("MEAName").Value;
                        // Dictionary.Add throws on a repeated ID, so a duplicate channel ends up
                        // as "Wrong channel routing file." A missing child element or a
                        // non-integer value fails the same way.
                        channelMap.Add(chID, new InfoPlate.MEACh(meaId, meaChId));
                        channelMap[chID].MEAName = meaName;
                    }
                }
                catch
                {
                    // The original exception, whether a null reference, format, overflow or
                    // duplicate key, is replaced here. Only the message tells the caller which
                    // file was rejected.
                    throw new FieldAccessException("Wrong channel routing file.");
                }
            }
            return channelMap;
        }

        public InfoWell LoadElectrodeLayoutFromFile(string fileName)
        {
            InfoWell electrodeWell = new InfoWell();
            XDocument xDocument = XDocument.Load(fileName);
            // With a non-matching root the constructor defaults remain: ID -1, locations (-1,-1),
            // a 0x0 grid and empty lists. A matching root resets both locations to (0,0).
            if (xDocument.Root != null && xDocument.Root.Name == "BRANELOR-MEA-Layout") //slightly different from McSuit/Sysavik
            {
                try
                {
                    electrodeWell.ID = -1;
                    electrodeWell.GridLocation = new Location(0, 0);
                    electrodeWell.Label = "";
                    electrodeWell.Location = new Location(0, 0);
                    electrodeWell.RecordingElectrodes = new List<InfoElectrode>();
                    electrodeWell.StimulationElectrodes = new List<InfoElectrode>();
                    electrodeWell.ElectrodeGridColumns = int.Parse(xDocument.Root.Element("GridColumns").Value);
                    electrodeWell.ElectrodeGridRows = int.Parse(xDocument.Root.Element("GridRows").Value);
                    foreach (var item in xDocument.Root.Elements("Channels").Elements("Channel"))
                    {
                        var electrode = new InfoElectrode();
                        electrode.ID = Convert.ToInt32(item.Element("ID").Value);
                        electrode.WellID = -1;
                        var colStr = item.Element("DisplayGridColumn").Value;
                        var rowStr = item.Element("DisplayGridRow").Value;
                        var x = Convert.ToInt32(colStr);
                        var y = Convert.ToInt32(rowStr);
                        // The label joins the one-based column and row numbers, so
                        // DisplayGridColumn 2 and DisplayGridRow 0 give "31".
                        electrode.Label = (x + 1).ToString() + (y + 1).ToString();
                        electrode.GridLocation = new Location(x, y);
                        var xStr = item.Element("ElectrodeX").Value;
                        var yStr = item.Element("ElectrodeY").Value;
                        // Only the text before the first space is parsed, so anything after it,
                        // such as a unit, is dropped. Diameter is read the same way.
                        x = Convert.ToInt32(xStr.Split(' ').First());
                        y = Convert.ToInt32(yStr.Split(' ').First());
                        electrode.Location = new Location(x, y);
                        var dStr = item.Element("ElectrodeDiameter").Value;
                        electrode.Diameter = Convert.ToInt32(dStr.Split(' ').First());
                        electrode.Material = InfoElectrode.enMaterial.Unknown;

                        // Convert.ToBoolean accepts only "true" or "false" in any letter case; "1"
                        // throws and becomes "Wrong layout file." When both flags are set, the
                        // same object goes into both lists.
                        if (Convert.ToBoolean(item.Element("Record").Value))
                        {
                            electrodeWell.RecordingElectrodes.Add(electrode);
                        }
                        if (Convert.ToBoolean(item.Element("Stimulate").Value))
                        {
                            electrodeWell.StimulationElectrodes.Add(electrode);
                        }                       
                    }
                }
                catch
                {
                    throw new FieldAccessException("Wrong layout file.");
                }
            }
            return electrodeWell;
        }

        public PlateInfo LoadPlateLayout(string fileName, InfoWell electrodeLayout, Dictionary<int, InfoPlate.MEACh> channelMap)
        {
            PlateInfo plateInfo = new PlateInfo();
            plateInfo.Wells = new Dictionary<int, InfoWell>();
            foreach (var item in channelMap)
            {
                int meaId = item.Value.MEAID;
                // A well is created only for the first channel seen with each MEAID. That
                // channel's MEAName becomes the well label, and later channels of the same array
                // add nothing.
                if (!plateInfo.Wells.ContainsKey(meaId))
                {
                    InfoWell plateWell = new InfoWell();
                    plateWell.ID = meaId;
                    // Wells are laid out in a single row, so MEAID 3 sits at grid (3,0).
                    plateWell.GridLocation = new Location(meaId, 0);
                    plateWell.Label = item.Value.MEAName;
                    plateWell.ElectrodeGridColumns = electrodeLayout.ElectrodeGridColumns;
                    plateWell.ElectrodeGridRows = electrodeLayout.ElectrodeGridRows;
                    plateWell.RecordingElectrodes = new List<InfoElectrode>();
                    plateWell.StimulationElectrodes = new List<InfoElectrode>();

                    // Each electrode is rebuilt with new Location objects, so wells do not share
                    // electrode state. An electrode in both template lists gets two separate
                    // copies here.
                    foreach (var e in electrodeLayout.RecordingElectrodes)
                    {
                        InfoElectrode electrode = new InfoElectrode();
                        electrode.Diameter = e.Diameter;
                        electrode.GridLocation = new Location(e.GridLocation.X, e.GridLocation.Y);
                        electrode.ID = e.ID;
                        electrode.Label = e.Label;
                        electrode.Location = new Location(e.Location.X, e.Location.Y);
                        electrode.Material = e.Material;
                        electrode.WellID = plateWell.ID;
                        plateWell.RecordingElectrodes.Add(electrode);
                    }
                    foreach (var e in electrodeLayout.StimulationElectrodes)
                    {
                        InfoElectrode electrode = new InfoElectrode();
                        electrode.Diameter = e.Diameter;
                        electrode.GridLocation = new Location(e.GridLocation.X, e.GridLocation.Y);
                        electrode.ID = e.ID;
                        electrode.Label = e.Label;
                        electrode.Location = new Location(e.Location.X, e.Location.Y);
                        electrode.Material = e.Material;
                        electrode.WellID = plateWell.ID;
                        plateWell.StimulationElectrodes.Add(electrode);
                    }

                    plateInfo.Wells.Add(plateWell.ID, plateWell);
                }
            }
            plateInfo.WellCount = plateInfo.Wells.Count;
            // One row of wells will be enough, because too large graphics elements might be problematic
            plateInfo.Rows = 1;
            // Columns equals the number of distinct MEAIDs; an empty map gives WellCount 0, Rows 1
            // and Columns 0.
            plateInfo.Columns = plateInfo.WellCount;
            return plateInfo;
        }
    }
}
