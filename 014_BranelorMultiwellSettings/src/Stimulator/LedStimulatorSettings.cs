/*
 * Holds LED stimulator settings with two stimulus definitions, a sequential sequence and an
 * independent per-LED set. UseIndependentStimulus selects which of the two StimulusDefinition,
 * GetPatternDuration and HasDefinition use. Initialize fills both definitions and an identity
 * SyncOut-to-DigIn table from a stimulator's LEDs. Write emits the sequence, the independent set,
 * timing, the stimulator, the table and the flag in that order, and ReadInternal reads them back
 * in that order, branching on the stored Version. Read parses into a temporary instance and copies
 * only on success, so a failed read leaves this one unchanged.
 */
using Branelor.Tools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.Settings.Stimulator
{
    public class LedStimulatorSettings : IStimulatorSettings
    {
        private const int writeVersion = 5;
        private const string name = "LedStimulatorSettings";
        /// <summary>
        /// Set only on the temporary instance created by Read, and used by ReadInternal to compare
        /// plate layouts against the stimulator already held.
        /// </summary>
        private InfoLedStimulator existingStimulator;

        /// <summary>
        /// Settings for a single sequential stimulus
        /// </summary>
        public LedStimulusLedSequence StimulusDefinitionSequential { get; }

        /// <summary>
        /// Settings for an independent stimulus
        /// </summary>
        public LedStimulusDefinition StimulusDefinitionIndependent { get; }

        public ILedStimulusDefinition StimulusDefinition
        {
            get
            {
                if (UseIndependentStimulus) return StimulusDefinitionIndependent;
                else return StimulusDefinitionSequential;
            }
        }

        /// <summary>
        /// Timing for timing relative to the timeline
        /// </summary>
        public StimulatorTiming Timing { get; }

        /// <summary>
        /// Optionally changes the default implicit assignment from "SyncOut number to the respective
        /// digin number" to a custom assignment table
        /// </summary>
        public Dictionary<int, int> SyncOutToDigInAssignment { get; }

        /// <summary>
        /// False until Initialize, Copy or a read sets it.
        /// </summary>
        public bool UseIndependentStimulus { get; set; } = false;

        public InfoLedStimulator LedStimulator { get; }

        public string DeviceName { get; set; }
        public bool Blanking { get; set; }
        public bool DedicatedElectrodes { get; set; }
        public StimulusDefinition StimulusPattern { get; }
        public List<int> StimulationElectrodeIDsDefinedPattern { get; set; }
        public List<int> StimulationElectrodeIDsInvertedPattern { get; set; }
        public StimulatorSettings.enStimulationMode StimulationMode { get; set; }
        public bool FromImportedFile { get; set; }
        public ImportedStimulusDefinition ImportedStimulusDefinition { get; set; }

        public LedStimulatorSettings()
        {
            StimulusDefinitionSequential = new LedStimulusLedSequence();
            StimulusDefinitionIndependent = new LedStimulusDefinition();
            Timing = new StimulatorTiming();
            LedStimulator = new InfoLedStimulator();
            SyncOutToDigInAssignment = new Dictionary<int, int>();
        }

        public void Initialize(InfoLedStimulator stimulator)
        {
            // Both definitions and the table are emptied first, so Initialize replaces rather than
            // merges.
            StimulusDefinitionSequential.Clear();
            StimulusDefinitionIndependent.Clear();
            SyncOutToDigInAssignment.Clear();

            // The independent set is prepared with LED IDs in ascending order, while the sequence
            // below gets one element per LED in the stimulator's own order.
            StimulusDefinitionIndependent.Initialize(stimulator.Leds.OrderBy(x=>x.ID).Select(x=>x.ID).ToList());
            LedStimulator.Copy(stimulator);
            foreach (InfoLed led in stimulator.Leds)
            {
                LedStimulusLedSequenceElement pattern = GetDefaultSequencePattern(led);
                StimulusDefinitionSequential.Add(pattern);
                // Each LED starts mapped to the DigIn with its own ID, and gets a default
                // independent stimulus keyed by that ID.
                SyncOutToDigInAssignment[led.ID] = led.ID;
                StimulusDefinitionIndependent.Stimuli[led.ID] = GetDefaultIndependentPattern(led);
            }

            // Every plate layout other than Plate_24W_Optostim starts with independent stimuli.
            UseIndependentStimulus = stimulator.StimulatorPlate.PlateLayout != InfoPlate.enPlateLayout.Plate_24W_Optostim;
        }

        private LedStimulusLedSequenceElement GetDefaultSequencePattern(InfoLed led)
        {
            return new LedStimulusLedSequenceElement(led.ID)
            {
                Amplitude = 10000000
            };
        }

        private LedStimulusLedDefinition GetDefaultIndependentPattern(InfoLed led)
        {
            return new LedStimulusLedDefinition(led.ID)
            {
                Amplitude = 10000000
            };
        }

        public long GetPatternDuration()
        {
            if (UseIndependentStimulus)
            {
                // Max throws on an empty sequence, so the case with no enabled LED returns 0
                // first. Otherwise the longest enabled duration up to the first repeat is the
                // pattern duration.
                if (StimulusDefinitionIndependent.Stimuli.Values.All(x => !x.Enabled)) return 0;
                return StimulusDefinitionIndependent.Stimuli.Values.Where(x => x.Enabled).Max(x => x.GetTotalDurationUntilFirstRepeat());
            }
            else
            {
                long duration = StimulusDefinitionSequential.GetTotalDurationUntilFirstRepeat();
                if (StimulusDefinitionSequential.BurstStimulationOn)
                {
                    // One inter-repeat interval is taken off the single duration, which is then
                    // counted BurstPulseCount times. One inter-repeat interval is added between
                    // neighbouring pulses, plus one inter-burst interval. Example: duration 100,
                    // inter-repeat 20, count 3, inter-burst 50 gives (100-20)*3 + 20*2 + 50 = 330.
                    return (duration - StimulusDefinitionSequential.InterRepeatIntervalDuration) * StimulusDefinitionSequential.BurstPulseCount 
                        + StimulusDefinitionSequential.InterRepeatIntervalDuration * (StimulusDefinitionSequential.BurstPulseCount - 1)
                        + StimulusDefinitionSequential.InterBurstIntervalDuration;
                }
                return duration;
            }
        }

        public bool HasDefinition()
        {
            // Only the active definition is checked.
            if (UseIndependentStimulus) return StimulusDefinitionIndependent.Stimuli.Count > 0;
            else return StimulusDefinitionSequential.Count > 0;
        }


        public void Copy(LedStimulatorSettings source)
        {
            // Only the definitions, flag, timing, stimulator and table are copied; DeviceName,
            // Blanking and the other settable properties keep their values.
            StimulusDefinitionSequential.Copy(source.StimulusDefinitionSequential);
            StimulusDefinitionIndependent.Copy(source.StimulusDefinitionIndependent);
            UseIndependentStimulus = source.UseIndependentStimulus;
            Timing.Copy(source.Timing);
            LedStimulator.Copy(source.LedStimulator);
            // The table is cleared and refilled, so keys missing in the source do not survive.
            SyncOutToDigInAssignment.Clear();
            foreach (KeyValuePair<int, int> entry in source.SyncOutToDigInAssignment)
            {
                SyncOutToDigInAssignment.Add(entry.Key, entry.Value);
            }
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            // Write each stimulus pattern (with delay and repetitions)
            StimulusDefinitionSequential.Write(writer);
            StimulusDefinitionIndependent.Write(writer);

            // Timing
            Timing.Write(writer);

            // Led Stimulator
            LedStimulator.Write(writer);

            // Keys go out as plain integers under "Led", and ReadInternal turns them back with
            // InfoLed.IDFromString.
            writer.WriteStartElement("SyncOutToDigInAssignment");
            writer.WriteAttributeString("Count", SyncOutToDigInAssignment.Count.ToString());
            foreach (KeyValuePair<int, int> item in SyncOutToDigInAssignment)
            {
                writer.WriteStartElement("Assignment");
                writer.WriteAttributeString("Led", item.Key.ToString());
                writer.WriteAttributeString("DigIn", item.Value.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Written last as an element, and ReadInternal picks it up in its final loop.
            writer.WriteElementString("UseIndependentStimulus", this.UseIndependentStimulus.ToString());

            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            try
            {
                // The temporary instance receives this instance's stimulator as
                // existingStimulator, so the layout check in ReadInternal compares against it.
                var settings = new LedStimulatorSettings();
                settings.existingStimulator = LedStimulator;
                settings.ReadInternal(reader);
                // Reached only when ReadInternal finished without throwing.
                Copy(settings);
            }
            catch (Exception e)
            {
                // Any failure, including a layout mismatch or a wrong root name, only writes a
                // console line.
                Console.WriteLine("Can't read LED stimulator settings: " + e.Message);
            }
        }

        private void ReadInternal(XmlReader reader)
        {
            // The result of IsStartElement is discarded; the check that decides is the name
            // comparison below.
            reader.Read(); reader.IsStartElement();
            int version;
            if (name == reader.Name)
            {
                version = Int32.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new System.FieldAccessException("Cannot read LedStimulator settings from settings file.");
            }

            reader.Read(); StimulusDefinitionSequential.Read(reader);
            reader.Read();
            // The independent definition is present only from Version 4 on; lower versions go
            // straight from the sequence to timing.
            if (version > 3)
            {
                StimulusDefinitionIndependent.Read(reader);
                reader.Read();
            }
            Timing.Read(reader);

            // Versions 2 to 4 store a bare Leds list, whose entries are appended to
            // LedStimulator.Leds until the Leds end tag or an empty Leds element. Version 1 and
            // Versions 5 and above store a complete stimulator, read in the else branch.
            if (version > 1 && version < 5) // Independent of timing is new in 99.xxx.13. stimulator version 2
            {
                while (reader.Read())
                {
                    if ((reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == "Leds") ||
                        (reader.NodeType == System.Xml.XmlNodeType.Element && reader.IsEmptyElement && reader.Name == "Leds")) break;
                    if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "Leds")
                    {
                        int count = Int32.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < count; i++)
                        {
                            InfoLed dummyLed = new InfoLed(-1);
                            dummyLed.Read(reader);
                            LedStimulator.Leds.Add(dummyLed);
                        }
                    }
                }
            }
            else
            {
                var plate = new InfoLedStimulator();
                plate.Read(reader);
                // A stored plate with a different layout is rejected only when the current
                // stimulator already has LEDs; with none, any layout is taken over.
                if (plate.StimulatorPlate.PlateLayout != existingStimulator.StimulatorPlate.PlateLayout && existingStimulator.Leds.Count > 0)
                {
                    throw new Exception("Settings File is not valid for this stimulator!");
                }
                LedStimulator.Copy(plate);
            }

            // From Version 3 on, the SyncOut-to-DigIn table replaces the defaults. Each of the
            // Count entries is read by advancing exactly one node, so the Assignment elements must
            // follow each other directly.
            if (version > 2) // Mapping to custom syncout is new in 99.xxx.20 (stimulator version 3)
            {
                SyncOutToDigInAssignment.Clear();
                while (reader.Read())
                {
                    if ((reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == "SyncOutToDigInAssignment") ||
                        (reader.NodeType == System.Xml.XmlNodeType.Element && reader.IsEmptyElement && reader.Name == "SyncOutToDigInAssignment")) break;

                    if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "SyncOutToDigInAssignment")
                    {
                        int count = Int32.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < count; i++)
                        {
                            reader.Read(); reader.IsStartElement();
                            int led = InfoLed.IDFromString(reader.GetAttribute("Led"));
                            int digIn = Int32.Parse(reader.GetAttribute("DigIn"));
                            SyncOutToDigInAssignment[led] = digIn;
                        }
                    }
                }
            }

            // Reads on to this element's end tag; if no UseIndependentStimulus element appears,
            // the flag stays false from the fresh instance.
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == name) break;
                if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "UseIndependentStimulus") UseIndependentStimulus = Boolean.Parse(reader.ReadString());
            }


            if (version > 1 && version < 5) // Conversion of stimulator and settings from 24-well to 24-2 no longer needed
            {
                // With independent stimuli, 3 LEDs call Initialize24Well and 1 LED calls
                // Initialize96Well1Leds, and any other count is left as read. With sequential
                // stimuli, Initialize96Well3Leds runs whatever the count.
                if (UseIndependentStimulus)
                {
                    if (LedStimulator.Leds.Count == 3)
                    {
                        LedStimulator.Initialize24Well();
                    }
                    else if (LedStimulator.Leds.Count == 1)
                    {
                        LedStimulator.Initialize96Well1Leds();
                    }
                }
                else
                {
                    LedStimulator.Initialize96Well3Leds();
                }
            }
        }

    }
}
