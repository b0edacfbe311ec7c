/*
 * Keeps an ordered list of per-LED pulse elements, the burst settings, and a map from LED ID to
 * the set of well IDs that LED is enabled for, and saves all of it to XML and reads it back. Each
 * element raises its own change event on every property set. The sequence subscribes to that event
 * when an element goes through Add and re-raises it as EvtSequenceChanged. So Add, MoveElement and
 * edits to subscribed elements reach listeners, while Clear, the indexer setter and well or burst
 * edits stay silent. Read rebuilds the sequence through Clear and Add, so parsed elements are
 * subscribed the same way as added ones.
 */
using Branelor.Tools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.Multiwell.Settings.Stimulator
{
    /// <summary>
    /// Enumeration yields the elements in list order, which is also the order Write emits them and
    /// the order GetLedPulseDefinition searches them.
    /// </summary>
    public class LedStimulusLedSequence : IEnumerable<LedStimulusLedSequenceElement>, IBurstStimulusDefinition, ILedStimulusDefinition
    {
        /// <summary>
        /// Root element name; Read throws if the reader is positioned on any other name.
        /// </summary>
        private const string name = "LedStimulusLedSequence";
        /// <summary>
        /// Written as the Version attribute; the Read shown here does not inspect it.
        /// </summary>
        private const int writeVersion = 1;

        /// <summary>
        /// List position is what MoveElement changes and what Write preserves.
        /// </summary>
        private List<LedStimulusLedSequenceElement> elements;

        public int Count { get { return elements.Count; } }
        public bool BurstStimulationOn { get; set; }
        public int BurstPulseCount { get; set; }
        public long InterBurstIntervalDuration { get; set; }
        public long InterRepeatIntervalDuration { get; set; }
        /// <summary>
        /// Keyed by LED ID; each set holds the well IDs for which that LED is enabled. Entries with
        /// empty sets can exist, because EnableLedForWell creates the set even when disabling.
        /// </summary>
        public Dictionary<int, HashSet<int>> ActiveWells { get; set; }

        /// <summary>
        /// Raised by Add, MoveElement and any property change of a subscribed element; not raised
        /// by Clear, the indexer setter, or changes to burst settings or wells.
        /// </summary>
        public event EventHandler EvtSequenceChanged;

        /// <summary>
        /// Starts empty with bursts off, 10 pulses per burst, and both intervals converted from
        /// one-second text by Branelor.Tools.Convert.Time.
        /// </summary>
        public LedStimulusLedSequence()
        {
            elements = new List<LedStimulusLedSequenceElement>();
            BurstStimulationOn = false;
            BurstPulseCount = 10;
            InterBurstIntervalDuration = Branelor.Tools.Convert.Time("1 s");
            InterRepeatIntervalDuration = Branelor.Tools.Convert.Time("1 s");
            ActiveWells = new Dictionary<int, HashSet<int>>();
        }

        #region IEnumerable

        public IEnumerator<LedStimulusLedSequenceElement> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable

        /// <summary>
        /// Subscribes before storing, so later property changes on the element surface as
        /// EvtSequenceChanged. Adding the same instance twice subscribes twice and doubles the
        /// forwarded events.
        /// </summary>
        public void Add(LedStimulusLedSequenceElement element)
        {
            element.EvtElementChanged += OnElementChanged;
            elements.Add(element);
            EvtSequenceChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Re-raises with this sequence as sender, not the element.
        /// </summary>
        private void OnElementChanged(object sender, EventArgs e) { EvtSequenceChanged?.Invoke(this, EventArgs.Empty); }

        /// <summary>
        /// The setter replaces the slot without subscribing the new element or raising
        /// EvtSequenceChanged, so changes made to that element are not forwarded.
        /// </summary>
        public LedStimulusLedSequenceElement this[int i] { get { return elements[i]; } set { elements[i] = value; } }

        /// <summary>
        /// Sums Duration plus Pause over enabled elements only, then adds one inter-repeat
        /// interval. For example, enabled elements (2, 10) and (3, 20), a disabled (5, 5) and an
        /// interval of 100 give 12 + 23 + 100 = 135. An empty sequence returns just the interval.
        /// </summary>
        public long GetTotalDurationUntilFirstRepeat()
        {
            return elements.Where(x => x.Enabled).Sum(x => x.Duration + x.Pause) + InterRepeatIntervalDuration;
        }

        /// <summary>
        /// An out-of-range index returns without an event. Removal happens before insertion, so
        /// indexTo addresses the shortened list: moving index 0 to 2 in [A, B, C] gives [B, C],
        /// then [B, C, A]. Remove takes the first matching entry, which matters only if one
        /// instance appears twice.
        /// </summary>
        public void MoveElement(int indexFrom, int indexTo)
        {
            if (indexFrom < 0 || indexFrom >= elements.Count || indexTo < 0 || indexTo >= elements.Count)
                return;
            var elem = elements[indexFrom];
            elements.Remove(elem);
            elements.Insert(indexTo, elem);
            EvtSequenceChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Resets only elements and wells; burst settings keep their values and no
        /// EvtSequenceChanged is raised.
        /// </summary>
        public void Clear()
        {
            elements.Clear();
            ActiveWells.Clear();
        }

        /// <summary>
        /// ActiveWells is copied into independent sets, so later well edits on either object do not
        /// show in the other. The elements are the source's own instances and are now subscribed by this
        /// sequence too.
        /// </summary>
        public void Copy(LedStimulusLedSequence source)
        {
            elements.Clear();
            // A fresh dictionary replaces the current one, so an outside reference to the old
            // ActiveWells keeps its old contents.
            ActiveWells = source.ActiveWells.ToDictionary(x => x.Key, x => new HashSet<int>(x.Value));
            // Each element goes through Add, which raises EvtSequenceChanged once per element.
            foreach (var element in source)
            {
                Add(element);
            }
            BurstStimulationOn = source.BurstStimulationOn;
            BurstPulseCount = source.BurstPulseCount;
            InterBurstIntervalDuration = source.InterBurstIntervalDuration;
            InterRepeatIntervalDuration = source.InterRepeatIntervalDuration;
        }

        #region ISettings

        /// <summary>
        /// Emits the burst values, then ActiveWells, then LedSequence. The Count attributes written
        /// here drive the loops in Read. LED keys follow dictionary order, and well IDs are sorted
        /// ascending within each LED.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("BurstStimulationOn", BurstStimulationOn.ToString());
            writer.WriteElementString("BurstPulseCount", BurstPulseCount.ToString());
            writer.WriteElementString("InterBurstIntervalDuration", InterBurstIntervalDuration.ToString());
            writer.WriteElementString("InterRepeatIntervalDuration", InterRepeatIntervalDuration.ToString());

            writer.WriteStartElement("ActiveWells");
            writer.WriteAttributeString("Count", ActiveWells.Count.ToString());
            foreach (var item in ActiveWells.Keys)
            {
                writer.WriteStartElement("ActiveWellsPerLed");
                writer.WriteAttributeString("Led", item.ToString());
                writer.WriteAttributeString("Count", ActiveWells[item].Count.ToString());
                foreach (var elem in ActiveWells[item].OrderBy(x => x))
                {
                    writer.WriteElementString("WellID", elem.ToString());
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("LedSequence");
            writer.WriteAttributeString("Count", Count.ToString());
            foreach (var element in this)
            {
                element.Write(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }


        /// <summary>
        /// Expects the reader on the start element or on whitespace before it: IsStartElement moves
        /// to content, then a name mismatch throws FieldAccessException. Elements and wells are
        /// cleared first, so children absent from the file leave none behind, while absent burst
        /// values keep their current values. Parsing stops at the matching end tag.
        /// </summary>
        public void Read(XmlReader reader)
        {
            Clear();

            reader.IsStartElement();
            ActiveWells.Clear();
            if (name != reader.Name)
                throw new FieldAccessException("Cannot read LedStimulusLedSequence from settings file.");
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;
                // Empty elements are skipped, so an ActiveWells or LedSequence block written with
                // Count 0 as a self-closing tag is passed over.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (reader.Name == "BurstStimulationOn")
                    {
                        BurstStimulationOn = bool.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "BurstPulseCount")
                    {
                        BurstPulseCount = int.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "InterBurstIntervalDuration")
                    {
                        InterBurstIntervalDuration = long.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "InterRepeatIntervalDuration")
                    {
                        InterRepeatIntervalDuration = long.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "ActiveWells")
                    {
                        // Reads one ActiveWellsPerLed block per counted LED. Each inner loop
                        // advances to that block's start, creates its set, collects the WellID
                        // children, and stops at the block's end tag.
                        var count = int.Parse(reader.GetAttribute("Count"));
                        for (var i = 0; i < count; i++)
                        {
                            reader.IsStartElement();
                            var led = -1;
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "ActiveWellsPerLed")
                                    break;
                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "ActiveWellsPerLed")
                                {
                                    led = InfoLed.IDFromString(reader.GetAttribute("Led"));
                                    // Add throws ArgumentException if the same LED appears twice
                                    // in the file.
                                    ActiveWells.Add(led, new HashSet<int>());
                                    // A zero-count block was written self-closing and has no end
                                    // tag, so the loop must break here; otherwise it would run on
                                    // into the following elements.
                                    if (int.Parse(reader.GetAttribute("Count")) == 0)
                                        break;
                                }
                                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.Name == "WellID")
                                {
                                    var id = int.Parse(reader.ReadString());
                                    ActiveWells[led].Add(id);
                                }
                            }
                        }
                    }
                    else if (reader.Name == "LedSequence")
                    {
                        // Each element's Read advances the reader itself. Add runs after Read, so
                        // property sets made during parsing are not forwarded, and one
                        // EvtSequenceChanged fires per element.
                        var count = int.Parse(reader.GetAttribute("Count"));
                        for (var i = 0; i < count; i++)
                        {
                            // Led is overwritten by Read from the element's Led attribute.
                            LedStimulusLedSequenceElement elem = new LedStimulusLedSequenceElement(-1);
                            elem.Read(reader);
                            Add(elem);
                        }
                    }
                }
            }
        }

        #endregion ISettings

        #region ILedStimulusDefition

        /// <summary>
        /// Applies EnableLedForWell to each well in list order; a duplicate ID has no extra effect
        /// because the sets ignore it.
        /// </summary>
        public void EnableLedForWells(List<int> wellIDs, int led, bool enable)
        {
            foreach (var wellID in wellIDs)
            {
                EnableLedForWell(wellID, led, enable);
            }
        }

        /// <summary>
        /// Creates the LED's set on demand even when disabling, so disabling a well for an unknown
        /// LED leaves an empty set that Write emits with Count 0. Repeating the same enable or
        /// disable changes nothing.
        /// </summary>
        public void EnableLedForWell(int wellID, int led, bool enable)
        {
            if (!ActiveWells.ContainsKey(led))
                ActiveWells[led] = new HashSet<int>();
            if (enable)
            {
                ActiveWells[led].Add(wellID);
            }
            else
            {
                ActiveWells[led].Remove(wellID);
            }
        }

        /// <summary>
        /// An LED with no entry counts as inactive for every well.
        /// </summary>
        public bool IsLedActiveForWell(int wellID, int led)
        {
            if (!ActiveWells.ContainsKey(led)) return false;
            return ActiveWells[led].Contains(wellID);
        }

        /// <summary>
        /// Returns the LEDs enabled in the LED Sequence
        /// </summary>
        /// <returns></returns>
        public IEnumerable<int> GetEnabledLeds()
        {
            // Follows sequence order, and an LED present in several elements appears once per
            // element.
            return this.Where(x => x.Enabled).Select(x => x.Led);
        }

        /// <summary>
        /// Returns the LEDs disabled in the LED Sequence
        /// </summary>
        /// <returns></returns>
        public IEnumerable<int> GetDisabledLeds()
        {
            return this.Where(x => !x.Enabled).Select(x => x.Led);
        }

        public ISingleLedPulse GetLedPulseDefinition(int led)
        {
            // Returns the first element with that LED, or null when none matches; a disabled
            // element is still returned.
            return this.FirstOrDefault(x => x.Led == led);
        }

        #endregion

        /// <summary>
        /// True if any LED's set contains the well, whether or not that LED's element is enabled or
        /// present in the sequence.
        /// </summary>
        public bool IsWellActive(int wellID)
        {
            return ActiveWells.Values.Any(x => x.Contains(wellID));
        }
    }

    /// <summary>
    /// Holds one LED's pulse. Every property setter except Led raises EvtElementChanged, which the
    /// owning sequence forwards.
    /// </summary>
    public class LedStimulusLedSequenceElement : ISingleLedPulse
    {
        private const string name = "LedStimulusLedSequenceElement";
        private const int writeVersion = 1;
        private long amplitude;
        private long duration;
        private long pause;
        private bool enabled;

        /// <summary>
        /// Set only by the constructor and Read, and changing it raises no event.
        /// </summary>
        public int Led { get; private set; }
        public long Amplitude { get { return amplitude; } set { amplitude = value; EvtElementChanged?.Invoke(this, EventArgs.Empty); } }
        public long Duration { get { return duration; } set { duration = value; EvtElementChanged?.Invoke(this, EventArgs.Empty); } }
        public long Pause { get { return pause; } set { pause = value; EvtElementChanged?.Invoke(this, EventArgs.Empty); } }
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                EvtElementChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler EvtElementChanged;

        /// <summary>
        /// Defaults go through the setters, but nothing is subscribed yet, so no event reaches a
        /// sequence. Duration and Pause are converted from millisecond text.
        /// </summary>
        public LedStimulusLedSequenceElement(int led)
        {
            Led = led;
            Amplitude = 10000000;
            Duration = Branelor.Tools.Convert.Time("2 ms");
            Pause = Branelor.Tools.Convert.Time("1000 ms");
            Enabled = true;
        }

        #region ISettings

        /// <summary>
        /// Led goes in an attribute and the four values go in child elements, matching what Read
        /// looks for.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteAttributeString("Led", Led.ToString());

            writer.WriteElementString("Amplitude", Amplitude.ToString());
            writer.WriteElementString("Duration", Duration.ToString());
            writer.WriteElementString("Pause", Pause.ToString());
            writer.WriteElementString("Enabled", Enabled.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Starts with reader.Read() to step off the previous node (the LedSequence start tag or
        /// the prior element's end tag), then IsStartElement skips whitespace to this element; a
        /// different name throws. Missing children keep their current values, and the loop ends at
        /// this element's end tag.
        /// </summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            if (name != reader.Name)
                throw new FieldAccessException("Cannot read LedStimulusLedSequenceElement from settings file.");
            Led = InfoLed.IDFromString(reader.GetAttribute("Led"));
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (reader.Name == "Amplitude")
                    {
                        Amplitude = long.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "Duration")
                    {
                        Duration = long.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "Pause")
                    {
                        Pause = long.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "Enabled")
                    {
                        Enabled = bool.Parse(reader.ReadString());
                    }
                }
            }
        }

        #endregion ISettings
    }
}
