using Branelor.TChart.FastLine;
using Branelor.Tools;
using System;
using System.Drawing;
using System.Xml;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.Settings.Displays
{
    /// <summary>Settings for the PSTH display measurement result.</summary>
    public class PSTHPlotSettings : InstrumentBase.Settings
    {
        /// <summary>Current settings write version.</summary>
        private const int writeVersion = 2;

        /// <summary>PSTHPlotSettings setting XML name.</summary>
        private const string name = "PSTHPlotSettings";

        /// <summary>The selected channel.</summary>
        private int selectedChannel = -1;

        /// <summary>The channel color.</summary>
        private Color rasterColor = Color.Black;

        /// <summary>The histogram face color.</summary>
        private Color histogramFaceColor = Color.Black;

        /// <summary>The histogram border color.</summary>
        private Color histogramBorderColor = Color.Black;

        /// <summary>The histogram bin width.</summary>
        private long histogramBinWidth = Convert.Time("100 ms");

        /// <summary>The display mode.</summary>
        private enDisplayMode displayMode;

        /// <summary>The event color line color.</summary>
        private Color colorLineColor = Color.Red;

        /// <summary>The valid area color.</summary>
        private Color validLineColor = Color.DeepSkyBlue;

        /// <summary>The pre trigger event interval.</summary>
        private long preTrigger = Convert.Time("500 ms");

        /// <summary>The post trigger event interval.</summary>
        private long postTrigger = Convert.Time("1 s");

        /// <summary>Gets or sets the max. number of traces to be shown in the raster plot.</summary>
        private int maxNumberOfTraces = 120;

        /// <summary>The y axis adjust mode.</summary>
        private SettingsRasterTrace.enYAxisAdjustMode yAxisAdjustMode = SettingsRasterTrace.enYAxisAdjustMode.Triangle;

        /// <summary>The y axis scroll position.</summary>
        private double yAxisScrollPosition;

        /// <summary>The method to call when settings have changed and the entire display should be set freshly (incl. axis extends).</summary>
        public event EventHandler<PSTHPlotSettings.ResetEventArgs> EvtReset;

        /// <summary>The method to call when color settings have changed.</summary>
        public event EventHandler<PSTHPlotSettings.ResetEventArgs> EvtColorChanged;

        /// <summary>The method to call when the display mode has changed.</summary>
        public event EventHandler<PSTHPlotSettings.ResetEventArgs> EvtDisplayModeChanged;

        /// <summary>The method to call when the pre / post trigger intervals have changed.</summary>
        public event EventHandler<PSTHPlotSettings.ResetEventArgs> EvtIntervalChanged;

        /// <summary>The method to call when max number of traces is changed.</summary>
        public event EventHandler<PSTHPlotSettings.ResetEventArgs> EvtMaxNumberTracesChanged;

        /// <summary>Provides display mode (Continuous or Triggered). </summary>
        public enum enDisplayMode
        {
            /// <summary>Continuous recording mode.</summary>
            Continuous,

            /// <summary>Triggered (Average) mode.</summary>
            Triggered
        }

        /// <summary>The method to call when the Axis value has been changed.</summary>
        public event EventHandler<PSTHPlotSettings.ResetEventArgs> EvtYAxisAdjustModeChanged;

        /// <summary>The method to call when y axis scroll position changed.</summary>
        public event EventHandler<PSTHPlotSettings.ResetEventArgs> EvtYAxisScrollPositionChanged;

        /// <summary>Gets or sets the selected channel.</summary>
        public int SelectedChannel
        {
            // Which event a setter raises picks the redraw: a channel change raises EvtReset, so
            // the whole display is rebuilt, including the axis extents.
            get => selectedChannel;
            set
            {
                // The value is stored without a range check; -1 is the field default.
                selectedChannel = value;
                // While Notify is false, as during Copy and Read, a setter only stores the value
                // and raises nothing, so a batch of changes ends in one EvtReset.
                if (Notify)
                {
                    EvtReset?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>Gets or sets the color of the raster lines.</summary>
        public Color RasterColor
        {
            get => rasterColor;
            set
            {
                rasterColor = value;
                if (Notify)
                {
                    EvtColorChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>Gets or sets the color of the histogram face.</summary>
        public Color HistogramFaceColor
        {
            get => histogramFaceColor;
            set
            {
                histogramFaceColor = value;
                if (Notify)
                {
                    EvtColorChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>Gets or sets the color of the histogram border.</summary>
        public Color HistogramBorderColor
        {
            get => histogramBorderColor;
            set
            {
                histogramBorderColor = value;
                if (Notify)
                {
                    EvtColorChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>Gets or sets the histogram bin width. Given in nanoseconds.</summary>
        public long HistogramBinWidth
        {
            get => histogramBinWidth;
            set
            {
                // The bin width is in nanoseconds, like the other time fields; the default "100
                // ms" gives 100,000,000. A new bin width raises EvtReset, not EvtIntervalChanged,
                // because the histogram must be rebuilt.
                histogramBinWidth = value;
                if (Notify)
                {
                    EvtReset?.Invoke(this, new PSTHPlotSettings.ResetEventArgs(this));
                }
            }
        }

        /// <summary>Gets or sets the display mode.</summary>
        public enDisplayMode DisplayMode
        {
            get => displayMode;
            set
            {
                displayMode = value;
                if (Notify)
                {
                    EvtDisplayModeChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>Gets or sets the color of the event line.</summary>
        public Color ColorLineColor
        {
            get => colorLineColor;
            set
            {
                colorLineColor = value;
                if (Notify)
                {
                    EvtColorChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>Gets or sets the color of the valid area.</summary>
        public Color ValidLineColor
        {
            get => validLineColor;
            set
            {
                validLineColor = value;
                if (Notify)
                {
                    EvtColorChanged?.Invoke(this, new PSTHPlotSettings.ResetEventArgs(this));
                }
            }
        }

        /// <summary>Gets or sets the pre trigger event interval. Whilst in triggered mode the events before the occurrence of the event will be averaged.</summary>
        public long PreTrigger
        {
            get => preTrigger;
            set
            {
                // No check is made that PreTrigger and PostTrigger are positive or fit together;
                // whatever is assigned is stored and reported.
                preTrigger = value;
                if (Notify)
                {
                    EvtIntervalChanged?.Invoke(this, new PSTHPlotSettings.ResetEventArgs(this));
                }
            }
        }

        /// <summary>Gets or sets the post trigger event interval. Whilst in triggered mode the events after the occurrence of the event will be averaged.</summary>
        public long PostTrigger
        {
            get => postTrigger;
            set
            {
                postTrigger = value;
                if (Notify)
                {
                    EvtIntervalChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>Gets or sets the max. number of traces to be shown in the raster plot.</summary>
        public int MaxNumberOfTraces
        {
            get => maxNumberOfTraces;
            set
            {
                maxNumberOfTraces = value;
                if (Notify)
                {
                    EvtMaxNumberTracesChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>Gets or sets the y axis adjust mode. Fix: no auto adjust; Triangle: usual MEA2100 triangle display; Full: show full raster.</summary>
        public SettingsRasterTrace.enYAxisAdjustMode YAxisAdjustMode
        {
            get => yAxisAdjustMode;
            set
            {
                yAxisAdjustMode = value;
                if (Notify)
                {
                    EvtYAxisAdjustModeChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>Gets or sets the y axis scroll position. Must be between 0.0 and 1.0.</summary>
        public double YAxisScrollPosition
        {
            get => yAxisScrollPosition;
            set
            {
                // The documented range of 0.0 to 1.0 is not enforced here, so callers must clamp
                // before assigning.
                yAxisScrollPosition = value;
                if (Notify)
                {
                    EvtYAxisScrollPositionChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>Copies the passed PSTH Plot settings to this instance.</summary>
        /// <param name="source">The settings to be copied in this instance.</param>
        public void Copy(PSTHPlotSettings source)
        {
            // Events are muted so the twelve assignments raise nothing one by one; the one
            // EvtReset at the end stands for all of them.
            Notify = false;
            SelectedChannel = source.SelectedChannel;
            RasterColor = source.RasterColor;
            HistogramFaceColor = source.HistogramFaceColor;
            HistogramBorderColor = source.HistogramBorderColor;
            HistogramBinWidth = source.HistogramBinWidth;
            DisplayMode = source.DisplayMode;
            ColorLineColor = source.ColorLineColor;
            ValidLineColor = source.ValidLineColor;
            PreTrigger = source.PreTrigger;
            PostTrigger = source.PostTrigger;
            MaxNumberOfTraces = source.MaxNumberOfTraces;
            // YAxisScrollPosition is not copied, so the target keeps its own scroll position.
            YAxisAdjustMode = source.YAxisAdjustMode;
            Notify = true;
            // Only EvtReset is raised after the copy, so a listener that follows only
            // EvtColorChanged or EvtIntervalChanged must also follow EvtReset to see copied
            // values.
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        /// <summary>Writes settings to the passed xml writer.</summary>
        /// <param name="writer">The xml writer to write the data.</param>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            // Raise writeVersion whenever an element is added, so Read can give defaults to files
            // written before it.
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("SelectedChannel", SelectedChannel.ToString());
            // A color is stored as its signed 32-bit ARGB integer, so named colors come back
            // unnamed: Color.Red is read back as an equal ARGB value, not as Color.Red.
            writer.WriteElementString("RasterColor", RasterColor.ToArgb().ToString());
            writer.WriteElementString("HistogramFaceColor", HistogramFaceColor.ToArgb().ToString());
            writer.WriteElementString("HistogramBorderColor", HistogramBorderColor.ToArgb().ToString());
            writer.WriteElementString("HistogramBinWidth", HistogramBinWidth.ToString());
            // Enums are written by member name, so renaming an enum member breaks Enum.Parse on
            // files that are already saved.
            writer.WriteElementString("DisplayMode", DisplayMode.ToString());
            writer.WriteElementString("ColorLineColor", ColorLineColor.ToArgb().ToString());
            writer.WriteElementString("ValidLineColor", ValidLineColor.ToArgb().ToString());
            writer.WriteElementString("PreTrigger", PreTrigger.ToString());
            writer.WriteElementString("PostTrigger", PostTrigger.ToString());
            writer.WriteElementString("MaxNumberOfTraces", MaxNumberOfTraces.ToString());
            // YAxisScrollPosition is not written, so it is not kept between sessions.
            writer.WriteElementString("YAxisAdjustMode", YAxisAdjustMode.ToString());
            writer.WriteEndElement();
        }

        /// <summary>Reads settings from the passed xml reader.</summary>
        /// <param name="reader">The xml reader to read the data.</param>
        /// <exception cref="FieldAccessException">Settings file information could not be read.</exception>
        public void Read(XmlReader reader)
        {
            Notify = false;
            // This assumes the reader sits just before the PSTHPlotSettings start element; the
            // single Read moves onto it. The return value of IsStartElement is not used, only the
            // name test below decides.
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                string version = reader.GetAttribute("Version");
                // If the Version attribute is missing, int.Parse gets null and throws, and Notify
                // stays false.
                Version = int.Parse(version);
            }
            else
            {
                throw new FieldAccessException("Cannot read PSTHPlot settings from settings file.");
            }
            // Backward compatibility
            if (Version < 2)
            {
                MaxNumberOfTraces = 120;
                YAxisAdjustMode = SettingsRasterTrace.enYAxisAdjustMode.Triangle;
            }

            // Unknown elements are skipped, and elements that are missing keep their current
            // values. Any parse failure throws out of the loop with Notify still false.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }

                // Empty elements such as <X /> are skipped, because ReadString on them would give
                // an empty string and the parse would fail.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("SelectedChannel" == reader.Name)
                    {
                        SelectedChannel = int.Parse(reader.ReadString());
                    }
                    else if ("RasterColor" == reader.Name)
                    {
                        RasterColor = Color.FromArgb(int.Parse(reader.ReadString()));
                    }
                    else if ("HistogramFaceColor" == reader.Name)
                    {
                        HistogramFaceColor = Color.FromArgb(int.Parse(reader.ReadString()));
                    }
                    else if ("HistogramBorderColor" == reader.Name)
                    {
                        HistogramBorderColor = Color.FromArgb(int.Parse(reader.ReadString()));
                    }
                    else if ("HistogramBinWidth" == reader.Name)
                    {
                        HistogramBinWidth = long.Parse(reader.ReadString());
                    }
                    else if ("DisplayMode" == reader.Name)
                    {
                        DisplayMode = (enDisplayMode)Enum.Parse(typeof(enDisplayMode), reader.ReadString());
                    }
                    else if ("ColorLineColor" == reader.Name)
                    {
                        ColorLineColor = Color.FromArgb(int.Parse(reader.ReadString()));
                    }
                    else if ("ValidLineColor" == reader.Name)
                    {
                        ValidLineColor = Color.FromArgb(int.Parse(reader.ReadString()));
                    }
                    else if ("PreTrigger" == reader.Name)
                    {
                        PreTrigger = long.Parse(reader.ReadString());
                    }
                    else if ("PostTrigger" == reader.Name)
                    {
                        PostTrigger = long.Parse(reader.ReadString());
                    }
                    else if ("MaxNumberOfTraces" == reader.Name)
                    {
                        MaxNumberOfTraces = int.Parse(reader.ReadString());
                    }
                    else if ("YAxisAdjustMode" == reader.Name)
                    {
                        YAxisAdjustMode = (SettingsRasterTrace.enYAxisAdjustMode)Enum.Parse(typeof(SettingsRasterTrace.enYAxisAdjustMode), reader.ReadString());
                    }
                }
            }
            // Notify is turned on again and a single EvtReset is raised only after the closing
            // element or the end of input.
            Notify = true;
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        /// <summary>Event parameters.</summary>
        public class ResetEventArgs : EventArgs
        {
            /// <summary>Initializes a new instance of the <see cref="ResetEventArgs"/> class.</summary>
            public ResetEventArgs(PSTHPlotSettings settings)
            {
                Settings = settings;
            }

            /// <summary>Gets PSTH plot settings that has changed.</summary>
            public PSTHPlotSettings Settings { get; }
        }
    }
}
