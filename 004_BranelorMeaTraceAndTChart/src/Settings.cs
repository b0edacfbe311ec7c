/*
 * Two settings classes, one for a recording channel and one for a chart marker, each of which
 * holds its values, copies them from another instance, and saves them to or loads them from XML.
 * Both use the inherited Notify flag. Copy and Read set it false, assign every value, set it true
 * again, and then raise a single EvtReset. ChannelSettings setters raise no events, while most
 * MarkerSettings setters raise their own change event when Notify is true. A channel is stored as
 * attributes on one "Channel" element, and a marker as child elements of a "MarkerSettings"
 * element, with nested lists for source channels and pointer size.
 */
using System;
using System.Xml;

namespace Branelor.MeaTraceAndTChart
{
  public class ChannelSettings : InstrumentBase.Settings
  {
    /// <summary>
    /// The value written to the Version attribute. Read stores whatever version the file carries in
    /// the inherited Version property, but Write always emits this constant.
    /// </summary>
    private const int writeVersion = 1;
    private const string name = "Channel";

    /// <summary>
    /// Every field starts at -1 or an empty name. Read changes only the fields whose attribute is
    /// present, so a fresh instance keeps these values for anything missing from the file.
    /// </summary>
    private int id = -1;
    private string chName = "";
    private int electrodeX = -1;
    private int electrodeY = -1;
    private int electrodeZ = -1;
    private int displayGridColumn = -1;
    private int displayGridRow = -1;

    public int ID
    {
      get { return id; }
      set { id = value; }
    }

    public string Name
    {
      get { return chName; }
      set { chName = value; }
    }

    public int ElectrodeX
    {
      get { return electrodeX; }
      set { electrodeX = value; }
    }

    public int ElectrodeY
    {
      get { return electrodeY; }
      set { electrodeY = value; }
    }

    public int ElectrodeZ
    {
      get { return electrodeZ; }
      set { electrodeZ = value; }
    }

    public int DisplayGridColumn
    {
      get { return displayGridColumn; }
      set { displayGridColumn = value; }
    }

    public int DisplayGridRow
    {
      get { return displayGridRow; }
      set { displayGridRow = value; }
    }

    /// <summary>
    /// Raised only at the end of Copy and Read, because the property setters of this class raise
    /// nothing.
    /// </summary>
    public event System.EventHandler<ResetEventArgs> EvtReset;

    /// <summary>
    /// Carries a reference to the live instance, not a snapshot, so handlers see any later changes.
    /// </summary>
    public class ResetEventArgs : System.EventArgs
    {
      private ChannelSettings settings;
      public ResetEventArgs(ChannelSettings settings)
      {
        this.settings = settings;
      }

      public ChannelSettings Settings
      {
        get { return settings; }
      }
    }

    /// <summary>
    /// Takes every value from source, including its Version, with Notify off. Listeners then get
    /// one EvtReset instead of a notification per property.
    /// </summary>
    public void Copy(ChannelSettings source)
    {
      Notify = false;
      DisplayGridColumn = source.DisplayGridColumn;
      DisplayGridRow = source.DisplayGridRow;
      ElectrodeX = source.ElectrodeX;
      ElectrodeY = source.ElectrodeY;
      ElectrodeZ = source.ElectrodeZ;
      ID = source.ID;
      // String.Copy makes a separate string instance and throws ArgumentNullException if
      // source.Name is null.
      Name = String.Copy(source.Name);
      Version = source.Version;
      Notify = true;
      if (EvtReset != null) EvtReset(this, new ResetEventArgs(this));
    }

    /// <summary>
    /// Writes a single self-contained element whose values are all attributes, so Read can restore
    /// it without reading any child nodes.
    /// </summary>
    public void Write(System.Xml.XmlWriter writer)
    {
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      writer.WriteAttributeString("ID", ID.ToString());
      writer.WriteAttributeString("Name", Name);
      writer.WriteAttributeString("X", ElectrodeX.ToString());
      writer.WriteAttributeString("Y", ElectrodeY.ToString());
      writer.WriteAttributeString("Z", ElectrodeZ.ToString());
      writer.WriteAttributeString("Row", DisplayGridRow.ToString());
      writer.WriteAttributeString("Col", DisplayGridColumn.ToString());

      writer.WriteEndElement();
    }

