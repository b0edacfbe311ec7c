/*
 * Holds the settings of one electrode array: its identity, grid geometry, layout and a dictionary
 * of per-channel settings, and reads and writes them as XML. Channels come from four sources: a
 * caller's dictionary, a deep copy of another instance, a settings element (Read), or a layout
 * file (LoadLayout, reached through Create or SetLayout). Each bulk load runs in the same order.
 * It unsubscribes from the old channels, clears them, fills the dictionary, rebuilds the derived
 * ID lists, subscribes to the new channels and finally announces one change. After that, changes
 * to single channels arrive through OnChannelEvtPropertyChanged, which rebuilds only the lists
 * that depend on the changed channel value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Branelor.Tools;
using Convert = Branelor.Tools.Convert;

namespace Branelor.CardioFileIO
{
    /// <summary>
    /// Every public setter stores its value, records which value changed in LastChangedValue and
    /// then calls NotifyParameterChange, so listeners read LastChangedValue to learn what changed.
    /// </summary>
    public class PropertyMEA : Property<PropertyMEA>
    {
        /// <summary>
        /// Carries the instance whose reset was requested. Reset passes itself here.
        /// </summary>
        public class ResetEventArgs : EventArgs
        {
            public PropertyMEA Property { get; }
            public ResetEventArgs(PropertyMEA property)
            {
                Property = property;
            }
        }

        public delegate void ResetEventHandler(object sender, ResetEventArgs e);

        /// <summary>
        /// Names each value a change notification can refer to. All marks a bulk change after a
        /// load or copy; the list and cluster members mark rebuilds of the derived collections.
        /// </summary>
        public enum enValue { All, Channels, MEAID, Name, LayoutPath, Selected, RegularGrid, GridWidth, GridSpaceX, GridSpaceY, GridHeigth, GridColumns, GridRows, Layout, ClusterIDs, ChIDs, RecordDataChIDs, ProcessDataChIDs, HBCluster };

        /// <summary>
        /// Overwritten before every notification, so it is only meaningful while a handler is
        /// running. During UpdateReadOnlyCollectionProperties it steps through ChIDs, ClusterIDs,
        /// RecordDataChIDs, ProcessDataChIDs and HBCluster in turn.
        /// </summary>
        public enValue LastChangedValue { get; private set; }

        /// <summary>
        /// Display name for each layout. Several hardware-variant entries, such as the _v2 and
        /// _v3_6w ones, share the name of their base layout, so looking up a layout from its
        /// display name is not unique.
        /// </summary>
        public static readonly IReadOnlyDictionary<enLayout, string> MeaNamesOfficial = new Dictionary<enLayout, string>
        {
          {enLayout.Undefined, "Undefined"},
          {enLayout.EcoFlexMEA_2x10plus4_300_80, "EcoFlexMEA24" },
          {enLayout.EcoFlexMEA_2x10plus4_300_80_x2, "EcoFlexMEA24 (2x)"},
          {enLayout.EcoFlexMEA_6x6_300_50, "EcoFlexMEA36" },
          {enLayout.EcoFlexMEA_6x6_300_50_x2, "EcoFlexMEA36 (2x)"},
          {enLayout.EcoFlexMEA_12x12_2700_100, "EcoFlexMEA128"},
          { enLayout.EcoMEA_8x8_700_100, "60EcoMEA" },
          { enLayout.FlexMEA72_750_100, "FlexMEA72" },
          {enLayout.FlexMEA_6x6_300_30, "FlexMEA36"},
          {enLayout.FlexMEA_6x6_300_30_x2, "FlexMEA36 (2x)"},
          {enLayout.MEA_12x10_1500_1000_30, "120MEA1000-1500/30"},
          {enLayout.MEA_12x12_30_10, "120MEA30/10" },
          { enLayout.MEA_12x12_100_30, "120MEA100/30"},
          { enLayout.MEA_12x12_200_30 , "120MEA200/30"},
          { enLayout.MEA_16x16_30_8 , "256MEA30/8"},
          { enLayout.MEA_16x16_30_8_MEA2100_v2 , "256MEA30/8"},
          { enLayout.MEA_16x16_30_8_MEA2100_v3_6w , "256MEA30/8"},
          { enLayout.MEA_16x16_60_10 , "256MEA60/10"},
          { enLayout.MEA_16x16_60_10_MEA2100_v2 , "256MEA60/10"},
          { enLayout.MEA_16x16_60_10_MEA2100_v3_6w , "256MEA60/10"},
          { enLayout.MEA_16x16_100_30 , "256MEA100/30"},
          { enLayout.MEA_16x16_100_30_MEA2100_v2 , "256MEA100/30"},
          { enLayout.MEA_16x16_100_30_MEA2100_v3_6w , "256MEA100/30"},
          {enLayout.MEA_16x16_200_30 , "256MEA200/30" },
          { enLayout.MEA_16x16_200_30_MEA2100_v2 , "256MEA200/30"},
          { enLayout.MEA_16x16_200_30_MEA2100_v3_6w , "256MEA200/30"},
          { enLayout.MEA_6Well_60MEA_200_30 , "60-6wellMEA200/30"},
          { enLayout.MEA_6x10_500_10 , "60MEA500/10"},
          { enLayout.MEA_6x10_500_30 , "60MEA500/30"},
          { enLayout.MEA_8x8_1000_30 , "60MEA1000/30"},
          { enLayout.MEA_8x8_100_10 , "60MEA100/10"},
          { enLayout.MEA_8x8_200_10 , "60MEA200/10"},
          { enLayout.MEA_8x8_200_30 , "60MEA200/30"},
          { enLayout.MEA_10x6_100_30 , "60pMEA100/30"},
          {enLayout.MEA_9Well_256MEA_300_30 , "256-9wellMEA300/30" },
          {enLayout.MEA_9Well_256MEA_300_30_MEA2100_v2 , "256-9wellMEA300/30"},
          {enLayout.MEA_9Well_256MEA_300_30_MEA2100_v3_6w , "256-9wellMEA300/30"},
          {enLayout.MEA_6Well_256MEA_200_30 , "256-6wellMEA200/30" },
          {enLayout.MEA_6Well_256MEA_200_30_MEA2100_v2 , "256-6wellMEA200/30"},
          {enLayout.MEA_6Well_256MEA_200_30_MEA2100_v3_6w , "256-6wellMEA200/30"},
          { enLayout.SquareMEA_8x8_200_50 , "60SquareMEA200/50"},
          {enLayout.Qwane_MEA_6x10_400_70,                   "MEA60-6x10-400 (Qwane)"},
          {enLayout.Qwane_MEA_6x10_500_75,                   "MEA60-6x10-500 (Qwane)"},
          {enLayout.Qwane_MEA_6x10_600_80,                   "MEA60-6x10-600 (Qwane)"},
          {enLayout.MEA_2x5x6_30_150_10,                     "60HDMEA30/10 (150 µm)" },
          {enLayout.MEA_2x5x6_30_500_10,                     "60HDMEA30/10 (500 µm)" },
          {enLayout.MEA_3D_8x8_100_12_40,                    "60-3DMEA100/12/40" },
          {enLayout.MEA_3D_8x8_200_12_50,                    "60-3DMEA200/12/50"},
          {enLayout.MEA_3D_8x8_200_12_80,                    "60-3DMEA200/12/80"},
          {enLayout.MEA_3D_8x8_250_12_100,                   "60-3DMEA250/12/100"},
          {enLayout.MEA_6well_120MEA_200_30,                 "120-6wellMEA"},
          { enLayout.Custom, "Custom Layout" }
        };


        /// <summary>
        /// Written as the Version attribute of the settings element. Read keeps the file's own
        /// value in Version instead, and a value of 1 changes how MEAID is parsed.
        /// </summary>
        private const int writeVersion = 8;
        /// <summary>
        /// Element name of the settings block, written by Write and required by Read as its first
        /// element.
        /// </summary>
        private const string name = "MEASettings";
        /// <summary>
        /// Root element name that CreateLayoutFile writes and LoadLayout requires before it reads
        /// anything.
        /// </summary>
        private const string meaLayoutName = "BRANELOR-MEA-Layout";

        private int meaID;
        private string meaName;
        private string layoutPath;
        private bool selected;

        private bool regularGrid;
        private int gridWidth;
        private int gridSpaceX;
        private int gridSpaceY;
        private int gridHeight;
        private int gridColumns;
        private int gridRows;

        /// <summary>
        /// Undefined is also the value LoadLayout sets before reading, so a failed layout load
        /// leaves the layout Undefined.
        /// </summary>
        private enLayout layout = enLayout.Undefined;

        /// <summary>
        /// Keyed by channel ID. Read and LoadLayout add each channel under its own ID, so a
        /// duplicate ID in a file makes Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<int, PropertyChannel> channels = new Dictionary<int, PropertyChannel>();

        /// <summary>
        /// Derived from the channel dictionary by UpdateReadOnlyCollectionProperties and exposed
        /// read-only; they are never edited directly, only cleared and rebuilt.
        /// </summary>
        private readonly List<int> clusterIDs = new List<int>();
        private readonly List<int> chIDs = new List<int>();
        private readonly List<int> recordChIDs = new List<int>();
        private readonly List<int> processDataChIDs = new List<int>();
        /// <summary>
        /// Maps each nonzero cluster ID to the IDs of the channels in that cluster. It is rebuilt
        /// whenever any derived list is rebuilt.
        /// </summary>
        private readonly Dictionary<int, IReadOnlyList<int>> hbCluster = new Dictionary<int, IReadOnlyList<int>>();

        public IReadOnlyDictionary<int, PropertyChannel> Channels => channels;

        public int MEAID
        {
            get => meaID;
            // Internal setter. Code outside the assembly can read MEAID but cannot change it, and
            // every change raises a notification with LastChangedValue set to MEAID.
            internal set
            {
                meaID = value;
                LastChangedValue = enValue.MEAID;
                NotifyParameterChange();
            }
        }
        public string Name
        {
            get => meaName;
            internal set
            {
                meaName = value;
                LastChangedValue = enValue.Name;
                NotifyParameterChange();
            }
        }
        public string LayoutPath
        {
            get => layoutPath;
            internal set
            {
                layoutPath = value;
                LastChangedValue = enValue.LayoutPath;
                NotifyParameterChange();
            }
        }
        public bool Selected
        {
            get => selected;
            internal set
            {
                selected = value;
                LastChangedValue = enValue.Selected;
                NotifyParameterChange();
            }
        }
        /// <summary>
        /// The grid values and the layout have protected setters. Inside this class they are filled
        /// from layout files, settings elements or deep copies.
        /// </summary>
        public bool RegularGrid
        {
            get => regularGrid;
            protected set
            {
                regularGrid = value;
                LastChangedValue = enValue.RegularGrid;
                NotifyParameterChange();
            }
        }
        public int GridWidth
        {
            get => gridWidth;
            protected set
            {
                gridWidth = value;
                LastChangedValue = enValue.GridWidth;
                NotifyParameterChange();
            }
        }
        public int GridSpaceX
        {
            get => gridSpaceX;
            protected set
            {
                gridSpaceX = value;
                LastChangedValue = enValue.GridSpaceX;
                NotifyParameterChange();
            }
        }
        public int GridSpaceY
        {
            get => gridSpaceY;
            protected set
            {
                gridSpaceY = value;
                LastChangedValue = enValue.GridSpaceY;
                NotifyParameterChange();
            }
        }
        public int GridHeight
        {
            get => gridHeight;
            protected set
            {
                gridHeight = value;
                LastChangedValue = enValue.GridHeigth;
                NotifyParameterChange();
            }
        }
        public int GridColumns
        {
            get => gridColumns;
            protected set
            {
                gridColumns = value;
                LastChangedValue = enValue.GridColumns;
                NotifyParameterChange();
            }
        }
        public int GridRows
        {
            get => gridRows;
            protected set
            {
                gridRows = value;
                LastChangedValue = enValue.GridRows;
                NotifyParameterChange();
            }
        }
        public enLayout Layout
        {
            get => layout;
            protected set
            {
                layout = value;
                LastChangedValue = enValue.Layout;
                NotifyParameterChange();
            }
        }
        /// <summary>
        /// Unlike the other settings, Routing changes raise no notification of their own and never
        /// set LastChangedValue. They are reported only as part of the All change after a load.
        /// </summary>
        public enChannelRouting Routing { get; private set; }

        /// <summary>
        /// In the channel dictionary's key enumeration order. RecordDataChIDs and ProcessDataChIDs
        /// keep this order because they are filtered from it.
        /// </summary>
        public IReadOnlyList<int> ChIDs => chIDs;

        /// <summary>
        /// ChIDs for all channels wich have the RecordData flag set.
        /// </summary>
        public IReadOnlyList<int> RecordDataChIDs => recordChIDs;
        /// <summary>
        /// ChIDs for all channels wich have both the RecordData and the ProcessData flag set.
        /// </summary>
        public IReadOnlyList<int> ProcessDataChIDs => processDataChIDs;
        /// <summary>
        /// Distinct nonzero cluster IDs in the order they are first met. For channels with clusters
        /// 2, 0, 2, 1 the list is [2, 1].
        /// </summary>
        public IReadOnlyList<int> ClusterIDs => clusterIDs;
        /// <summary>
        /// Example: channels 1, 2 and 3 with ClusterID 1, 1 and 0 give {1: [1, 2]}. Channel 3 is
        /// left out because cluster 0 means no cluster.
        /// </summary>
        public IReadOnlyDictionary<int,IReadOnlyList<int>> HBCluster => hbCluster;

        /// <summary>
        /// Raised by Reset. Subscribers do the actual resetting, because Reset itself changes no
        /// state.
        /// </summary>
        public event ResetEventHandler EvtReset;

        /// <summary>
        /// Starts with no channels and with Layout and Routing Undefined. Setting Layout here
        /// already raises a notification.
        /// </summary>
        public PropertyMEA()
        {
            Layout = enLayout.Undefined;
            Routing = enChannelRouting.Undefined;
        }
        /// <summary>
        /// LayoutPath must be set before SetLayout, because the layout file name is LayoutPath
        /// followed by the layout name and ".xml". For example, "layouts/" and MEA_8x8_200_30 give
        /// "layouts/MEA_8x8_200_30.xml". A load failure is swallowed by SetLayout, and this
        /// constructor ignores its result.
        /// </summary>
        public PropertyMEA(enLayout layout, string layoutPath)
        {
            LayoutPath = layoutPath;
            SetLayout(layout, true);
        }
        /// <summary>
        /// Uses the caller's dictionary by reference rather than copying it, so later additions or
        /// removals by the caller show up here. The derived lists are still only rebuilt when a
        /// subscribed channel raises a change.
        /// </summary>
        public PropertyMEA(Dictionary<int, PropertyChannel> channels)
        {
            Layout = enLayout.Custom;
            Routing = enChannelRouting.Custom;
            this.channels = channels;
            UpdateReadOnlyCollectionProperties(true, true, true, true);
            SubscribeChannels(new List<PropertyChannel>(Channels.Values));
        }
        /// <summary>
        /// Linear search by display name. It returns the channel's own ID for the first match in
        /// dictionary order, or -1 when no channel has that name.
        /// </summary>
        public int GetChannelID(string channelName)
        {
            foreach (KeyValuePair<int, PropertyChannel> kvp in Channels)
            {
                if (kvp.Value.Name == channelName)
                {
                    return kvp.Value.ID;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds the channel with the smallest DisplayGridRow, breaking ties by the smallest
        /// DisplayGridColumn. For positions (2,5), (1,7) and (1,3) it picks (1,3). A placeholder at
        /// (MaxValue, MaxValue) starts the search, so with no channels the placeholder's ID is
        /// returned. On an exact tie of row and column the first channel in dictionary order wins.
        /// </summary>
        public int GetTopLeftChID()
        {
            PropertyChannel ch = new PropertyChannel
            {
                DisplayGridRow = int.MaxValue,
                DisplayGridColumn = int.MaxValue
            };

            foreach (var cur in Channels.Values)
            {
                if (cur.DisplayGridRow < ch.DisplayGridRow)
                {
                    ch = cur;
                }
                else if (cur.DisplayGridRow == ch.DisplayGridRow && cur.DisplayGridColumn < ch.DisplayGridColumn)
                {
                    ch = cur;
                }
            }
            return ch.ID;
        }
        /// <summary>
        /// Same top-left search as GetTopLeftChID, but only over channels with RecordData set. If
        /// none is set, the placeholder's ID is returned.
        /// </summary>
        public int GetTopLeftRecordChID()
        {
            PropertyChannel ch = new PropertyChannel
            {
                DisplayGridRow = int.MaxValue,
                DisplayGridColumn = int.MaxValue
            };

            foreach (var cur in Channels.Values)
            {
                if (cur.RecordData)
                {
                    if (cur.DisplayGridRow < ch.DisplayGridRow)
                    {
                        ch = cur;
                    }
                    else if (cur.DisplayGridRow == ch.DisplayGridRow && cur.DisplayGridColumn < ch.DisplayGridColumn)
                    {
                        ch = cur;
                    }
                }
            }
            return ch.ID;
        }
        /// <summary>
        /// Filters on ProcessData alone and ignores RecordData. ProcessDataChIDs, by contrast,
        /// needs both flags.
        /// </summary>
        public int GetTopLeftProcessChID()
        {
            PropertyChannel ch = new PropertyChannel
            {
                DisplayGridRow = int.MaxValue,
                DisplayGridColumn = int.MaxValue
            };

            foreach (var cur in Channels.Values)
            {
                if (cur.ProcessData)
                {
                    if (cur.DisplayGridRow < ch.DisplayGridRow)
                    {
                        ch = cur;
                    }
                    else if (cur.DisplayGridRow == ch.DisplayGridRow && cur.DisplayGridColumn < ch.DisplayGridColumn)
                    {
                        ch = cur;
                    }
                }
            }
            return ch.ID;
        }
        /// <summary>
        /// Requires both flags, matching the rule used to build ProcessDataChIDs. It returns the
        /// first such channel by row, then column.
        /// </summary>
        public int GetTopLeftRecordAndProcessChID()
        {
            PropertyChannel ch = new PropertyChannel
            {
                DisplayGridRow = int.MaxValue,
                DisplayGridColumn = int.MaxValue
            };

            foreach (var cur in Channels.Values)
            {
                if (cur.RecordData && cur.ProcessData)
                {
                    if (cur.DisplayGridRow < ch.DisplayGridRow)
                    {
                        ch = cur;
                    }
                    else if (cur.DisplayGridRow == ch.DisplayGridRow && cur.DisplayGridColumn < ch.DisplayGridColumn)
                    {
                        ch = cur;
                    }
                }
            }
            return ch.ID;
        }

        /// <summary>
        /// Only raises EvtReset with this instance; fields, channels and lists stay as they are
        /// unless a handler changes them.
        /// </summary>
        public override void Reset()
        {
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        /// <summary>
        /// Replaces this instance's contents with a copy of another instance. Notify is off while
        /// the fields are copied. The caller's notify flag then decides the single All
        /// notification, and the previous Notify value is restored at the end. Channels are copied
        /// one by one, so later edits to the source's channels do not reach this instance.
        /// </summary>
        public override void DeepCopy(PropertyMEA property, bool notify)
        {
            bool oldNotify = Notify;
            Notify = false;
            // Handlers must be removed before Clear. Otherwise the old channels would stay
            // subscribed and would still trigger list rebuilds on this instance.
            UnsubscribeChannels(new List<PropertyChannel>(Channels.Values));

            channels.Clear();
            foreach (KeyValuePair<int, PropertyChannel> kvp in property.Channels)
            {
                channels.Add(kvp.Key, kvp.Value.DeepCopy());
            }

            SubscribeChannels(new List<PropertyChannel>(Channels.Values));

            GridColumns = property.GridColumns;
            GridHeight = property.GridHeight;
            GridRows = property.GridRows;
            GridSpaceX = property.GridSpaceX;
            GridSpaceY = property.GridSpaceY;
            GridWidth = property.GridWidth;
            Layout = property.Layout;
            // Null is kept as null because string.Copy cannot take a null argument.
            LayoutPath = property.LayoutPath == null ? null : string.Copy(property.LayoutPath);
            Routing = property.Routing;
            MEAID = property.MEAID;
            Name = property.Name == null ? null : string.Copy(property.Name);
            RegularGrid = property.RegularGrid;
            Selected = property.Selected;
            // Copies the source's format version, so a copy of a version 1 settings object still
            // reports version 1.
            Version = property.Version;
            // The derived ID lists are rebuilt from the copied channels.
            UpdateReadOnlyCollectionProperties(true, true, true, true);
            // With LastChangedValue set to All, the single notification is raised under the
            // caller's notify setting. Notify is then put back to what it was before the copy.
            LastChangedValue = enValue.All;
            Notify = notify;
            NotifyParameterChange();
            Notify = oldNotify;
        }
        /// <summary>
        /// The new instance is filled with notify set to false, so the copy raises no All
        /// notification on behalf of its new owner.
        /// </summary>
        public override PropertyMEA DeepCopy()
        {
            PropertyMEA property = new PropertyMEA();
            property.DeepCopy(this, false);
            return property;
        }

        /// <summary>
        /// Writes the settings form: MEAID and Selected are included, and each channel writes
        /// itself in full.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            Write(writer, enWriteConfiguration.SaveSettings);
        }
        /// <summary>
        /// One writer serves two formats. SaveSettings adds MEAID, Selected and the full channel
        /// settings. CreateLayout adds a timestamp, Routing, explanatory XML comments and the
        /// channels' layout info only. Read reads the first format and LoadLayout the second. Both
        /// formats share Name, Layout and the grid values.
        /// </summary>
        private void Write(XmlWriter writer, enWriteConfiguration config)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            // Local time in sortable ISO form. LoadLayout does not read it back.
            if (config == enWriteConfiguration.CreateLayout)
            {
                writer.WriteAttributeString("FileDate", DateTime.Now.ToString("s"));
            }
            if (config == enWriteConfiguration.SaveSettings)
            {
                writer.WriteElementString("MEAID", "" + MEAID);
            }
            writer.WriteElementString("Name", Name);
            if (config == enWriteConfiguration.SaveSettings)
            {
                writer.WriteElementString("Selected", Selected.ToString());
            }
            // Written as the enum member name so that Enum.Parse in Read and LoadLayout can
            // restore it.
            writer.WriteElementString("Layout", layout.ToString());
            if (config == enWriteConfiguration.CreateLayout)
            {
                writer.WriteElementString("Routing", Routing.ToString());
            }

            writer.WriteElementString("RegularGrid", RegularGrid.ToString());
            if (config == enWriteConfiguration.CreateLayout) { writer.WriteComment("grid width and height per well (in case of multiwell layout)"); }
            writer.WriteElementString("GridWidth", Convert.Distance(GridWidth));
            writer.WriteElementString("GridHeight", Convert.Distance(GridHeight));
            writer.WriteElementString("GridSpaceX", Convert.Distance(GridSpaceX));
            writer.WriteElementString("GridSpaceY", Convert.Distance(GridSpaceY));
            if (config == enWriteConfiguration.CreateLayout) { writer.WriteComment("grid columns and rows per well (in case of multiwell layout)"); }
            writer.WriteElementString("GridColumns", GridColumns.ToString());
            writer.WriteElementString("GridRows", GridRows.ToString());

            // Readers rely on Count to know how many channel entries to read, so it must match the
            // number of entries written below.
            writer.WriteStartElement("Channels");
            writer.WriteAttributeString("Count", Channels.Count.ToString());
            foreach (var channel in Channels.Values)
            {
                if (config == enWriteConfiguration.SaveSettings)
                {
                    channel.Write(writer);
                }
                else if (config == enWriteConfiguration.CreateLayout)
                {
                    channel.SaveInfo(writer);
                }
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader positioned just before the settings element. The first Read and
        /// IsStartElement move onto it, and any other element name throws. Children are then read
        /// until the settings end tag or the end of input. Elements that are not recognised are
        /// skipped, and values that cannot be parsed throw from int.Parse, bool.Parse or
        /// Enum.Parse. Unlike LoadLayout, this method has no catch, so Notify stays false after an
        /// exception.
        /// </summary>
        public void Read(XmlReader reader)
        {
            bool oldNotify = Notify;
            Notify = false;
            UnsubscribeChannels(new List<PropertyChannel>(Channels.Values));

            channels.Clear();

            reader.Read();
            reader.IsStartElement();

            if (name == reader.Name)
            {
                string version = reader.GetAttribute("Version");
                // A missing Version attribute counts as version 1.
                Version = version != null ? int.Parse(version) : 1;
            }
            else
            {
                throw new FieldAccessException("Cannot read MEA channel info from settings file.");
            }

            // Stops at the closing settings element, so an enclosing document can go on being read
            // after this call.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                // Empty elements such as <Name /> are skipped, which leaves the matching field
                // unchanged.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("MEAID" == reader.Name)
                    {
                        // Version 1 files store MEAID with a four-character prefix that is dropped
                        // before parsing. For example, "ABCD3" becomes 3.
                        if (Version == 1)
                        {
                            string readString = reader.ReadString();
                            MEAID = int.Parse(readString.Remove(0, 4));
                        }
                        else
                        {
                            MEAID = int.Parse(reader.ReadString());
                        }
                    }
                    else if ("Name" == reader.Name)
                    {
                        Name = reader.ReadString();
                    }
                    else if ("Selected" == reader.Name)
                    {
                        Selected = bool.Parse(reader.ReadString());
                    }
                    else if ("Layout" == reader.Name)
                    {
                        Layout = (enLayout)Enum.Parse(typeof(enLayout), reader.ReadString());
                    }
                    else if ("Routing" == reader.Name)
                    {
                        // A ".xml" suffix is stripped before parsing, so "Custom.xml" gives
                        // enChannelRouting.Custom. Text that matches no routing sets Undefined
                        // instead of throwing.
                        string routingString = reader.ReadString();
                        if (routingString.EndsWith(".xml"))
                        {
                            routingString = routingString.Substring(0, routingString.Length-4);
                        }
                        if (Enum.TryParse(routingString, out enChannelRouting routing))
                        {
                            Routing = routing;
                        }
                        else
                        {
                            Routing = enChannelRouting.Undefined;
                        }
                    }

                    // These checks are separate ifs rather than part of the chain above. Each one
                    // still matches at most one element, because reader.Name is tested against a
                    // different string each time.
                    if ("RegularGrid" == reader.Name)
                    {
                        RegularGrid = bool.Parse(reader.ReadString());
                    }
                    if ("GridWidth" == reader.Name)
                    {
                        GridWidth = Convert.Distance(reader.ReadString());
                    }
                    if ("GridHeight" == reader.Name)
                    {
                        GridHeight = Convert.Distance(reader.ReadString());
                    }
                    if ("GridSpaceX" == reader.Name)
                    {
                        GridSpaceX = Convert.Distance(reader.ReadString());
                    }
                    if ("GridSpaceY" == reader.Name)
                    {
                        GridSpaceY = Convert.Distance(reader.ReadString());
                    }
                    if ("GridColumns" == reader.Name)
                    {
                        GridColumns = int.Parse(reader.ReadString());
                    }
                    if ("GridRows" == reader.Name)
                    {
                        GridRows = int.Parse(reader.ReadString());
                    }
                    else if ("Channels" == reader.Name)
                    {
                        // Count is required on the Channels element, since int.Parse throws when
                        // it is missing. Each PropertyChannel.Read is called once per counted
                        // entry and moves the reader forward by itself.
                        int count = int.Parse(reader.GetAttribute("Count"));
                        for (int ch = 0; ch < count; ch++)
                        {
                            PropertyChannel channel = new PropertyChannel();
                            channel.Read(reader);
                            channels.Add(channel.ID, channel);
                        }
                    }
                }
            }

            // Runs after the whole element is read, so the lists are built once from the final
            // channel set, not once per channel.
            UpdateReadOnlyCollectionProperties(true, true, true, true);

            SubscribeChannels(new List<PropertyChannel>(Channels.Values));

            Notify = oldNotify;
            LastChangedValue = enValue.All;
            NotifyParameterChange();
        }

        /// <summary>
        /// Returns true with a loaded instance, or false with null when the file is missing or when
        /// any exception occurs during loading. LayoutPath is set to the file's folder plus a
        /// separator so that later SetLayout calls look for sibling layout files in that folder.
        /// </summary>
        public static bool Create(string filePath, out PropertyMEA propertyMEA)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    propertyMEA = new PropertyMEA
                    {
                        LayoutPath = Path.GetDirectoryName(filePath) + Path.DirectorySeparatorChar,
                    };
                    return propertyMEA.LoadLayout(filePath);
                }
                catch (Exception)
                {
                }
            }

            propertyMEA = null; 
            return false;
        }

        /// <summary>
        /// Produces a file that LoadLayout accepts: the named root element wrapped around the
        /// CreateLayout form, indented with four spaces.
        /// </summary>
        public void CreateLayoutFile(string fileName)
        {
            XmlWriterSettings writerSettings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "    "
            };

            using (XmlWriter writer = XmlWriter.Create(fileName, writerSettings))
            {
                // This root element is the only thing LoadLayout checks before reading. A file
                // without it throws "Wrong layout file."
                writer.WriteStartElement(meaLayoutName);
                Write(writer, enWriteConfiguration.CreateLayout);
                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }
        }
        /// <summary>
        /// With loadMatchingLayoutFile it loads LayoutPath + layout name + ".xml", returning true
        /// on success and false on any exception. Without it, only the Layout value changes and the
        /// channels and grid are left as they are.
        /// </summary>
        public bool SetLayout(enLayout layout, bool loadMatchingLayoutFile)
        {
            if (loadMatchingLayoutFile)
            {
                try
                {
                    // The layout parameter shadows the field, so the file name comes from the
                    // requested layout, not from the current one.
                    string file = (LayoutPath + layout + ".xml");
                    LoadLayout(file);
                    return true;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                Layout = layout;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Replaces the channels and grid from a layout file, then marks every channel for
        /// recording and processing in cluster 1. After a successful load, RecordDataChIDs,
        /// ProcessDataChIDs and ChIDs all hold the same IDs, and HBCluster has one entry. The
        /// method either returns true or throws. On failure, Notify is restored, the channels stay
        /// cleared and Layout stays Undefined.
        /// </summary>
        private bool LoadLayout(string fileName)
        {
            bool oldNotify = Notify;
            Notify = false;
            UnsubscribeChannels(new List<PropertyChannel>(Channels.Values));

            channels.Clear();
            // Cleared before reading, so a file without a Layout element leaves the layout
            // Undefined.
            Layout = enLayout.Undefined;

            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            try
            {
            using (XmlReader reader = XmlReader.Create(fileName, xmlReaderSettings))
            {
                // Moves to the root element, skipping any XML declaration, so that the root name
                // check sees the real root.
                reader.IsStartElement();

                if (meaLayoutName != reader.Name)
                {
                    throw new FieldAccessException("Wrong layout file.");
                }

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("Layout" == reader.Name)
                        {
                            Layout = (enLayout)Enum.Parse(typeof(enLayout), reader.ReadString());
                        }
                        else if ("ChannelRouting" == reader.Name || "Routing" == reader.Name)
                        {
                            // Both element names are accepted for the routing. A ".xml" suffix is
                            // stripped as in Read, and an unknown value becomes Undefined instead
                            // of throwing.
                            string routingString = reader.ReadString();
                            if (routingString.EndsWith(".xml"))
                            {
                                routingString = routingString.Substring(0, routingString.Length - 4);
                            }
                            if (Enum.TryParse(routingString, out enChannelRouting routing))
                            {
                                Routing = routing;
                            }
                            else
                            {
                                Routing = enChannelRouting.Undefined;
                            }
                        }
                        if ("RegularGrid" == reader.Name)
                        {
                            RegularGrid = bool.Parse(reader.ReadString());
                        }
                        if ("GridWidth" == reader.Name)
                        {
                            GridWidth = Convert.Distance(reader.ReadString());
                        }
                        if ("GridHeight" == reader.Name)
                        {
                            GridHeight = Convert.Distance(reader.ReadString());
                        }
                        if ("GridSpaceX" == reader.Name)
                        {
                            GridSpaceX = Convert.Distance(reader.ReadString());
                        }
                        if ("GridSpaceY" == reader.Name)
                        {
                            GridSpaceY = Convert.Distance(reader.ReadString());
                        }
                        if ("GridColumns" == reader.Name)
                        {
                            GridColumns = int.Parse(reader.ReadString());
                        }
                        if ("GridRows" == reader.Name)
                        {
                            GridRows = int.Parse(reader.ReadString());
                        }
                        else if ("Channels" == reader.Name)
                        {
                            int count = int.Parse(reader.GetAttribute("Count"));
                            for (int ch = 0; ch < count; ch++)
                            {
                                PropertyChannel channel = new PropertyChannel();
                                channel.LoadInfo(reader);
                                // Layout files carry no record, process or cluster flags, so these
                                // defaults give a fully active set of channels in one cluster.
                                channel.RecordData = true;
                                channel.ProcessData = true;
                                channel.ClusterID = 1;
                                channels.Add(channel.ID, channel);
                            }
                        }
                    }
                }
            }
            }
            catch (Exception)
            {
                // Notify is put back before the exception leaves the method. Subscriptions and
                // derived lists are not rebuilt, so the derived lists still describe the channels
                // that were cleared.
                Notify = oldNotify;
                throw;
            }

            UpdateReadOnlyCollectionProperties(true, true, true, true);

            SubscribeChannels(new List<PropertyChannel>(Channels.Values));

            Notify = oldNotify;
            // Two notifications are raised in turn. The first has LastChangedValue Layout, so
            // handlers that only watch Layout also react to a load, and the second has All.
            LastChangedValue = enValue.Layout;
            NotifyParameterChange();
            LastChangedValue = enValue.All;
            NotifyParameterChange();
            return true;
        }

        /// <summary>
        /// Receives a snapshot list instead of the live dictionary values, so the dictionary can be
        /// replaced or cleared independently.
        /// </summary>
        private void SubscribeChannels(List<PropertyChannel> channels)
        {
            foreach (PropertyChannel channel in channels)
            {
                channel.EvtPropertyChanged += OnChannelEvtPropertyChanged;
            }
        }
        private void UnsubscribeChannels(List<PropertyChannel> channels)
        {
            foreach (PropertyChannel channel in channels)
            {
                channel.EvtPropertyChanged -= OnChannelEvtPropertyChanged;
            }
        }
        /// <summary>
        /// Maps a channel's change to the lists that depend on it. RecordData also affects
        /// ProcessDataChIDs through the filter chain, so both lists are rebuilt here.
        /// </summary>
        private void OnChannelEvtPropertyChanged(object sender)
        {
            PropertyChannel channel = (PropertyChannel)sender;
            if (channel.LastChangedValue == PropertyChannel.enValue.All)
            {
                UpdateReadOnlyCollectionProperties(false, true, true, true);
                return;
            }

            if (channel.LastChangedValue == PropertyChannel.enValue.RecordData)
            {
                UpdateReadOnlyCollectionProperties(false, false, true, true);
            }
            if (channel.LastChangedValue == PropertyChannel.enValue.ProcessData)
            {
                UpdateReadOnlyCollectionProperties(false, false, false, true);
            }
            if (channel.LastChangedValue == PropertyChannel.enValue.ClusterID)
            {
                UpdateReadOnlyCollectionProperties(false, true, false, true);
            }
        }
        /// <summary>
        /// Rebuilds the requested derived collections in a fixed order, and each rebuild raises its
        /// own notification. Setting channelIDs rebuilds everything. The order matters.
        /// RecordDataChIDs is filtered from ChIDs, and ProcessDataChIDs from RecordDataChIDs, so
        /// ProcessDataChIDs only holds channels with both flags set. HBCluster is rebuilt whenever
        /// any flag is set.
        /// </summary>
        private void UpdateReadOnlyCollectionProperties(bool channelIDs, bool clusterIDs, bool recordChannelIDs, bool processChannelIDs)
        {
            if (channelIDs)
            {
                chIDs.Clear();
                chIDs.AddRange(Channels.Keys);

                LastChangedValue = enValue.ChIDs;
                NotifyParameterChange();
            }
            // Cluster 0 means the channel belongs to no cluster, so it never appears in ClusterIDs
            // or HBCluster.
            if (channelIDs || clusterIDs)
            {
                this.clusterIDs.Clear();
                foreach (KeyValuePair<int, PropertyChannel> kvp in Channels)
                {
                    if (kvp.Value.ClusterID != 0 && !this.clusterIDs.Contains(kvp.Value.ClusterID))
                    {
                        this.clusterIDs.Add(kvp.Value.ClusterID);
                    }
                }

                LastChangedValue = enValue.ClusterIDs;
                NotifyParameterChange();
            }
            // Reads Channels[chID] for each entry of ChIDs, so ChIDs must already list the current
            // keys. When channelIDs is false, this relies on the channel set being unchanged since
            // the last full rebuild.
            if (channelIDs || recordChannelIDs)
            {
                recordChIDs.Clear();
                foreach (int chID in ChIDs)
                {
                    if (Channels[chID].RecordData)
                    {
                        recordChIDs.Add(chID);
                    }
                }

                LastChangedValue = enValue.RecordDataChIDs;
                NotifyParameterChange();
            }
            // Runs after the record list is rebuilt. For example, channels 1 to 3 with RecordData
            // true, true, false and ProcessData false, true, true give RecordDataChIDs [1, 2] and
            // ProcessDataChIDs [2].
            if (channelIDs || processChannelIDs)
            {
                processDataChIDs.Clear();
                foreach (int chID in RecordDataChIDs)
                {
                    if (Channels[chID].ProcessData)
                    {
                        processDataChIDs.Add(chID);
                    }
                }

                LastChangedValue = enValue.ProcessDataChIDs;
                NotifyParameterChange();
            }

            // Groups the channel IDs by nonzero cluster in ChIDs order, so each cluster's list
            // keeps dictionary order. All channels are grouped regardless of their RecordData or
            // ProcessData flags.
            if (channelIDs || clusterIDs || recordChannelIDs || processChannelIDs)
            {
                hbCluster.Clear();
                Dictionary<int, List<int>> tmpCluster = new Dictionary<int, List<int>>();
                foreach (int chID in ChIDs)
                {
                    int curClusterID = Channels[chID].ClusterID;
                    if (curClusterID != 0)
                    {
                        if (!tmpCluster.ContainsKey(curClusterID))
                        {
                            tmpCluster.Add(curClusterID, new List<int>());
                        }
                        tmpCluster[curClusterID].Add(chID);
                    }
                }
                foreach (KeyValuePair<int, List<int>> kvp in tmpCluster)
                {
                    hbCluster.Add(kvp.Key, kvp.Value);
                }
                LastChangedValue = enValue.HBCluster;
                NotifyParameterChange();
            }

        }   
    }
}
