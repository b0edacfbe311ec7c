// Stand-in for Branelor.TChart.FastLine (the maker's library, not served): SettingsFastLine, the settings
// of a FastLine chart: sample tick and x span (µs), the units of the x axis and of the signal, and the
// settings of each trace, keyed by trace ID.
using System;
using System.Collections.Generic;
using System.Xml;
using Branelor.DataStream;

namespace Branelor.TChart.FastLine
{
    public class SettingsFastLine : Branelor.InstrumentBase.Settings
    {
        private const int writeVersion = 1;
        private const string name = "SettingsFastLine";

        public long Tick { get; set; } = 100;

        public class ResetEventArgs : EventArgs
        {
            public ResetEventArgs(SettingsFastLine settings)
            {
                Settings = settings;
            }

            public SettingsFastLine Settings { get; }
        }

        private long xAxesSpan = 5000000;

        /// <summary>Whether incoming data move the x axis; off, the caller sets the axis.</summary>
        public bool UpdateXAxes { get; set; } = true;

        /// <summary>Raised when XAxesSpan changes while Notify is on.</summary>
        public event Action<ResetEventArgs> EvtXAxesSpan;

        public long XAxesSpan
        {
            get { return xAxesSpan; }
            set
            {
                xAxesSpan = value;
                if (Notify)
                    EvtXAxesSpan?.Invoke(new ResetEventArgs(this));
            }
        }

        public Unit XAxesUnit { get; set; } = new Unit(enUnit.Time, 0);

        public Unit SignalUnit { get; set; } = new Unit(enUnit.Volt, -12);

        /// <summary>The unit of the time stamps (µs).</summary>
        public Unit SignalTimeUnit { get; set; } = new Unit(enUnit.MicroSeconds, -6);

        public Dictionary<int, SettingsTrace> SettingsTrace { get; } = new Dictionary<int, SettingsTrace>();

        /// <summary>From time stamps (SignalTimeUnit, µs) to x axis values in XAxesUnit, e.g. 0.001 for ms.</summary>
        public double XAxisUnitFactor => Math.Pow(10, SignalTimeUnit.Exponent - XAxesUnit.Exponent);

        public void Copy(SettingsFastLine source)
        {
            Tick = source.Tick;
            XAxesSpan = source.XAxesSpan;
            XAxesUnit = new Unit(source.XAxesUnit.Type, source.XAxesUnit.Exponent);
            SignalUnit = new Unit(source.SignalUnit.Type, source.SignalUnit.Exponent);
            Version = source.Version;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("Tick", Tick.ToString());
            WriteAxes(writer);
            writer.WriteEndElement();
        }

        /// <summary>Writes the axis settings only, as an element that Read accepts.</summary>
        public void WriteAxesSettings(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            WriteAxes(writer);
            writer.WriteEndElement();
        }

        private void WriteAxes(XmlWriter writer)
        {
            writer.WriteElementString("XAxesSpan", XAxesSpan.ToString());
            writer.WriteElementString("XAxesUnit", XAxesUnit.Type + " " + XAxesUnit.Exponent);
            writer.WriteElementString("SignalUnit", SignalUnit.Type + " " + SignalUnit.Exponent);
        }

        /// <summary>
        /// Reads the element that Write wrote, starting on the node before it; missing or empty
        /// elements keep their current values.
        /// </summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            if (reader.Name != name)
                throw new FieldAccessException("Cannot read FastLine settings from settings file.");
            string version = reader.GetAttribute("Version");
            Version = version == null ? 1 : int.Parse(version);

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (reader.Name == "Tick")
                        Tick = long.Parse(reader.ReadString());
                    else if (reader.Name == "XAxesSpan")
                        XAxesSpan = long.Parse(reader.ReadString());
                    else if (reader.Name == "XAxesUnit")
                        XAxesUnit = ParseUnit(reader.ReadString());
                    else if (reader.Name == "SignalUnit")
                        SignalUnit = ParseUnit(reader.ReadString());
                }
            }
        }

        private static Unit ParseUnit(string text)
        {
            string[] parts = text.Split(' ');
            return new Unit((enUnit)Enum.Parse(typeof(enUnit), parts[0]), int.Parse(parts[1]));
        }
    }
}
