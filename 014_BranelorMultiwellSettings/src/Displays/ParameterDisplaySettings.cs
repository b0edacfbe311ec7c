/*
 * Holds which measured parameter a parameter display shows, per-parameter y-axis labelling, a
 * y-axis unit and exponent, a selected channel and a pause flag, and the setters raise change
 * events. YAxisUnitLabel builds the axis unit text from the unit and the exponent. Copy clones the
 * label dictionary entry by entry; like Read, it assigns with Notify off and then raises one
 * EvtReset. Only DisplayedParameter is written to and read from XML, by enum name.
 */
using Branelor.InstrumentBase;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.Multiwell.Settings.Displays
{
  public class ParameterDisplaySettings : Branelor.InstrumentBase.Settings
  {
    private const int writeVersion = 1;
    private static readonly string name = nameof (ParameterDisplaySettings);
    private ParameterDisplaySettings.enParameter displayedParam;
    /// <summary>
    /// Keyed by parameter and empty at first. Copy replaces it with a fresh dictionary rather than
    /// sharing the source's.
    /// </summary>
    private Dictionary<ParameterDisplaySettings.enParameter, ParameterDisplaySettings.YAxisLabeling> yAxisLabels =
      new Dictionary<ParameterDisplaySettings.enParameter, ParameterDisplaySettings.YAxisLabeling>();
    private string yAxisUnit = "";
    private int yAxisExponent;
    private int selectedChannel = -1;

    /// <summary>
    /// Pause has no backing event, so setting it here notifies no one.
    /// </summary>
    public ParameterDisplaySettings() => this.Pause = false;

    public event EventHandler<ParameterDisplaySettings.ResetEventArgs> EvtReset;

    public event EventHandler<ParameterDisplaySettings.ResetEventArgs> EvtParameter;

    public event EventHandler<ParameterDisplaySettings.ResetEventArgs> EvtAxisLabelChanged;

    public event EventHandler<ParameterDisplaySettings.ResetEventArgs> EvtSelectedChannelChanged;

    public void Copy(ParameterDisplaySettings source)
    {
      this.Notify = false;
      this.DisplayedParameter = source.DisplayedParameter;
      this.Pause = source.Pause;
      // SelectedChannel's setter does not check Notify, so EvtSelectedChannelChanged fires here
      // even though Notify is off.
      this.SelectedChannel = source.SelectedChannel;
      this.YAxisExponent = source.YAxisExponent;
      // A new dictionary and new YAxisLabeling objects are built so later edits to the source's
      // labels do not reach this instance. ScalingAllowed is not copied and keeps the default
      // constructor's true.
      this.YAxisLabels = new Dictionary<ParameterDisplaySettings.enParameter, ParameterDisplaySettings.YAxisLabeling>();
      foreach (ParameterDisplaySettings.enParameter key in source.YAxisLabels.Keys)
      {
        this.YAxisLabels.Add(key, new ParameterDisplaySettings.YAxisLabeling());
        this.YAxisLabels[key].RawLabel = source.YAxisLabels[key].RawLabel;
        this.YAxisLabels[key].RawUnitExponent = source.YAxisLabels[key].RawUnitExponent;
        this.YAxisLabels[key].RawUnitString = source.YAxisLabels[key].RawUnitString;
      }
      this.YAxisUnit = source.YAxisUnit;
      this.Notify = true;
      EventHandler<ParameterDisplaySettings.ResetEventArgs> evtReset = this.EvtReset;
      if (evtReset == null)
        return;
      evtReset(this, new ParameterDisplaySettings.ResetEventArgs(this));
    }

    public ParameterDisplaySettings.enParameter DisplayedParameter
    {
      get => this.displayedParam;
      set
      {
        this.displayedParam = value;
        if (!this.Notify)
          return;
        EventHandler<ParameterDisplaySettings.ResetEventArgs> evtParameter = this.EvtParameter;
        if (evtParameter == null)
          return;
        evtParameter(this, new ParameterDisplaySettings.ResetEventArgs(this));
      }
    }

    public Dictionary<ParameterDisplaySettings.enParameter, ParameterDisplaySettings.YAxisLabeling> YAxisLabels
    {
      get => this.yAxisLabels;
      set
      {
        // Replacing the dictionary raises EvtParameter, not EvtAxisLabelChanged; editing entries
        // inside it raises nothing.
        this.yAxisLabels = value;
        if (!this.Notify)
          return;
        EventHandler<ParameterDisplaySettings.ResetEventArgs> evtParameter = this.EvtParameter;
        if (evtParameter == null)
          return;
        evtParameter(this, new ParameterDisplaySettings.ResetEventArgs(this));
      }
    }

    public string YAxisUnit
    {
      get => this.yAxisUnit;
      set
      {
        this.yAxisUnit = value;
        if (!this.Notify)
          return;
        EventHandler<ParameterDisplaySettings.ResetEventArgs> evtAxisLabelChanged = this.EvtAxisLabelChanged;
        if (evtAxisLabelChanged == null)
          return;
        evtAxisLabelChanged(this, new ParameterDisplaySettings.ResetEventArgs(this));
      }
    }

    public int YAxisExponent
    {
      get => this.yAxisExponent;
      set
      {
        this.yAxisExponent = value;
        if (!this.Notify)
          return;
        EventHandler<ParameterDisplaySettings.ResetEventArgs> evtAxisLabelChanged = this.EvtAxisLabelChanged;
        if (evtAxisLabelChanged == null)
          return;
        evtAxisLabelChanged(this, new ParameterDisplaySettings.ResetEventArgs(this));
      }
    }

    /// <summary>
    /// Picks a metric prefix as YAxisExponent / -3, using C# truncating division and clamped to
    /// 0..4. Exponent -6 gives 2 and "µ", so unit "V" becomes "µV"; -7 also gives 2. Exponent 3
    /// gives -1, clamped to 0 with no prefix; -15 gives 5, clamped to 4 and "p".
    /// </summary>
    public string YAxisUnitLabel
    {
      get
      {
        string yAxisUnitLabel = "";
        // An empty or null unit gives an empty label whatever the exponent is.
        if (string.IsNullOrEmpty(this.YAxisUnit))
          return yAxisUnitLabel;
        string[] prefixes = new string[5]{ "", "m", "µ", "n", "p" };
        int index = this.YAxisExponent / -3;
        if (index < 0)
          index = 0;
        if (index > 4)
          index = 4;
        return yAxisUnitLabel + prefixes[index] + this.YAxisUnit;
      }
    }

    public int SelectedChannel
    {
      get => this.selectedChannel;
      set
      {
        // This setter ignores Notify, so it notifies even during Copy and Read.
        this.selectedChannel = value;
        EventHandler<ParameterDisplaySettings.ResetEventArgs> channelChanged = this.EvtSelectedChannelChanged;
        if (channelChanged == null)
          return;
        channelChanged(this, new ParameterDisplaySettings.ResetEventArgs(this));
      }
    }

    /// <summary>
    /// Copied by Copy, but Write does not store it.
    /// </summary>
    public bool Pause { get; set; }

    public void Write(XmlWriter writer)
    {
      writer.WriteStartElement(ParameterDisplaySettings.name);
      writer.WriteAttributeString("Version", writeVersion.ToString());
      // Written as the enum member name, which Read turns back with Enum.Parse. Renaming a member
      // makes existing files fail to load, while reordering members does not.
      writer.WriteElementString("DisplayedParameter", this.DisplayedParameter.ToString());
      writer.WriteEndElement();
    }

    public void Read(XmlReader reader)
    {
      this.Notify = false;
      reader.Read();
      reader.IsStartElement();
      if (ParameterDisplaySettings.name != reader.Name)
        throw new FieldAccessException("Cannot read ParameterDisplay settings from settings file.");
      this.Version = int.Parse(reader.GetAttribute("Version"));
      while (reader.NodeType != XmlNodeType.EndElement ||
 reader.Name != ParameterDisplaySettings.name)
      {
        // Enum.Parse throws ArgumentException for a name that is not in enParameter; other
        // elements are skipped.
        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && "DisplayedParameter" == reader.Name)
          this.DisplayedParameter = (ParameterDisplaySettings.enParameter) Enum.Parse(typeof (ParameterDisplaySettings.enParameter), reader.ReadString());
        if (!reader.Read())
          break;
      }
      this.Notify = true;
      EventHandler<ParameterDisplaySettings.ResetEventArgs> evtReset = this.EvtReset;
      if (evtReset == null)
        return;
      evtReset(this, new ParameterDisplaySettings.ResetEventArgs(this));
    }

    public enum enParameter
    {
      RRInterval,
      NaPeakToPeak,
      BurstDuration,
      BurstSpikeRate,
      InterburstInterval,
      NetworkBurstDuration,
      NetworkBurstSpikeRate,
      NetworkInterburstInterval,
      ConductionVelocity,
    }

    /// <summary>
    /// The default constructor gives the "Raw data" label with unit "V", exponent -9 and scaling
    /// allowed; the other constructor sets all four explicitly.
    /// </summary>
    public class YAxisLabeling
    {
      public YAxisLabeling()
      {
        this.RawLabel = "Raw data";
        this.RawUnitString = "V";
        this.RawUnitExponent = -9;
        this.ScalingAllowed = true;
      }

      public YAxisLabeling(
        string rawLabel,
        string rawUnit,
        int rawExponent,
        bool scalingAllowed)
      {
        this.RawLabel = rawLabel;
        this.RawUnitString = rawUnit;
        this.RawUnitExponent = rawExponent;
        this.ScalingAllowed = scalingAllowed;
      }

      public string RawLabel { get; set; }

      public string RawUnitString { get; set; }

      public int RawUnitExponent { get; set; }

      public bool ScalingAllowed { get; set; }
    }

    public class ResetEventArgs : EventArgs
    {
      public ResetEventArgs(ParameterDisplaySettings settings) => this.Settings = settings;

      public ParameterDisplaySettings Settings { get; }
    }
  }
}
