/*
 * Holds the settings of a PSTH display: colors, histogram bin width, well and plate, x-axis
 * limits, display mode, bar and trace limits, and pre-trigger, post-trigger and duration times.
 * Each setter raises a change event while the inherited Notify flag is on. Several properties
 * share one event, and the args carry only the settings object, so a handler must reread whatever
 * it needs. Copy and Read switch Notify off, assign values silently, switch it back on and raise a
 * single EvtReset. Only Duration, PreTrigger and PostTrigger go to and from XML.
 */
using Branelor.InstrumentBase;
using Branelor.Tools;
using GalmeNex;
using System;
using System.Drawing;
using System.Xml;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.Settings.Displays
{
  public class PSTHDisplaySettings : Branelor.InstrumentBase.Settings
  {
    /// <summary>
    /// Written as the Version attribute; Read stores whatever version the file carries in the
    /// inherited Version and does not branch on it.
    /// </summary>
    private const int writeVersion = 2;
    private static readonly string name = nameof (PSTHDisplaySettings);
    private Color rasterColor = Color.Black;
    private Color histogramFaceColor = Color.Black;
    private Color histogramBorderColor = System.Drawing.Color.Black;
    /// <summary>
    /// All time fields are longs from Convert.Time, so "100 ms" here and "10 s" below are in the
    /// same units and can be compared directly.
    /// </summary>
    private long histogramBinWidth = Convert.Time("100 ms");
    private int wellID = 0;
    /// <summary>
    /// Starts as a fresh InfoPlate; the Plate setter and Copy replace the whole value instead of
    /// changing its contents.
    /// </summary>
    private InfoPlate plate = new InfoPlate();
    private long xAxisMinimum;
    private long xAxisMaximum = Convert.Time("10 s");
    /// <summary>
    /// Stays at the enum's zero value until assigned.
    /// </summary>
    private PSTHPlotSettings.enDisplayMode displayMode;
    private int maxNumberOfBars = 1000;
    private long preTrigger = Convert.Time("500 ms"), postTrigger = Convert.Time("1 s"), duration = Convert.Time("10 s");
    private Color colorLineColor = Color.Red;
    private Color validLineColor = Color.DeepSkyBlue;
    private int maxNumberOfTraces = 120;

    /// <summary>
    /// Raised at the end of Copy and Read, and also by the WellID setter, which has no event of its
    /// own.
    /// </summary>
    public event EventHandler<PSTHDisplaySettings.ResetEventArgs> EvtReset;

    public event EventHandler<PSTHDisplaySettings.ResetEventArgs> EvtPlateChanged;

    public event EventHandler<PSTHDisplaySettings.ResetEventArgs> EvtBinWidthChanged;

    /// <summary>
    /// Shared by RasterColor, HistogramFaceColor, HistogramBorderColor, ColorLineColor and
    /// ValidLineColor, so a handler cannot tell which color changed.
    /// </summary>
    public event EventHandler<PSTHDisplaySettings.ResetEventArgs> EvtColorChanged;

    /// <summary>
    /// Shared by XAxisMinimum and XAxisMaximum.
    /// </summary>
    public event EventHandler<PSTHDisplaySettings.ResetEventArgs> EvtXAxisChanged;

    public event EventHandler<PSTHDisplaySettings.ResetEventArgs> EvtDisplayModeChanged;

    public event EventHandler<PSTHDisplaySettings.ResetEventArgs> EvtMaxBarsChanged;

    /// <summary>
    /// Shared by PreTrigger and PostTrigger.
    /// </summary>
    public event EventHandler<PSTHDisplaySettings.ResetEventArgs> EvtIntervalChanged;

    public event EventHandler<PSTHDisplaySettings.ResetEventArgs> EvtDurationChanged;

    public event EventHandler<PSTHDisplaySettings.ResetEventArgs> EvtMaxNumberTracesChanged;

    public void Copy(PSTHDisplaySettings source)
    {
      // With Notify off every setter below skips its event; WellID's setter would otherwise raise
      // an extra EvtReset before the final one.
      this.Notify = false;
      this.WellID = source.WellID;
      this.RasterColor = source.RasterColor;
      this.HistogramFaceColor = source.HistogramFaceColor;
      this.HistogramBorderColor = source.HistogramBorderColor;
      this.HistogramBinWidth = source.HistogramBinWidth;
      this.Plate = source.Plate;
      this.DisplayMode = source.DisplayMode;
      this.XAxisMinimum = source.XAxisMinimum;
      this.XAxisMaximum = source.XAxisMaximum;
      this.MaxNumberOfBars = source.MaxNumberOfBars;
      this.Duration = source.Duration;
      this.PreTrigger = source.PreTrigger;
      this.PostTrigger = source.PostTrigger;
      this.ColorLineColor = source.ColorLineColor;
      this.ValidLineColor = source.ValidLineColor;
      this.Notify = true;
      // The delegate is copied to a local first, so a handler removed between the check and the
      // call cannot cause a null invocation.
      EventHandler<PSTHDisplaySettings.ResetEventArgs> evtReset = this.EvtReset;
      if (evtReset == null)
        return;
      evtReset(this, new PSTHDisplaySettings.ResetEventArgs(this));
    }

    public Color RasterColor
    {
      get => this.rasterColor;
      set
      {
        // The field is assigned before the Notify check, so the value changes even when no event
        // is raised.
        this.rasterColor = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> colorChanged = this.EvtColorChanged;
        if (colorChanged == null)
          return;
        colorChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public Color HistogramFaceColor
    {
      get => this.histogramFaceColor;
      set
      {
        this.histogramFaceColor = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> colorChanged = this.EvtColorChanged;
        if (colorChanged == null)
          return;
        colorChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public Color HistogramBorderColor
    {
      get => this.histogramBorderColor;
      set
      {
        this.histogramBorderColor = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> colorChanged = this.EvtColorChanged;
        if (colorChanged == null)
          return;
        colorChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public long HistogramBinWidth
    {
      get => this.histogramBinWidth;
      set
      {
        this.histogramBinWidth = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> binWidthChanged = this.EvtBinWidthChanged;
        if (binWidthChanged == null)
          return;
        binWidthChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public int WellID
    {
      get => this.wellID;
      set
      {
        this.wellID = value;
        if (!this.Notify)
          return;
        // A well change is reported through EvtReset, so reset subscribers also handle switching
        // wells.
        EventHandler<PSTHDisplaySettings.ResetEventArgs> evtReset = this.EvtReset;
        if (evtReset == null)
          return;
        evtReset(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public InfoPlate Plate
    {
      get => this.plate;
      set
      {
        this.plate = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> plateChanged = this.EvtPlateChanged;
        if (plateChanged == null)
          return;
        plateChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public long XAxisMaximum
    {
      get => this.xAxisMaximum;
      set
      {
        // The setter accepts any value without comparing it to XAxisMinimum; setting both limits
        // while Notify is on raises EvtXAxisChanged twice, once per setter.
        this.xAxisMaximum = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> xAxisChanged = this.EvtXAxisChanged;
        if (xAxisChanged == null)
          return;
        xAxisChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public long XAxisMinimum
    {
      get => this.xAxisMinimum;
      set
      {
        this.xAxisMinimum = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> xAxisChanged = this.EvtXAxisChanged;
        if (xAxisChanged == null)
          return;
        xAxisChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public PSTHPlotSettings.enDisplayMode DisplayMode
    {
      get => this.displayMode;
      set
      {
        this.displayMode = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> displayModeChanged = this.EvtDisplayModeChanged;
        if (displayModeChanged == null)
          return;
        displayModeChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public int MaxNumberOfBars
    {
      get => this.maxNumberOfBars;
      set
      {
        this.maxNumberOfBars = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> maxBarsChanged = this.EvtMaxBarsChanged;
        if (maxBarsChanged == null)
          return;
        maxBarsChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public long PreTrigger
    {
      get => this.preTrigger;
      set
      {
        // Setting PreTrigger and PostTrigger one after the other while Notify is on raises
        // EvtIntervalChanged twice.
        this.preTrigger = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> intervalChanged = this.EvtIntervalChanged;
        if (intervalChanged == null)
          return;
        intervalChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public long PostTrigger
    {
      get => this.postTrigger;
      set
      {
        this.postTrigger = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> intervalChanged = this.EvtIntervalChanged;
        if (intervalChanged == null)
          return;
        intervalChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public long Duration
    {
      get => this.duration;
      set
      {
        this.duration = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> durationChanged = this.EvtDurationChanged;
        if (durationChanged == null)
          return;
        durationChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public Color ColorLineColor
    {
      get => this.colorLineColor;
      set
      {
        this.colorLineColor = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> colorChanged = this.EvtColorChanged;
        if (colorChanged == null)
          return;
        colorChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public Color ValidLineColor
    {
      get => this.validLineColor;
      set
      {
        this.validLineColor = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> colorChanged = this.EvtColorChanged;
        if (colorChanged == null)
          return;
        colorChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    public int MaxNumberOfTraces
    {
      get => this.maxNumberOfTraces;
      set
      {
        this.maxNumberOfTraces = value;
        if (!this.Notify)
          return;
        EventHandler<PSTHDisplaySettings.ResetEventArgs> numberTracesChanged = this.EvtMaxNumberTracesChanged;
        if (numberTracesChanged == null)
          return;
        numberTracesChanged(this, new PSTHDisplaySettings.ResetEventArgs(this));
      }
    }

    /// <summary>
    /// The three times are written as text through Convert.Time(long), the form Read passes back to
    /// Convert.Time(string). Colors, axis limits, bar and trace limits, plate and well are not
    /// stored and keep their in-memory values across a save and load.
    /// </summary>
    public void Write(XmlWriter writer)
    {
      writer.WriteStartElement(PSTHDisplaySettings.name);
      writer.WriteAttributeString("Version", writeVersion.ToString());
      writer.WriteElementString(nameof (Duration), Convert.Time(this.Duration));
      writer.WriteElementString("PreTrigger", Convert.Time(this.PreTrigger));
      writer.WriteElementString("PostTrigger", Convert.Time(this.PostTrigger));
      writer.WriteEndElement();
    }

    public void Read(XmlReader reader)
    {
      // Notify stays off for the whole parse, so the three time setters raise nothing until the
      // closing EvtReset.
      this.Notify = false;
      reader.Read();
      // The result is ignored; the call is made for its MoveToContent step, which moves past
      // whitespace so reader.Name is the element's name.
      reader.IsStartElement();
      // FieldAccessException signals that the reader is not positioned on this class's section.
      if (PSTHDisplaySettings.name != reader.Name)
        throw new FieldAccessException("Cannot read PSTHDisplay settings from settings file.");
      // int.Parse throws if the Version attribute is missing.
      this.Version = int.Parse(reader.GetAttribute("Version"));
      // Walks the nodes up to this class's end tag. Unknown and empty elements are skipped, and
      // those fields keep their current values.
      while (reader.NodeType != XmlNodeType.EndElement ||
 reader.Name != PSTHDisplaySettings.name)
      {
        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
        {
          // These names must match the ones Write uses; if one side is renamed alone, Read
          // silently skips that value.
          if (nameof (Duration) == reader.Name)
            this.Duration = Convert.Time(reader.ReadString());
          else if ("PreTrigger" == reader.Name)
            this.PreTrigger = Convert.Time(reader.ReadString());
          else if ("PostTrigger" == reader.Name)
            this.PostTrigger = Convert.Time(reader.ReadString());
        }
        // Stops at the end of the stream even if no closing tag was seen.
        if (!reader.Read())
          break;
      }
      this.Notify = true;
      EventHandler<PSTHDisplaySettings.ResetEventArgs> evtReset = this.EvtReset;
      if (evtReset == null)
        return;
      evtReset(this, new PSTHDisplaySettings.ResetEventArgs(this));
    }

    public class ResetEventArgs : EventArgs
    {
      public ResetEventArgs(PSTHDisplaySettings settings) => this.Settings = settings;

      public PSTHDisplaySettings Settings { get; }
    }
  }
}