    public void Read(System.Xml.XmlReader reader)
    {
      Notify = false;

      // The return value is ignored. The call moves the reader past whitespace or comments onto
      // the next content node, so the name check below tests the element itself. The reader is not
      // advanced past the element, so the caller must move on.
      reader.IsStartElement();
      if (name != reader.Name)
      {
        throw new System.FieldAccessException("Cannot read MEA channel info from settings file.");
      }
      if (null != reader.GetAttribute("Version"))
      {
        // int.Parse throws FormatException on any non-integer text, for this attribute and each
        // numeric one below.
        Version = int.Parse(reader.GetAttribute("Version"));
      }
      if (null != reader.GetAttribute("ID"))
      {
        ID = int.Parse(reader.GetAttribute("ID"));
      }
      if (null != reader.GetAttribute("Name"))
      {
        Name = reader.GetAttribute("Name");
      }
      if (null != reader.GetAttribute("X"))
      {
        ElectrodeX = int.Parse(reader.GetAttribute("X"));
      }
      if (null != reader.GetAttribute("Y"))
      {
        ElectrodeY = int.Parse(reader.GetAttribute("Y"));
      }
      if (null != reader.GetAttribute("Z"))
      {
        ElectrodeZ = int.Parse(reader.GetAttribute("Z"));
      }
      if (null != reader.GetAttribute("Row"))
      {
        DisplayGridRow = int.Parse(reader.GetAttribute("Row"));
      }
      if (null != reader.GetAttribute("Col"))
      {
        DisplayGridColumn = int.Parse(reader.GetAttribute("Col"));
      }
      Notify = true;
      if (EvtReset != null) EvtReset(this, new ResetEventArgs(this));

    }
  }

  public class MarkerSettings : InstrumentBase.Settings
  {
    /// <summary>
    /// Selects the vertical offset used by VerticalOffset and is saved as its name, for example
    /// "Duration".
    /// </summary>
    public enum enMarkerStyle
    {
      Timestamp = 0,
      Duration = 1,
      Area = 2
    }

    private TChart.FastLine.MarkerTool.enMarkerPos position;
    private System.Drawing.Color? colorInTChart;
    private System.Drawing.Color colorInMeaTrace;
    private System.Collections.Generic.List<int> sourceChannels;
    private string title;
    private int id;
    private bool visibilityinLegend;
    private TChart.FastLine.MarkerTool.enPointerStyle pointerStyle;
    private System.Drawing.Size pointerSize;
    private int transparency;
    private bool visible;

    /// <summary>
    /// Emitted as the Version attribute. Read falls back to 1 when the attribute is absent.
    /// </summary>
    const int writeVersion = 4;
    const string name = "MarkerSettings";

    public TChart.FastLine.MarkerTool.enMarkerPos Position
    {
      get { return position; }
      set
      {
        position = value;
        // Like most setters below, this raises its event only when Notify is true and a handler is
        // attached, so bulk Copy or Read stays silent until the final EvtReset.
        if (Notify && EvtPositionChanged != null) EvtPositionChanged(this, new ResetEventArgs(this));
      }
    }

    public System.Drawing.Color? ColorInTChart
    {
      get { return colorInTChart; }
      set
      {
        colorInTChart = value;
        // ColorInTChart and ColorInMeaTrace share EvtColorChanged, so a handler cannot tell from
        // the event alone which of the two changed.
        if (Notify && EvtColorChanged != null) EvtColorChanged(this, new ResetEventArgs(this));
      }
    }

    public System.Drawing.Color ColorInMeaTrace
    {
      get { return colorInMeaTrace; }
      set
      {
        colorInMeaTrace = value;
        if (Notify && EvtColorChanged != null) EvtColorChanged(this, new ResetEventArgs(this));
      }
    }

