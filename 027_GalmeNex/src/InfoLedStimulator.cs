/*
 * Describes an LED stimulator: its plate layout, per-LED limits, overall current and timing
 * limits, serial number and firmware versions. Each Initialize method sets the plate layout, sync
 * mode, well count and LED count together. GetLedInWell and GetLedInfo look LEDs up by ID, and
 * Copy duplicates another stimulator without sharing its LED objects or dictionary. Write and Read
 * store the state as a versioned XML element, nesting each LED through InfoLed's own Write and
 * Read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace GalmeNex
{
    public class InfoLedStimulator
    {
        /// <summary>
        /// Initialize96Well3Leds selects Single; Initialize24Well and Initialize96Well1Leds select
        /// OnePerColor.
        /// </summary>
        public enum enSyncChannels
        {
            Single = 0,
            OnePerColor
        };

        private const int writeVersion = 4;
        private const string name = "InfoLedStimulator";

        public int NumWells { get; set; }
        public int NumLeds { get; set; }
        public List<InfoLed> Leds { get; }
        public long TotalMaxCurrent { get; private set; }
        public long TimeResolution { get; private set; }
        public long MinimumInterPulseInterval { get; private set; }
        public InfoPlate StimulatorPlate { get; }
        public enSyncChannels SyncChannels { get; private set; }
        public int MaxPulseRepeats { get; set; }
        public Dictionary<string, string> FirmwareVersions { get; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// SyncChannels is not set here, so it stays at the enum default Single until an Initialize
        /// method, Copy or Read changes it.
        /// </summary>
        public InfoLedStimulator()
        {
            NumWells = 96;
            NumLeds = 288;      // 3Leds/well
            Leds = new List<InfoLed>();
            TotalMaxCurrent = 400000000; // 400mA
            TimeResolution = 1000;       // 1us
            MinimumInterPulseInterval = 0;
            MaxPulseRepeats = 40; 
            FirmwareVersions = new Dictionary<string, string>();
            SerialNumber = "N/A";
            StimulatorPlate = new InfoPlate();
            StimulatorPlate.Initialize(InfoPlate.enPlateLayout.Plate_24W_Optostim);
        }

        public void Initialize96Well3Leds()
        {
            StimulatorPlate.Initialize(InfoPlate.enPlateLayout.Plate_96W_Optostim);
            SyncChannels = enSyncChannels.Single;
            NumWells = 96;
            // Three LEDs per well gives 96 * 3 = 288.
            NumLeds = NumWells * 3;
        }

        public void Initialize24Well()
        {
            StimulatorPlate.Initialize(InfoPlate.enPlateLayout.Plate_24W_Optostim);
            SyncChannels = enSyncChannels.OnePerColor;
            NumWells = 24;
            // Three LEDs per well gives 24 * 3 = 72.
            NumLeds = NumWells * 3;
        }

        public void Initialize96Well1Leds()
        {
            StimulatorPlate.Initialize(InfoPlate.enPlateLayout.Plate_96W_Optostim_Single);
            SyncChannels = enSyncChannels.OnePerColor;
            NumWells = 96;
            // One LED per well, so the LED count equals the well count of 96.
            NumLeds = NumWells;
        }

        /// <summary>
        /// Returns the channel ID of the stimulation electrode that the LED ID indexes in the given
        /// well. The LED ID must match an entry in Leds, so every call throws while Leds is empty.
        /// An unknown well ID also throws ArgumentException.
        /// </summary>
        public int GetLedInWell(int wellID, int led)
        {
            if (Leds.All(x => x.ID != led))
            {
                throw new ArgumentException("LED ID not found");
            }
            if (StimulatorPlate.Wells.ContainsKey(wellID))
            {
                return StimulatorPlate.Wells[wellID].StimulationElectrodes[led].ChannelID;
            }
            throw new ArgumentException("Well not found");
        }

        public InfoLed GetLedInfo(int id)
        {
            // Returns the first LED with a matching ID, so any later duplicate is never returned.
            var ledInfo =  Leds.FirstOrDefault(x => x.ID == id);
            if (ledInfo != null)
            {
                return ledInfo;
            }
            throw new ArgumentException("LED not found");
        }

        /// <summary>
        /// Duplicates LEDs with InfoLed.Copy and re-adds firmware entries one by one, so neither
        /// list items nor dictionary are shared with source. The plate is re-initialized from the
        /// source's layout, not copied object by object.
        /// </summary>
        public void Copy(InfoLedStimulator source)
        {
            NumWells = source.NumWells;
            NumLeds = source.NumLeds;
            Leds.Clear();

            foreach (var led in source.Leds)
            {
                Leds.Add(InfoLed.Copy(led));
            }
            TotalMaxCurrent = source.TotalMaxCurrent;
            TimeResolution =source.TimeResolution;
            MinimumInterPulseInterval = source.MinimumInterPulseInterval;
            StimulatorPlate.Initialize(source.StimulatorPlate.PlateLayout);
            MaxPulseRepeats = source.MaxPulseRepeats;
            SyncChannels = source.SyncChannels;
            SerialNumber = source.SerialNumber;
            FirmwareVersions.Clear();
            foreach (var kv in source.FirmwareVersions)
            {
                FirmwareVersions.Add(kv.Key, kv.Value);
            }
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("SerialNumber", SerialNumber);
            // Each firmware entry becomes an FwVersion child keyed by a Destination attribute,
            // with the entry count on the parent.
            writer.WriteStartElement("FirmwareVersions");
            writer.WriteAttributeString("Count", FirmwareVersions.Count.ToString());
            foreach (var version in FirmwareVersions)
            {
                writer.WriteStartElement("FwVersion");
                writer.WriteAttributeString("Destination", version.Key);
                writer.WriteString(version.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteElementString("NumWells", NumWells.ToString());
            writer.WriteElementString("NumLeds", NumLeds.ToString());
            // Read uses this Count to decide how many nested InfoLed elements to consume.
            writer.WriteStartElement("Leds");
            writer.WriteAttributeString("Count", Leds.Count.ToString());
            foreach (var led in Leds)
            {
                led.Write(writer);
            }
            writer.WriteEndElement();
            writer.WriteElementString("TotalMaxCurrent", TotalMaxCurrent.ToString());
            writer.WriteElementString("TimeResolution", TimeResolution.ToString());
            writer.WriteElementString("MinimumInterPulseInterval", MinimumInterPulseInterval.ToString());
            writer.WriteElementString("StimulatorLayout", StimulatorPlate.PlateLayout.ToString());
            writer.WriteElementString("SyncChannels", SyncChannels.ToString());
            writer.WriteElementString("MaxPulseRepeats", MaxPulseRepeats.ToString());
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // Uses the same entry contract as InfoLed.Read: the next content node must be an
            // InfoLedStimulator start element, or FieldAccessException is thrown.
            reader.Read();
            reader.IsStartElement();
            int writeVersion = 0;
            if (name == reader.Name)
            {
                writeVersion = int.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new FieldAccessException("Cannot read InfoLedStimulator settings from settings file.");
            }

            // Files before version 3 have no MaxPulseRepeats element, so the default of 40 is
            // restored; newer files overwrite it in the loop.
            if (writeVersion < 3)
            {
                MaxPulseRepeats = 40;
            }
            // Drops the existing LEDs so the file's list replaces them instead of extending them.
            Leds.Clear();
            while (reader.Read())
            {
                // End of this element
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (reader.Name == "NumWells")
                    {
                        NumWells = int.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "NumLeds")
                    {
                        NumLeds = int.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "TotalMaxCurrent")
                    {
                        TotalMaxCurrent = long.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "TimeResolution")
                    {
                        TimeResolution = long.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "MinimumInterPulseInterval")
                    {
                        MinimumInterPulseInterval = long.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "StimulatorLayout")
                    {
                        var layout = (InfoPlate.enPlateLayout)Enum.Parse(typeof(InfoPlate.enPlateLayout), reader.ReadString());
                        // The layout is stored by enum name, and the plate is rebuilt from it.
                        StimulatorPlate.Initialize(layout);
                    }
                    else if (reader.Name == "SyncChannels")
                    {
                        SyncChannels = (enSyncChannels)Enum.Parse(typeof(enSyncChannels), reader.ReadString());
                    }
                    else if (reader.Name == "Leds")
                    {
                        // Reads exactly Count LEDs. Each InfoLed.Read advances to the next InfoLed
                        // start element and consumes through its end element. The outer loop then
                        // passes over the Leds end element without acting on it. Each LED's ID
                        // stays -1 unless its ID or Model element sets it.
                        int count = int.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < count; i++)
                        {
                            InfoLed led = new InfoLed(-1);
                            led.Read(reader);
                            Leds.Add(led);
                        }
                    } else if (reader.Name == "MaxPulseRepeats")
                    {
                        MaxPulseRepeats = int.Parse(reader.ReadString());
                    }
                }
            }
        }
    }
}
