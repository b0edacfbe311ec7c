/*
 * Holds, for each experiment phase, whether the stimulator runs in it and with what timing, plus
 * whether start and stop follow the protocol or manual control. Entries live in a dictionary keyed
 * by phase. The constructor fills Pipet, WashIn, Test and Pause with defaults, and Copy and Read
 * replace the whole set. Write emits version 4, with all entries nested under a counted
 * PhaseTimings element. Read accepts that layout, the flat version 1 layout through ReadV1, and
 * versions 2 and 3, which get a default Pause entry appended.
 */
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Xml;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.Settings.Stimulator
{
    public class StimulatorTiming
    {
        public enum enStimulatorStartStopMode
        {
            Manual,
            Protocol
        }

        public enum enStimulatorExperimentPhase
        {
            Pipet,
            WashIn,
            Test,
            Pause,
            Undefined
        }

        public enum enStimulatorTiming
        {
            Continuous,
            Timer,
            Once
        }

        private const string name = "StimulatorTiming";
        private const int writeVersion = 4;

        public enStimulatorStartStopMode StartStopMode { get; set; }

        /// <summary>
        /// Getter only, so the dictionary object is never swapped; Copy and Read clear and refill
        /// it in place, and any holder of a reference sees the new entries.
        /// </summary>
        public Dictionary<enStimulatorExperimentPhase, StimulatorPhaseTiming> PhaseTiming { get; }

        public StimulatorTiming()
        {
            // The defaults enable only Test. All four phases run Continuous for 30 s, converted by
            // Convert.Time, from offset 0, and Undefined gets no entry.
            StartStopMode = enStimulatorStartStopMode.Protocol;

            PhaseTiming = new Dictionary<enStimulatorExperimentPhase, StimulatorPhaseTiming>();
            PhaseTiming.Add(enStimulatorExperimentPhase.Pipet, new StimulatorPhaseTiming(enStimulatorExperimentPhase.Pipet, "Pipet"));
            PhaseTiming[enStimulatorExperimentPhase.Pipet].Enabled = false;
            PhaseTiming[enStimulatorExperimentPhase.Pipet].Timing = enStimulatorTiming.Continuous;
            PhaseTiming[enStimulatorExperimentPhase.Pipet].Duration = Convert.Time("30 s");
            PhaseTiming[enStimulatorExperimentPhase.Pipet].StartOffset = 0;

            PhaseTiming.Add(enStimulatorExperimentPhase.WashIn, new StimulatorPhaseTiming(enStimulatorExperimentPhase.WashIn, "Wash-In"));
            PhaseTiming[enStimulatorExperimentPhase.WashIn].Enabled = false;
            PhaseTiming[enStimulatorExperimentPhase.WashIn].Timing = enStimulatorTiming.Continuous;
            PhaseTiming[enStimulatorExperimentPhase.WashIn].Duration = Convert.Time("30 s");
            PhaseTiming[enStimulatorExperimentPhase.WashIn].StartOffset = 0;

            PhaseTiming.Add(enStimulatorExperimentPhase.Test, new StimulatorPhaseTiming(enStimulatorExperimentPhase.Test, "Test and Control"));
            PhaseTiming[enStimulatorExperimentPhase.Test].Enabled = true;
            PhaseTiming[enStimulatorExperimentPhase.Test].Timing = enStimulatorTiming.Continuous;
            PhaseTiming[enStimulatorExperimentPhase.Test].Duration = Convert.Time("30 s");
            PhaseTiming[enStimulatorExperimentPhase.Test].StartOffset = 0;

            PhaseTiming.Add(enStimulatorExperimentPhase.Pause, new StimulatorPhaseTiming(enStimulatorExperimentPhase.Pause, "Pause"));
            PhaseTiming[enStimulatorExperimentPhase.Pause].Enabled = false;
            PhaseTiming[enStimulatorExperimentPhase.Pause].Timing = enStimulatorTiming.Continuous;
            PhaseTiming[enStimulatorExperimentPhase.Pause].Duration = Convert.Time("30 s");
            PhaseTiming[enStimulatorExperimentPhase.Pause].StartOffset = 0;
        }

        public void Copy(StimulatorTiming source)
        {
            StartStopMode = source.StartStopMode;

            // Each source entry is rebuilt as a new StimulatorPhaseTiming and filled by its own
            // Copy, so the two objects end up holding separate entry objects.
            PhaseTiming.Clear();

            foreach (enStimulatorExperimentPhase key in source.PhaseTiming.Keys)
            {
                PhaseTiming.Add(key, new StimulatorPhaseTiming(key, source.PhaseTiming[key].ExperimentPhaseName));
                PhaseTiming[key].Copy(source.PhaseTiming[key]);
            }
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("StartStopMode", StartStopMode.ToString());

            writer.WriteStartElement("PhaseTimings");
            // Count tells Read how many entries to consume; entries are written in the
            // dictionary's enumeration order, each by its own Write.
            writer.WriteAttributeString("Count", PhaseTiming.Count.ToString());
            foreach (StimulatorPhaseTiming item in PhaseTiming.Values) item.Write(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // Does not advance first, so the reader must already be on the StimulatorTiming start
            // element; any other name throws.
            reader.IsStartElement();
            int version;
            if (name == reader.Name)
            {
                // The Version attribute must be present and numeric; it picks the parsing path and
                // decides below whether Pause is added.
                version = int.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new FieldAccessException("Cannot read stimulator timing from settings file.");
            }
            if (version == 1)
            {
                ReadV1(reader);
            }
            else
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    {
                        break;
                    }
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if (reader.Name == "StartStopMode") StartStopMode = (enStimulatorStartStopMode)Enum.Parse(typeof(enStimulatorStartStopMode), reader.ReadString());
                        else if (reader.Name == "PhaseTimings")
                        {
                            // Drops the constructor's defaults so only the file's entries remain.
                            // One Read moves past the PhaseTimings start to the first child, and
                            // each entry's Read is then expected to consume its own element,
                            // exactly Count times.
                            PhaseTiming.Clear();
                            int count = int.Parse(reader.GetAttribute("Count"));
                            reader.Read();
                            for (int i = 0; i < count; i++)
                            {
                                // Pipet and the empty name are only constructor arguments. The key
                                // is the ExperimentPhase the entry holds after its own Read, and a
                                // phase that appears twice makes Dictionary.Add throw.
                                StimulatorPhaseTiming newPhaseTiming = new StimulatorPhaseTiming(enStimulatorExperimentPhase.Pipet, string.Empty);
                                newPhaseTiming.Read(reader);
                                PhaseTiming.Add(newPhaseTiming.ExperimentPhase, newPhaseTiming);
                            }
                        }
                    }
                }
            }

            // Versions 1 to 3 get a Pause entry with the constructor's defaults after parsing; a
            // version 4 element must bring its own.
            if (version < 4)
            {
                PhaseTiming.Add(enStimulatorExperimentPhase.Pause, new StimulatorPhaseTiming(enStimulatorExperimentPhase.Pause, "Pause"));
                PhaseTiming[enStimulatorExperimentPhase.Pause].Enabled = false;
                PhaseTiming[enStimulatorExperimentPhase.Pause].Timing = enStimulatorTiming.Continuous;
                PhaseTiming[enStimulatorExperimentPhase.Pause].Duration = Convert.Time("30 s");
                PhaseTiming[enStimulatorExperimentPhase.Pause].StartOffset = 0;
            }
        }

        private void ReadV1(XmlReader reader)
        {
            // The version 1 layout has three phases as flat sibling elements. They are created
            // here with StimulatorPhaseTiming's own defaults and overwritten field by field from
            // whichever elements are present, and Read adds Pause afterwards.
            PhaseTiming.Clear();

            PhaseTiming.Add(enStimulatorExperimentPhase.Pipet, new StimulatorPhaseTiming(enStimulatorExperimentPhase.Pipet, "Pipet"));
            PhaseTiming.Add(enStimulatorExperimentPhase.WashIn, new StimulatorPhaseTiming(enStimulatorExperimentPhase.WashIn, "Wash-In"));
            PhaseTiming.Add(enStimulatorExperimentPhase.Test, new StimulatorPhaseTiming(enStimulatorExperimentPhase.Test, "Test and Control"));


            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // Durations here are parsed as plain long numbers, not through Convert.Time,
                    // and any element missing from the file leaves that field at the new entry's
                    // default.
                    if (reader.Name == "StartStopMode") StartStopMode = (enStimulatorStartStopMode)Enum.Parse(typeof(enStimulatorStartStopMode), reader.ReadString());
                    else if (reader.Name == "StimulatePipetPhase") PhaseTiming[enStimulatorExperimentPhase.Pipet].Enabled = bool.Parse(reader.ReadString());
                    else if (reader.Name == "StimulatePipetPhaseTiming") PhaseTiming[enStimulatorExperimentPhase.Pipet].Timing = (enStimulatorTiming)Enum.Parse(typeof(enStimulatorTiming), reader.ReadString());
                    else if (reader.Name == "StimulatePipetPhaseDuration") PhaseTiming[enStimulatorExperimentPhase.Pipet].Duration = long.Parse(reader.ReadString());
                    else if (reader.Name == "StimulateWashInPhase") PhaseTiming[enStimulatorExperimentPhase.WashIn].Enabled = bool.Parse(reader.ReadString());
                    else if (reader.Name == "StimulateWashInPhaseTiming") PhaseTiming[enStimulatorExperimentPhase.WashIn].Timing = (enStimulatorTiming)Enum.Parse(typeof(enStimulatorTiming), reader.ReadString());
                    else if (reader.Name == "StimulateWashInPhaseDuration") PhaseTiming[enStimulatorExperimentPhase.WashIn].Duration = long.Parse(reader.ReadString());
                    else if (reader.Name == "StimulateTestPhase") PhaseTiming[enStimulatorExperimentPhase.Test].Enabled = bool.Parse(reader.ReadString());
                    else if (reader.Name == "StimulateTestPhaseTiming") PhaseTiming[enStimulatorExperimentPhase.Test].Timing = (enStimulatorTiming)Enum.Parse(typeof(enStimulatorTiming), reader.ReadString());
                    else if (reader.Name == "StimulateTestPhaseDuration") PhaseTiming[enStimulatorExperimentPhase.Test].Duration = long.Parse(reader.ReadString());
                }
            }

        }
    }
}