    public System.Collections.Generic.List<int> SourceChannels
    {
      get { return sourceChannels; }
      set
      {
        sourceChannels = value;
        if (Notify && EvtSourceChannels != null) EvtSourceChannels(this, new ResetEventArgs(this));
      }
    }

    public string Title
    {
      get { return title; }
      set
      {
        title = value;
        if (Notify && EvtTitle != null) EvtTitle(this, new ResetEventArgs(this));
      }
    }

    public int ID
    {
      get
      {
        return id;
      }
      // The setter is private, so ID changes only in the constructor, Copy and Read. A change
      // raises EvtReset rather than a dedicated event.
      private set
      {
        id = value;
        if (Notify && EvtReset != null) EvtReset(this, new ResetEventArgs(this));
      }
    }

    public bool VisibilityInLegend
    {
      get { return visibilityinLegend; }
      set
      {
        visibilityinLegend = value;
        if (Notify && EvtVisibilityInLegend != null) EvtVisibilityInLegend(this, new ResetEventArgs(this));
      }
    }

    public TChart.FastLine.MarkerTool.enPointerStyle PointerStyle
    {
      get { return pointerStyle; }
      set
      {
        pointerStyle = value;
        if (Notify && EvtPointerStyle != null) EvtPointerStyle(this, new ResetEventArgs(this));
      }
    }

    public System.Drawing.Size PointerSize
    {
      get { return pointerSize; }
      set
      {
        pointerSize = value;
        if (Notify && EvtPointerSize != null) EvtPointerSize(this, new ResetEventArgs(this));
      }
    }

    public bool Visible
    {
      get { return visible; }
      set
      {
        visible = value;
        if (Notify && EvtVisibleChanged != null) EvtVisibleChanged(this, new ResetEventArgs(this));
      }
    }

    public int Transparency
    {
      get { return transparency; }
      set
      {
        transparency = value;
        // This setter does not check Notify, so it fires even during Copy, and during Read
        // whenever a Transparency element is present.
        if (EvtTransparencyChanged != null) EvtTransparencyChanged(this, new ResetEventArgs(this));
      }
    }


    /// <summary>
    /// Auto-properties with no change event. MarkerStyle can only be changed by the constructor,
    /// Copy or Read.
    /// </summary>
    public bool ShowInMeaTrace { get; set; }
    public enMarkerStyle MarkerStyle { get; private set; }

    public int VerticalOffset
    {
        get
        {
            // Maps each style to a fixed offset: Timestamp 0, Duration 15, Area 22. A style
            // outside the enum, such as one parsed from the text "5" in Read, throws here.
            switch (MarkerStyle)
            {
                case enMarkerStyle.Timestamp: return 0;
                case enMarkerStyle.Duration:  return 15;
                case enMarkerStyle.Area:      return 22;
                default:
                  throw new ArgumentOutOfRangeException();
            }
        }
    }

    public event System.EventHandler<ResetEventArgs> EvtReset;
    public event System.EventHandler<ResetEventArgs> EvtPositionChanged;
    public event System.EventHandler<ResetEventArgs> EvtColorChanged;
    public event System.EventHandler<ResetEventArgs> EvtSourceChannels;
    public event System.EventHandler<ResetEventArgs> EvtTitle;
    public event System.EventHandler<ResetEventArgs> EvtVisibilityInLegend;
    public event System.EventHandler<ResetEventArgs> EvtPointerStyle;
    public event System.EventHandler<ResetEventArgs> EvtPointerSize;
    public event System.EventHandler<ResetEventArgs> EvtTransparencyChanged;
    public event System.EventHandler<ResetEventArgs> EvtVisibleChanged;

    /// <summary>
    /// Assigns the backing fields directly, so no events fire. Fields not set here keep their type
    /// defaults: colorInMeaTrace is Color.Empty, pointerSize is 0 by 0, and pointerStyle is the
    /// enum's zero value.
    /// </summary>
    public MarkerSettings(int theId, enMarkerStyle style)
	  {
      position = TChart.FastLine.MarkerTool.enMarkerPos.Left;
      colorInTChart = null;
      sourceChannels = new System.Collections.Generic.List<int>();
      title = String.Empty;
      id = theId;
      visibilityinLegend = false;
      transparency = 0;
      visible = true;
      ShowInMeaTrace = true;
      MarkerStyle = style;
	  }

