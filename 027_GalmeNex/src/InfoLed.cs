/*
 * Holds the identity and current and timing limits of one stimulation LED, and saves or restores
 * them as a versioned XML element. Write emits every field as text. Read accepts that element in
 * any field order and, for files older than version 4, derives the color from the name.
 * IDFromString turns either a numeric ID or a color name into an ID. Copy makes a separate
 * instance whose color values and location are not shared with the source.
 */
using System;
using System.Xml;
using Branelor.DataStream;
using System.Linq;

namespace GalmeNex
{
    public class InfoLed
    {
        private const int writeVersion = 4;
        private const string className = "InfoLed";

        public string Name { get; set; }
        /// <summary>
        /// A three-element array created once by the constructor and never replaced, so Copy and
        /// Read fill it element by element.
        /// </summary>
        public int[] Color { get; }
        public int Wavelength { get; set; }
        public long MaxCurrent { get; set; }
        public long MaxDurationForMaxCurrent { get; set; }
        public long MaxContinuousCurrent { get; set; }
        public int MaxDutyCycleForMaxCurrent { get; set; }

        public long MinCurrent { get; set; }
        public Location Location { get; set; }
        public int ID { get; private set; }

        public InfoLed(int id)
        {
            Name = "LED";
            Color = new int[3];
            Wavelength = 0;
            MaxCurrent = 0;
            MaxContinuousCurrent = 0;
            MaxDurationForMaxCurrent = 0;
            MinCurrent = 0;
            // Read overwrites only the limits that appear in the file; the rest keep these
            // starting values.
            MaxDutyCycleForMaxCurrent = 10;
            Location = new Location(0,0);
            ID = id;
        }

        /// <summary>
        /// Gives the result its own color values and a new Location, so later changes to either LED
        /// leave the other untouched.
        /// </summary>
        public static InfoLed Copy(InfoLed source)
        {
            var r = new InfoLed(source.ID) {Name = source.Name};
            for (int i = 0; i < source.Color.Length; i++)
            {
                r.Color[i] = source.Color[i];
            }
            r.Wavelength = source.Wavelength;
            r.MaxCurrent = source.MaxCurrent;
            r.MinCurrent = source.MinCurrent;
            r.MaxContinuousCurrent = source.MaxContinuousCurrent;
            r.MaxDurationForMaxCurrent = source.MaxDurationForMaxCurrent;
	        r.MaxDutyCycleForMaxCurrent = source.MaxDutyCycleForMaxCurrent;
            r.Location = new Location(source.Location.X, source.Location.Y);
            return r;
        }

        /// <summary>
        /// A numeric string is used as the ID directly, so "5" gives 5. Otherwise Red, Green and
        /// Blue are checked in that order and give 0, 1 or 2. A string matching none returns 0,
        /// because TryParse leaves the out value at 0 on failure.
        /// </summary>
        public static int IDFromString(string ledString)
        {
            if (!int.TryParse(ledString, out int id))
            {
                if (ledString.Contains("Red"))
                {
                    id = 0;
                }
                else if (ledString.Contains("Green"))
                {
                    id = 1;
                }
                else if (ledString.Contains("Blue"))
                {
                    id = 2;
                }
            }
            return id;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(className);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("Color", string.Join(",", Color));
            writer.WriteElementString("Wavelength", Wavelength.ToString());
            writer.WriteElementString("MaxCurrent", MaxCurrent.ToString());
            writer.WriteElementString("MinCurrent", MinCurrent.ToString());
            writer.WriteElementString("MaxContinuousCurrent", MaxContinuousCurrent.ToString());
            writer.WriteElementString("MaxDurationForMaxCurrent", MaxDurationForMaxCurrent.ToString());
            writer.WriteElementString("MaxDutyCycleForMaxCurrent", MaxDutyCycleForMaxCurrent.ToString());
            writer.WriteElementString("LocationX", Location.X.ToString());
            writer.WriteElementString("LocationY", Location.Y.ToString());
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            // Shadows the class constant with the version from the file. A missing Version
            // attribute makes int.Parse throw.
            int writeVersion = 4;
            if (className == reader.Name)
            {
                writeVersion = int.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new FieldAccessException("Cannot read InfoLed settings from settings file.");
            }
            while (reader.Read())
            {
                // End of this element
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == className)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (reader.Name == "Name")
                    {
                        Name = reader.ReadString();
                        // Files before version 4 have no Color element, so the color comes from
                        // the name. Names other than Red, Green or Blue leave Color unchanged.
                        if (writeVersion < 4)
                        {
                            // led colors did not exist and were added to version 4
                            switch (Name)
                            {
                                case "Red":
                                    Color[0] = 255;
                                    Color[1] = 0;
                                    Color[2] = 0;
                                    break;
                                case "Green":
                                    Color[0] = 0;
                                    Color[1] = 255;
                                    Color[2] = 0;
                                    break;
                                case "Blue":
                                    Color[0] = 0;
                                    Color[1] = 0;
                                    Color[2] = 255;
                                    break;
                            }
                        }
                    }
                    else if (reader.Name == "Model")
                    {
                        // Model elements identify the LED by a string mapped through IDFromString,
                        // while the ID element below is parsed as a plain integer.
                        ID = IDFromString(reader.ReadString());
                    }
                    else if (reader.Name == "Color")
                    {
                        // Comma-separated components such as "255,0,0" fill Color in order. Fewer
                        // than three parts leave the remaining entries unchanged, and more than
                        // three throw IndexOutOfRangeException.
                        var parts = reader.ReadString().Split(',');
                        for (int i = 0; i < parts.Length; i++)
                        {
                            Color[i] = int.Parse(parts[i]);
                        }
                    }
                    else if (reader.Name == "Wavelength")
                    {
                        Wavelength = int.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "MaxCurrent")
                    {
                        MaxCurrent = long.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "MinCurrent")
                    {
                        MinCurrent = long.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "MaxContinuousCurrent")
                    {
                        MaxContinuousCurrent = long.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "MaxDurationForMaxCurrent")
                    {
                        MaxDurationForMaxCurrent = long.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "MaxDutyCycleForMaxCurrent")
                    {
                        MaxDutyCycleForMaxCurrent = int.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "LocationX")
                    {
                        // Assigns into the existing Location object, so anything else holding that
                        // object sees the new coordinates.
                        Location.X = int.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "LocationY")
                    {
                        Location.Y = int.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "ID")
                    {
                        ID = int.Parse(reader.ReadString());
                    }
                }
            }
        }
    }
}
