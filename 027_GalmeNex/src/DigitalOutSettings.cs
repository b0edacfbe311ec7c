/*
 * Keeps, for each enDigitalOutSource value, whether that source drives a digital output and on
 * which bit. The constructor and Read both leave the dictionary with an entry for every source,
 * defaulting to disabled on bit 0. Write stores the entries as XML with a Count attribute, and
 * Read uses that count to know how many entries to parse.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GalmeNex
{
  /// <summary>
  /// One source's output setting; defaults are disabled with Bit 0, and no range check is made on
  /// Bit.
  /// </summary>
  public class DigitalOutInfo
  {
    public bool Enabled { get; set; }

    public int Bit { get; set; }
  }

  public class DigitalOutSettings
  {
    private const int writeVersion = 1;
    private const string name = "DigitalOutSettings";

    private const int NumberOfAvailableBits = 16;

    /// <summary>
    /// Neither written nor read by this class, so it is not saved with the settings.
    /// </summary>
    public int Tick { get; set; }

    /// <summary>
    /// Keyed by source, so each source has at most one entry, and Read's Dictionary.Add throws if a
    /// file lists a source twice.
    /// </summary>
    public Dictionary<enDigitalOutSource,DigitalOutInfo> DigitalOutInfos { get; set; }

    // -----------------------------------------------------------------------
    public DigitalOutSettings()
    // -----------------------------------------------------------------------
    {
      // Enum.GetValues yields every source, giving one disabled entry on bit 0 per source.
      DigitalOutInfos = new Dictionary<enDigitalOutSource, DigitalOutInfo>();
      foreach (var e in Enum.GetValues(typeof(enDigitalOutSource)))
        DigitalOutInfos.Add((enDigitalOutSource)e, new DigitalOutInfo { Enabled = false, Bit = 0 });
    }

    // -----------------------------------------------------------------------
    public void Write(XmlWriter writer)
    // -----------------------------------------------------------------------
    {
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      writer.WriteStartElement("DigitalOutInfos");
      // Read uses this Count to decide how many DigitalOutInfo entries to parse, so it must match
      // the number of child elements written.
      writer.WriteAttributeString("Count", DigitalOutInfos.Count.ToString());
      foreach (var kvp in DigitalOutInfos)
      {
        writer.WriteStartElement("DigitalOutInfo");
        writer.WriteElementString("Source", kvp.Key.ToString());
        writer.WriteElementString("Enabled", kvp.Value.Enabled.ToString());
        writer.WriteElementString("Bit", kvp.Value.Bit.ToString());
        writer.WriteEndElement();
      }
      writer.WriteEndElement();

      writer.WriteEndElement();
    }

    // -----------------------------------------------------------------------
    public void Read(XmlReader reader)
    // -----------------------------------------------------------------------
    {
      // Same start as the other settings readers: step onto the root, skip non-content nodes, and
      // throw FieldAccessException on a wrong name.
      reader.Read();
      reader.IsStartElement();
      if (name != reader.Name)
        throw new FieldAccessException("Cannot read DigitalOutSettings from settings file.");

      reader.GetAttribute("Version");

      // read content
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
          break;
        else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
        {
          if ("DigitalOutInfos" == reader.Name)
          {
            DigitalOutInfos.Clear();
            // A missing Count attribute makes Int32.Parse throw. Each pass reads nodes up to the
            // next DigitalOutInfo end tag, so Count 3 consumes three entries.
            int count = Int32.Parse(reader.GetAttribute("Count"));
            for (int i = 0; i < count; i++)
            {
              // Stays null if the entry has no non-empty Source element, and such an entry is
              // dropped.
              enDigitalOutSource? source = null;
              DigitalOutInfo item = new DigitalOutInfo();
              while (reader.Read())
              {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "DigitalOutInfo")
                  break;
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                  if (reader.Name == "Source")
                    source = (enDigitalOutSource)Enum.Parse(typeof(enDigitalOutSource), reader.ReadString());
                  else if (reader.Name == "Enabled")
                    item.Enabled = Boolean.Parse(reader.ReadString());
                  else if (reader.Name == "Bit")
                    item.Bit = Int32.Parse(reader.ReadString());
                }
              }
              // After the clear, sources not in the file are added back with their defaults once
              // all entries are read.
              if (source != null)
                DigitalOutInfos.Add((enDigitalOutSource)source, item);
            }
            foreach (var e in Enum.GetValues(typeof(enDigitalOutSource)))
              if (!DigitalOutInfos.ContainsKey((enDigitalOutSource)e))
                DigitalOutInfos.Add((enDigitalOutSource)e, new DigitalOutInfo { Enabled = false, Bit = 0 });
          }
        }
      }
    }

  }

}
