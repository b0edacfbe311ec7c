/*
 * Reads the plate description from another XML format, in which electrodes carry a type string and
 * the plate grid comes from the file. The channel map links channel IDs to ArrayIndex and
 * ElectrodeID values but stores no well names. Both the electrode layout and the plate layout
 * expect the root BranelorMeaLayout; they read its ElectrodeLayout and Multiwell sections
 * respectively. LoadPlateLayout then gives every listed array its own copy of the template
 * electrodes, and PlateInfo holds the resulting well dictionary and grid size.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GalmeNex
{
    internal class McSuiteLayoutReader : IPlateLayoutReader
    {
        public Dictionary<int, InfoPlate.MEACh> LoadChannelMapFromFile(string fileName)
        {
            Dictionary<int, InfoPlate.MEACh> channelMap = new Dictionary<int, InfoPlate.MEACh>();
            XDocument xDocument = XDocument.Load(fileName);
            // A root with a different name returns an empty map without error. Load failures
            // outside the try propagate as they are.
            if (xDocument.Root != null && xDocument.Root.Name == "BranelorMeaChannelRouting")
            {
                try
                {
                    foreach (var channel in xDocument.Root.Element("Channels").Elements("Channel"))
                    {
                        int chID = int.Parse(channel.Element("ID").Value);
                        int meaId = int.Parse(channel.Element("ArrayIndex").Value);
                        int meaChId = int.Parse(channel.Element("ElectrodeID").Value);
                        // MEAName is left unset, unlike the routing format that carries names. A
                        // repeated channel ID makes Add throw, which the catch turns into "Wrong
                        // channel routing file."
                        channelMap.Add(chID, new InfoPlate.MEACh(meaId, meaChId));
                    }
                }
                catch
                {
                    throw new FieldAccessException("Wrong channel routing file.");
                }
            }
            return channelMap;
        }

        public InfoWell LoadElectrodeLayoutFromFile(string fileName)
        {
            InfoWell singleElectrodeArray = new InfoWell();
            XDocument xDocument = XDocument.Load(fileName);
            // On a non-matching root the well keeps its constructor defaults: locations (-1,-1), a
            // 0x0 grid and no electrodes.
            if (xDocument.Root != null && xDocument.Root.Name == "BranelorMeaLayout")
            {
                try
                {
                    singleElectrodeArray.ID = -1;
                    singleElectrodeArray.GridLocation = new Location(0, 0);
                    singleElectrodeArray.Label = "";
                    singleElectrodeArray.Location = new Location(0, 0);
                    singleElectrodeArray.RecordingElectrodes = new List<InfoElectrode>();
                    singleElectrodeArray.StimulationElectrodes = new List<InfoElectrode>();
                    // A missing ElectrodeLayout section leaves root null, so the next access
                    // throws and is reported as "Wrong layout file."
                    var root = xDocument.Root.Element("ElectrodeLayout");
                    singleElectrodeArray.ElectrodeGridColumns = int.Parse(root.Element("DisplayGridColumns").Value);
                    singleElectrodeArray.ElectrodeGridRows = int.Parse(root.Element("DisplayGridRows").Value);
                    foreach (var electrodeItem in root.Elements("Electrodes").Elements("Electrode"))
                    {
                        var electrode = new InfoElectrode();
                        electrode.ID = Convert.ToInt32(electrodeItem.Element("ID").Value);
                        electrode.WellID = -1;
                        // The label comes straight from the file's Name element rather than being
                        // built from grid numbers.
                        electrode.Label = electrodeItem.Element("Name").Value;
                        var colStr = electrodeItem.Element("DisplayGridColumn").Value;
                        var rowStr = electrodeItem.Element("DisplayGridRow").Value;
                        var x = Convert.ToInt32(colStr);
                        var y = Convert.ToInt32(rowStr);
                        electrode.GridLocation = new Location(x, y);
                        var xStr = electrodeItem.Element("PosX").Value;
                        var yStr = electrodeItem.Element("PosY").Value;
                        // Positions and diameter must be whole integers; text after the number,
                        // such as a unit, throws a FormatException.
                        x = Convert.ToInt32(xStr);
                        y = Convert.ToInt32(yStr);
                        electrode.Location = new Location(x, y);
                        var dStr = electrodeItem.Element("Diameter").Value;
                        electrode.Diameter = Convert.ToInt32(dStr);
                        electrode.Material = InfoElectrode.enMaterial.Unknown;

                        var et = electrodeItem.Element("ElectrodeType").Value;
                        // The match is exact and case-sensitive. Any other type string skips the
                        // electrode without error, and "RecordingStimulation" puts the same object
                        // in both lists.
                        switch (et)
                        {
                            case "Recording":
                                singleElectrodeArray.RecordingElectrodes.Add(electrode);
                                break;
                            case "Stimulation":
                                singleElectrodeArray.StimulationElectrodes.Add(electrode);
                                break;
                            case "RecordingStimulation":
                                singleElectrodeArray.RecordingElectrodes.Add(electrode);
                                singleElectrodeArray.StimulationElectrodes.Add(electrode);
                                break;
                        }

                    }
                }
                catch
                {
                    throw new FieldAccessException("Wrong layout file.");
                }
            }
            return singleElectrodeArray;
        }

        public PlateInfo LoadPlateLayout(string fileName, InfoWell electrodeLayout, Dictionary<int, InfoPlate.MEACh> channelMap)
        {
            PlateInfo plateInfo = new PlateInfo();
            plateInfo.Wells = new Dictionary<int, InfoWell>();
            XDocument xDocument = XDocument.Load(fileName);
            // The same root name as the electrode layout is accepted, so one file can supply both
            // sections. On a mismatch an empty Wells dictionary is returned, and WellCount, Rows
            // and Columns stay 0.
            if (xDocument.Root != null && xDocument.Root.Name == "BranelorMeaLayout")
            {
                try
                {
                    var root = xDocument.Root.Element("Multiwell");
                    // WellCount, Rows and Columns are copied from the file as written, so they can
                    // differ from the number of Array elements actually added to Wells.
                    plateInfo.WellCount = Convert.ToInt32(root.Element("NumberOfArrays").Value);
                    plateInfo.Rows = Convert.ToInt32(root.Element("ArrayGridRows").Value);
                    plateInfo.Columns = Convert.ToInt32(root.Element("ArrayGridColumns").Value);
                    var electrodeArrays = root.Element("ElectrodeArrays").Elements("Array");

                    foreach (var item in electrodeArrays)
                    {
                        var plateWell = new InfoWell();
                        // ArrayIndex becomes both the well ID and the dictionary key. A repeated
                        // index makes Wells.Add throw, reported as "Wrong layout file."
                        plateWell.ID = Convert.ToInt32(item.Element("ArrayIndex").Value);
                        var xStr = item.Element("ArrayGridColumn").Value;
                        var yStr = item.Element("ArrayGridRow").Value;
                        var x = Convert.ToInt32(xStr);
                        var y = Convert.ToInt32(yStr);
                        plateWell.GridLocation = new Location(x, y);
                        plateWell.Label = item.Element("ArrayName").Value;
                        plateWell.ElectrodeGridColumns = electrodeLayout.ElectrodeGridColumns;
                        plateWell.ElectrodeGridRows = electrodeLayout.ElectrodeGridRows;
                        plateWell.RecordingElectrodes = new List<InfoElectrode>();
                        plateWell.StimulationElectrodes = new List<InfoElectrode>();

                        // Each well gets new electrode objects and new Location instances, stamped
                        // with this well's ID, so changes in one well never reach the template or
                        // another well.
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
                catch
                {
                    throw new FieldAccessException("Wrong layout file.");
                }
            }
            return plateInfo;
        }
    }

    /// <summary>
    /// Filled by the layout readers; Wells is null until a reader assigns it. Both readers shown
    /// create the dictionary before doing anything else.
    /// </summary>
    internal class PlateInfo
    {
        /// <summary>
        /// Total number of wells in this array
        /// </summary>
        public int WellCount { get; set; }

        /// <summary>
        /// Number of columnsin this array
        /// </summary>
        public int Columns { get; set; }

        /// <summary>
        /// Number of rows in this array.
        /// </summary>
        public int Rows { get; set; }

        /// <summary>
        /// Actual list of wells in this array.
        /// </summary>
        public Dictionary<int, InfoWell> Wells { get; set; }
    }
}
