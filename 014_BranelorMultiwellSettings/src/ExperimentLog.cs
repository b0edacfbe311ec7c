using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Branelor.Multiwell.Settings
{
    /// <summary>
    /// MultiWell Experiment Log.
    /// </summary>
    public class ExperimentLog
    {
        /// <summary>
        /// Experiment log event entry.
        /// </summary>
        public class Entry
        {
            /// <summary>
            /// Time of the event log entry.
            /// </summary>
            public DateTime Time { get; private set; }

            /// <summary>
            /// Text of the event log entry.
            /// </summary>
            public string Event { get; private set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="time">Time of log event.</param>
            /// <param name="eventEntry">Text describing the event.</param>
            public Entry(DateTime time, string eventEntry)
            {
                // NOTE: make sure to exported file uses the same string representation for Time
                Time = time;
                Event = eventEntry;
            }
        }

        /// <summary>
        /// Experiment log events.
        /// </summary>
        public List<Entry> LogFileEntries { get; private set; }

        /// <summary>
        /// Element name checked by Read. Because it is a public readonly instance field, it is the
        /// same for every instance unless set at construction.
        /// </summary>
        public readonly string Name = "ExperimentLog";

        const int writeVersion = 1;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ExperimentLog()
        {
            LogFileEntries = new List<Entry>();
        }

        /// <summary>
        /// Create an additional experiment log entry.
        /// </summary>
        /// <param name="time">Time of the event.</param>
        /// <param name="entry">Description of the event.</param>
        public void AddEntry(DateTime time, string entry)
        {
            LogFileEntries.Add(new Entry(time, entry));
        }

        /// <summary>
        /// Clears the experiment log entries.
        /// </summary>
        public void ClearLog()
        {
            LogFileEntries.Clear();
        }

        /// <summary>
        /// Writes the entries to Xml.
        /// </summary>
        /// <param name="writer">Xml output.</param>
        public void Write(XmlWriter writer)
        {
            // Layout: ExperimentLog element (Version attribute) > LogFileEntries (Count attribute)
            // > Entry > Date and Event.
            writer.WriteStartElement(Name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteStartElement("LogFileEntries");
            writer.WriteAttributeString("Count", LogFileEntries.Count.ToString());
            foreach (var entry in LogFileEntries)
            {
                writer.WriteStartElement("Entry");
                // The "s" format is the same in every culture, for example "2024-03-14T13:05:09",
                // so Read gives the same date under any culture.
                writer.WriteElementString("Date", entry.Time.ToString("s")); // NOTE: the format is hard-coded at two places: here and in non-xml export
                writer.WriteElementString("Event", entry.Event);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the entries from Xml.
        /// </summary>
        /// <param name="reader">Xml input.</param>
        public void Read(XmlReader reader)
        {
            // As with the other readers, this skips the parent element first, so the reader must
            // be on the element that encloses ExperimentLog.
            reader.Read();
            reader.IsStartElement();
            if (Name != reader.Name)
            {
                throw new FieldAccessException("Cannot read Experiment Log from settings file.");
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == Name)
                {
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement
                        && "LogFileEntries" == reader.Name)
                {
                    // Loaded entries replace any existing entries rather than being appended to
                    // them.
                    LogFileEntries.Clear();

                    // Each field is reset to its default when an Entry starts, so a missing Date
                    // gives DateTime.MinValue and a missing Event gives an empty string, instead
                    // of carrying values over from the previous entry.
                    DateTime entryTime = new DateTime();
                    string entryEvent = "";
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "LogFileEntries")
                        {
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Entry")
                        {
                            // An entry is added on the closing Entry tag. A self-closing Entry
                            // element fires no end tag and is dropped, and the Count attribute is
                            // not checked against the number of entries read.
                            LogFileEntries.Add(new Entry(entryTime, entryEvent));
                        }
                        else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                        {
                            if ("Entry" == reader.Name)
                            {
                                entryTime = new DateTime();
                                entryEvent = "";

                            }
                            else if ("Date" == reader.Name)
                            {
                                // Older files hold the "G" format of the culture that wrote them,
                                // which is parsed with the current culture; a date that fails
                                // there too throws FormatException, which aborts the whole log read.
                                string date = reader.ReadString();
                                if (!DateTime.TryParseExact(date, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out entryTime))
                                    entryTime = DateTime.Parse(date);
                            }
                            else if ("Event" == reader.Name)
                            {
                                entryEvent = reader.ReadString();
                            }
                        }
                    }
                }
            }
        }
    }
}
