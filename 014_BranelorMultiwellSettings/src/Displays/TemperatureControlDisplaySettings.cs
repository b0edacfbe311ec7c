using System;
using System.Xml;
using Branelor.Tools;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.Settings.Displays
{
    /// <summary>Settings for the temperature display.</summary>
    public class TemperatureControlDisplaySettings : InstrumentBase.Settings
    {
        /// <summary>The method to call when settings have changed and the entire display should be set freshly (incl. axis extends).</summary>
        public event EventHandler<ResetEventArgs> EvtReset;

        /// <summary>Current settings write version.</summary>
        private const int writeVersion = 1;

        /// <summary>TemperatureControlDisplaySettings setting XML name.</summary>
        private const string name = "TemperatureControlDisplaySettings";

        /// <summary>The unit used to display the temperature.</summary>
        private enTemperatureUnit temperatureUnit;

        /// <summary>The xAxis span.</summary>
        private long xAxisSpan;

        /// <summary>
        /// Provides unit to be used to display the temperature.
        /// </summary>
        public enum enTemperatureUnit
        {
            /// <summary>Show temperature in degree Celsius (°C).</summary>
            Celsius,

            /// <summary>Show temperature in degree Fahrenheit (°F).</summary>
            Fahrenheit
        }

        /// <summary>Gets or sets the unit to be used for displaying the temperature.</summary>
        public enTemperatureUnit TemperatureUnit
        {
            get => temperatureUnit;
            set
            {
                // Only the unit takes part in Copy, Write and Read; XAxisSpan and MinYRange are
                // kept in memory only.
                temperatureUnit = value;
                if (Notify)
                {
                    EvtTemperatureUnit?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>Gets or sets the xAxis span.</summary>
        public long XAxisSpan
        {
            get => xAxisSpan;
            set
            {
                // The span is in the same time units that Convert.Time gives; the default "60 s"
                // shows one minute.
                xAxisSpan = value;
                if (Notify)
                {
                    EvtXAxisSpan?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>The method to call when the temperature unit has changed.</summary>
        public event EventHandler<ResetEventArgs> EvtTemperatureUnit;

        /// <summary>The method to call when the xAxis span has changed.</summary>
        public event EventHandler<ResetEventArgs> EvtXAxisSpan;

        // The minimum y-range.
        private double minYRange = 6;

        /// <summary>
        /// Gets or sets the minimum y-range. A new value raises EvtMinYRange when Notify is on.
        /// </summary>
        public double MinYRange
        {
            get => minYRange;
            set
            {
                minYRange = value;
                if (Notify)
                {
                    EvtMinYRange?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>The method to call when the y-range has changed.</summary>
        public event EventHandler<ResetEventArgs> EvtMinYRange;

        /// <summary>Initializes a new instance of the <see cref="TemperatureControlDisplaySettings"/> class.</summary>
        public TemperatureControlDisplaySettings()
        {
            // The unit and span are written to the fields directly, while MinYRange goes through
            // its setter, which raises EvtMinYRange only if the base class starts with Notify on.
            temperatureUnit = enTemperatureUnit.Celsius;
            xAxisSpan = Convert.Time("60 s");
            MinYRange = 2;
        }

        /// <summary>Copies the passed Temperature Control Display settings to this instance.</summary>
        /// <param name="source">The settings to be copied in this instance.</param>
        public void Copy(TemperatureControlDisplaySettings source)
        {
            Notify = false;
            // Only the temperature unit is copied; the span and minimum y-range of the target are
            // kept.
            TemperatureUnit = source.TemperatureUnit;
            Notify = true;
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        /// <summary>Writes settings to the passed xml writer.</summary>
        /// <param name="writer">The xml writer to write the data.</param>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            // Only the unit is stored, by member name, so renaming a member of enTemperatureUnit
            // breaks files already saved.
            writer.WriteElementString("TemperatureUnit", TemperatureUnit.ToString());
            writer.WriteEndElement();
        }

        /// <summary>Reads settings from the passed xml reader.</summary>
        /// <param name="reader">The xml reader to read the data.</param>
        /// <exception cref="FieldAccessException">Settings file information could not be read.</exception>
        public void Read(XmlReader reader)
        {
            // As in the other readers, a wrong element name or a missing Version throws and leaves
            // Notify false.
            Notify = false;
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                string version = reader.GetAttribute("Version");
                Version = int.Parse(version);
            }
            else
            {
                throw new FieldAccessException("Cannot read TemperatureControlDisplay settings from settings file.");
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("TemperatureUnit" == reader.Name)
                    {
                        // An unknown unit name makes Enum.Parse throw; the match is
                        // case-sensitive.
                        TemperatureUnit = (enTemperatureUnit)Enum.Parse(typeof(enTemperatureUnit), reader.ReadString());
                    }
                }
            }
            Notify = true;
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        /// <summary>Event parameters.</summary>
        public class ResetEventArgs : EventArgs
        {
            /// <summary>Initializes a new instance of the <see cref="ResetEventArgs"/> class.</summary>
            public ResetEventArgs(TemperatureControlDisplaySettings settings)
            {
                Settings = settings;
            }

            /// <summary>Gets Temperature control display settings that has changed.</summary>
            public TemperatureControlDisplaySettings Settings { get; }
        }
    }
}