    public class ResetEventArgs : System.EventArgs
    {
      private MarkerSettings settings;
      public ResetEventArgs(MarkerSettings settings)
      {
        this.settings = settings;
      }

      public MarkerSettings Settings
      {
        get { return settings; }
      }
    }

    public void Copy(MarkerSettings source)
    {
      Notify = false;
      ID = source.ID;
      MarkerStyle = source.MarkerStyle;
      Position = source.Position;
      ColorInTChart = source.ColorInTChart;

      // A new list filled item by item, so later edits to either instance's channel list do not
      // affect the other. The adds go through the getter and raise no event.
      SourceChannels = new System.Collections.Generic.List<int>();
      foreach (int sourceChannel in source.SourceChannels)
      {
        SourceChannels.Add(sourceChannel);
      }

      Title = source.Title;
      VisibilityInLegend = source.VisibilityInLegend;
      PointerStyle = source.PointerStyle;
      PointerSize = source.PointerSize;
      Visible = source.Visible;
      Transparency = source.Transparency;
      ShowInMeaTrace = source.ShowInMeaTrace;
      Notify = true;
      if (EvtReset != null) EvtReset(this, new ResetEventArgs(this));
    }

    /// <summary>
    /// Expects the reader to be positioned on the MarkerSettings start element already, since there
    /// is no MoveToContent here. Source channels, chart color and ShowInMeaTrace are reset first;
    /// every other property keeps its previous value unless the file contains it.
    /// </summary>
    public void Read(System.Xml.XmlReader reader)
    {
      Notify = false;
      SourceChannels = new System.Collections.Generic.List<int>();
      ColorInTChart = null;
      ShowInMeaTrace = true;

      if (name != reader.Name)
      {
        throw new System.FieldAccessException("Cannot read Marker settings from settings file.");
      }

      String ver = reader.GetAttribute("Version");
      if (ver == null)
      {
        Version = 1;
      }
      else
      {
        Version = int.Parse(ver);
      }


      // The end-element test runs before reader.Read(), so the loop stops with the reader on the
      // closing MarkerSettings tag, or at the end of input. Empty elements are skipped: a Title
      // element with no content leaves Title unchanged.
      while (!((reader.NodeType == System.Xml.XmlNodeType.EndElement) && (reader.Name == name)) && reader.Read())
      {
        if (reader.NodeType == System.Xml.XmlNodeType.Element)
        {
          if (!reader.IsEmptyElement)
          {
            switch (reader.Name)
            {
              case "ID":
                ID = int.Parse(reader.ReadString());
                break;
              case "Position":
                // Enum.Parse accepts either the member name written by Write or a numeric string,
                // and throws on any other text.
                Position = (TChart.FastLine.MarkerTool.enMarkerPos)Enum.Parse(typeof(TChart.FastLine.MarkerTool.enMarkerPos), reader.ReadString());
                break;
              case "Color":
                string c = reader.ReadString();
                // "none" restores a null color. Otherwise the text is the signed ARGB integer from
                // Write: opaque red is stored as "-65536", which is 0xFFFF0000.
                if (c == "none")
                {
                  ColorInTChart = null; 
                }
                else
                {
                  ColorInTChart = System.Drawing.Color.FromArgb(Int32.Parse(c));
                }
                break;
              case "Title":
                Title = reader.ReadString();
                break;
              case "SourceChannels":
                // Reads until the closing SourceChannels tag and adds the integer text of each
                // non-empty Channel child. Children with other names are ignored. An empty
                // SourceChannels element never reaches this code, so the list stays empty.
                while (reader.Read())
                {
                  if ((reader.NodeType == System.Xml.XmlNodeType.EndElement) && (reader.Name == "SourceChannels"))
                  {
                    break;
                  }
                  else if (reader.NodeType == System.Xml.XmlNodeType.Element)
                  {
                    if (!reader.IsEmptyElement)
                    {
                      if (reader.Name == "Channel")
                      {
                        SourceChannels.Add(int.Parse(reader.ReadString()));
                      }
                    }
                  }
                }
                break;
              case "VisibilityInLegend":
                VisibilityInLegend = bool.Parse(reader.ReadString());
                break;
              case "PointerStyle":
                PointerStyle = (TChart.FastLine.MarkerTool.enPointerStyle)Enum.Parse(typeof(TChart.FastLine.MarkerTool.enPointerStyle), reader.ReadString());
                break;
              case "PointerSize":
                // Written to the field because Size is a struct, and Width and Height can only be
                // changed in place on the field. This also bypasses the setter, so EvtPointerSize
                // is not raised. A missing Width or Height stays 0.
                pointerSize = new System.Drawing.Size();
                while (reader.Read())
                {
                  if ((reader.NodeType == System.Xml.XmlNodeType.EndElement) && (reader.Name == "PointerSize"))
                  {
                    break;
                  }
                  else if (reader.NodeType == System.Xml.XmlNodeType.Element)
                  {
                    if (!reader.IsEmptyElement)
                    {
                      if (reader.Name == "Width")
                      {
                        pointerSize.Width = int.Parse(reader.ReadString());
                      }
                      else if (reader.Name == "Height")
                      {
                        pointerSize.Height = int.Parse(reader.ReadString());
                      }
                    }
                  }
                }
                break;
              case "Visible":
                Visible = bool.Parse(reader.ReadString());
                break;
              case "Transparency":
                Transparency = int.Parse(reader.ReadString());
                break;
              case "ShowInMeaTrace":
                ShowInMeaTrace = bool.Parse(reader.ReadString());
                break;
              case "MarkerStyle":
                MarkerStyle = (enMarkerStyle)Enum.Parse(typeof(enMarkerStyle), reader.ReadString());
                break;
            }
          }
        }
      }

      // Listeners get a single notification after all elements have been applied.
      Notify = true;
      if (EvtReset != null) EvtReset(this, new ResetEventArgs(this));
    }

