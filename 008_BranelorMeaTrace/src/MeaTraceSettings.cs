/*
 * Holds the trace display settings with their defaults, and copies and stores them. Copy takes
 * over every value of another instance and then raises EvtReset once. Write and Read store only
 * the axis ranges, signal exponent, Y adjust style, display mode, overlay interval and buffer time
 * in one XML element, and Read also ends with EvtReset. Copy sets the axis-control flags through
 * their fields, so only EvtReset reports them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Branelor.MeaTrace
{
    /// <summary>
    /// Settings of the trace display: axes (X in µs, Y in units of 10^SignalExponent V), display
    /// mode, overlay buffering, selection behaviour, colours and tool strip controls.
    /// </summary>
    public class MeaTraceSettings
    {
        private const int writeVersion = 1;
        /// <summary>
        /// Name of the element Write writes; Read throws when the node it reaches first has another
        /// name.
        /// </summary>
        private const string name = "MeaTraceSettings";

        /// <summary>
        /// Write stores these by name and Read parses the name, so renaming a member makes stored
        /// settings with the old name fail to read.
        /// </summary>
        public enum enYAdjustStyle
        {
            Minimum,
            Symmetric,
            Range,
            Total
        }

        /// <summary>
        /// A range Min..Max of whole axis values; the span follows both ends.
        /// </summary>
        public class AxisRange
        {
            public AxisRange(long min, long max)
            {
                Min = min;
                Max = max;
            }

            public long Min { get; set; }
            public long Max { get; set; }
            /// <summary>
            /// Not checked: with Min above Max the span is negative.
            /// </summary>
            public long Span => Max - Min;

            public static AxisRange operator *(AxisRange range, double factor)
            {
                // Both ends are scaled into a new range and cut toward zero by the cast; for
                // example (3, 7) * 0.5 gives (1, 3), span 2.
                return new AxisRange((long)(range.Min * factor), (long)(range.Max * factor));
            }
        }

        public class ResetEventArgs : EventArgs
        {
            public ResetEventArgs(MeaTraceSettings settings)
            {
                Settings = settings;
            }

            public MeaTraceSettings Settings { get; }
        }

        private bool showXAxisControl = true;
        private bool showYAxisControl = true;

        /// <summary>
        /// The ranges are mutable objects: Read sets Min and Max on the instance held here, so a
        /// caller holding it sees the change, while Copy puts new instances in place.
        /// </summary>
        public AxisRange XAxisRange { get; set; } = new AxisRange(0, 5000000);
        /// <summary>
        /// With SignalExponent -12 these units are picovolts, so the default range is ±100 µV.
        /// </summary>
        public AxisRange YAxisRange { get; set; } = new AxisRange(-100000000, 100000000);
        public int SignalExponent { get; set; } = -12;
        public string YAxisUnit { get; set; } = "V";
        public enYAdjustStyle YAdjustStyle { get; set; } = enYAdjustStyle.Minimum;
        public enDisplayMode DisplayMode { get; set; } = enDisplayMode.Continuous;
        public long OverlayInterval { get; set; } = 10000;
        public long OverlayBufferTime { get; set; } = 100000;
        public string ContinuousDataLabel { get; set; } = enDisplayMode.Continuous.ToString();
        public string OverlayDataLabel { get; set; } = enDisplayMode.Overlay.ToString();
        public bool DisplayOverlaySampleCount { get; set; }
        public bool SelectOnClick { get; set; } = true;
        public bool MultipleSelection { get; set; }
        public bool UseAntiAliasing { get; set; }
        public int Offset { get; set; }
        public Color PlotBackColor { get; set; } = Color.White;
        public Color ColorSelectedPlot { get; set; } = Color.LightSteelBlue;
        public Color ColorExcludedPlot { get; set; } = Color.LightGray;
        public Color PlotBorderColor { get; set; } = Color.Gray;
        public Padding PlotPadding { get; set; } = new Padding(2);

        public bool ShowXAxisControl
        {
            get { return showXAxisControl; }
            // The event is raised on every set, also when the value does not change.
            set { showXAxisControl = value; EvtXAxisControl?.Invoke(this, new ResetEventArgs(this)); }
        }

        public bool ShowYAxisControl
        {
            get { return showYAxisControl; }
            set { showYAxisControl = value; EvtYAxisControl?.Invoke(this, new ResetEventArgs(this)); }
        }

        public event EventHandler<ResetEventArgs> EvtXAxisControl;
        public event EventHandler<ResetEventArgs> EvtYAxisControl;
        /// <summary>
        /// Raised once after Copy or Read has replaced the settings.
        /// </summary>
        public event EventHandler<ResetEventArgs> EvtReset;

        public void Copy(MeaTraceSettings source)
        {
            // New range objects, so the two settings do not share a range whose Min or Max a later
            // Read or edit would change in both.
            XAxisRange = new AxisRange(source.XAxisRange.Min, source.XAxisRange.Max);
            YAxisRange = new AxisRange(source.YAxisRange.Min, source.YAxisRange.Max);
            SignalExponent = source.SignalExponent;
            YAxisUnit = source.YAxisUnit;
            YAdjustStyle = source.YAdjustStyle;
            DisplayMode = source.DisplayMode;
            OverlayInterval = source.OverlayInterval;
            OverlayBufferTime = source.OverlayBufferTime;
            ContinuousDataLabel = source.ContinuousDataLabel;
            OverlayDataLabel = source.OverlayDataLabel;
            DisplayOverlaySampleCount = source.DisplayOverlaySampleCount;
            SelectOnClick = source.SelectOnClick;
            MultipleSelection = source.MultipleSelection;
            UseAntiAliasing = source.UseAntiAliasing;
            Offset = source.Offset;
            PlotBackColor = source.PlotBackColor;
            ColorSelectedPlot = source.ColorSelectedPlot;
            ColorExcludedPlot = source.ColorExcludedPlot;
            PlotBorderColor = source.PlotBorderColor;
            PlotPadding = source.PlotPadding;
            showXAxisControl = source.ShowXAxisControl;
            showYAxisControl = source.ShowYAxisControl;
            // Raised after all values are assigned, so handlers see the complete new state.
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        /// <summary>
        /// Writes the axis and display settings as one element.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            // Colours, labels, selection, offset, padding and the axis-control flags are not
            // written, so a Read leaves them as they are.
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("XAxisMin", XAxisRange.Min.ToString());
            writer.WriteElementString("XAxisMax", XAxisRange.Max.ToString());
            writer.WriteElementString("YAxisMin", YAxisRange.Min.ToString());
            writer.WriteElementString("YAxisMax", YAxisRange.Max.ToString());
            writer.WriteElementString("SignalExponent", SignalExponent.ToString());
            writer.WriteElementString("YAdjustStyle", YAdjustStyle.ToString());
            writer.WriteElementString("DisplayMode", DisplayMode.ToString());
            writer.WriteElementString("OverlayInterval", OverlayInterval.ToString());
            writer.WriteElementString("OverlayBufferTime", OverlayBufferTime.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the element that Write wrote, starting on the node before it; unknown or empty
        /// elements keep their current values.
        /// </summary>
        public void Read(XmlReader reader)
        {
            // Moves one node on, then IsStartElement skips whitespace and comments to the element;
            // only the name check uses the result.
            reader.Read();
            reader.IsStartElement();
            if (reader.Name != name)
                throw new FieldAccessException("Cannot read MeaTrace settings from settings file.");

            // Reads until the end tag of this element; if that never comes, the loop runs to the
            // end of the document.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;

                // Empty elements such as <XAxisMin/> are skipped and names not listed below are
                // ignored, so those values stay as they were.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // Each end is set on its own, so a file with only XAxisMin moves just the
                    // lower end; a stored enum name that is no member makes Enum.Parse throw.
                    if (reader.Name == "XAxisMin")
                        XAxisRange.Min = long.Parse(reader.ReadString());
                    else if (reader.Name == "XAxisMax")
                        XAxisRange.Max = long.Parse(reader.ReadString());
                    else if (reader.Name == "YAxisMin")
                        YAxisRange.Min = long.Parse(reader.ReadString());
                    else if (reader.Name == "YAxisMax")
                        YAxisRange.Max = long.Parse(reader.ReadString());
                    else if (reader.Name == "SignalExponent")
                        SignalExponent = int.Parse(reader.ReadString());
                    else if (reader.Name == "YAdjustStyle")
                        YAdjustStyle = (enYAdjustStyle)Enum.Parse(typeof(enYAdjustStyle), reader.ReadString());
                    else if (reader.Name == "DisplayMode")
                        DisplayMode = (enDisplayMode)Enum.Parse(typeof(enDisplayMode), reader.ReadString());
                    else if (reader.Name == "OverlayInterval")
                        OverlayInterval = long.Parse(reader.ReadString());
                    else if (reader.Name == "OverlayBufferTime")
                        OverlayBufferTime = long.Parse(reader.ReadString());
                }
            }
            // Raised once at the end, also when no known element was found.
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }
    }
}
