/*
 * Holds the update interval, window width and a flag for showing their controls on a map display,
 * and each setter raises its own change event while the inherited Notify flag is on. Copy and Read
 * turn Notify off, assign the values silently, turn it back on and raise only EvtReset, so
 * subscribers get one signal instead of one per field. Write and Read store the interval and width
 * in one XML element named after the class. Both do nothing unless ShowUpdateAndWidthControls is
 * already true, so the flag must be set before Read for stored values to load.
 */
using Branelor.InstrumentBase;
using Branelor.Tools;
using System;
using System.Xml;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.Settings.Displays
{
  public class MapDisplaySettings : Branelor.InstrumentBase.Settings
  {
    /// <summary>
    /// Written as the Version attribute; Read copies the file's value into the inherited Version.
    /// </summary>
    private const int writeVersion = 1;
    private static readonly string name = nameof (MapDisplaySettings);
    /// <summary>
    /// Times are longs produced by Convert.Time from text such as "1 s"; Write stores the raw
    /// number, not the text.
    /// </summary>
    private long updateInterval = Convert.Time("1 s");
    private bool showUpdateAndWidth = false;
    private long windowWidth = Convert.Time("10 s");

    public MapDisplaySettings()
    {
    }

    public event EventHandler<MapDisplaySettings.ResetEventArgs> EvtUpdateIntervalChanged;

    public event EventHandler<MapDisplaySettings.ResetEventArgs> EvtWindowWidthChanged;

    public event EventHandler<MapDisplaySettings.ResetEventArgs> EvtShowControlsChanged;

    public event EventHandler<MapDisplaySettings.ResetEventArgs> EvtReset;

    public void Copy(MapDisplaySettings source)
    {
      // With Notify off the three setters below raise nothing, and the single EvtReset at the end
      // stands in for them.
      this.Notify = false;
      this.UpdateInterval = source.UpdateInterval;
      this.WindowWidth = source.WindowWidth;
      this.ShowUpdateAndWidthControls = source.ShowUpdateAndWidthControls;
      this.Notify = true;
      // The delegate is copied to a local before the null check, so a handler removed between the
      // check and the call cannot cause a null invocation.
      EventHandler<MapDisplaySettings.ResetEventArgs> evtReset = this.EvtReset;
      if (evtReset == null)
        return;
      evtReset(this, new MapDisplaySettings.ResetEventArgs(this));
    }

    public long UpdateInterval
    {
      get => this.updateInterval;
      set
      {
        this.updateInterval = value;
        if (!this.Notify)
          return;
        EventHandler<MapDisplaySettings.ResetEventArgs> intervalChanged = this.EvtUpdateIntervalChanged;
        if (intervalChanged == null)
          return;
        intervalChanged(this, new MapDisplaySettings.ResetEventArgs(this));
      }
    }

    public long WindowWidth
    {
      get => this.windowWidth;
      set
      {
        this.windowWidth = value;
        if (!this.Notify)
          return;
        EventHandler<MapDisplaySettings.ResetEventArgs> widthChanged = this.EvtWindowWidthChanged;
        if (widthChanged == null)
          return;
        widthChanged(this, new MapDisplaySettings.ResetEventArgs(this));
      }
    }

    public bool ShowUpdateAndWidthControls
    {
      get => this.showUpdateAndWidth;
      set
      {
        this.showUpdateAndWidth = value;
        if (!this.Notify)
          return;
        EventHandler<MapDisplaySettings.ResetEventArgs> showControlsChanged = this.EvtShowControlsChanged;
        if (showControlsChanged == null)
          return;
        showControlsChanged(this, new MapDisplaySettings.ResetEventArgs(this));
      }
    }

    public void Write(XmlWriter writer)
    {
      // When the flag is false nothing is written, so the settings file gets no element for this
      // class.
      if (!this.ShowUpdateAndWidthControls)
        return;
      writer.WriteStartElement(MapDisplaySettings.name);
      writer.WriteAttributeString("Version", writeVersion.ToString());
      writer.WriteElementString(nameof (UpdateInterval), this.UpdateInterval.ToString());
      writer.WriteElementString(nameof (WindowWidth), this.WindowWidth.ToString());
      writer.WriteEndElement();
    }

    public void Read(XmlReader reader)
    {
      // Returns before touching the reader, so the caller's reader stays where it was and no
      // EvtReset is raised.
      if (!this.ShowUpdateAndWidthControls)
        return;
      this.Notify = false;
      reader.Read();
      // The result is ignored; the call is made for its MoveToContent step, which skips whitespace
      // and comments so reader.Name holds the next element's name.
      reader.IsStartElement();
      if (MapDisplaySettings.name != reader.Name)
        throw new FieldAccessException("Cannot read Map Display settings from settings file.");
      // int.Parse throws if the Version attribute is absent.
      this.Version = int.Parse(reader.GetAttribute("Version"));
      // Walks the nodes until this class's end tag. Unknown elements and empty ones such as
      // <UpdateInterval/> are passed over, and those fields keep their current values.
      while (reader.NodeType != XmlNodeType.EndElement ||
 reader.Name != MapDisplaySettings.name)
      {
        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
        {
          if (nameof (UpdateInterval) == reader.Name)
            this.UpdateInterval = long.Parse(reader.ReadString());
          else if ("WindowWidth" == reader.Name)
            this.WindowWidth = long.Parse(reader.ReadString());
        }
        // Read returning false at the end of the stream stops the loop even if no end tag was
        // found.
        if (!reader.Read())
          break;
      }
      this.Notify = true;
      EventHandler<MapDisplaySettings.ResetEventArgs> evtReset = this.EvtReset;
      if (evtReset == null)
        return;
      evtReset(this, new MapDisplaySettings.ResetEventArgs(this));
    }

    public class ResetEventArgs : EventArgs
    {
      public ResetEventArgs(MapDisplaySettings settings) => this.Settings = settings;

      public MapDisplaySettings Settings { get; }
    }
  }
}
