/*
 * Holds the settings of a raw-data overview display: the plate, the x-axis time span, a y-axis
 * range and an enable flag. Each setter raises a change event while the inherited Notify flag is
 * on. The constructor assigns defaults before any handler can subscribe, so no event fires then.
 * Copy and Read assign values with Notify off and finish with one EvtReset. Write stores
 * everything except the plate as XML elements whose names differ from the property names, and Read
 * matches those element names.
 */
using Branelor.InstrumentBase;
using Branelor.MeaTrace;
using Branelor.Tools;
using GalmeNex;
using System;
using System.Xml;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.Settings.Displays
{
  public class RawDataOverviewDisplaySettings : Branelor.InstrumentBase.Settings
  {
    private const int writeVersion = 1;
    private static readonly string name = nameof (RawDataOverviewDisplaySettings);
    private InfoPlate plate;
    private long xSpan;
    private MeaTraceSettings.AxisRange yRange;
    private bool enable;

    public event EventHandler<RawDataOverviewDisplaySettings.ResetEventArgs> EvtPlateChanged;

    public event EventHandler<RawDataOverviewDisplaySettings.ResetEventArgs> EvtXSpanChanged;

    public event EventHandler<RawDataOverviewDisplaySettings.ResetEventArgs> EvtYRangeChanged;

    public event EventHandler<RawDataOverviewDisplaySettings.ResetEventArgs> EvtEnableChanged;

    public event EventHandler<RawDataOverviewDisplaySettings.ResetEventArgs> EvtReset;

    public RawDataOverviewDisplaySettings()
    {
      this.Plate = new InfoPlate();
      // The plate starts with one fixed layout until Copy replaces it.
      this.Plate.Initialize(InfoPlate.enPlateLayout.Plate_96W700_100GMA);
      this.XSpan = Convert.Time("5 s");
      this.Enable = false;
      this.YRange = new MeaTraceSettings.AxisRange(Convert.Voltage("-100 µV", -12), Convert.Voltage("100 µV", -12));
    }

    public void Copy(RawDataOverviewDisplaySettings source)
    {
      this.Notify = false;
      this.Plate = source.Plate;
      this.Enable = source.Enable;
      // AxisRange must be a reference type, because Read assigns YRange.Min through the property
      // getter. Copy therefore makes this instance and the source share one range object, and a
      // later change to Min or Max on either shows in both.
      this.YRange = source.YRange;
      this.XSpan = source.XSpan;
      this.Notify = true;
      EventHandler<RawDataOverviewDisplaySettings.ResetEventArgs> evtReset = this.EvtReset;
      if (evtReset == null)
        return;
      evtReset(this, new RawDataOverviewDisplaySettings.ResetEventArgs(this));
    }

    public InfoPlate Plate
    {
      get => this.plate;
      set
      {
        this.plate = value;
        if (!this.Notify)
          return;
        EventHandler<RawDataOverviewDisplaySettings.ResetEventArgs> plateChanged = this.EvtPlateChanged;
        if (plateChanged == null)
          return;
        plateChanged(this, new RawDataOverviewDisplaySettings.ResetEventArgs(this));
      }
    }

    public long XSpan
    {
      get => this.xSpan;
      set
      {
        // Assigning the unchanged span returns early and raises no EvtXSpanChanged; no other
        // setter here makes this check.
        if (this.xSpan == value)
          return;
        this.xSpan = value;
        if (!this.Notify)
          return;
        EventHandler<RawDataOverviewDisplaySettings.ResetEventArgs> xSpanChanged = this.EvtXSpanChanged;
        if (xSpanChanged == null)
          return;
        xSpanChanged(this, new RawDataOverviewDisplaySettings.ResetEventArgs(this));
      }
    }

    public MeaTraceSettings.AxisRange YRange
    {
      get => this.yRange;
      set
      {
        this.yRange = value;
        if (!this.Notify)
          return;
        EventHandler<RawDataOverviewDisplaySettings.ResetEventArgs> yRangeChanged = this.EvtYRangeChanged;
        if (yRangeChanged == null)
          return;
        yRangeChanged(this, new RawDataOverviewDisplaySettings.ResetEventArgs(this));
      }
    }

    public bool Enable
    {
      get => this.enable;
      set
      {
        this.enable = value;
        if (!this.Notify)
          return;
        EventHandler<RawDataOverviewDisplaySettings.ResetEventArgs> enableChanged = this.EvtEnableChanged;
        if (enableChanged == null)
          return;
        enableChanged(this, new RawDataOverviewDisplaySettings.ResetEventArgs(this));
      }
    }

    public void Write(XmlWriter writer)
    {
      writer.WriteStartElement(RawDataOverviewDisplaySettings.name);
      writer.WriteAttributeString("Version", writeVersion.ToString());
      // bool.ToString writes "True" or "False", which bool.Parse in Read accepts.
      writer.WriteElementString(nameof (Enable), this.Enable.ToString());
      // The span and both range bounds are stored as raw longs and parsed back with long.Parse.
      writer.WriteElementString("XAxesSpan", this.XSpan.ToString());
      writer.WriteElementString("YAxesMin", this.YRange.Min.ToString());
      writer.WriteElementString("YAxesMax", this.YRange.Max.ToString());
      writer.WriteEndElement();
    }

    public void Read(XmlReader reader)
    {
      this.Notify = false;
      reader.Read();
      // The result is ignored; the call is made for its MoveToContent step, so reader.Name is the
      // next element's name.
      reader.IsStartElement();
      if (RawDataOverviewDisplaySettings.name != reader.Name)
        throw new FieldAccessException("Cannot read RawDataOverviewDisplaySettings from file!");
      // The version is read but discarded, so the inherited Version keeps its previous value.
      reader.GetAttribute("Version");
      // Loops up to this class's end tag, skipping unknown and empty elements, so those fields
      // keep their current values.
      while (reader.NodeType != XmlNodeType.EndElement ||
 reader.Name != RawDataOverviewDisplaySettings.name)
      {
        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
        {
          // These names must match the ones Write uses; "XAxesSpan", "YAxesMin" and "YAxesMax"
          // differ from the property names.
          if (nameof (Enable) == reader.Name)
            this.Enable = bool.Parse(reader.ReadString());
          else if ("XAxesSpan" == reader.Name)
            this.XSpan = long.Parse(reader.ReadString());
          else if ("YAxesMin" == reader.Name)
            this.YRange.Min = long.Parse(reader.ReadString());
          else if ("YAxesMax" == reader.Name)
            this.YRange.Max = long.Parse(reader.ReadString());
        }
        // Stops at the end of the stream even if no closing tag was seen.
        if (!reader.Read())
          break;
      }
      this.Notify = true;
      EventHandler<RawDataOverviewDisplaySettings.ResetEventArgs> evtReset = this.EvtReset;
      if (evtReset == null)
        return;
      evtReset(this, new RawDataOverviewDisplaySettings.ResetEventArgs(this));
    }

    public class ResetEventArgs : EventArgs
    {
      public ResetEventArgs(RawDataOverviewDisplaySettings settings) => this.Settings = settings;

      public RawDataOverviewDisplaySettings Settings { get; }
    }
  }
}