    /// <summary>
    /// Writes the elements in a fixed order, but Read matches them by name, so their order in a
    /// file does not matter on reading.
    /// </summary>
    public void Write(System.Xml.XmlWriter writer)
    {
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());
      writer.WriteElementString("ID", ID.ToString());
      writer.WriteElementString("MarkerStyle", MarkerStyle.ToString());
      writer.WriteElementString("Position", Position.ToString());

      if (ColorInTChart.HasValue)
      {
        // ToArgb packs the color into one signed integer. FromArgb in Read rebuilds the same ARGB
        // value, but as an unnamed color.
        writer.WriteElementString("Color", ColorInTChart.Value.ToArgb().ToString());
      }
      else
      {
        writer.WriteElementString("Color", "none");
      }

      writer.WriteElementString("Title", Title);
      // Each channel number becomes its own Channel child, which the nested loop in Read collects
      // back in the same order.
      writer.WriteStartElement("SourceChannels");
      foreach (int sourceChannel in SourceChannels)
      {
        writer.WriteElementString("Channel", sourceChannel.ToString());
      }
      writer.WriteEndElement();//SourceChannels
      writer.WriteElementString("VisibilityInLegend", VisibilityInLegend.ToString());
      writer.WriteElementString("PointerStyle", PointerStyle.ToString());
      // Width and Height are nested child elements, matching the PointerSize loop in Read.
      writer.WriteStartElement("PointerSize");
      writer.WriteElementString("Width", PointerSize.Width.ToString());
      writer.WriteElementString("Height", PointerSize.Height.ToString());
      writer.WriteEndElement();//PointerSize
      writer.WriteElementString("Visible", Visible.ToString());
      writer.WriteElementString("Transparency", Transparency.ToString());
      writer.WriteElementString("ShowInMeaTrace", ShowInMeaTrace.ToString());
      writer.WriteEndElement();
    }
  }
}
