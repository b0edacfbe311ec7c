/*
 * Holds the settings of one dose-response plot: what is plotted and how, the axis labels and
 * y-axis unit, the title, the doses, the well labels and the plate. Most property setters raise a
 * specific change event only while the inherited Notify flag is set. Plate changes are also
 * forwarded when the assigned plate itself raises EvtReset. Only ID, DisplayStyle and
 * DisplayedParameter are copied by Copy or round-tripped through the XML Write and Read. Both Copy
 * and Read silence the per-property events and finish with one EvtReset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.InstrumentBase;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using System.Xml;

namespace Branelor.Multiwell.Settings.Displays
{
    public class DoseResponsePlotSettings : Branelor.InstrumentBase.Settings
    {
        /// <summary>
        /// Describes how a y-axis is labelled for raw and for normalised values, including the raw
        /// unit and its exponent.
        /// </summary>
        public class YAxisLabeling
        {
            public string RawLabel { get; set; }
            public string NormalizedLabel { get; set; }

            public string RawUnitString { get; set; }
            public int RawUnitExponent { get; set; }

            public bool ScalingAllowed { get; set; }

            public YAxisLabeling()
            {
                RawLabel = "Raw data";
                NormalizedLabel = "Normalized data [%]";
                RawUnitString = "";
                // The exponent is stored as the integer value of the enum member. YAxisUnitLabel
                // on the plot settings turns such an exponent into an SI prefix.
                RawUnitExponent = (int)DataRange.enExponent.pico;
                ScalingAllowed = true;
            }

            public YAxisLabeling(string rawLabel, string rawUnit, int rawExponent, string normalizedLabel, bool scalingAllowed)
            {
                RawLabel = rawLabel;
                NormalizedLabel = normalizedLabel;
                RawUnitString = rawUnit;
                RawUnitExponent = rawExponent;
                ScalingAllowed = scalingAllowed;

            }

        }


        public class ResetEventArgs : EventArgs
        {
            public ResetEventArgs(DoseResponsePlotSettings settings)
            {
                this.Settings = settings;
            }

            public DoseResponsePlotSettings Settings { get; }
        }

        /// <summary>
        /// Write stores these members by name, so renaming a member stops older files from being
        /// read, while changing a member's number does not.
        /// </summary>
        public enum enDisplayStyle
        {
            Mean = 0,
            MeanStdDev = 1,
            MeanSEM = 2,
            BoxPlot = 3,
            MeanScatter = 4,
            CoefficientOfVariation = 5,
        }

        /// <summary>
        /// Persisted by name, as with enDisplayStyle, so member names must stay stable for saved
        /// settings to load.
        /// </summary>
        public enum enParameter
        {
            FPDuration = 0,
            PeakToPeak = 1,
            HBSlope = 2,
            RRInterval = 3,
            SpikeCount = 4,
            BurstCount = 5,
            BurstSpikeCount = 6,
            BurstSpikePercentage = 7,
            BurstDuration = 8,
            BurstSpikeFrequency = 9,
            InterBurstInterval = 10,
            SpikeRate = 11,
            ActiveChannels = 12, 
            MinMaxDifference = 13,
            NetworkBurstCount = 14,
            NetworkBurstDuration = 15,
            NetworkBurstSpikeCount = 16,
            NetworkBurstSpikeFrequency = 17,
            NetworkBurstSpikePercentage = 18,
            InterNetworkBurstInterval = 19,
            ConductionVelocity = 20,
        }

        private const int writeVersion = 1;

        /// <summary>
        /// Written to and read from XML and taken over by Copy. It is not checked for uniqueness
        /// here.
        /// </summary>
        public int ID { get; set; }

        enDisplayStyle displayStyle;
        enParameter displayedParameter;
        
        string xAxisLabel;
        string yAxisLabel;
        string yAxisUnit = "";
        int yAxisExponent;
        string title;
        bool normalized;
        bool invertedYAxis;

        InfoPlate plate;
        /// <summary>
        /// Starts as an empty numeric dilution series. The Doses setter replaces the whole series
        /// by reference.
        /// </summary>
        DilutionSeries doses = new DilutionSeries(DilutionSeries.enSeriesType.Numeric);

        const string name = "DoseResponsePlotSettings";

        public InfoPlate Plate
        {
            get
            {
                return plate;
            }
            // Moves the EvtReset subscription from the old plate to the new one. Without the
            // removal, the old plate would keep raising EvtPlateChanged on this object and keep a
            // reference to it.
            set
            {
                if (plate != null)
                    plate.EvtReset -= OnPlateReset;

                plate = value;

                // Assigning null detaches the settings from any plate.
                if (plate != null)
                    plate.EvtReset += OnPlateReset;
                if (Notify)
                {
                    EvtPlateChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }
        public enDisplayStyle DisplayStyle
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
                    EvtDisplayStyleChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }
        public enParameter DisplayedParameter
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
                    EvtDisplayedParameterChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }
        public string XAxisLabel
        {
            get
            {
                return xAxisLabel;
            }
            set
            {
                xAxisLabel = value;
                if (Notify)
                {
                    EvtAxisLabelChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }
        public string YAxisLabel
        {
            get
            {
                return yAxisLabel;
            }
            set
            {
                yAxisLabel = value;
                if (Notify)
                {
                    EvtAxisLabelChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }
        public string YAxisUnit
        {
            get
            {
                return yAxisUnit;
            }
            set
            {
                yAxisUnit = value;
                if (Notify)
                {
                    EvtAxisLabelChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        public int YAxisExponent
        {
            get
            {
                return yAxisExponent;
            }
            set
            {
                yAxisExponent = value;
                if (Notify)
                {
                    EvtAxisLabelChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }
        /// <summary>
        /// Builds the unit with an SI prefix chosen from YAxisExponent. If no unit is set, it
        /// returns an empty string with no prefix.
        /// </summary>
        public string YAxisUnitLabel
        {
            get
            {
                string unit = "";
                if (string.IsNullOrEmpty(YAxisUnit)) return unit;

                string[] scaleStr = new string[] { "", "m", "µ", "n", "p" };
                // Integer division truncates toward zero and the result is clamped to 0–4.
                // Examples: -6 gives 2 ("µ"), -4 gives 1 ("m"), 3 gives -1 and then 0 (no prefix),
                // -15 gives 5 and then 4 ("p"). With unit "V" and exponent -6 the label is "µV".
                int pos = YAxisExponent / -3;
                if (pos < 0) pos = 0;
                if (pos > 4) pos = 4;
                unit += scaleStr[pos];
                // In PDF export mode, two spaces are placed between a micro prefix and the unit;
                // other prefixes are unaffected.
                if (PdfExportMode && scaleStr[pos] == "µ")
                    unit += "  ";
                unit += YAxisUnit;

                return unit;
            }
        }
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                if (Notify)
                {
                    EvtTitleChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }
        public double ScatterPlotJitter { get; set; }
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
                    EvtNormalizedChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }
        public DilutionSeries Doses
        {
            get
            {
                return doses;
            }
            set
            {
                doses = value;
                if (Notify)
                {
                    EvtDosesChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }
        public bool PdfExportMode { get; set; }
        public bool ScalingAllowed { get; set; }
        public bool AsynchronousFit { get; set; }

        /// <summary>
        /// Raises EvtWellLabelsChanged whether or not Notify is set.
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
                EvtWellLabelsChanged?.Invoke(this, new ResetEventArgs(this));
            }
        }
        public bool InvertedYAxis
        {
            get
            {
                return invertedYAxis;
            }
            set
            {
                invertedYAxis = value;
                if (Notify)
                {
                    EvtInvertedYAxisChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        Dictionary<WellIdentifier, string> wellLabels;

        public event EventHandler<ResetEventArgs> EvtDisplayStyleChanged;
        public event EventHandler<ResetEventArgs> EvtAxisLabelChanged;
        public event EventHandler<ResetEventArgs> EvtTitleChanged;
        public event EventHandler<ResetEventArgs> EvtDisplayedParameterChanged;
        public event EventHandler<ResetEventArgs> EvtNormalizedChanged;
        public event EventHandler<ResetEventArgs> EvtDosesChanged;
        public event EventHandler<ResetEventArgs> EvtInvertedYAxisChanged;
        public event EventHandler<ResetEventArgs> EvtPlateChanged;
        public event EventHandler<ResetEventArgs> EvtWellLabelsChanged;

        public event EventHandler<ResetEventArgs> EvtReset;

        /// <summary>
        /// Fields are set directly, so no events fire apart from the WellLabels assignment, which
        /// has no subscribers yet. Plate starts as null, and YAxisExponent and ScatterPlotJitter
        /// start at zero.
        /// </summary>
        public DoseResponsePlotSettings()
        {
            displayStyle = enDisplayStyle.Mean;
            displayedParameter = enParameter.FPDuration;
            xAxisLabel = "Concentration";
            yAxisLabel = "Response [A.U.]";
            title = "TestPlot";

            PdfExportMode = false;
            AsynchronousFit = true; 

            WellLabels = new Dictionary<WellIdentifier, string>();
            invertedYAxis = false;
        }

        /// <summary>
        /// Relays a reset of the current plate as EvtPlateChanged, subject to Notify like the Plate
        /// setter.
        /// </summary>
        void OnPlateReset(object sender, EventArgs e)
        {
            if (Notify)
            {
                EvtPlateChanged?.Invoke(this, new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// Writes only ID, DisplayStyle and DisplayedParameter, with the enums by member name.
        /// Labels, unit, title, doses, flags and plate are not persisted here.
        /// </summary>
        public void Write(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("DisplayStyle", DisplayStyle.ToString());
            writer.WriteElementString("DisplayedParameter", DisplayedParameter.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Same layout as Write. The reader must sit just before the element, and a different name
        /// throws FieldAccessException. A missing Version attribute or an unknown enum name also
        /// throws, and then Notify stays false and no EvtReset is raised.
        /// </summary>
        public void Read(System.Xml.XmlReader reader)
        {
            Notify = false;
            reader.Read();
            // Called to skip whitespace and comments to the next content node; its result is not
            // used.
            reader.IsStartElement();
            if (name == reader.Name)
            {
                string attr = reader.GetAttribute("Version");
                Version = int.Parse(attr);
            }
            else
            {
                throw new FieldAccessException("Cannot read DoseResponsePlot settings from settings file.");
            }
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;

                // Empty child elements have no text, so they are skipped and the current value is
                // kept. Unknown child names are ignored.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("ID" == reader.Name)
                        ID = int.Parse(reader.ReadString());
                    else if ("DisplayStyle" == reader.Name)
                        DisplayStyle = (enDisplayStyle)Enum.Parse(typeof(enDisplayStyle), reader.ReadString());
                    else if ("DisplayedParameter" == reader.Name)
                        DisplayedParameter = (enParameter)Enum.Parse(typeof(enParameter), reader.ReadString());
                }
            }
            Notify = true;
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        /// <summary>
        /// Copies the same three values that Write persists. Plate, labels, doses and the other
        /// flags keep this instance's values.
        /// </summary>
        public void Copy(DoseResponsePlotSettings source)
        {
            Notify = false;
            ID = source.ID;
            DisplayStyle = source.DisplayStyle;
            DisplayedParameter = source.DisplayedParameter;
            Notify = true;
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }
    }
}
