/*
 * Describes one high-pass or low-pass filter setting as a cut-off in millihertz plus family,
 * order, band and an inverted flag. HighPassFromChannel and LowPassFromChannel build it from an
 * InfoChannel's filter fields. ToString and FilterFamilyString turn it into display text, and
 * Write and Read save and restore it as a versioned XML element. A value of -1 or Unknown means
 * the setting was not supplied, while a frequency of 0 is shown as off. Write and Read use the
 * same element and child names, so a written summary reads back into the same field values.
 */
using System;
using System.Xml;
using Branelor.DataStream;

namespace GalmeNex
{
    public class FilterSummary
    {
        private const string name = "FilterSummary";
        private const int writeVersion = 1;
        /// <summary>
        /// Marks an inverted family in channel filter type strings. Both FromChannel methods strip
        /// it before parsing and FilterFamilyString appends it again, so "Bessel (Inverted)" maps
        /// to Bessel with Inverted set, and back.
        /// </summary>
        private const string invertedString = " (Inverted)";
        
        public enum enFilterFamily
        {
            Unknown = 0,
            Bessel,
            Butterworth,
            RC
        }

        public enum enFilterBand
        {
            Unknown = 0,
            Highpass,
            Lowpass,
            Notch
        }

        /// <summary>
        /// The cut-off is stored as whole millihertz, and Frequency converts it to hertz, so 1500
        /// gives 1.5.
        /// </summary>
        public int FrequencymHz { get; set; }
        public double Frequency
        {
            get { return FrequencymHz / 1000.0; }
        }

        public int Order { get; set; }
        public bool Custom { get; set; }
        public bool Inverted { get; set; }
        public enFilterFamily FilterFamily { get; set; }
        public enFilterBand Band { get; set; }
 
        public FilterSummary()
        {
            // Every field starts as not set. ToString treats 0, not this -1, as a filter that is
            // off.
            FrequencymHz = -1;
            Order = -1;
            Custom = false;
            Inverted = false;
            FilterFamily = enFilterFamily.Unknown;
            Band = enFilterBand.Unknown;
        }

        public FilterSummary(int frequencymHz)
        {
            FrequencymHz = frequencymHz;
            Order = -1;
            Custom = false;
            Inverted = false;
            FilterFamily = enFilterFamily.Unknown;
            Band = enFilterBand.Unknown;
        }

        /// <summary>
        /// A null channel gives a default summary whose only set field is the band. Otherwise the
        /// cut-off in hertz is multiplied by 1000 and truncated to int, so 0.1 Hz becomes 100 mHz.
        /// A type string containing the inverted suffix sets Inverted, and only the remainder is
        /// parsed. A name that matches no family leaves FilterFamily as Unknown instead of failing.
        /// </summary>
        public static FilterSummary HighPassFromChannel(InfoChannel channel)
        {
            if (channel == null)
            {
                return new FilterSummary { Band = enFilterBand.Highpass };
            }

            var retVal = new FilterSummary((int)(channel.HighPassFilterCutOffFrequency * 1000)) {Band = enFilterBand.Highpass};
            if (channel.HighPassFilterType.Contains(invertedString))
            {
                retVal.Inverted = true;
                if (Enum.TryParse(channel.HighPassFilterType.Replace(invertedString, ""), out enFilterFamily format))
                {
                    retVal.FilterFamily = format;
                }
            }
            else
            {
                if (Enum.TryParse(channel.HighPassFilterType, out enFilterFamily family))
                {
                    retVal.FilterFamily = family;
                }
            }

            retVal.Custom = false;
            retVal.Order = channel.HighPassFilterOrder;
            
            return retVal;
        }

        /// <summary>
        /// Mirrors HighPassFromChannel using the channel's low-pass cut-off, type and order, with
        /// the same null, inverted and unknown-family handling.
        /// </summary>
        public static FilterSummary LowPassFromChannel(InfoChannel channel)
        {
            if (channel == null)
            {
                return new FilterSummary { Band = enFilterBand.Lowpass};
            }
            
            var retVal = new FilterSummary((int)(channel.LowPassFilterCutOffFrequency * 1000)) { Band = enFilterBand.Lowpass};
            if (channel.LowPassFilterType.Contains(invertedString))
            {
                retVal.Inverted = true;
                if (Enum.TryParse(channel.LowPassFilterType.Replace(invertedString, ""), out enFilterFamily format))
                {
                    retVal.FilterFamily = format;
                }
            }
            else
            {
                if (Enum.TryParse(channel.LowPassFilterType, out enFilterFamily family))
                {
                    retVal.FilterFamily = family;
                }
            }

            retVal.Custom = false;
            retVal.Order = channel.LowPassFilterOrder;

            return retVal;
        }

        public override string ToString()
        {
            // Any other value is shown in hertz with at most one decimal, so 2000 gives "2 Hz" and
            // 1500 gives "1.5 Hz".
            if (FrequencymHz == 0)
            {
                return "Off";
            }
            return $"{FrequencymHz / 1000.0:0.#} Hz";
        }

        public string FilterFamilyString()
        {
            var retVal = FilterFamily.ToString();
            if (Inverted)
            {
                retVal += invertedString;
            }
            return retVal;
        }

        /// <summary>
        /// Dereferences other at once, so a null argument throws before any field changes.
        /// </summary>
        public void Copy(FilterSummary other)
        {
            FrequencymHz = other.FrequencymHz;
            Band = other.Band;
            Custom = other.Custom;
            FilterFamily = other.FilterFamily;
            Inverted = other.Inverted;
            Order = other.Order;
        }
        
        /// <summary>
        /// The first Read moves to the next node and IsStartElement skips whitespace, so the next
        /// content must be a FilterSummary start element or FieldAccessException is thrown. The
        /// loop then runs to the matching end element, taking children in any order. It ignores
        /// unknown names and empty elements, so those fields keep their current values. Malformed
        /// numbers, booleans or enum names throw from the Parse calls.
        /// </summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                int writeVersion = int.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new FieldAccessException("Cannot read FilterSummary settings from settings file.");
            }

            while (reader.Read())
            {
                // End of this element
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (reader.Name == "FrequencymHz")
                    {
                        FrequencymHz = int.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "Band")
                    {
                        Band = (enFilterBand)Enum.Parse(typeof(enFilterBand), reader.ReadString());
                    }
                    else if (reader.Name == "Custom")
                    {
                        Custom = bool.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "FilterFamily")
                    {
                        FilterFamily = (enFilterFamily)Enum.Parse(typeof(enFilterFamily), reader.ReadString());
                    }
                    else if (reader.Name == "Inverted")
                    {
                        Inverted = bool.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "Order")
                    {
                        Order = int.Parse(reader.ReadString());
                    }
                }
            }
        }

        /// <summary>
        /// Writes enums and bools by name so the Parse calls in Read can turn them back into
        /// values.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("FrequencymHz", FrequencymHz.ToString());
            writer.WriteElementString("Band", Band.ToString());
            writer.WriteElementString("Custom", Custom.ToString());
            writer.WriteElementString("FilterFamily", FilterFamily.ToString());
            writer.WriteElementString("Inverted", Inverted.ToString());
            writer.WriteElementString("Order", Order.ToString());
            writer.WriteEndElement();
        }
    }

}
