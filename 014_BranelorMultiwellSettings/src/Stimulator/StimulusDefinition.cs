/*
 * Describes one stimulation pulse: two phases with duration and amplitude, the gap between pulses,
 * a sync-out extension and optional bursts. It also holds the stimulator tick and the voltage and
 * current ranges. The constructor supplies fixed defaults. Initialize overrides them from the
 * device tick and ranges, the application and the stimulation mode. Copy duplicates every
 * property, and Write and Read store them as one XML element. Read takes the three hardware values
 * only when isAnalyzer is true; otherwise they keep what the constructor or Initialize set.
 */
using System;
using System.Linq;
using System.Xml;

namespace Branelor.Multiwell.Settings.Stimulator
{
    public class StimulusDefinition : IBurstStimulusDefinition
    {
        private const string name = "StimulusDefinition";
        private const int writeVersion = 5;

        public bool StimulusSymmetric { get; set; }

        public long StimulusPhase1Duration { get; set; }

        public long StimulusPhase2Duration { get; set; }

        public long StimulusPhase1Amplitude { get; set; }

        public long StimulusPhase2Amplitude { get; set; }

        public long InterPulseIntervalDuration { get; set; }

        public bool SyncOutOn { get; set; }

        public long SyncOutExtension { get; set; }

        public bool BurstStimulationOn { get; set; }

        public int BurstPulseCount { get; set; }

        public long InterBurstIntervalDuration { get; set; }

        /// <summary>
        /// Private setters: these three change only in the constructor, Initialize, Copy, and Read
        /// when isAnalyzer is true.
        /// </summary>
        public int StimulatorTick { get; private set; }

        public long StimulatorVoltageRange { get; private set; }

        public long StimulatorCurrentRange { get; private set; }

        public StimulusDefinition()
        {
            // These defaults equal what Initialize gives a Cardio setup in voltage mode with tick
            // 20: durations 1000, amplitudes -1000000 and 1000000, and sync extension 300.
            this.StimulusSymmetric = true;
            this.StimulusPhase1Duration = 1000;
            this.StimulusPhase2Duration = 1000;
            this.StimulusPhase1Amplitude = -1000000;
            this.StimulusPhase2Amplitude = 1000000;
            this.InterPulseIntervalDuration = 1000000;
            this.SyncOutOn = false;
            this.SyncOutExtension = 300;
            this.BurstStimulationOn = false;
            this.BurstPulseCount = 10;
            this.InterBurstIntervalDuration = 10000000;

            this.StimulatorTick = 20;
            this.StimulatorVoltageRange = 10000000;
            this.StimulatorCurrentRange = 1000000;
        }

        public void Initialize(MultiwellSettings.enApplication application,
                               StimulatorSettings.enStimulationMode stimulationMode,
                               int stimulatorTick,
                               long stimulatorVoltageRange,
                               long stimulatorCurrentRange)
        {
            this.StimulatorTick = stimulatorTick;

            // Only ticks 20 and 40 have a sync extension (300 = 15 × 20, 320 = 8 × 40); any other
            // tick leaves SyncOutExtension at its current value.
            switch (stimulatorTick)
            {
                case 20:
                    this.SyncOutExtension = 300;
                    break;
                case 40:
                    this.SyncOutExtension = 320;
                    break;
                default:
                    break;
            }

            this.StimulatorVoltageRange = stimulatorVoltageRange;
            this.StimulatorCurrentRange = stimulatorCurrentRange;

            // Applications other than Cardio and Neuro get only the tick, sync extension and
            // ranges updated, and their pulse shape stays as it was.
            if (application == MultiwellSettings.enApplication.Cardio)
            {
                this.StimulusPhase1Duration = 1000;
                this.StimulusPhase2Duration = 1000;
                // Current mode uses ±50000 and any other mode ±1000000, with phase 1 negative and
                // phase 2 positive; the Neuro branch repeats this rule. The symmetry, interval and
                // burst settings are left untouched.
                this.StimulusPhase1Amplitude = (stimulationMode == StimulatorSettings.enStimulationMode.Current)
                    ? -50000
                    : -1000000;
                this.StimulusPhase2Amplitude = (stimulationMode == StimulatorSettings.enStimulationMode.Current)
                    ? 50000
                    : 1000000;
            }

            if (application == MultiwellSettings.enApplication.Neuro)
            {
                // Neuro uses shorter phases tied to the tick: 100 (5 × 20) for tick 20 and 120 (3
                // × 40) for tick 40. For any other tick the durations keep their previous values,
                // which may be the 1000 defaults.
                switch (stimulatorTick)
                {
                    case 20:
                        this.StimulusPhase1Duration = 100;
                        this.StimulusPhase2Duration = 100;
                        break;
                    case 40:
                        this.StimulusPhase1Duration = 120;
                        this.StimulusPhase2Duration = 120;
                        break;
                }

                this.StimulusPhase1Amplitude = (stimulationMode == StimulatorSettings.enStimulationMode.Current)
                    ? -50000
                    : -1000000;
                this.StimulusPhase2Amplitude = (stimulationMode == StimulatorSettings.enStimulationMode.Current)
                    ? 50000
                    : 1000000;
            }
        }

