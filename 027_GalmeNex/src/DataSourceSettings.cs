/*
 * Holds the settings of one data source and mirrors them into six channel streams: three streams
 * of available electrode, auxiliary and digital channels, and three output streams, each pointing
 * back at its available stream through SourceStream. Initialize fills both electrode streams from
 * a plate's recording electrodes. The SetSelected methods narrow each output stream to chosen IDs
 * of its available stream. The tick, conversion-factor and filter setters push their values into
 * the channels the streams already hold, while the tick and factor fields are also stamped on
 * electrode channels that Initialize creates later. Write and Read store the settings as XML and
 * hand the filter and digital sections to those types' own Write and Read; Read ends by pushing
 * the filters into the channels.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GalmeNex
{
  public class DataSourceSettings
  {
    #region Inner Types
    /// <summary>
    /// Carries the settings instance that raised EvtReset or EvtTick, so handlers can read the new
    /// state from the event arguments.
    /// </summary>
    public class ResetEventArgs : EventArgs
    {
      // -----------------------------------------------------------------------
      /// <summary>
      /// Constructor
      /// </summary>
      public ResetEventArgs(DataSourceSettings settings)
      // -----------------------------------------------------------------------
      {
        Settings = settings;
      }

      public DataSourceSettings Settings { get; }
    }

    /// <summary>
    /// AvailableDataSources lists these values in declaration order, Undefined included. Read
    /// parses them by name, so renaming a member makes files that hold the old name fail to load.
    /// </summary>
    public enum enDataSource
    {
      Undefined,
      MultiwellMEA,
      MultiwellSysavik,
      Simulator,
      ReplayFile
    }

    #endregion Inner Types

    #region DataExchange
    /// <summary>
    /// Raised at the end of Initialize, after the electrode channels have been rebuilt and the
    /// filters written into them.
    /// </summary>
    public event EventHandler<ResetEventArgs> EvtReset;
    /// <summary>
    /// Raised by every assignment to Tick, even an unchanged value: the constructor's, where no
    /// handler can have subscribed yet, and those made by SetTick, Copy and Read.
    /// </summary>
    public event EventHandler<ResetEventArgs> EvtTick;
    #endregion

    #region Tick

    /// <summary>
    /// Also stamped on each channel Initialize creates, so change it through the Tick setter to
    /// keep existing channels in step.
    /// </summary>
    private long tick = 100;

    public long Tick
    {
      get => tick;
      // Private, so each change goes through SetTick, Copy or Read and reaches both the channels
      // and EvtTick handlers.
      private set
      {
        tick = value;
        SetTickForStreams(tick);
        EvtTick?.Invoke(this, new ResetEventArgs(this));
      }
    }

    #endregion Tick

    #region ConversionFactor

    /// <summary>
    /// Stamped on new electrode channels by Initialize; only SetConversionFactor changes it, and
    /// that method also rewrites the channels already present.
    /// </summary>
    private long conversionFactor = 149;

    public long ConversionFactor => conversionFactor;
    #endregion

    #region Input Streams

    /// <summary>
    /// Input streams: the channels the source offers. Each has SourceStream Guid.Empty and a Stream
    /// Guid created when the instance is built.
    /// </summary>
    public InfoStreamAnalog AvailableElectrodeDataChannels { get; private set; }
    public InfoStreamAnalog AvailableAuxiliaryDataChannels { get; private set; }
    public InfoStreamAnalog AvailableDigitalDataChannels   { get; private set; }

    #endregion

    #region Output Streams

    /// <summary>
    /// Output streams: the selected subset of the matching available stream, whose Stream Guid each
    /// holds as SourceStream.
    /// </summary>
    public InfoStreamAnalog OutputStreamElectrodeData   { get; private set; }
    public InfoStreamAnalog OutputStreamAuxiliaryData   { get; private set; }
    public InfoStreamAnalog OutputStreamDigitalData     { get; private set; }

    #endregion

    #region .ctor
    public DataSourceSettings()
    {
      // Runs before InitializeInputOutputStreams, so the Tick setter meets null streams; the null
      // checks in SetTickForSingleStream let it skip them.
      Tick = 100;
      SelectedDataSource = enDataSource.ReplayFile;
      SignalExponent = -9;
      ADCBits = 24;

      SerialNumber = "N/A";
      FirmwareVersions = new Dictionary<string, string>();
      MinimumTick = 20;

      AutomaticHeadstageBoot = false;

      LowPassFilter = new FilterSummary();
      HighPassFilter = new FilterSummary();

      DigitalOutSettings = new DigitalOutSettings();
      DigitalInSettings = new DigitalInSettings();

      PlateMovementOffset = 0;
      MEAXpressPlateMovementOffset = 500;

      InitializeInputOutputStreams();
    }

    // -----------------------------------------------------------------------
    private void InitializeInputOutputStreams()
    // -----------------------------------------------------------------------
    {
      // Each output stream copies type, subtype and label from its available stream and stores
      // that stream's Guid as SourceStream, so the available stream must be built first.
      AvailableElectrodeDataChannels = new InfoStreamAnalog { StreamType    = enStreamType.Channel,
                                                              DataSubType   = enAnalogSubType.Electrode,
                                                              SourceStream  = Guid.Empty,
                                                              Stream        = Guid.NewGuid(),
                                                              Label         = "Electrode Data" };

      OutputStreamElectrodeData = new InfoStreamAnalog { StreamType     = AvailableElectrodeDataChannels.StreamType,
                                                         DataSubType    = AvailableElectrodeDataChannels.DataSubType,
                                                         SourceStream   = AvailableElectrodeDataChannels.Stream,
                                                         Stream         = Guid.NewGuid(),
                                                         Label          = AvailableElectrodeDataChannels.Label };

      AvailableAuxiliaryDataChannels = new InfoStreamAnalog { StreamType    = enStreamType.Channel,
                                                              DataSubType   = enAnalogSubType.Auxiliary,
                                                              SourceStream  = Guid.Empty,
                                                              Stream        = Guid.NewGuid(),
                                                              Label         = "Auxiliary Data" };

      OutputStreamAuxiliaryData = new InfoStreamAnalog { StreamType         = AvailableAuxiliaryDataChannels.StreamType,
                                                         DataSubType        = AvailableAuxiliaryDataChannels.DataSubType,
                                                         SourceStream       = AvailableAuxiliaryDataChannels.Stream,
                                                         Stream             = Guid.NewGuid(),
                                                         Label              = AvailableAuxiliaryDataChannels.Label };

      AvailableDigitalDataChannels = new InfoStreamAnalog { StreamType       = enStreamType.Channel,
                                                            DataSubType      = enAnalogSubType.Digital,
                                                            SourceStream     = Guid.Empty,
                                                            Stream           = Guid.NewGuid(),
                                                            Label            = "Digital Data" };

      OutputStreamDigitalData = new InfoStreamAnalog { StreamType           = AvailableDigitalDataChannels.StreamType,
                                                       DataSubType          = AvailableDigitalDataChannels.DataSubType,
                                                       SourceStream         = AvailableDigitalDataChannels.Stream,
                                                       Stream               = Guid.NewGuid(),
                                                       Label                = AvailableDigitalDataChannels.Label };
    }

    #endregion .ctor

    #region Source Stream Selection

    // -----------------------------------------------------------------------
    public void SetSelectedElectrodes(List<int> entityIDs)
    // -----------------------------------------------------------------------
    {
      // Clearing first means the output holds exactly the requested IDs that exist in the
      // available stream, in the order given. Unknown IDs are dropped silently, and an empty list
      // leaves the output empty. Example: available IDs 1 to 4 and a request of [3, 9, 1] give
      // output 3, 1.
      OutputStreamElectrodeData.Entities.Clear();
      var IDs = AvailableElectrodeDataChannels.Entities.GetIDs();
      // The lock covers the adding loop only; the auxiliary and digital variants below take no
      // lock.
      lock (OutputStreamElectrodeData)
        foreach (int entityID in entityIDs)
          if (IDs.Contains(entityID))
            OutputStreamElectrodeData.Entities.Add(AvailableElectrodeDataChannels.Entities.GetItem(entityID));
    }

    // -----------------------------------------------------------------------
    public void SetSelectedAuxChannels(List<int> entityIDs)
    // -----------------------------------------------------------------------
    {
      OutputStreamAuxiliaryData.Entities.Clear();
      var IDs = AvailableAuxiliaryDataChannels.Entities.GetIDs();
      foreach (int entityID in entityIDs)
        if (IDs.Contains(entityID))
          OutputStreamAuxiliaryData.Entities.Add(AvailableAuxiliaryDataChannels.Entities.GetItem(entityID));
    }

    // -----------------------------------------------------------------------
    public void SetSelectedDigitalChannels(List<int> entityIDs)
    // -----------------------------------------------------------------------
    {
      OutputStreamDigitalData.Entities.Clear();
      var IDs = AvailableDigitalDataChannels.Entities.GetIDs();
      foreach (int entityID in entityIDs)
        if (IDs.Contains(entityID))
          OutputStreamDigitalData.Entities.Add(AvailableDigitalDataChannels.Entities.GetItem(entityID));
    }
    #endregion

    /// <summary>
    /// set settings based on received plate info
    /// </summary>
    /// <param name="plate"></param>
    // -----------------------------------------------------------------------
    public void Initialize(InfoPlate plate)
    // -----------------------------------------------------------------------
    {
      // Clearing both electrode collections makes a repeated Initialize replace the channels
      // rather than append. Auxiliary and digital streams are left as they are.
      AvailableElectrodeDataChannels.Entities.Clear();
      OutputStreamElectrodeData.Entities.Clear();

      // Channels are added well by well, in the order plate.Wells.Values yields the wells, and
      // then in each well's RecordingElectrodes order.
      foreach (InfoWell well in plate.Wells.Values)
      {
        foreach (InfoElectrode e in well.RecordingElectrodes)
        {
          // The -1 and Unknown filter values are placeholders that WriteFilterSettingsToStreams
          // overwrites below. Tick and ConversionFactor come from the current fields, and the unit
          // from Volt with SignalExponent.
          var channel = new InfoChannel { ID                            = e.ChannelID,
                                          Label                         = e.Label,
                                          GroupID                       = e.WellID,
                                          HighPassFilterCutOffFrequency = -1,
                                          HighPassFilterOrder           = -1,
                                          HighPassFilterType            = "Unknown",
                                          LowPassFilterCutOffFrequency  = -1,
                                          LowPassFilterOrder            = -1,
                                          LowPassFilterType             = "Unknown",
                                          Tick                          = tick,
                                          RawDataType                   = enRawDataType.Int32_t,
                                          ADZero                        = 0,
                                          ConversionFactor              = conversionFactor,
                                          ADCBits                       = ADCBits,
                                          Unit                          = new Unit(enUnit.Volt, SignalExponent)
                                        };
          // The same InfoChannel instance goes to both collections, so after Initialize every
          // electrode is selected for output.
          AvailableElectrodeDataChannels.Entities.Add(channel);
          OutputStreamElectrodeData.Entities.Add(channel);
        }
      }

      // Must come after the loop, since it writes into the channels just added.
      WriteFilterSettingsToStreams();

      // Raised last, so handlers see fully populated channels.
      EvtReset?.Invoke(this, new ResetEventArgs(this));
    }

    #region Tick

    // -----------------------------------------------------------------------
    public void SetTick(long tick)
    // -----------------------------------------------------------------------
    {
      // Public route to the private Tick setter. It updates the field and every channel in all six
      // streams, then raises EvtTick.
      Tick = tick;
    }

    // -----------------------------------------------------------------------
    private void SetTickForStreams(long tick)
    // -----------------------------------------------------------------------
    {
      // Every stream is visited even where it shares channel objects with another; that only
      // repeats the same assignment.
      SetTickForSingleStream(AvailableElectrodeDataChannels, tick);
      SetTickForSingleStream(OutputStreamElectrodeData, tick);
      SetTickForSingleStream(AvailableAuxiliaryDataChannels, tick);
      SetTickForSingleStream(OutputStreamAuxiliaryData, tick);
      SetTickForSingleStream(AvailableDigitalDataChannels, tick);
      SetTickForSingleStream(OutputStreamDigitalData, tick);
    }

    // -----------------------------------------------------------------------
    private void SetTickForSingleStream(InfoStreamAnalog stream, long tick)
    // -----------------------------------------------------------------------
    {
      // ToList takes a snapshot of the channel values before the assignments run. A null stream or
      // null Entities is skipped, which is what lets the constructor set Tick before the streams
      // exist.
      if (stream?.Entities != null)
        foreach (InfoChannel channelInfo in stream.Entities.GetItems().Values.ToList())
          channelInfo.Tick = tick;
    }
    #endregion Tick

    #region ConversionFactor

    // -----------------------------------------------------------------------
    public void SetConversionFactor(long conversionFactor)
    // -----------------------------------------------------------------------
    {
      // Stored first, so electrode channels that Initialize creates later get the same factor.
      this.conversionFactor = conversionFactor;
      SetConversionFactorForSingleStream(AvailableElectrodeDataChannels, conversionFactor);
      SetConversionFactorForSingleStream(OutputStreamElectrodeData, conversionFactor);
      SetConversionFactorForSingleStream(AvailableAuxiliaryDataChannels, conversionFactor);
      SetConversionFactorForSingleStream(OutputStreamAuxiliaryData, conversionFactor);
      // Digital channels always get 1, whatever factor is passed. For example,
      // SetConversionFactor(149) sets 149 on electrode and auxiliary channels and 1 on digital
      // ones.
      SetConversionFactorForSingleStream(AvailableDigitalDataChannels, 1);
      SetConversionFactorForSingleStream(OutputStreamDigitalData, 1);
    }

    // -----------------------------------------------------------------------
    private void SetConversionFactorForSingleStream(InfoStreamAnalog stream, long conversionFactor)
    // -----------------------------------------------------------------------
    {
      if (stream?.Entities != null)
        foreach (InfoChannel channelInfo in stream.Entities.GetItems().Values)
          channelInfo.ConversionFactor = conversionFactor;
    }
    #endregion ConversionFactor

    #region Low and High pass filter

    public FilterSummary LowPassFilter { get; private set; }
    public FilterSummary HighPassFilter { get; private set; }

    /// <summary>
    /// set filter settings 
    /// </summary>
    /// <param name="hpFilter"></param>
    /// <param name="lpFilter"></param>
    // -----------------------------------------------------------------------
    public void SetFilter(FilterSummary hpFilter, FilterSummary lpFilter)
    // -----------------------------------------------------------------------
    {
      // Stores both filters and then writes them into the channels. Any later change to the stored
      // filters reaches the channels only on the next WriteFilterSettingsToStreams.
      HighPassFilter = hpFilter;
      LowPassFilter = lpFilter;

      WriteFilterSettingsToStreams();
    }

    // -----------------------------------------------------------------------
    private void WriteFilterSettingsToStreams()
    // -----------------------------------------------------------------------
    {
      // Only the available electrode and auxiliary streams are written. Output channels see the
      // values where they are the same instances, as Initialize arranges for electrodes; digital
      // channels get no filter values. Frequency is cast to decimal for the channel fields.
      foreach (InfoChannel channelInfo in AvailableElectrodeDataChannels.Entities.GetItems().Values)
      {
        channelInfo.HighPassFilterCutOffFrequency = (decimal)HighPassFilter.Frequency;
        channelInfo.HighPassFilterOrder           = HighPassFilter.Order;
        channelInfo.HighPassFilterType            = HighPassFilter.FilterFamilyString();
        channelInfo.LowPassFilterCutOffFrequency  = (decimal)LowPassFilter.Frequency;
        channelInfo.LowPassFilterOrder            = LowPassFilter.Order;
        channelInfo.LowPassFilterType             = LowPassFilter.FilterFamilyString();
      }
      foreach (InfoChannel channelInfo in AvailableAuxiliaryDataChannels.Entities.GetItems().Values)
      {
        channelInfo.HighPassFilterCutOffFrequency = (decimal)HighPassFilter.Frequency;
        channelInfo.HighPassFilterOrder           = HighPassFilter.Order;
        channelInfo.HighPassFilterType            = HighPassFilter.FilterFamilyString();
        channelInfo.LowPassFilterCutOffFrequency  = (decimal)LowPassFilter.Frequency;
        channelInfo.LowPassFilterOrder            = LowPassFilter.Order;
        channelInfo.LowPassFilterType             = LowPassFilter.FilterFamilyString();
      }
    }
    #endregion

    // -----------------------------------------------------------------------
    public void Copy(DataSourceSettings source)
    // -----------------------------------------------------------------------
    {
      // Transfers data source, replay file name, tick, filters and plate offsets. Serial number,
      // firmware versions, ADC bits, signal exponent and the digital in/out settings stay as they
      // were.
      SelectedDataSource = source.SelectedDataSource;
      ReplayFileName = source.ReplayFileName;
      // Raises EvtTick and pushes the copied tick into this instance's channels.
      Tick = source.Tick;
      // Goes through SetFilter, so the copied filters are also written into this instance's
      // channels.
      SetFilter(source.HighPassFilter, source.LowPassFilter);
      PlateMovementOffset = source.PlateMovementOffset;
      MEAXpressPlateMovementOffset = source.MEAXpressPlateMovementOffset;

    }

    public List<enDataSource> AvailableDataSources
    { get
      {
        // Built anew on each get, so callers may change the returned list without affecting later
        // calls.
        List<enDataSource> list = new List<enDataSource>();
        foreach (var v in Enum.GetValues(typeof(enDataSource)))
          list.Add((enDataSource)v);
        return list;
      }
    }

    public enDataSource SelectedDataSource { get; set; }
    public string ReplayFileName { get; set; }

    /// <summary>
    /// Passed with Volt to the Unit of each channel that Initialize creates; changing it later does
    /// not update existing channels. ADCBits below behaves the same way.
    /// </summary>
    public int SignalExponent { get; set; }

    public int ADCBits { get; set; }

    public string SerialNumber { get; set; }

    /// <summary>
    /// Maps a destination name to a version string. Write always stores it, and Read replaces it
    /// only when readDeviceInfo is true.
    /// </summary>
    public Dictionary<string, string> FirmwareVersions { get; }

    public long MinimumTick { get; set; }

    public bool AutomaticHeadstageBoot { get; set; }

    public long PlateMovementOffset { get; set; }

    public long MEAXpressPlateMovementOffset { get; set; }

    public DigitalOutSettings DigitalOutSettings { get; }

    public DigitalInSettings DigitalInSettings { get; }

    /// <summary>
    /// Written as the Version attribute; Read fetches the attribute but does not use its value.
    /// </summary>
    private const int writeVersion = 8;

    /// <summary>
    /// Root element name shared by Write and Read; Read throws if the first content element has
    /// another name.
    /// </summary>
    private const string name = "DataSourceSettings";

    // -----------------------------------------------------------------------
    public void Write(XmlWriter writer)
    // -----------------------------------------------------------------------
    {
      // Element order matters to Read: SelectedDataSource comes before Tick, so when Read takes
      // device information the stored source decides whether the stored tick is applied.
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

        writer.WriteElementString("SelectedDataSource", SelectedDataSource.ToString());
        writer.WriteElementString("AutomaticHeadstageBoot", AutomaticHeadstageBoot.ToString());
        writer.WriteElementString("Tick", Tick.ToString());
        // Each filter is wrapped in its own element so Read can tell the high-pass and low-pass
        // sections apart before handing the reader to FilterSummary.Read.
        writer.WriteStartElement("HighPassFilter");
        HighPassFilter.Write(writer);
        writer.WriteEndElement();
        writer.WriteStartElement("LowPassFilter");
        LowPassFilter.Write(writer);
        writer.WriteEndElement();
        writer.WriteElementString("SerialNumber", SerialNumber);

        // With no entries this element has no content and is closed in its short empty form, which
        // Read skips, so an empty dictionary never clears one already loaded.
        writer.WriteStartElement("FirmwareVersions");
        // Read ignores Count and takes FwVersion children until the closing tag.
        writer.WriteAttributeString("Count", FirmwareVersions.Count.ToString());
        foreach (var kvp in FirmwareVersions)
        {
          writer.WriteStartElement("FwVersion");
          writer.WriteAttributeString("Destination", kvp.Key);
          writer.WriteString(kvp.Value);
          writer.WriteEndElement();
        }
        writer.WriteEndElement();

        writer.WriteElementString("PlateMovementOffset", PlateMovementOffset.ToString());
        writer.WriteElementString("MEAXpressPlateMovementOffset", MEAXpressPlateMovementOffset.ToString());
      // The wrapper has the same name as DigitalOutSettings' own root, so
      // DigitalOutSettings.Read's first reader.Read steps from the wrapper onto the inner root.
      // The same holds for DigitalInSettings below.
      writer.WriteStartElement("DigitalOutSettings");
      DigitalOutSettings.Write(writer);
      writer.WriteEndElement();
      writer.WriteStartElement("DigitalInSettings");
      DigitalInSettings.Write(writer);
      writer.WriteEndElement();

      writer.WriteEndElement();
    }

    // -----------------------------------------------------------------------
    public void Read(XmlReader reader, bool readDeviceInfo = false)
    // -----------------------------------------------------------------------
    {
      // Expects the reader just before the root element. IsStartElement is called for its
      // MoveToContent effect, which skips whitespace and comments so that Name is the root's.
      reader.Read();
      reader.IsStartElement();
      if (name != reader.Name)
        throw new FieldAccessException("Cannot read DataSourceSettings from settings file.");

      reader.GetAttribute("Version");

      // read content
      while (reader.Read())
      {
        // Stops at the root's closing tag. Empty elements are skipped, so a self-closing element
        // leaves the current value unchanged.
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
          break;
        else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
        {
          // Tick is applied only when the source selected at this point is not ReplayFile. With
          // readDeviceInfo, a stored source of Simulator lets the stored tick through. Without it,
          // the instance's current source decides.
          if (("Tick" == reader.Name) && (SelectedDataSource != enDataSource.ReplayFile))
            Tick = Int64.Parse(reader.ReadString());
          else if (readDeviceInfo && ("AutomaticHeadstageBoot" == reader.Name))
            AutomaticHeadstageBoot = Boolean.Parse(reader.ReadString());
          else if (readDeviceInfo && ("SelectedDataSource" == reader.Name))
            SelectedDataSource = (enDataSource)Enum.Parse(typeof(enDataSource), reader.ReadString());
          else if (readDeviceInfo && ("SerialNumber" == reader.Name))
            SerialNumber = reader.ReadString();
          else if (readDeviceInfo && ("FirmwareVersions" == reader.Name))
          {
            // Existing entries are dropped first. A FwVersion without Destination is skipped, and
            // a repeated Destination makes Dictionary.Add throw ArgumentException.
            FirmwareVersions.Clear();
            while (reader.Read())
            {
              if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "FirmwareVersions")
                break;
              else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.Name == "FwVersion")
              {
                var key = reader.GetAttribute("Destination");
                var value = reader.ReadString();
                if (key != null)
                  FirmwareVersions.Add(key, value);
              }
            }
          }
          else if ("HighPassFilter" == reader.Name)
            HighPassFilter.Read(reader);
          else if ("LowPassFilter" == reader.Name)
            LowPassFilter.Read(reader);
          else if ("PlateMovementOffset" == reader.Name)
            PlateMovementOffset = Int64.Parse(reader.ReadString());
          else
          {
            // A parse failure here or above throws out of Read, and the values read before it stay
            // in place.
            if ("MEAXpressPlateMovementOffset" == reader.Name)
              MEAXpressPlateMovementOffset = Int64.Parse(reader.ReadString());
            else if ("DigInDigOutSettings" == reader.Name)
            {
              // content of the former combined digital settings is skipped
            }
            else if ("DigitalOutSettings" == reader.Name)
            {
              // Called with the reader on the wrapper element. The nested Read stops at the inner
              // root's end tag, and this loop then passes over the wrapper's end tag as a
              // non-element node.
              DigitalOutSettings.Read(reader);
            }
            else if ("DigitalInSettings" == reader.Name)
            {
              DigitalInSettings.Read(reader);
            }
          }
        }
      }

      // Pushes the filter values read above into the channels.
      SetFilter(HighPassFilter, LowPassFilter);
    }
  }
}
