using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.InstrumentBase;

using Branelor.TChart.FastLine;
using Branelor.MeaTrace;

namespace Branelor.MeaTraceAndTChart
{
	public class MeaTraceAndTChartSettings : Settings
	{
        /// <summary>
        /// Written into the Version attribute of every saved settings element; Read stores the
        /// version it finds in the file.
        /// </summary>
        private const int writeVersion = 2;

        private const string name = "MeaTraceAndTChartSettings";

        public enum enStyle
        {
            Events,
            RawData,
            Averages
        }

        /// <summary>
        /// Carries the settings instance that raised the event, so handlers can read the new values
        /// from it.
        /// </summary>
        public class ResetEventArgs : EventArgs
        {
            private MeaTraceAndTChartSettings settings;

            public ResetEventArgs(MeaTraceAndTChartSettings settings)
            {
                this.settings = settings;
            }

            public MeaTraceAndTChartSettings Settings
            {
                get { return settings; }
            }
        }

        private int gridWidth;
        /// <summary>
        /// Returns or sets the width of the grid the  traces are displayed in.
        /// </summary>
        public int GridWidth
        {
            get { return gridWidth; }
            set
            {
                gridWidth = value;
                // Listeners are told only while Notify is true and someone has subscribed; during
                // Copy and Read the value is stored silently.
                if (Notify)
                    if(EvtMEALayout != null)
                        EvtMEALayout(this, new ResetEventArgs(this));
            }
        }

        private int gridHeight;
        /// <summary>
        /// Returns or sets the height of the grid the  traces are displayed in.
        /// </summary>
        public int GridHeight
        {
            get { return gridHeight; }
            set
            {
                gridHeight = value;
                if (Notify)
                    if(EvtMEALayout != null)
                        EvtMEALayout(this, new ResetEventArgs(this));
            }
        }

        private int gridColumns;
        /// <summary>
        /// Returns or sets the number of columns the TracePlotCanvas is divided into.
        /// </summary>
        public int GridColumns
        {
            get { return gridColumns; }
            set
            {
                gridColumns = value;
                if (Notify)
                    if (EvtMEALayout != null)
                        EvtMEALayout(this, new ResetEventArgs(this));
            }
        }

        private int gridRows;
        /// <summary>
        /// Returns or sets the number of rows the TracePlotCanvas is divided into.
        /// </summary>
        public int GridRows
        {
            get { return gridRows; }
            set
            {
                gridRows = value;
                if (Notify)
                    if (EvtMEALayout != null)
                        EvtMEALayout(this, new ResetEventArgs(this));
            }
        }
        /// <summary>
        /// This event is raised whenever the settings have changed and have to be copied to the control.
        /// Update methods typically use this mechanism to update the whole control.
        /// </summary>
        public event EventHandler<ResetEventArgs> EvtReset;

        /// <summary>
        /// This event is raised whenever the multi electrode layout has changed.
        /// Controls that update the data streams use this mechanism in order to update the current 
        /// configuration according to the chipsetup.
        /// </summary>
        public event EventHandler<ResetEventArgs> EvtMEALayout;

        /// <summary>
        /// This event is raised whenever the permission to exclude channels has changed.
        /// </summary>
        public event EventHandler<ResetEventArgs> EvtChannelExcludeState;
                
        /// <summary>
        /// Starts as true, which is also the value every Copy leaves behind.
        /// </summary>
        private bool channelExcludeAllowed = true;
        /// <summary>
        /// Returns or sets whether the user is allowed to exclude ME channels.
        /// If true, there is a context menu entry in the layout window that allows the 
        /// selection of the channels that are supposed to be exclcuded. 
        /// </summary>
        public bool ChannelExcludeAllowed
        {
            get { return channelExcludeAllowed; }
            set
            {
                channelExcludeAllowed = value;
                if (Notify)
                    if (EvtChannelExcludeState != null)
                        EvtChannelExcludeState(this, new ResetEventArgs(this));
            }
        }
        /// <summary>
        /// This event is raised whenever the visibility of the meatrace graphic display has changed.
        /// </summary>
        public event EventHandler<ResetEventArgs> EvtMeaTraceVisibilityState;