        public void Copy(StimulusDefinition source)
        {
            this.StimulusSymmetric = source.StimulusSymmetric;
            this.StimulusPhase1Duration = source.StimulusPhase1Duration;
            this.StimulusPhase2Duration = source.StimulusPhase2Duration;
            this.StimulusPhase1Amplitude = source.StimulusPhase1Amplitude;
            this.StimulusPhase2Amplitude = source.StimulusPhase2Amplitude;
            this.InterPulseIntervalDuration = source.InterPulseIntervalDuration;
            this.SyncOutOn = source.SyncOutOn;
            this.SyncOutExtension = source.SyncOutExtension;
            this.BurstStimulationOn = source.BurstStimulationOn;
            this.BurstPulseCount = source.BurstPulseCount;
            this.InterBurstIntervalDuration = source.InterBurstIntervalDuration;
            // Copies the hardware values unconditionally, unlike Read, which takes them only when
            // isAnalyzer is true.
            this.StimulatorTick = source.StimulatorTick;
            this.StimulatorVoltageRange = source.StimulatorVoltageRange;
            this.StimulatorCurrentRange = source.StimulatorCurrentRange;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            // Read does not look at this attribute, so every version is parsed by the same element
            // names.
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("Symmetric", StimulusSymmetric.ToString());
            writer.WriteElementString("Phase1Amplitude", StimulusPhase1Amplitude.ToString());
            writer.WriteElementString("Phase1Duration", StimulusPhase1Duration.ToString());
            writer.WriteElementString("Phase2Amplitude", StimulusPhase2Amplitude.ToString());
            writer.WriteElementString("Phase2Duration", StimulusPhase2Duration.ToString());
            writer.WriteElementString("InterPulseInterval", InterPulseIntervalDuration.ToString());
            writer.WriteElementString("SyncOutOn", SyncOutOn.ToString());
            writer.WriteElementString("SyncOutExtension", SyncOutExtension.ToString());
            writer.WriteElementString("BurstStimulationOn", BurstStimulationOn.ToString());
            writer.WriteElementString("BurstPulseCount", BurstPulseCount.ToString());
            writer.WriteElementString("InterBurstIntervalDuration", InterBurstIntervalDuration.ToString());
            writer.WriteElementString("StimulatorTick", StimulatorTick.ToString());
            writer.WriteElementString("StimulatorVoltageRange", StimulatorVoltageRange.ToString());
            writer.WriteElementString("StimulatorCurrentRange", StimulatorCurrentRange.ToString());


            writer.WriteEndElement();
        }

        public void Read(XmlReader reader, bool isAnalyzer)
        {
            // Advances one node before checking, so the reader must sit just before the
            // StimulusDefinition start element; any other name throws.
            reader.Read();
            reader.IsStartElement();
            if (name != reader.Name)
            {
                throw new FieldAccessException("Cannot read stimulus definition from settings file.");
            }
            // Elements may come in any order. Absent or empty ones leave the current value,
            // unknown ones are ignored, and the loop ends at the matching end element.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (reader.Name == "Symmetric") StimulusSymmetric = bool.Parse(reader.ReadString());
                    else if (reader.Name == "Phase1Amplitude") StimulusPhase1Amplitude = long.Parse(reader.ReadString());
                    else if (reader.Name == "Phase1Duration") StimulusPhase1Duration = long.Parse(reader.ReadString());
                    else if (reader.Name == "Phase2Amplitude") StimulusPhase2Amplitude = long.Parse(reader.ReadString());
                    else if (reader.Name == "Phase2Duration") StimulusPhase2Duration = long.Parse(reader.ReadString());
                    else if (reader.Name == "InterPulseInterval") InterPulseIntervalDuration = long.Parse(reader.ReadString());
                    else if (reader.Name == "SyncOutOn") SyncOutOn = bool.Parse(reader.ReadString());
                    else if (reader.Name == "SyncOutExtension") SyncOutExtension = long.Parse(reader.ReadString());
                    else if (reader.Name == "BurstStimulationOn") BurstStimulationOn = bool.Parse(reader.ReadString());
                    else if (reader.Name == "BurstPulseCount") BurstPulseCount = int.Parse(reader.ReadString());
                    else if (reader.Name == "InterBurstIntervalDuration") InterBurstIntervalDuration = long.Parse(reader.ReadString());
                    else if (reader.Name == "StimulatorTick")
                    {
                        // The value is parsed even when discarded, so a malformed number still
                        // throws. Only an analyzer caller takes the file's tick, and others keep
                        // the tick from the constructor or Initialize; the two ranges below follow
                        // the same rule.
                        int tick = int.Parse(reader.ReadString());
                        if (isAnalyzer)
                        {
                            this.StimulatorTick = tick;
                        }
                    }
                    else if (reader.Name == "StimulatorVoltageRange")
                    {
                        long range = long.Parse(reader.ReadString());
                        if (isAnalyzer)
                        {
                            this.StimulatorVoltageRange = range;
                        }
                    }
                    else if (reader.Name == "StimulatorCurrentRange")
                    {
                        long range = long.Parse(reader.ReadString());
                        if (isAnalyzer)
                        {
                            this.StimulatorCurrentRange = range;
                        }
                    }
                }
            }
        }
    }
}
