/*
 * Holds the dose-response display's choices: the parameter and y-axis labelling, the display
 * style, normalisation, the column limit, the plate and the well labels. Most setters raise their
 * own event only while the inherited Notify flag is set. Copy and Read turn Notify off, assign
 * values, then raise a single EvtReset. Write and Read round-trip the displayed parameter, display
 * style and normalised flag as one XML element with a Version attribute. The other values live
 * only in memory.
 */
using System;
using System.Collections.Generic;
using Branelor.InstrumentBase;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using System.Xml;

namespace Branelor.Multiwell.Settings.Displays
{
    public class DoseResponseDisplaySettings : Branelor.InstrumentBase.Settings
    {
        public class ResetEventArgs : EventArgs
        {
            public ResetEventArgs(DoseResponseDisplaySettings settings)
            {
                this.Settings = settings;
            }

            public DoseResponseDisplaySettings Settings { get; }
        }

        /// <summary>
        /// Written as the Version attribute. Read stores whatever number it finds in the inherited
        /// Version and does not compare it with this value.
        /// </summary>
        private const int writeVersion = 1;

        public event EventHandler<ResetEventArgs> EvtReset;
        public event EventHandler<ResetEventArgs> EvtParameter;
        public event EventHandler<ResetEventArgs> EvtDisplayStyle;
        public event EventHandler<ResetEventArgs>    EvtNormalized;
        public event EventHandler<ResetEventArgs> EvtMaxNumColumns;
        public event EventHandler<ResetEventArgs> EvtPlate;
        public event EventHandler<ResetEventArgs> EvtWellLabels;

        private int maxNumberOfColumns = 2;
        private InfoPlate plate = new InfoPlate();
        private Dictionary<DoseResponsePlotSettings.enParameter, DoseResponsePlotSettings.YAxisLabeling> yAxisLabels = new Dictionary<DoseResponsePlotSettings.enParameter, DoseResponsePlotSettings.YAxisLabeling>();
        private Dictionary<WellIdentifier, string> wellLabels = new Dictionary<WellIdentifier, string> ();

        /// <summary>
        /// Unlike the Notify-gated setters, this one raises EvtParameter every time, including
        /// inside Copy. The dictionary is stored by reference, not copied.
        /// </summary>
        public Dictionary<DoseResponsePlotSettings.enParameter, DoseResponsePlotSettings.YAxisLabeling> YAxisLabels
        {
            get
            {
                return yAxisLabels;
            }
            set
            {
                yAxisLabels = value;
                EvtParameter?.Invoke(this, new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// The element name that Write emits and that Read requires as its first content node.
        /// </summary>
        const string name = "DoseResponseDisplaySettings";

        DoseResponsePlotSettings.enParameter displayedParameter;
        DoseResponsePlotSettings.enDisplayStyle displayStyle;
        bool normalized;

        public DoseResponsePlotSettings.enParameter DisplayedParameter
        {
            get
            {
                return displayedParameter;
            }
            set
            {
                displayedParameter = value;
                if (Notify)
                {
                    EvtParameter?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        public DoseResponsePlotSettings.enDisplayStyle DisplayStyle
        {
            get
            {
                return displayStyle;
            }
            set
            {
                displayStyle = value;
                if (Notify)
                {
                    EvtDisplayStyle?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }
        public bool Normalized
        {
            get
            {
                return normalized;
            }
            set
            {
                normalized = value;
                if (Notify)
                {
                    EvtNormalized?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }
        /// <summary>
        /// Values of zero or less are ignored without raising an event; for example, setting 0
        /// leaves the default of 2 in place.
        /// </summary>
        public int MaxNumberOfColumns
        {
            get
            {
                return maxNumberOfColumns;
            }
            set
            {
                if (value > 0)
                {
                    maxNumberOfColumns = value;
                    if (Notify)
                    {
                        EvtMaxNumColumns?.Invoke(this, new ResetEventArgs(this));
                    }
                }
            }
        }
        public InfoPlate Plate
        {
            get
            {
                return plate;
            }
            set
            {
                plate = value;
                if (Notify)
                {
                    EvtPlate?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>
        /// Raises EvtWellLabels whether or not Notify is set.
        /// </summary>
        public Dictionary<WellIdentifier, string> WellLabels
        {
            get
            {
                return wellLabels;
            }
            set
            {
                wellLabels = value;
                EvtWellLabels?.Invoke(this, new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// YAxisLabels and Plate are shared with the source by reference. WellLabels is not taken
        /// from the source and keeps its current value.
        /// </summary>
        public void Copy(DoseResponseDisplaySettings source)
        {
            Notify = false;
            YAxisLabels = source.YAxisLabels;
            DisplayedParameter = source.DisplayedParameter;
            DisplayStyle = source.DisplayStyle;
            Normalized = source.Normalized;
            MaxNumberOfColumns = source.MaxNumberOfColumns;
            Plate = source.Plate;
            Notify = true;
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        /// <summary>
        /// Enums are written by member name and the flag as "True" or "False", which are exactly
        /// the forms Read parses back.
        /// </summary>
        public void Write(System.Xml.XmlWriter writer)
        {

            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("DisplayParameter", DisplayedParameter.ToString());
            writer.WriteElementString("DisplayStyle", DisplayStyle.ToString());
            writer.WriteElementString("Normalized", Normalized.ToString());

            writer.WriteEndElement();
        }

        
        /// <summary>
        /// The reader must sit just before this settings element. A different element name throws
        /// FieldAccessException.
        /// </summary>
        public void Read(System.Xml.XmlReader reader)
        {
            Notify = false;
            reader.Read();
            // Called for its side effect of skipping whitespace and comments to the next content
            // node; the name check below does the validation.
            reader.IsStartElement();
            if (name == reader.Name)
            {
                string attr = reader.GetAttribute("Version");
                // If the Version attribute is missing, GetAttribute returns null and int.Parse
                // throws.
                Version = int.Parse(attr);
            }
            else
            {
                throw new FieldAccessException("Cannot read DoseResponseDisplay settings from settings file.");
            }

            // Reads up to this element's own end tag. Children with other names are passed over,
            // and an unknown enum name makes Enum.Parse throw.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;

                // Empty elements carry no text to read, so they are skipped and the current value
                // is kept.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("DisplayParameter" == reader.Name)
                        DisplayedParameter = (DoseResponsePlotSettings.enParameter)Enum.Parse(typeof(DoseResponsePlotSettings.enParameter), reader.ReadString());
                    else if ("DisplayStyle" == reader.Name)
                        DisplayStyle = (DoseResponsePlotSettings.enDisplayStyle)Enum.Parse(typeof(DoseResponsePlotSettings.enDisplayStyle), reader.ReadString());
                    else if ("Normalized" == reader.Name)
                        Normalized = bool.Parse(reader.ReadString());
                }
            }
            // If parsing threw earlier, this line is never reached: Notify stays false and no
            // EvtReset is raised.
            Notify = true;
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }
    }
}