        private bool meaTraceVisible;
        /// <summary>
        /// Returns or sets whether the meatrace graphic display should be visible.
        /// </summary>
        public bool MeaTraceVisible
        {
            get { return meaTraceVisible; }
            set
            {
                meaTraceVisible = value;
                if (Notify)
                    if (EvtMeaTraceVisibilityState != null)
                        EvtMeaTraceVisibilityState(this, new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// Returns or sets the display style.
        /// </summary>
        public enStyle Style { get; set; }

        /// <summary>
        /// Keyed by channel ID. Assigning a new dictionary raises EvtMEALayout, but adding to or
        /// changing the current one raises nothing.
        /// </summary>
        private Dictionary<int, ChannelSettings> layoutSettings = new Dictionary<int, ChannelSettings>();
        /// <summary>
        /// Returns or sets the initial layout settings.
        /// </summary>
        public Dictionary<int, ChannelSettings> LayoutSettings 
        { 
            get { return layoutSettings; }
            set 
            { 
                layoutSettings = value;
                if (Notify)
                    if(EvtMEALayout != null)
                        EvtMEALayout(this, new ResetEventArgs(this));
            }
        }

        private Dictionary<int, MarkerSettings> markerSettings = new Dictionary<int,MarkerSettings>();
        /// <summary>
        /// Returns or sets the marker settings.
        /// </summary>
        public Dictionary<int, MarkerSettings> MarkerEntitySettings
        {
            // Unlike the layout setter, replacing the markers raises no event.
            get { return markerSettings; }
            set
            {
                markerSettings = value;
            }
        }

        /// <summary>
        /// Returns or sets the meatrace control's settings.
        /// </summary>
        public MeaTraceSettings SettingsMeaTrace { get; set; }

        /// <summary>
        /// Returns or sets the TChart style quick line display's settings.
        /// </summary>
        public SettingsFastLine SettingsTChart { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the MeaTraceAndTChartSettings object.
        /// </summary>
		public MeaTraceAndTChartSettings()
		{
            // The trace display starts visible; the field is set directly so no visibility event
            // fires during construction.
            meaTraceVisible = true;
            SettingsMeaTrace = new MeaTraceSettings();
            SettingsTChart = new SettingsFastLine();
		}

        /// <summary>
        /// Copies all settings from an existing instance.
        /// </summary>
        public void Copy(MeaTraceAndTChartSettings source)
        {
            // Notify is switched off so each setter below raises no event of its own; subscribers
            // get one EvtReset at the end instead of a burst of EvtMEALayout and state events
            // mid-copy.
            Notify = false;

            SettingsMeaTrace.Copy(source.SettingsMeaTrace);
            SettingsTChart.Copy(source.SettingsTChart);
            GridWidth = source.GridWidth;
            GridHeight = source.GridHeight;
            GridColumns = source.GridColumns;
            GridRows = source.GridRows;
            Style = source.Style;
 
            // Fresh dictionaries with new ChannelSettings and MarkerSettings objects are built, so
            // the target and the source never share entry objects and later edits to one do not
            // show in the other.
            LayoutSettings = new Dictionary<int, ChannelSettings>();
            foreach (KeyValuePair<int, ChannelSettings> p in source.LayoutSettings)
            {
                LayoutSettings.Add(p.Key, new ChannelSettings());
                LayoutSettings[p.Key].Copy(p.Value);
            }

            MarkerEntitySettings = new Dictionary<int, MarkerSettings>();
            foreach (KeyValuePair<int, MarkerSettings> p in source.MarkerEntitySettings)
            {
                // The ID -1 and the source's marker style only serve the constructor; Copy then
                // takes the values over from the source entry, and the entry is keyed by the
                // source's key.
                MarkerEntitySettings.Add(p.Key, new MarkerSettings(-1, p.Value.MarkerStyle));
                MarkerEntitySettings[p.Key].Copy(p.Value);
            }

            // ChannelExcludeAllowed is deliberately not taken from the source; after a copy it is
            // always true, whatever the source held.
            ChannelExcludeAllowed = true; //Do not copy these ones

            MeaTraceVisible = source.MeaTraceVisible;

            Notify = true;
            if(EvtReset != null)
                EvtReset(this, new ResetEventArgs(this));
        }

        /// <summary>
        /// Reads the settings from a given xml file.
        /// </summary>
        public void Read(XmlReader reader)
        {
            // As in Copy, events are suppressed during parsing and a single EvtReset is raised
            // once the whole element has been read.
            Notify = false;

            // Moves onto the root element; any other element name aborts the read with
            // FieldAccessException before any value is changed.
            reader.Read();
            reader.IsStartElement();
            if (reader.Name != name)
                throw new System.FieldAccessException("Cannot read MeaTraceAndTChart settings from settings file.");
            // A file without a Version attribute is treated as version 1; a non-numeric attribute
            // makes int.Parse throw.
            string version = reader.GetAttribute("Version");
            if (version == null)
                Version = 1;
            else
                Version = int.Parse(version);

            while (reader.Read())
            {
                // Reading stops at the closing tag of this settings element, so content that
                // follows it in the same file is left for the caller.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;

                // Empty elements are skipped, so the current value of that setting is kept.
                // Unknown element names are ignored as well.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (reader.Name == "GridWidth")
                        this.GridWidth = int.Parse(reader.ReadString());
                    else if (reader.Name == "GridHeight")
                        this.GridHeight = int.Parse(reader.ReadString());
                    else if (reader.Name == "GridColumns")
                        this.GridColumns = int.Parse(reader.ReadString());
                    else if (reader.Name == "GridRows")
                        this.GridRows = int.Parse(reader.ReadString());
                    else if (reader.Name == "Style")
                        this.Style = (enStyle)Enum.Parse(typeof(enStyle), reader.ReadString());
                    else if (reader.Name == "MeaTraceVisible")
                        MeaTraceVisible = bool.Parse(reader.ReadString());
                    else if (reader.Name == "LayoutSettings")
                    {
                        this.LayoutSettings = new Dictionary<int, ChannelSettings>();
                        while (reader.Read())
                        {
                            reader.Read();
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "LayoutSettings")
                                break;
                            ChannelSettings channelSettings = new ChannelSettings();
                            channelSettings.Read(reader);
                            // Entries are keyed by the ID each ChannelSettings reads for itself;
                            // Dictionary.Add throws ArgumentException if two entries carry the
                            // same ID.
                            this.LayoutSettings.Add(channelSettings.ID, channelSettings);
                        }
                    }
                    else if (reader.Name == "MarkerEntitySettings")
                    {
                        // The marker dictionary is replaced only when this element is present;
                        // otherwise the existing markers stay.
                        this.MarkerEntitySettings = new Dictionary<int, MarkerSettings>();
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "MarkerEntitySettings")
                                break;

                            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.Name == "MarkerSettings")
                            {
                                // The ID -1 and Timestamp style are placeholders for construction;
                                // the entry is added under the ID it holds after Read, and a
                                // repeated ID makes Add throw.
                                MarkerSettings markerSettings = new MarkerSettings(-1, MarkerSettings.enMarkerStyle.Timestamp);
                                markerSettings.Read(reader);
                                this.MarkerEntitySettings.Add(markerSettings.ID, markerSettings);
                            }
                        }
                    }
                    else if (reader.Name == "DisplayMeaTraceSettings")
                        this.SettingsMeaTrace.Read(reader);
                    else if (reader.Name == "DisplayTChartSettings")
                        this.SettingsTChart.Read(reader);
                }
            }
            Notify = true;
            if(EvtReset != null)
                EvtReset(this, new ResetEventArgs(this));
        }

        /// <summary>
        /// Writes the settings to an XMLtextwriter.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Write(XmlWriter writer)
        {
            // The root element name and Version attribute must match what Read checks, or the file
            // cannot be loaded again.
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("GridWidth", this.GridWidth.ToString());
            writer.WriteElementString("GridHeight", this.GridHeight.ToString());
            writer.WriteElementString("GridColumns", this.GridColumns.ToString());
            writer.WriteElementString("GridRows", this.GridRows.ToString());
            writer.WriteElementString("Style", this.Style.ToString());
            writer.WriteElementString("MeaTraceVisible", MeaTraceVisible.ToString());
            
            writer.WriteStartElement("LayoutSettings");
            foreach (int key in this.LayoutSettings.Keys)
                LayoutSettings[key].Write(writer);

            writer.WriteEndElement();

            writer.WriteStartElement("MarkerEntitySettings");
            foreach (int key in this.MarkerEntitySettings.Keys)
                MarkerEntitySettings[key].Write(writer);

            writer.WriteEndElement();

            writer.WriteStartElement("DisplayMeaTraceSettings");
            this.SettingsMeaTrace.Write(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("DisplayTChartSettings");
            this.SettingsTChart.Write(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the x and y axis scaling settings to an XMLtextwriter.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteAxisSettings(XmlWriter writer)
        {
            // Uses the same root name and version as Write so Read accepts this output; reading it
            // back only touches the two display sections, and every other setting keeps its
            // current value.
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteStartElement("DisplayMeaTraceSettings");
            this.SettingsMeaTrace.Write(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("DisplayTChartSettings");
            this.SettingsTChart.WriteAxesSettings(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Gets the id of the topmost left electrode.
        /// </summary>
        /// <returns></returns>
        public int GetTopLeftChID()
        {
            // A throwaway entry with row and column at int.MaxValue acts as the starting bound, so
            // any real channel replaces it.
            ChannelSettings lt = new ChannelSettings();
            lt.DisplayGridRow = int.MaxValue;
            lt.DisplayGridColumn = int.MaxValue;
            // With no layout entries the method returns 0.
            int ret = 0;
            foreach (KeyValuePair<int, ChannelSettings> p in this.LayoutSettings)
            {
                // Order is row first, then column: rows (2,5), (1,7) and (1,3) select the entry at
                // row 1, column 3. On an exact tie the entry met first in dictionary order is
                // kept.
                if (p.Value.DisplayGridRow < lt.DisplayGridRow)
                {
                    lt = p.Value;
                    ret = p.Key;
                }
                else
                    if (p.Value.DisplayGridRow == lt.DisplayGridRow)
                    {
                        if (p.Value.DisplayGridColumn < lt.DisplayGridColumn)
                        {
                            lt = p.Value;
                            ret = p.Key;
                        }
                    }
            }
            return ret;
        }
    }
}
